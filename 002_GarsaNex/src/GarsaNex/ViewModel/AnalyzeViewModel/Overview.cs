/*
 * View-model flag whose setter mirrors each change into the static
 * CommonOptionsModel.SyncToDefaultUser before notifying bindings.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class Overview : DependencyModel
    {
        private bool _syncToDefaultUser;
        public bool SyncToDefaultUser
        {
            get
            {
                return _syncToDefaultUser;
            }
            set
            {
                _syncToDefaultUser = value;
                CommonOptionsModel.SyncToDefaultUser = value;

                this.OnPropertyChanged(new PropertyChangedEventArgs("SyncToDefaultUser"));
            }
        }

        public Overview()
        {
            // Set on the field, so the default true is neither copied to CommonOptionsModel nor
            // announced.
            _syncToDefaultUser = true;
        }
    }
}
