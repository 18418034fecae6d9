/*
 * Carries one optimisation result row for data binding: entity, parent entity, category, step,
 * description, current and recommended state, result text, error code and text for collection and
 * for optimisation, plus collected and status flags. Each setter stores the value and raises
 * PropertyChanged with a new PropertyChangedEventArgs naming the property, whether or not the
 * value changed. All backing fields are public, so assigning a field directly bypasses
 * notification.
 */
using System.ComponentModel;
using GarsaNex.Common;

namespace GarsaNex.Model
{
    public class OptimizeModel : INotifyPropertyChanged
    {
        #region Creating property
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passes the args to any attached handlers; with none attached it does nothing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        /// <summary>
        /// Backed by _isCollected, declared further down and initialised to true, so a new row
        /// reports itself as collected.
        /// </summary>
        public bool IsCollected
        {
            get { return _isCollected; }
            set
            {
                _isCollected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsCollected"));
            }
        }
        public string _entity = string.Empty;
        public string Entity
        {
            get { return _entity; }
            set
            {
                _entity = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Entity"));
            }
        }

        /// <summary>
        /// Result starts as an empty string, like the other string fields, and becomes null only if
        /// a caller assigns null.
        /// </summary>
        public string _result = string.Empty;
        public string Result
        {
            set
            {
                _result = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Result"));
            }
            get
            {
                return _result;
            }
        }

        public string _recommendedValue = string.Empty;
        public string _mandatoryValue = string.Empty;
        public string _mandatoryError = string.Empty;
        public string _recommendedError = string.Empty;
        public string _description = string.Empty;
        public string _parententity = string.Empty;
        public string _category = string.Empty;
        public string _step = string.Empty;
        public string _currentState = string.Empty;
        public string _errorstring = string.Empty;
        public string _opterrorstring = string.Empty;
        /// <summary>
        /// The optimisation error code is kept as a string, unlike Errorcode, which is an int
        /// starting at 0.
        /// </summary>
        public string _opterrorcode = string.Empty; 
        public string _recommendedState = string.Empty;
        public bool _isCollected = true;
        public string Errorstring
        {
            get { return _errorstring; }
            set
            {
                _errorstring = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Errorstring"));
            }
        }
        public string Opterrorcode
        {
            get { return _opterrorcode; }
            set
            {
                _opterrorcode = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Opterrorcode"));
            }
        }
        public string Opterrorstring
        {
            get { return _opterrorstring; }
            set
            {
                _opterrorstring = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Opterrorstring"));
            }
        }

        public int _errorcode = 0;
        public int Errorcode
        {
            get { return _errorcode; }
            set
            {
                _errorcode = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Errorcode"));
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Description"));
            }
        }
        public string ParentEntity
        {
            get { return _parententity; }
            set
            {
                _parententity = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ParentEntity"));
            }
        }
        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Category"));
            }
        }
        public string Step
        {
            get { return _step; }
            set
            {
                _step = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Step"));
            }
        }
        /// <summary>
        /// CurrentState and RecommendedState only hold text; nothing here compares them or derives
        /// Status from them.
        /// </summary>
        public string CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentState"));
            }
        }
        public string RecommendedState
        {
            get { return _recommendedState; }
            set
            {
                _recommendedState = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RecommendedState"));
            }
        }
        /// <summary>
        /// Status starts false until a caller sets it.
        /// </summary>
        public bool _status = false;
        public bool Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            }
        }
        #endregion
    }
}
