using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Win32;
using GarsaNex.Common;

namespace GarsaNex.RestoreMechanism
{
    /// <summary>
    /// Keeps the steps to replay after a reboot. The steps are saved to the work directory and read
    /// back when the program is started again with restoreOptimizeAfterReboot; the receivers are the
    /// live pages and are not saved.
    /// </summary>
    [Serializable]
    class OptimizeAfterReboot : ISerializable
    {
        public enum ReceiverCollection
        {
            CONFIGURATION
        }

        private const string StateFileName = @"\OptimizeAfterReboot.dat";

        private static OptimizeAfterReboot _instance = new OptimizeAfterReboot();
        private static readonly Dictionary<ReceiverCollection, IActionReceiver> _receivers = new Dictionary<ReceiverCollection, IActionReceiver>();

        private readonly List<IActions> _actions;

        private OptimizeAfterReboot()
        {
            _actions = new List<IActions>();
        }

        public OptimizeAfterReboot(SerializationInfo info, StreamingContext ctx)
        {
            _actions = (List<IActions>)info.GetValue("actions", typeof(List<IActions>));
        }

        public static OptimizeAfterReboot Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True while saved steps are being replayed, so the receivers do not record them again.
        /// </summary>
        public static bool IsRestoreMode { get; private set; }

        public static IActionReceiver GetReceiver(ReceiverCollection receiver)
        {
            IActionReceiver receiverObj;
            _receivers.TryGetValue(receiver, out receiverObj);
            return receiverObj;
        }

        public static void UpdateReceivers(ReceiverCollection receiver, IActionReceiver receiverObj)
        {
            _receivers[receiver] = receiverObj;
        }

        public static void SaveInstance()
        {
            CommonHelper.SaveObject(_instance, StateFileName);
        }

        /// <summary>
        /// Returns true when saved steps were found.
        /// </summary>
        public static bool LoadInstance()
        {
            OptimizeAfterReboot loaded = CommonHelper.ResolveObject<OptimizeAfterReboot>(StateFileName);
            if (loaded == null || loaded._actions.Count == 0)
            {
                return false;
            }
            _instance = loaded;
            return true;
        }

        /// <summary>
        /// A step with the name of one already kept replaces it.
        /// </summary>
        public void SaveState(IActions action)
        {
            _actions.RemoveAll(a => a.GetActionName() == action.GetActionName());
            _actions.Add(action);
        }

        /// <summary>
        /// Replays the kept steps in the order they were saved, then forgets them.
        /// </summary>
        public void RestoreState()
        {
            IsRestoreMode = true;
            try
            {
                List<IActions> actions = new List<IActions>(_actions);
                _actions.Clear();
                foreach (IActions action in actions)
                {
                    action.ExecuteAction();
                }
            }
            finally
            {
                IsRestoreMode = false;
            }
        }

        /// <summary>
        /// Starts the program again after the next logon to restore the run, optionally logs that
        /// user on automatically once, and restarts the machine.
        /// </summary>
        public static void PerformRebootAndLaunch(bool autoLogin, string user, string password)
        {
            string runOnce = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            Registry.SetValue(runOnce, "GarsaNex", "\"" + Assembly.GetExecutingAssembly().Location + "\" restoreOptimizeAfterReboot");

            if (autoLogin)
            {
                string winlogon = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
                Registry.SetValue(winlogon, "AutoAdminLogon", "1");
                Registry.SetValue(winlogon, "DefaultUserName", user);
                Registry.SetValue(winlogon, "DefaultPassword", password);
                Registry.SetValue(winlogon, "AutoLogonCount", 1, RegistryValueKind.DWord);
            }

            Process.Start("shutdown", "-r -t 0");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actions", _actions);
        }
    }
}
