/*
 * Turns a textual registry path into a predefined root handle and a subkey, then loads or unloads
 * a hive file at that place through RegLoadKey or RegUnLoadKey. Load and Unload only choose the
 * native call and the verb used in messages. Call does the shared work: it splits the key, takes a
 * handle from OpenRemoteBaseKey when another machine is named, and runs the call. It then turns a
 * nonzero Win32 result or a caught exception into an error code and message. The single shared
 * instance holds no state.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using _Logger;

namespace GarsaNex.Common
{
    /// <summary>
    /// Splits registry paths and loads or unloads hive files through the native registry API. A
    /// failed native call comes back through the out values, not as an exception.
    /// </summary>
    class RegistryHelper
    {
        private static readonly RegistryHelper _instance = new RegistryHelper();

        /// <summary>
        /// Both return a Win32 error code, zero on success, and take the root as the raw predefined
        /// handle value.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int RegLoadKey(uint hKey, string lpSubKey, string lpFile);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int RegUnLoadKey(uint hKey, string lpSubKey);

        private RegistryHelper()
        {
        }

        public static RegistryHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The root name is matched without regard to case, so "hklm" and "HKEY_LOCAL_MACHINE" both
        /// give LocalMachine. RegistryHive values equal the predefined HKEY handle values, and
        /// unchecked keeps their high bit when cast to uint. An unknown name leaves 0, which
        /// SplitRegKey treats as failure.
        /// </summary>
        void RegkeyNameToRegKeyType(string strKeyName, out uint uiRegKeyType)
        {
            uiRegKeyType = 0;

            switch (strKeyName.ToUpper())
            {
                case "HKU":
                case "HKEY_USERS":
                    uiRegKeyType = unchecked((UInt32)RegistryHive.Users);
                    break;

                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    uiRegKeyType = unchecked((UInt32)RegistryHive.ClassesRoot);
                    break;

                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    uiRegKeyType = unchecked((UInt32)RegistryHive.CurrentConfig);
                    break;

                case "HKCU":
                case "HKEY_CURRENT_USER":
                    uiRegKeyType = unchecked((UInt32)RegistryHive.CurrentUser);
                    break;

                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    uiRegKeyType = unchecked((UInt32)RegistryHive.LocalMachine);
                    break;

            }
        }

        /// <summary>
        /// Splits at the first backslash. For example, "HKU\temp" gives the Users handle and "temp"
        /// and returns true. "HKU\" has an empty subkey and "HKU" has no backslash, so both return
        /// false; in the second case the out type keeps the Users value set below rather than 0. A
        /// null path throws.
        /// </summary>
        public bool SplitRegKey(string strRootKey, out uint uiHkeyType, out string strKey)
        {
            bool retVal = false;
            uiHkeyType = 0;
            strKey = null;

            uiHkeyType = unchecked((uint)RegistryHive.Users);

            int iIndex = strRootKey.IndexOf("\\");
            if (-1 != iIndex)
            {
                string strRoot = strRootKey.Substring(0, iIndex);
                RegkeyNameToRegKeyType(strRoot, out uiHkeyType);
                if (0 != uiHkeyType)
                {
                    strKey = strRootKey.Substring(iIndex + 1);
                    retVal = (null != strKey && 0 != strKey.Length) ? true : false;
                }
            }

            // Logged for every input, whether the split succeeded or not.
            Logger.Write(LogLevel.Debug, String.Format("Splitting Registry Key Root key: {0}, Key type: {1}, Key: {2}", strRootKey, uiHkeyType, strKey));
            return retVal;

        }

        /// <summary>
        /// Loads the hive file under strKeyName ("HKEY_USERS\temp"); %NAME% in the file path is
        /// expanded. "." or an empty machine name is this machine.
        /// </summary>
        public bool Load(string strMachineName, string strModuleName, string strKeyName, string strFileName, out int iErrorCode, out string strErrorMessage)
        {
            string strFilePath;
            // A path that cannot be resolved fails before any registry call, with
            // CommonHelper.ErrorCode and without an error log entry.
            if (!CommonHelper.ResolveEnvPaths(strFileName, out strFilePath))
            {
                iErrorCode = CommonHelper.ErrorCode;
                strErrorMessage = strModuleName + " Failed to resolve file path " + strFileName + ".";
                return false;
            }
            // The lambda captures the resolved path, so Call only has to supply the root handle
            // and subkey.
            return Call(strMachineName, strModuleName, strKeyName, "load " + strFilePath + " at",
                (hKey, subKey) => RegLoadKey(hKey, subKey, strFilePath), out iErrorCode, out strErrorMessage);
        }

        public bool Unload(string strMachineName, string strModuleName, string strKeyName, out int iErrorCode, out string strErrorMessage)
        {
            return Call(strMachineName, strModuleName, strKeyName, "unload",
                (hKey, subKey) => RegUnLoadKey(hKey, subKey), out iErrorCode, out strErrorMessage);
        }

        /// <summary>
        /// strWhat only shapes the message, for example "Failed to unload HKU\temp: ...";
        /// nativeCall returns the Win32 code that decides success.
        /// </summary>
        private bool Call(string strMachineName, string strModuleName, string strKeyName, string strWhat, Func<uint, string, int> nativeCall, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            uint uiRootKey;
            string strSubKey;
            // A malformed key fails with CommonHelper.ErrorCode before any remote connection or
            // native call.
            if (!SplitRegKey(strKeyName, out uiRootKey, out strSubKey))
            {
                iErrorCode = CommonHelper.ErrorCode;
                strErrorMessage = strModuleName + " Invalid registry Key " + strKeyName + ". Please check the input parameters.";
                return false;
            }

            try
            {
                // A remote machine needs its own handle to the hive; this machine takes the
                // predefined one.
                uint hKey = uiRootKey;
                RegistryKey remoteKey = null;
                // A machine name that is empty, ".", or this machine's own name in any case keeps
                // the local predefined handle.
                if (!string.IsNullOrEmpty(strMachineName) && strMachineName != "." && !strMachineName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    remoteKey = RegistryKey.OpenRemoteBaseKey((RegistryHive)unchecked((int)uiRootKey), strMachineName);
                    // The remote key's raw handle value is narrowed to the uint that the native
                    // signatures take.
                    hKey = unchecked((uint)remoteKey.Handle.DangerousGetHandle().ToInt64());
                }
                int result;
                // using accepts a null key, so the local case runs the same path, while a remote
                // key is closed right after the native call.
                using (remoteKey)
                {
                    result = nativeCall(hKey, strSubKey);
                }
                if (0 != result)
                {
                    iErrorCode = result;
                    // Win32Exception supplies the system's text for the returned code.
                    strErrorMessage = strModuleName + " Failed to " + strWhat + " " + strKeyName + ": " + new Win32Exception(result).Message;
                    Logger.Write(LogLevel.Error, strErrorMessage);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions raised inside the try, such as one from opening the remote key, are
                // reported through the same out values and logged instead of being rethrown.
                iErrorCode = CommonHelper.GetErrorCode(ex);
                strErrorMessage = strModuleName + " Failed to " + strWhat + " " + strKeyName + ": " + ex.Message;
                Logger.Write(LogLevel.Error, strErrorMessage);
                return false;
            }
        }
    }
}
