/*
 * Holds one flag that disables notifications. Its setter raises the change event and records
 * "Disable" or "Enable" for the Notification tab. The constructor defaults the flag to true, then
 * clears ValueUpdated, so CompareNotification reports no change until the flag is updated.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class Notification : DependencyModel
    {
        private bool _disable;

        public bool Disable
        {
            get { return _disable; }
            set
            {
                _disable = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Disable"));
                UpdateExecTemplateRecords(TabType.Notification, value ? "Disable" : "Enable");
            }
        }

        public Notification()
        {
            this.Disable = true;
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareNotification(Notification lastRecord)
        {
            if (!ValueUpdated) return false;
            return Disable != lastRecord.Disable;
        }
    }
}
