/*
 * Holds one flag that disables Office updates. Its setter raises its event and records "Disable"
 * or "Enable" for the OfficeUpdate tab. The default is true with ValueUpdated cleared, so
 * CompareOfficeUpdate returns false until the flag is updated, even when lastRecord holds false.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class OfficeUpdate : DependencyModel
    {
        private bool _disableOffice2016Update;

        public bool DisableOffice2016Update
        {
            get { return _disableOffice2016Update; }
            set
            {
                _disableOffice2016Update = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DisableOffice2016Update"));
                UpdateExecTemplateRecords(TabType.OfficeUpdate, value ? "Disable" : "Enable");
            }
        }

        public OfficeUpdate()
        {
            this.DisableOffice2016Update = true;
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareOfficeUpdate(OfficeUpdate lastRecord)
        {
            if (!ValueUpdated) return false;
            return DisableOffice2016Update != lastRecord.DisableOffice2016Update;
        }
    }
}
