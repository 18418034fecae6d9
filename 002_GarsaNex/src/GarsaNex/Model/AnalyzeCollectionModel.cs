/*
 * Carries the data of one analysed entry for data binding: the entity and its parent, category,
 * step, use-case and OS details, current versus recommended state, error code and text, and status
 * and check flags. Each property setter stores the new value in its backing field and then calls
 * OnPropertyChanged with a property name, so a bound view re-reads that value. Setters do not
 * compare old and new values, so assigning the same value still raises a notification. Several
 * backing fields are public, and writing one of them directly changes the value without any
 * notification.
 */
using System.ComponentModel;

namespace GarsaNex.Model
{
    public class AnalyzeCollectionModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for EntityIndex; it starts at 0 until a caller assigns an index.
        /// </summary>
        private int _entityIndex = 0;
        #region Creating property
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none it does
        /// nothing. The string is the name a binding listens for, so it must match the bound
        /// property's name exactly for the view to refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Backed by _isChildChecked, which starts true, so a new instance reports the child as
        /// checked before anything is set.
        /// </summary>
        public bool ValueChildIsChecked
        {
            get { return _isChildChecked; }
            set
            {
                _isChildChecked = value;
                OnPropertyChanged("ValueChildIsChecked");
            }
        }
        /// <summary>
        /// Backed by _isParentChecked, which also starts true.
        /// </summary>
        public bool ValueParentIsChecked
        {
            get { return _isParentChecked; }
            set
            {
                _isParentChecked = value;
                OnPropertyChanged("ValueParentIsChecked");
            }
        }
        private int _errorcode = 0;
        private bool _status;
        private string _entity = string.Empty;
        private string _recommendedValue = string.Empty;
        public bool _isOptimized = false;
        private string _mandatoryValue = string.Empty;
        private string _mandatoryError = string.Empty;
        private string _recommendedError = string.Empty;
        private string _description = string.Empty;
        private string _parententity = string.Empty;
        private string _category = string.Empty;
        private string _step = string.Empty;
        /// <summary>
        /// CurrentState reads and writes this public field; setting the field directly skips the
        /// CurrentState notification.
        /// </summary>
        public string _actualValue = string.Empty;
        private string _errorstring = string.Empty;
        /// <summary>
        /// RecommendedState reads and writes this public field; a direct write skips its
        /// notification.
        /// </summary>
        public string _expectedValue = string.Empty;
        /// <summary>
        /// IsCollected starts true, while Status and IsShouldOptimize start false because their
        /// bool fields have no initialiser.
        /// </summary>
        private bool _isCollected = true;
        /// <summary>
        /// ValueChildIsChecked uses this public field, so a direct write here skips its
        /// notification.
        /// </summary>
        public bool _isChildChecked = true;
        private bool _isParentChecked = true;
        private bool isShouldOptimize;
        string _useCaseCategory = string.Empty;
        string _useCaseLevel = string.Empty;
        string _osReleaseId = string.Empty;
        string _osEdition = string.Empty;
        string meetCondition = string.Empty;

        public string Errorstring
        {
            get { return _errorstring; }
            set
            {
                _errorstring = value;
                OnPropertyChanged("Errorstring");
            }
        }
        public bool IsCollected
        {
            get { return _isCollected; }
            set
            {
                _isCollected = value;
                OnPropertyChanged("IsCollected");
            }
        }
        public int Errorcode
        {
            get { return _errorcode; }
            set
            {
                _errorcode = value;
                OnPropertyChanged("Errorcode");
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        public string useCaseCategory
        {
            get { return _useCaseCategory; }
            set
            {
                _useCaseCategory = value;
                OnPropertyChanged("UseCaseCategory");
            }
        }
        public string UseCaseLevel
        {
            get { return _useCaseLevel; }
            set
            {
                _useCaseLevel = value;
                OnPropertyChanged("UseCaseLevel");
            }
        }
        public string OsReleaseId
        {
            get { return _osReleaseId; }
            set
            {
                _osReleaseId = value;
                OnPropertyChanged("OsReleaseId");
            }
        }
        public string OsEdition
        {
            get { return _osEdition; }
            set
            {
                _osEdition = value;
                OnPropertyChanged("OsEdition");
            }
        }
        public string Entity
        {
            get { return _entity; }
            set
            {
                _entity = value;
                OnPropertyChanged("Entity");
            }
        }
        /// <summary>
        /// No range check is made, so a negative index is stored and announced as given.
        /// </summary>
        public int EntityIndex
        {
            get { return _entityIndex; }
            set
            {
                _entityIndex = value;
                OnPropertyChanged("EntityIndex");
            }
        }
        public string ParentEntity
        {
            get { return _parententity; }
            set
            {
                _parententity = value;
                OnPropertyChanged("ParentEntity");
            }
        }
        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                OnPropertyChanged("Category");
            }
        }
        public string Step
        {
            get { return _step; }
            set
            {
                _step = value;
                OnPropertyChanged("Step");
            }
        }
        /// <summary>
        /// The value lives in _actualValue, not in a field named after the property.
        /// </summary>
        public string CurrentState
        {
            get { return _actualValue; }
            set
            {
                _actualValue = value;
                OnPropertyChanged("CurrentState");
            }
        }
        /// <summary>
        /// The value lives in _expectedValue.
        /// </summary>
        public string RecommendedState
        {
            get { return _expectedValue; }
            set
            {
                _expectedValue = value;
                OnPropertyChanged("RecommendedState");
            }
        }
        public bool Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }
        public bool IsShouldOptimize
        {
            get
            {
                return isShouldOptimize;
            }
            set
            {
                isShouldOptimize = value;
                OnPropertyChanged("IsShouldOptimize");
            }
        }

        public string MeetCondition
        {
            get
            {
                return meetCondition;
            }
            set
            {
                meetCondition = value;
                OnPropertyChanged("MeetCondition");
            }
        }

        #endregion
    }
}
