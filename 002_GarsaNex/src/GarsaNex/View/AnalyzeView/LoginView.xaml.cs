/*
 * Shows a login window whose data context is a LoginViewModel built with this window; the window
 * closes when that view model raises ClosingRequest. Callers read the entered IP address, user
 * name and password from this window's properties only after calling SetCredentials. Leaving the
 * IP box can start a domain lookup.
 */
using System;
using System.Windows;
using System.Timers;
using System.Windows.Media.Animation;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.AnalyzeView
{
    public partial class LoginView : Window
    {
        #region Fields
        private LoginViewModel objLoginViewModel= null;
        #endregion

        #region Properties
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IpAddress { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for LoginView
        /// </summary>
        public LoginView()
        {
            InitializeComponent();

            //Create an instance of LoginViewModel.
            objLoginViewModel = new LoginViewModel(230, this);
            this.DataContext = objLoginViewModel;
            objLoginViewModel.ClosingRequest += (sender, e) => this.Close();

            // When the view model already holds an IP address, focus goes to the password box;
            // otherwise it goes to the IP box.
            if (objLoginViewModel.IPAddress.Length > 0)
            {
                this.txtPass.Focus();
            }
            else
            {
                this.txtIPAdd.Focus();
            }
        }
        #endregion

        #region Action handlers
        /// <summary>
        /// Copies the current values once, so later edits in the view model are not reflected until
        /// this runs again.
        /// </summary>
        public void SetCredentials()
        {
            UserName = objLoginViewModel.UserName;
            Password = objLoginViewModel.Password;
            IpAddress = objLoginViewModel.IPAddress;
        }
        /// <summary>
        /// Perform necessary actions on LostFocus event of txtIPAddress.
        /// </summary>
        /// <param name="sender">Refrence to current instance of txtIPAddress</param>
        /// <param name="e">Event Argument</param>
        private void txtIPAdd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that is only whitespace counts as blank in all three checks.
            if (this.txtIPAdd.Text.Trim().Length > 0 
                && this.txtUserName.Text.Trim().Length == 0 && this.txtDomainAdd.Text.Trim().Length == 0)
            {
                objLoginViewModel.RetrieveDomainInfo();
            }
        }
        #endregion
    }
}
