/*
 * Bindable release-version entry pairing an id with a display name and a selection flag.
 */
using GarsaNex.ViewModel.Common;

namespace GarsaNex.Model
{
    public class ReleaseVersionInfo : ViewModelBase
    {
        private string releaseVersionId;
        private string releaseVersionName;
        private bool isSelected;

        /// <summary>
        /// The id and name setters raise no notification; only IsSelected does.
        /// </summary>
        public string ReleaseVersionId
        {
            get { return releaseVersionId; }
            set { this.releaseVersionId = value; }
        }

        public string ReleaseVersionName
        {
            get { return releaseVersionName; }
            set { this.releaseVersionName = value; }
        }

        // Default Constructor
        public ReleaseVersionInfo() { }


        // Particular Constructor
        public ReleaseVersionInfo(string releaseVerId, string releaseVerName)
        {
            ReleaseVersionId = releaseVerId;
            ReleaseVersionName = releaseVerName;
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
