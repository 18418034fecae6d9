/*
 * View model for a dialog that reads and toggles the power state of one virtual machine through
 * the server named by VCenterServer. CheckStateCommand validates the user name, builds a BelraLor
 * from the server, user name and password, asks it for the machine's power state, and records the
 * opposite state as the target. ConnectCommand then passes that target to DoPowerOps and raises
 * ClosingRequest on success. IsCheckedState gates both commands: checking is allowed only before a
 * successful check, connecting only after one.
 */
using System;
using System.Windows.Input;
using GarsaNex.DataAccess;
using GarsaNex.ViewModel.Common;
using System.Windows;
using ICSharpCode.AvalonEdit;


namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class VCenterCredentialsViewModel : ViewModelBase
    {

        #region Private Members

        /// <summary>
        /// Set by each state check; the connect handler builds its own instance instead of reusing
        /// this one.
        /// </summary>
        BelraLor _objBelraLor = null;


        #endregion

        #region Public properties

        /// <summary>
        /// Target handed to DoPowerOps: "poweredOff" after a check reports "poweredOn", otherwise
        /// "poweredOn". It stays empty until a check succeeds.
        /// </summary>
        string _StateToConnect = string.Empty;
        /// <summary>
        /// Assigning these fields directly raises no PropertyChanged; only the property setters
        /// notify bindings.
        /// </summary>
        public string _vmState = string.Empty;
        public string _powerState = string.Empty;
        public string _machineName = string.Empty;
        public string _userName = string.Empty;
        public string _password = string.Empty;
        public string _vcenterServer = string.Empty;
        /// <summary>
        /// Set when a check returns a nonempty state and cleared when a power operation throws;
        /// both command predicates read it.
        /// </summary>
        bool IsCheckedState = false;

        /// <summary>
        /// Holds the action offered next, e.g. "Off" for a running machine, not the current state;
        /// PowerState holds the state that was reported.
        /// </summary>
        public string VMState
        {
            get
            {
                return _vmState;
            }
            set
            {
                _vmState = value;
                OnPropertyChanged("VMState");
            }
        }

        public string PowerState
        {
            get
            {
                return _powerState;
            }
            set
            {
                _powerState = value;
                OnPropertyChanged("PowerState");
            }
        }

        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                _machineName = value;
                OnPropertyChanged("MachineName");
            }
        }


        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }



        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }


        public string VCenterServer
        {
            get
            {
                return _vcenterServer;
            }
            set
            {
                _vcenterServer = value;
                OnPropertyChanged("VCenterServer");
            }
        }

        private bool _isTextBoxUserNameFocused;
        public bool IsTextBoxUserNameFocused
        {
            get
            {
                return _isTextBoxUserNameFocused;
            }

            set
            {
                _isTextBoxUserNameFocused = value;
                OnPropertyChanged("IsTextBoxUserNameFocused");
            }
        }

        private bool _isTextBoxStateEnabled;
        public bool IsTextBoxStateEnabled
        {
            get
            {
                return _isTextBoxStateEnabled;
            }

            set
            {
                _isTextBoxStateEnabled = value;
                OnPropertyChanged("IsTextBoxStateEnabled");
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Fields are set directly while PowerState goes through its setter; the labels start as
        /// "Unknown" and "On/Off?" until a check runs.
        /// </summary>
        public VCenterCredentialsViewModel(string machineName, string vcenterServer)
        {
            _machineName = machineName;
            _vcenterServer = vcenterServer;

            _isTextBoxUserNameFocused = true;
            _isTextBoxStateEnabled = true;


            PowerState = "Unknown";

            _vmState = "On/Off?";

        }

        #endregion

        #region Connect Command
        ICommand connectCommand;
        public ICommand ConnectCommand
        {
            get
            {
                // Created once and cached, so each read returns the same command.
                if (connectCommand == null)
                    connectCommand = new RelayCommand((o) => OnConnectClick(), (o) => CanConnect());

                return connectCommand;
            }
        }

        /// <summary>
        /// True only after a successful state check.
        /// </summary>
        bool CanConnect()
        {
            if (IsCheckedState)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Check State Command

        ICommand checkStateCommand;
        public ICommand CheckStateCommand
        {
            get
            {
                if (checkStateCommand == null)
                    checkStateCommand = new RelayCommand((o) => OnCheckStateClick(), (o) => CanCheckState());

                return checkStateCommand;
            }
        }

        /// <summary>
        /// Disables the state text box and clears the user-name focus before the remote call; every
        /// failure path enables the box again. The wait cursor is restored in finally whatever the
        /// outcome.
        /// </summary>
        void OnCheckStateClick()
        {

            IsTextBoxUserNameFocused = false;
            OnPropertyChanged("IsTextBoxUserNameFocused");

            IsTextBoxStateEnabled = false;
            OnPropertyChanged("IsTextBoxStateEnabled");

            if (ValidateToConnect())
            {
                try
                {
                    // Put the wait cursor into effect
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    System.Windows.Input.Mouse.Synchronize();

                    // Replaces any instance left from an earlier check.
                    _objBelraLor = new BelraLor(VCenterServer, UserName, Password);



                    string poweredOnState = _objBelraLor.GetPowerState(MachineName);
                    // An empty answer means the state was not found; IsCheckedState stays false so
                    // the check can be retried. A null answer throws here and is reported by the
                    // handler below.
                    if (poweredOnState.Equals(string.Empty))
                    {
                        MessageBox.Show("Virtual Machine state could not be found."
                            , "Power Operations"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Error);

                        IsTextBoxStateEnabled = true;
                        OnPropertyChanged("IsTextBoxStateEnabled");
                        _vmState = "On/Off?";
                    }
                    else if (poweredOnState.Equals("poweredOn"))
                    {
                        // A running machine offers Off and targets poweredOff.
                        PowerState = poweredOnState;

                        VMState = "Off";
                        _StateToConnect = "poweredOff";

                        IsCheckedState = true;
                    }
                    else
                    {
                        // Any other nonempty state is treated as off, so the dialog offers On and
                        // targets poweredOn.
                        PowerState = poweredOnState;

                        VMState = "On";
                        _StateToConnect = "poweredOn";

                        IsCheckedState = true;
                    }


                }

                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message
                        , "Power Operations"
                        , MessageBoxButton.OK
                        , MessageBoxImage.Error);

                    IsTextBoxStateEnabled = true;
                    OnPropertyChanged("IsTextBoxStateEnabled");
                    _vmState = "On/Off?";
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            else
            {

                IsTextBoxUserNameFocused = true;
                OnPropertyChanged("IsTextBoxUserNameFocused");

                IsTextBoxStateEnabled = true;
                OnPropertyChanged("IsTextBoxStateEnabled");
            }

        }

        /// <summary>
        /// Inverse of CanConnect.
        /// </summary>
        bool CanCheckState()
        {

            if (IsCheckedState)
            {
                return false;
            }
            else
            {
                return true;
            }
        }



        #endregion

        #region Closing Request

        public event System.EventHandler ClosingRequest;

        protected void OnClosingRequest()
        {
            // Skips the call when nothing is subscribed.
            if (ClosingRequest != null)
            {
                ClosingRequest(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Validates again, runs DoPowerOps with the target from the last check, and picks the
        /// success text from VMState, so "On" reports a power-on. On an exception the message is
        /// shown and IsCheckedState is cleared, so the state must be checked again before another
        /// connect.
        /// </summary>
        void OnConnectClick()
        {
            try
            {
                if (ValidateToConnect())
                {

                    BelraLor objBelraLor = new BelraLor(VCenterServer, UserName, Password);
                    objBelraLor.DoPowerOps(MachineName, _StateToConnect);


                    if (VMState.Equals("On"))
                    {
                        MessageBox.Show("Power On for [" + MachineName + "] executed successfully."
                  , "Power Operations"
                  , MessageBoxButton.OK
                  , MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Power Off for [" + MachineName + "] executed successfully."
                    , "Power Operations"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Information);
                    }

                    //Raise an event to close the Window.
                    OnClosingRequest();
                }
                else
                {
                    IsTextBoxUserNameFocused = true;
                    OnPropertyChanged("IsTextBoxUserNameFocused");

                    IsTextBoxStateEnabled = true;
                    OnPropertyChanged("IsTextBoxStateEnabled");

                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message
                    , "Power Operations Error"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error);

                IsTextBoxUserNameFocused = true;
                OnPropertyChanged("IsTextBoxUserNameFocused");

                IsCheckedState = false;

                IsTextBoxStateEnabled = true;
                OnPropertyChanged("IsTextBoxStateEnabled");
            }
        }


        /// <summary>
        /// Only the user name is checked; an empty password or server passes.
        /// </summary>
        private bool ValidateToConnect()
        {
            if (UserName.Equals(string.Empty))
            {
                MessageBox.Show("Please enter the User Name."
                    , "Error"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error);


                return false;
            }
            return true;
        }

        #endregion
    }

}
