/*
 * Records an integer checkbox state under a receiver code and an action name, so it can be saved
 * and replayed later. It follows the same pattern as the other restore actions. ExecuteAction
 * hands the action to the receiver found through OptimizeAfterReboot.GetReceiver. The
 * serialization constructor reads back the three keys written by GetObjectData.
 */
using System;
using System.Runtime.Serialization;

namespace GarsaNex.RestoreMechanism
{
    /// <summary>
    /// Summary description for restoreUserSelectionForOptimization.
    /// </summary>
    [Serializable]
    class RestoreUserSelectionForOptimization : IActions, ISerializable
    {
        private OptimizeAfterReboot.ReceiverCollection _actionReceiver;
        private string _actionName;
        private int _checkBoxState;
        /// <summary>
        /// Leaves the action name null and the checkbox state at 0.
        /// </summary>
        public RestoreUserSelectionForOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            _actionReceiver = receiverObj;
        }

        public RestoreUserSelectionForOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, int checkBoxState)
        {
            _actionReceiver = receiverObj;
            _actionName = actionName;
            _checkBoxState = checkBoxState;
        }

        /// <summary>
        /// Keys must match GetObjectData, including "checkBoxState".
        /// </summary>
        public RestoreUserSelectionForOptimization(SerializationInfo info, StreamingContext ctx)
        {
            _actionName = (string)info.GetValue("actionName", typeof(string));
            _actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            _checkBoxState = (int)info.GetValue("checkBoxState", typeof(int)); 
        }
        /// <summary>
        /// The value can change after construction. GetObjectData saves whatever value it holds at
        /// that moment.
        /// </summary>
        public int CheckBoxStates
        {
            get { return _checkBoxState; }
            set { _checkBoxState = value; }
        }
       
        public string GetActionName()
        {
            return _actionName;
        }

        public void ExecuteAction()
        {
            // A missing receiver makes the call do nothing.
            IActionReceiver receiverModule = OptimizeAfterReboot.GetReceiver(_actionReceiver);
            if (receiverModule != null)
                receiverModule.RestoreState(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actionName", _actionName);
            info.AddValue("receiverCode", _actionReceiver);
            info.AddValue("checkBoxState",_checkBoxState);
        }
    }
}
