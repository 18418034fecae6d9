/*
 * Two shapes of a history entry: HistoryDetails holds a raw record with a DateTime timestamp and a
 * rollback flag, while HistoryModel is a bindable form that splits the moment into separate Date
 * and Time strings and exposes IsRollbackEnabled. Every HistoryModel setter stores the value and
 * raises PropertyChanged with a fresh PropertyChangedEventArgs naming the property. Both classes
 * have no access modifier, so they are internal to this assembly.
 */
using System;
using System.ComponentModel;
using GarsaNex.Common;

namespace GarsaNex.Model
{
    /// <summary>
    /// Plain auto-properties with no notification; TimeStamp defaults to DateTime.MinValue and the
    /// strings to null until set.
    /// </summary>
    class HistoryDetails
    {
        public string TemplateName { get; set; }
        public string Description { get; set; }
        public string MachineName { get; set; }
        public DateTime TimeStamp { get; set; }
        public string OperationType { get; set; }
        public bool IsTemplateRollback { get; set; }
    }

    class HistoryModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Forwards the given event args to any attached handlers; with no handler it does nothing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #region Creating property
        /// <summary>
        /// Backing fields are public; writing one directly changes the value without raising
        /// PropertyChanged.
        /// </summary>
        public string _templateName = string.Empty;
        public string TemplateName
        {
            get
            {
                return _templateName;
            }
            set
            {
                _templateName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("TemplateName"));
            }
        }

        public string _description = string.Empty;
        public string Description
        {
            set
            {
                _description = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Description"));
            }
            get
            {
                return _description;
            }
        }

        public string _machineName = string.Empty;
        public string MachineName
        {
            set
            {
                _machineName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("MachineName"));
            }
            get
            {
                return _machineName;
            }
        }

        /// <summary>
        /// Date and Time are free text; nothing here parses them or checks them against each other.
        /// </summary>
        public string _date = string.Empty;
        public string Date
        {
            set
            {
                _date = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Date"));
            }
            get
            {
                return _date;
            }
        }

        public string _time = string.Empty;
        public string Time
        {
            set
            {
                _time = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Time"));
            }
            get
            {
                return _time;
            }
        }

        public string _type = string.Empty;
        public string Type
        {
            set
            {
                _type = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Type"));
            }
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Starts false, so rollback stays off until a caller enables it.
        /// </summary>
        public bool _isRollbackEnabled = false;
        public bool IsRollbackEnabled
        {
            set
            {
                _isRollbackEnabled = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsRollbackEnabled"));
            }
            get
            {
                return _isRollbackEnabled;
            }
        }
        #endregion
    }
}
