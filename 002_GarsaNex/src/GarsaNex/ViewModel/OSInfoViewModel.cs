/*
 * Wraps an OSInfo with a selection flag for UI binding. OSId and OsName read and write straight
 * through to the wrapped object, while only IsSelected raises a change notification.
 */
using System.Windows;
using GarsaNex.ViewModel.Common;
using GarsaNex.Model;

namespace GarsaNex.ViewModel
{
    public class OSInfoViewModel : ViewModelBase
    {
        private bool isSelected;

        /// <summary>
        /// Template OS Info
        /// </summary>
        public OSInfo OSInfo { get; set; }

        /// <summary>
        /// Initilize the view model.
        /// </summary>
        public OSInfoViewModel ()
        {            
        }

        public OSInfoViewModel(string osId,string osName)
        {
            this.OSInfo = new OSInfo();
            this.OSInfo.OSId = osId;
            this.OSInfo.OsName = osName;
            this.isSelected = false;            
        }

        public OSInfoViewModel(OSInfo osInfo)
        {
            // Keeps a reference to the caller's instance, so edits made through OSId or OsName
            // change that same object.
            this.OSInfo = osInfo;
            this.isSelected = false;
        }

        /// <summary>
        /// OS ID
        /// </summary>
        public string OSId
        {
            get { return OSInfo.OSId; }
            set { OSInfo.OSId = value; }
        }    

        /// <summary>
        /// OS Name
        /// </summary>
        public string OsName
        {
            get { return OSInfo.OsName; }
            set { OSInfo.OsName = value; }
        }    

        /// <summary>
        /// IsSelected
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set 
            { 
                this.isSelected = value;
                // The literal must match the property name for bindings to refresh.
                OnPropertyChanged("IsSelected");
            }
        } 
    }
}
