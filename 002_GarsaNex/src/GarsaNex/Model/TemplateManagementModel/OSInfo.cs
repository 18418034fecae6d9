/*
 * Describes an operating system by id and name with a bindable selection flag; the nested comparer
 * treats entries as the same when their ids match.
 */
using System.Collections.Generic;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.Model.TemplateManagementModel
{
    public class OSInfo : GarsaNex.ViewModel.Common.ViewModelBase
    {
        public OSInfo(string osId, string osName)
        {
            _osID = osId;
            _osName = osName;
        }
        public OSInfo()
        {
        }

        #region Fields

        private string _osID;
        private string _osName;
        private bool isSelected;

        #endregion

        #region Properties
               

        public string OSId
        {
            get { return _osID; }
            set { _osID = value; }
        }

        public string OsName
        {
            get { return _osName; }
            set { _osName = value; }
        }

        /// <summary>
        /// Only this property raises PropertyChanged, so changing OSId or OsName after binding
        /// sends no notification.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        public class EqualityComparer : IEqualityComparer<OSInfo>
        {
            public bool Equals(OSInfo lhs, OSInfo rhs)
            {
                // Ordinal comparison of ids alone, so name and selection are ignored and two null
                // ids count as equal.
                return string.Equals(lhs._osID, rhs._osID);
            }

            public int GetHashCode(OSInfo host)
            {
                // Depends only on the id, which keeps it consistent with Equals; a null id hashes
                // to 0, and unchecked lets the multiplication wrap instead of throwing.
                unchecked { return (host._osID != null ? host._osID.GetHashCode() : 0) * 397; }
            }
        }
    }
}
