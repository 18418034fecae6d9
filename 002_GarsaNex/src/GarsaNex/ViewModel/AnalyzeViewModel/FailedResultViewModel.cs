/*
 * Bindable holder for one failed result's error code and error text, where each setter raises a
 * property change so bound views refresh.
 */
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class FailedResultViewModel : ViewModelBase
    {

        private string _errorCode;
        public string ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
                OnPropertyChanged("ErrorCode");
            }
        }

        private string _errorString;
        public string ErrorString
        {
            get
            {
                return _errorString;
            }
            set
            {
                _errorString = value;
                OnPropertyChanged("ErrorString");
            }
        }

        /// <summary>
        /// Both properties go through their setters, so change notifications fire even during
        /// construction.
        /// </summary>
        public FailedResultViewModel(string errorCode, string errorString)
        {
            ErrorString = errorString;
            ErrorCode = errorCode;
        }
    }
}
