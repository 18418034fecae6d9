/*
 * Records which template was chosen, so the choice can be saved across a reboot and replayed later
 * on whatever receiver is registered at that time.
 */
using System;
using System.Runtime.Serialization;

namespace GarsaNex.RestoreMechanism
{
    /// <summary>
    /// Replays the template chosen in the template combo box.
    /// </summary>
    [Serializable]
    class ComboSelectionAction : IActions, ISerializable
    {
        /// <summary>
        /// Only the enum value is stored, so the live receiver is looked up again at replay time.
        /// </summary>
        private OptimizeAfterReboot.ReceiverCollection _actionReceiver;
        private string _actionName;
        private string _templateName;

        public ComboSelectionAction(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, string templatePath)
        {
            _actionReceiver = receiverObj;
            _actionName = actionName;
            _templateName = templatePath;
        }

        /// <summary>
        /// The keys read here must match the keys written in GetObjectData.
        /// </summary>
        public ComboSelectionAction(SerializationInfo info, StreamingContext ctx)
        {
            _actionName = (string)info.GetValue("actionName", typeof(string));
            _actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            _templateName = (string)info.GetValue("templateName", typeof(string));
        }

        public string TemplateName
        {
            get { return _templateName; }
        }

        public string GetActionName()
        {
            return _actionName;
        }

        public void ExecuteAction()
        {
            // If no receiver is registered for the value, replaying this action does nothing.
            IActionReceiver receiverModule = OptimizeAfterReboot.GetReceiver(_actionReceiver);
            if (receiverModule != null)
                receiverModule.RestoreState(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actionName", _actionName);
            info.AddValue("receiverCode", _actionReceiver);
            info.AddValue("templateName", _templateName);
        }
    }
}
