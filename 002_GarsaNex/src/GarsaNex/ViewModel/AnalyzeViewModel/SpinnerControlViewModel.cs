/*
 * Holds a 5-to-10 counter bound to increase and decrease buttons, and every change to it is
 * forwarded to MainWindowViewModel.SetMaxThreadCount.
 */
using GarsaNex.ViewModel.Common;
using GarsaNex.Common;
using System.Windows.Input;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class SpinnerControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts at the floor value. Because the field is set directly, this initial 5 is not sent
        /// to the main window.
        /// </summary>
        private int _numValue = 5;
        private MainWindowViewModel _mainWindowViewModel;
        private ICommand numIncreaseCommand;
        private ICommand numDecreaseCommand;

        public SpinnerControlViewModel(MainWindowViewModel objMainWindowViewModel)
        {
            _mainWindowViewModel = objMainWindowViewModel;
        }

        public ICommand NumIncreaseCommand
        {
            get
            {
                if (numIncreaseCommand == null)
                {
                    // The command is created on first access and then reused; it can always
                    // execute.
                    numIncreaseCommand = new RelayCommand(o => this.NumIncreaseClick(), o => this.CanNumIncrease());
                }

                return numIncreaseCommand;
            }
        }

        private bool CanNumIncrease()
        {
            return true;
        }

        /// <summary>
        /// The increase command raises the value, with a ceiling of 10.
        /// </summary>
        private void NumIncreaseClick()
        {
            // For example, at 10 an increase does nothing, and at 9 it raises the value to 10.
            if (NumValue < 10)
            {
                NumValue += 1;
            }
        }

        public ICommand NumDecreaseCommand
        {
            get
            {
                if (numDecreaseCommand == null)
                {
                    numDecreaseCommand = new RelayCommand(o => this.NumDecreaseClick(), o => this.CanNumDecrease());
                }
                return numDecreaseCommand;
            }
        }

        private bool CanNumDecrease()
        {
            return true;
        }

        /// <summary>
        /// The decrease command lowers the value, with a floor of 5.
        /// </summary>
        private void NumDecreaseClick()
        {
            // For example, at 5 a decrease does nothing, and at 6 it lowers the value to 5.
            if (NumValue > 5)
            {
                NumValue -= 1;
            }
        }

        /// <summary>
        /// The setter does not check the 5–10 range; only the two click handlers do. Any value
        /// assigned directly still goes to SetMaxThreadCount before change notification.
        /// </summary>
        public int NumValue
        {
            get
            {
                return _numValue;
            }
            set
            {
                _numValue = value;
                _mainWindowViewModel.SetMaxThreadCount(_numValue);
                OnPropertyChanged("NumValue");
            }
        }
    }
}
