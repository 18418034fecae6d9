/*
 * Two data holders for analysis output. AnalysisJobModel keeps one job's target, template, timing
 * and outcome as strings, along with the raw result XmlDocument. AnalysisResultModel is a bindable
 * row for a single checked entity. Each of its property setters stores into a public backing field
 * and then raises PropertyChanged with that property's name, so a bound view refreshes. The
 * constructor fills the backing fields directly, so no change events fire while an instance is
 * being built.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace GarsaNex.Model.AnalyzeModel
{
    public class AnalysisJobModel 
    {
        /// <summary>
        /// Backing field for XMLAnalysisResult; the getter returns this field and the setter
        /// assigns the given XmlDocument to it.
        /// </summary>
        private XmlDocument XmlDoc;
        public AnalysisJobModel()
        {
        }
        public XmlDocument XMLAnalysisResult
        {
            get
            {
                return XmlDoc;
            }
            set
            {
                XmlDoc = value;
            }
        }
        public string Target { get; set; }
        public string Template { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Status { get; set; }
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDiscription { get; set; }

    }
    /// <summary>
    /// The public underscore fields are the same storage the properties read and write, so
    /// assigning a field directly changes the value without raising PropertyChanged.
    /// </summary>
    public  class AnalysisResultModel : INotifyPropertyChanged
    {
        public int _errorcode = 0;
        public  bool _status;
        public  string _entity = string.Empty;
        public  string _recommendedValue = string.Empty;
        public  string _mandatoryValue = string.Empty;
        public  string _mandatoryError = string.Empty;
        public  string _recommendedError = string.Empty;
        public  string _description = string.Empty;
        public  string _parententity = string.Empty;
        public  string _category = string.Empty;
        public  string _step = string.Empty;
        public  string _actualValue = string.Empty;
        public  string _errorstring = string.Empty;
        public  string _expectedValue = string.Empty;
        public bool _isCollected = true;
        public bool _isChildChecked = true;
        public bool _isParentChecked = true;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given arguments; when nothing is subscribed, the null
        /// check turns the call into a no-op. Every setter calls it, even when the new value equals
        /// the old one.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        public string Errorstring
        {
            get { return _errorstring; }
            set { _errorstring = value; OnPropertyChanged(new PropertyChangedEventArgs("Errorstring")); }
        }
        public bool IsCollected
        {
            get { return _isCollected; }
            set { _isCollected = value; OnPropertyChanged(new PropertyChangedEventArgs("IsCollected")); }
        }
        public int Errorcode
        {
            get { return _errorcode; }
            set { _errorcode = value; OnPropertyChanged(new PropertyChangedEventArgs("Errorcode")); }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged(new PropertyChangedEventArgs("Description")); }
        }
        public string Entity
        {
            get { return _entity; }
            set { _entity = value; OnPropertyChanged(new PropertyChangedEventArgs("Entity")); }
        }
        public string ParentEntity
        {
            get { return _parententity; }
            set { _parententity = value; OnPropertyChanged(new PropertyChangedEventArgs("ParentEntity")); }
        }
        public string Category
        {
            get { return _category; }
            set { _category = value; OnPropertyChanged(new PropertyChangedEventArgs("Category")); }
        }
        public string Step
        {
            get { return _step; }
            set { _step = value; OnPropertyChanged(new PropertyChangedEventArgs("Step")); }
        }
        /// <summary>
        /// CurrentState reads and writes _actualValue, and RecommendedState below uses
        /// _expectedValue, so the event names do not match the field names.
        /// </summary>
        public string CurrentState
        {
            get { return _actualValue; }
            set { _actualValue = value; OnPropertyChanged(new PropertyChangedEventArgs("CurrentState")); }
        }
        public string RecommendedState
        {
            get { return _expectedValue; }
            set { _expectedValue = value; OnPropertyChanged(new PropertyChangedEventArgs("RecommendedState")); }
        }
        /// <summary>
        /// Assigns fields rather than properties, so no PropertyChanged is raised. ParentEntity,
        /// Errorcode and IsCollected keep their initial values: an empty string, 0 and true.
        /// </summary>
        public AnalysisResultModel(string entity, string step, string category, string currentState, string recommendedState, string errorString, string des)
        {
            _entity = entity;
            _category = category;
            this._actualValue = currentState;
            this._expectedValue = recommendedState;
            this._errorstring = errorString;
            _description = des;
            _step = step;
        }
    }

}
