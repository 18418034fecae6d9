/*
 * Bindable OS entry pairing an id with a display name and a selection flag.
 */
using GarsaNex.ViewModel.Common;

namespace GarsaNex.Model
{
    public class OSInfo : ViewModelBase
    {
        private string osId;
        private string osName;
        private bool isSelected;

        /// <summary>
        /// OSId and OsName raise no PropertyChanged when set; only IsSelected notifies.
        /// </summary>
        public string OSId
        {
            get { return osId; }
            set { this.osId = value; }
        }

        public string OsName
        {
            get { return osName; }
            set { this.osName = value; }
        }

        // Default Constructor
        public OSInfo() { }

        // Particular Constructor
        public OSInfo(string osId, string osName)
        {
            OSId = osId;
            OsName = osName;
            // isSelected already defaults to false; this writes the field directly and raises no
            // notification.
            this.isSelected = false;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                this.isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

    }
}
