/*
 * Runs the login dialog. It holds the host, user, domain and password fields and the visibility
 * and enabled flags the view binds to, and it performs each connection on a BackgroundWorker.
 * Login takes one of two paths: fields typed by hand and checked by ValidateUser, or a saved
 * profile picked from the list that ShowListGroup fills from ProfileManager. InitiateLogin locks
 * the inputs, starts the storyboard it is given and launches threadConnection. Its DoWork calls
 * BraneZa.Instance.GetInventory and saves the last host, user and domain. The completion handler
 * then either sets the window's DialogResult to true or shows the error and unlocks the inputs.
 * OnCloseClick cancels any running worker and raises ClosingRequest.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.ViewModel.Common;
using GarsaNex.View.AnalyzeView;
using System.ComponentModel;
using System.Windows.Input;
using GarsaNex.Common;
using GarsaNex.Properties;


namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised only by OnClosingRequest, as the last step of OnCloseClick.
        /// </summary>
        public event EventHandler ClosingRequest;
        /// <summary>
        /// Each worker is null while idle and is created anew for each run. threadConnection goes
        /// back to null at the end of its completion handler or in OnCloseClick. threadRetrieveInfo
        /// goes back to null only in OnCloseClick.
        /// </summary>
        BackgroundWorker threadConnection, threadRetrieveInfo;
        LoginView _window;
        /// <summary>
        /// Set to true by the login worker on success. The completion handler reads it to choose
        /// between closing the dialog and reporting an error.
        /// </summary>
        bool _isLogin;
        /// <summary>
        /// Cleared at the start of each login run and passed by ref to GetInventory, which may fill
        /// it. If it is still empty after a failure, the completion handler uses "Login Failed."
        /// instead.
        /// </summary>
        string errorResult = string.Empty;
        /// <summary>
        /// Holds the login command's parameter, which InitiateLogin casts to the progress
        /// Storyboard. RetrieveDomainInfo overwrites it with a plain object and starts no
        /// animation.
        /// </summary>
        object objAnimation = new object();
        /// <summary>
        /// Created the first time the profile list is opened. It supplies the profile names and the
        /// credentials of a loaded profile. While it is still null, a cache-mode login does nothing
        /// in DoWork.
        /// </summary>
        private ProfileManager _profileManager;

        /// <summary>
        /// Hides the list and status panels and wires both buttons. It pre-fills the fields from
        /// the settings saved by the last login attempt, chooses which box gets focus first,
        /// centres the window and shortens it.
        /// </summary>
        public LoginViewModel(int winHeight, LoginView window)
        {
            ListState = System.Windows.Visibility.Collapsed;
            StackConnectFailed = Visibility.Collapsed;
            StackConnect = Visibility.Collapsed;


            ButtonCachCommand = new RelayCommand(o => ShowListGroup(o));
            ButtonLoginCommand = new RelayCommand(o => InitiateLogin(o));
            UserName = Settings.Default.last_login_user;
            IPAddress = Settings.Default.last_login_host;
            DomainName = Settings.Default.last_login_domain;
            
            // If a host was remembered, focus goes to the password box. If the host is empty,
            // focus starts at the host box.
            if(IPAddress.Length > 0)
            {
                IsTextBoxPasswordFocused = true;
            }else
            {
                IsTextBoxIPFocused = true;
            }

            _window = window;
            _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The window starts 210 units shorter than its designed height. ShowListGroup adds 200
            // when the list opens and removes 200 when it closes, so those two steps must stay
            // paired. For example, a 300-unit design opens at 90, grows to 290 and returns to 90.
            _window.Height = _window.Height - 210;

            _isTextBoxStateEnabled = true;
            EnableLoginButton = true;
            EnableCacheButton = true;

            _isLoadFromCache = false;
        }




        #region Properties

        /// <summary>
        /// True while the profile list is open. It sends InitiateLogin down the saved-profile path,
        /// which skips ValidateUser. It also keeps the text boxes disabled after a failed login.
        /// </summary>
        private bool _isLoadFromCache { get; set; }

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

        private bool _enableLoginButton = true;
        public bool EnableLoginButton
        {
            get
            {
                return _enableLoginButton;
            }
            set
            {
                _enableLoginButton = value;
                OnPropertyChanged("EnableLoginButton");
            }
        }

        private bool _enableCacheButton = true;
        public bool EnableCacheButton
        {
            get
            {
                return _enableCacheButton;
            }
            set
            {
                _enableCacheButton = value;
                OnPropertyChanged("EnableCacheButton");
            }
        }

        /// <summary>
        /// Starts as true so the host box is focused by default. The constructor then calls the
        /// setter again to choose the actual first box.
        /// </summary>
        private bool _isTextBoxIPFocused = true;
        public bool IsTextBoxIPFocused
        {
            get
            {
                return _isTextBoxIPFocused;
            }
            set
            {
                // When the new value equals the current one, the field is first switched to false
                // and announced, then set and announced again. Bindings therefore see a real
                // change each time, so a change-only handler such as FocusExtension's focuses the
                // box again even when it was already true.
                if (_isTextBoxIPFocused == value)
                {
                    _isTextBoxIPFocused = false;
                    OnPropertyChanged("IsTextBoxIPFocused");
                }
                _isTextBoxIPFocused = value;
                OnPropertyChanged("IsTextBoxIPFocused");
            }
        }

        private bool _isTextBoxDomainFocused;
        public bool IsTextBoxDomainFocused
        {
            get
            {
                return _isTextBoxDomainFocused;
            }
            set
            {
                // Same false-then-value pulse as IsTextBoxIPFocused, so repeated requests still
                // refocus the domain box.
                if (_isTextBoxDomainFocused == value)
                {
                    _isTextBoxDomainFocused = false;
                    OnPropertyChanged("IsTextBoxDomainFocused");
                }
                _isTextBoxDomainFocused = value;
                OnPropertyChanged("IsTextBoxDomainFocused");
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
                // Same false-then-value pulse, used by ValidateUser and by the end of the domain
                // lookup to return focus to the user name box.
                if (_isTextBoxUserNameFocused == value)
                {
                    _isTextBoxUserNameFocused = false;
                    OnPropertyChanged("IsTextBoxUserNameFocused");
                }
                _isTextBoxUserNameFocused = value;
                OnPropertyChanged("IsTextBoxUserNameFocused");
            }
        }

        private bool _isTextBoxPasswordFocused;
        public bool IsTextBoxPasswordFocused
        {
            get
            {
                return _isTextBoxPasswordFocused;
            }
            set
            {
                // Same false-then-value pulse, used by the constructor when a host is already
                // known.
                if (_isTextBoxPasswordFocused == value)
                {
                    _isTextBoxPasswordFocused = false;
                    OnPropertyChanged("IsTextBoxPasswordFocused");
                }
                _isTextBoxPasswordFocused = value;
                OnPropertyChanged("IsTextBoxPasswordFocused");
            }
        }

        private string _ipAddress;
        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                OnPropertyChanged("IPAddress");
            }
        }

        private string _userName;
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

        private string _domainName;
        public string DomainName
        {
            get
            {
                return _domainName;
            }
            set
            {
                _domainName = value;
                OnPropertyChanged("DomainName");
            }
        }
        /// <summary>
        /// Starts empty. After a successful manual login it holds the encrypted form of the typed
        /// password. After a profile loads, it holds the profile's Password value.
        /// </summary>
        private string _password = string.Empty;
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

        /// <summary>
        /// Set to 410 by ShowListGroup when the profile list opens.
        /// </summary>
        private int _height;
        public int WinHeight
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                OnPropertyChanged("WinHeight");
            }
        }

        private Visibility _listState;
        public Visibility ListState
        {
            get
            {
                return _listState;
            }
            set
            {
                _listState = value;
                OnPropertyChanged("ListState");
            }
        }

        /// <summary>
        /// Replaced with a new group each time rather than modified, so that setting the property
        /// raises the change notification.
        /// </summary>
        private TransformGroup _cacheTransform;
        public TransformGroup CacheTransform
        {
            get
            {
                return _cacheTransform;
            }
            set
            {
                _cacheTransform = value;
                OnPropertyChanged("CacheTransform");
            }
        }

        private Visibility _stackConnect;
        public Visibility StackConnect
        {
            get
            {
                return _stackConnect;
            }
            set
            {
                _stackConnect = value;
                OnPropertyChanged("StackConnect");
            }
        }

        private Visibility _stackConnectFailed;
        public Visibility StackConnectFailed
        {
            get
            {
                return _stackConnectFailed;
            }
            set
            {
                _stackConnectFailed = value;
                OnPropertyChanged("StackConnectFailed");
            }
        }


        /// <summary>
        /// The Storyboard passed as the login command parameter. It is started in InitiateLogin and
        /// stopped on success, on a manual-entry failure inside DoWork, and after the failure
        /// message is acknowledged.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard _connectionProgress;

        public System.Windows.Media.Animation.Storyboard ConnectionProgress
        {
            get
            {
                return _connectionProgress;
            }
            set
            {
                _connectionProgress = value;
                OnPropertyChanged("ConnectionProgress");
            }
        }

        private string _connectionStatus;

        public string ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            set
            {
                _connectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }
        }

        /// <summary>
        /// The same collection instance is kept for the lifetime of the view model. It is cleared
        /// and refilled each time the list opens.
        /// </summary>
        ObservableCollection<ProfileEntryModel> _profileCollection = new ObservableCollection<ProfileEntryModel>();
        public ObservableCollection<ProfileEntryModel> ProfileCollection
        {
            get
            {
                return _profileCollection;
            }
        }

        /// <summary>
        /// A plain auto-property that raises no notification. ShowListGroup raises it by hand after
        /// choosing the first entry. The cache-mode login reads its ServerName and UserName.
        /// </summary>
        public ProfileEntryModel SelectedProfile
        { 
            get; 
            set; 
        }

        #endregion

        #region Commands

        private ICommand _closeCommand;

        /// <summary>
        /// Created on first access and always executable.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(p => this.OnCloseClick(), p => this.CanExecuteClose());

                return _closeCommand;
            }
        }

        private bool CanExecuteClose()
        {
            return true;
        }

        protected void OnClosingRequest()
        {
            if (ClosingRequest != null)
                ClosingRequest(this, EventArgs.Empty);
        }

        /// <summary>
        /// CancelAsync throws when WorkerSupportsCancellation is false, so that flag is set first.
        /// CancelAsync only requests a stop; it does not interrupt code already running in DoWork.
        /// Because the field is nulled here, a later threadConnection completion finds it null and
        /// skips all of its handling.
        /// </summary>
        public void OnCloseClick()
        {
            if (threadConnection != null)
            {
                threadConnection.WorkerSupportsCancellation = true;
                threadConnection.CancelAsync();
                threadConnection.Dispose();
                threadConnection = null;
            }

            if (threadRetrieveInfo != null)
            {
                threadRetrieveInfo.WorkerSupportsCancellation = true;
                threadRetrieveInfo.CancelAsync();
                threadRetrieveInfo.Dispose();
                threadRetrieveInfo = null;
            }

            GC.Collect();

            OnClosingRequest();
        }

        private ICommand m_ButtonCommand;
        /// <summary>
        /// Assigned to ShowListGroup in the constructor.
        /// </summary>
        public ICommand ButtonCachCommand
        {
            get
            {
                return m_ButtonCommand;
            }
            set
            {
                m_ButtonCommand = value;
            }
        }

        private ICommand _ButtonLoginCommand;
        public ICommand ButtonLoginCommand
        {
            get
            {
                return _ButtonLoginCommand;
            }
            set
            {
                _ButtonLoginCommand = value;
            }
        }


        #endregion

        #region methods

        /// <summary>
        /// Toggles between manual entry and the saved-profile list, depending on whether the list
        /// is currently collapsed.
        /// </summary>
        public void ShowListGroup(object obj)
        {
            if (ListState == Visibility.Collapsed)
            {
                ListState = Visibility.Visible;
                WinHeight = 410;

                // TransformGroup applies its children in order, so the 180° rotation happens first
                // and the translation then shifts the rotated element.
                RotateTransform itemRotate = new RotateTransform();
                itemRotate.Angle = 180;

                TranslateTransform itemTrans = new TranslateTransform();
                itemTrans.X = 14;
                itemTrans.Y = 16;

                CacheTransform = new TransformGroup();
                CacheTransform.Children.Add(itemRotate);
                CacheTransform.Children.Add(itemTrans);

                _window.Height = _window.Height + 200;

                if (_profileManager == null)
                {
                    _profileManager = new ProfileManager();
                }

                // A null or empty result leaves no profile to log in with, so the login button is
                // disabled. Otherwise the first profile is preselected.
                string[] profileCollection = _profileManager.GetProfileCollection();

                _profileCollection.Clear();
                if (profileCollection != null)
                {
                    foreach (string profile in profileCollection)
                    {
                        ProfileEntryModel instance = new ProfileEntryModel(profile);
                        _profileCollection.Add(instance);
                    }

                    if (_profileCollection.Count <= 0)
                    {
                        EnableLoginButton = false;
                    }
                    else
                    {
                        SelectedProfile = _profileCollection[0];
                        OnPropertyChanged("SelectedProfile");
                    }
                }
                else
                {
                    EnableLoginButton = false;
                }

                // The typed fields are disabled while the list is open, because login then uses
                // SelectedProfile instead of them.
                IsTextBoxStateEnabled = false;
                _isLoadFromCache = true;
            }
            else
            {
                // Closing the list undoes the opening step. It restores the unrotated transform,
                // removes the added 200 units, unlocks the text boxes and focuses the host box. It
                // also re-enables login, which an empty profile list may have disabled.
                ListState = Visibility.Collapsed;

                RotateTransform itemRotate = new RotateTransform();
                itemRotate.Angle = 0;

                TranslateTransform itemTrans = new TranslateTransform();
                itemTrans.X = -2;
                itemTrans.Y = 0;

                CacheTransform = new TransformGroup();
                CacheTransform.Children.Add(itemRotate);
                CacheTransform.Children.Add(itemTrans);

                _window.Height = _window.Height - 200;

                IsTextBoxStateEnabled = true;
                IsTextBoxIPFocused = true;

                _isLoadFromCache = false;

                EnableLoginButton = true;
            }
        }


        /// <summary>
        /// Checks host, user and domain in that order. At the first empty field it shows a message,
        /// focuses that box and returns false. The password is not checked.
        /// </summary>
        private Boolean ValidateUser()
        {
            if (IPAddress.Equals(""))
            {
                MessageBox.Show("Please enter IP Address", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                IsTextBoxIPFocused = true;
                return false;
            }

            if (UserName.Equals(""))
            {
                MessageBox.Show("Please enter User Name", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                IsTextBoxUserNameFocused = true;
                return false;
            }

            if (DomainName.Equals(""))
            {
                MessageBox.Show("Please enter Domain Name", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                IsTextBoxDomainFocused = true;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Looks up the domain for the entered host on threadRetrieveInfo. It shows the status
        /// panel and locks all inputs until the completion handler releases them.
        /// </summary>
        public void RetrieveDomainInfo()
        {
            ConnectionStatus = "Retrieving domain info from host...";

            objAnimation = new object();

            StackConnectFailed = Visibility.Collapsed;
            StackConnect = Visibility.Visible;

            IsTextBoxStateEnabled = false;
            EnableCacheButton = false;
            EnableLoginButton = false;


            threadRetrieveInfo = new BackgroundWorker();
            threadRetrieveInfo.WorkerReportsProgress = true;
            threadRetrieveInfo.WorkerSupportsCancellation = true;
            threadRetrieveInfo.DoWork += new DoWorkEventHandler(threadRetrieveInfo_DoWork);
            threadRetrieveInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(threadRetrieveInfo_OnComplete);
            threadRetrieveInfo.RunWorkerAsync(this);
        }

        /// <summary>
        /// Builds a ViewBrokerHelper for the current IPAddress. If connect succeeds, DomainName
        /// takes its DomainFullName and the status text is cleared. Otherwise a failure message is
        /// shown and left in the status text.
        /// </summary>
        private void threadRetrieveInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            ViewBrokerHelper vbh = new ViewBrokerHelper(IPAddress);

            if (vbh.connect())
            {
                DomainName = vbh.DomainFullName;
                ConnectionStatus = "";
            }
            else
            {
                MessageBox.Show("Fail retrieving domain info from host.");
                ConnectionStatus = "Fail retrieving domain info.";
            }
        }

        /// <summary>
        /// Runs whether the lookup succeeded or not. It hides the panel, unlocks the inputs and
        /// moves focus to the user name box.
        /// </summary>
        private void threadRetrieveInfo_OnComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            StackConnect = Visibility.Collapsed;
            IsTextBoxStateEnabled = true;
            IsTextBoxUserNameFocused = true;
            EnableCacheButton = true;
            EnableLoginButton = true;
        }

        /// <summary>
        /// obj must be a Storyboard, because it is cast at the ConnectionProgress step and any
        /// other type throws. In cache mode ValidateUser is skipped through short-circuiting. In
        /// manual mode a failed check re-enables the controls and starts no worker.
        /// </summary>
        public void InitiateLogin(object obj)
        {
            // Focus moves to the host box first. ValidateUser may then move it to the first empty
            // field.
            IsTextBoxIPFocused = true;
            objAnimation = obj;
            ConnectionStatus = "Connecting...";
            if (_isLoadFromCache || ValidateUser())
            {
                StackConnectFailed = Visibility.Collapsed;
                StackConnect = Visibility.Visible;
                ConnectionProgress = (System.Windows.Media.Animation.Storyboard)objAnimation;
                ConnectionProgress.Begin();

                IsTextBoxStateEnabled = false;
                EnableCacheButton = false;
                EnableLoginButton = false;

                // A new worker is built for every attempt. Its completion handler disposes it and
                // sets the field back to null.
                threadConnection = new BackgroundWorker();
                threadConnection.WorkerReportsProgress = true;
                threadConnection.WorkerSupportsCancellation = true;
                threadConnection.DoWork += new DoWorkEventHandler(threadConnection_DoWork);
                threadConnection.ProgressChanged += new ProgressChangedEventHandler(threadConnection_ProgressChanged);
                threadConnection.RunWorkerCompleted += new RunWorkerCompletedEventHandler(threadConnection_RunWorkerCompleted);
                threadConnection.RunWorkerAsync(this);
            }
            else
            {
                IsTextBoxStateEnabled = true;
                EnableCacheButton = true;
                EnableLoginButton = true;
            }
        }

        /// <summary>
        /// Performs the login off the UI thread. errorResult is reset first, so a message from an
        /// earlier attempt cannot be shown again.
        /// </summary>
        private void threadConnection_DoWork(object sender, DoWorkEventArgs e)
        {
            errorResult = string.Empty;

            if (_isLoadFromCache)
            {
                if (_profileManager != null)
                {
                    // When the saved profile loads, its server, user, password and domain are
                    // copied into the backing fields, and a notification is raised for each one.
                    // The profile's Password is passed to GetInventory unchanged, and the worker
                    // and profile manager are passed by ref.
                    if (_profileManager.LoadProfile(SelectedProfile.ServerName, SelectedProfile.UserName))
                    {
                        _ipAddress = _profileManager.ConnectionServer;
                        OnPropertyChanged("IPAddress");
                        _userName = _profileManager.UserName;
                        OnPropertyChanged("UserName");
                        _password = _profileManager.Password;
                        OnPropertyChanged("Password");
                        _domainName = _profileManager.Domain;
                        OnPropertyChanged("DomainName");

                        if (BraneZa.Instance.GetInventory(_profileManager.ConnectionServer,
                                                                        _profileManager.UserName,
                                                                        _profileManager.Password,
                                                                        _profileManager.Domain,
                                                                        ref threadConnection,
                                                                        ref _profileManager, ref errorResult))
                        {
                            _isLogin = true;
                        }
                    }                    
                }
            }
            else
            {
                // The manual path encrypts the typed password for the call. Only on success is
                // _password replaced with that encrypted value.
                if (BraneZa.Instance.GetInventory(IPAddress,
                                                                UserName,
                                                                CryptoProvider.Instance.Encrypt(_password),
                                                                DomainName,
                                                                ref threadConnection,
                                                                ref errorResult))
                {
                    _password = CryptoProvider.Instance.Encrypt(_password);
                    _isLogin = true;
                }else
                {
                    _isLogin = false;
                    StackConnect = Visibility.Collapsed;
                    _window.Dispatcher.Invoke(new Action(() => ConnectionProgress.Stop()));
                }
            }

            // Saved after every attempt, whether it succeeded or failed, so the next dialog
            // pre-fills host, user and domain from it. After a profile loads, these are the
            // profile's values.
            Settings.Default.last_login_host = IPAddress;
            Settings.Default.last_login_user = UserName;
            Settings.Default.last_login_domain = DomainName;
            Settings.Default.Save();
        }

        /// <summary>
        /// Shows the progress message carried in UserState. A null UserState would throw here.
        /// </summary>
        private void threadConnection_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ConnectionStatus = e.UserState.ToString();
        }


        /// <summary>
        /// The nulled-field check makes this handler do nothing after OnCloseClick has already torn
        /// the worker down.
        /// </summary>
        private void threadConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (threadConnection != null)
            {
                if (_isLogin)
                {
                    ConnectionProgress.Stop();
                    StackConnect = Visibility.Collapsed;
                    // Setting DialogResult to true closes the modal dialog and makes ShowDialog
                    // return true to its caller.
                    _window.DialogResult = true;
                }
                else
                {
                    if (errorResult == string.Empty)
                    {
                        errorResult = "Login Failed.";
                    }
                    // With only an OK button, the result is OK, so the controls are restored once
                    // the message box is dismissed.
                    if (MessageBox.Show(errorResult, "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Error).Equals(MessageBoxResult.OK))
                    {
                        ConnectionProgress.Stop();
                        StackConnect = Visibility.Collapsed;
                        StackConnectFailed = Visibility.Visible;
                        // In cache mode the text boxes stay disabled, because the profile list is
                        // still open.
                        if (!_isLoadFromCache)
                        {
                            IsTextBoxStateEnabled = true;
                        }
                        EnableLoginButton = true;
                        EnableCacheButton = true;
                    }
                }

                // Releases the finished worker and sets the field to null, so OnCloseClick and any
                // later event skip it.
                threadConnection.WorkerSupportsCancellation = true;
                threadConnection.CancelAsync();
                threadConnection.Dispose();
                threadConnection = null;
                
                GC.Collect();
            }
        }

        #endregion
    }
}
