/*
 * Holds one flag that disables Windows Update. Its setter raises its event and records "Disable"
 * or "Enable" for the WindowsUpdate tab. The default is true with ValueUpdated cleared, so
 * CompareWindowsUpdate returns false until the flag is updated, even when lastRecord holds false.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class WindowsUpdate : DependencyModel
    {
        private bool _disableWindowsUpdate;

        public bool DisableWindowsUpdate
        {
            get { return _disableWindowsUpdate; }
            set
            {
                _disableWindowsUpdate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DisableWindowsUpdate"));
                UpdateExecTemplateRecords(TabType.WindowsUpdate, value ? "Disable" : "Enable");
            }
        }

        public WindowsUpdate()
        {
            this.DisableWindowsUpdate = true;
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareWindowsUpdate(WindowsUpdate lastRecord)
        {
            if (!ValueUpdated) return false;
            return DisableWindowsUpdate != lastRecord.DisableWindowsUpdate;
        }
    }
}
