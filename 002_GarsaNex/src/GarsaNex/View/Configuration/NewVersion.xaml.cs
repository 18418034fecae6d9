/*
 * Dialog for entering a new version against a VersionViewModel supplied as the DataContext. Update
 * parses both version strings and rejects a new version below the current one; otherwise it sets
 * bUpdate2Community and closes. Parse failures are shown as an error and keep the dialog open.
 * Typing the current version back restores the current change log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.ViewModel.MyTemplateViewModel;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for Version.xaml
    /// </summary>
    public partial class NewVersion : Window
    {
        /// <summary>
        /// Set only on an accepted update; closing the window any other way leaves it false.
        /// </summary>
        public bool bUpdate2Community = false;

        public NewVersion()
        {
            InitializeComponent();
            this.TextBox_NewVersion.Focus();
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            VersionViewModel model = this.DataContext as VersionViewModel;
            try
            {
                var currentVersion = new Version(model.CurrentVersion);
                var newVersion = new Version(model.NewVersion);
                // Equal versions pass, so 1.2.0 against 1.2.0 is accepted, while 1.1.9 against
                // 1.2.0 is rejected with a warning.
                if (newVersion < currentVersion)
                {
                    MessageBox.Show("New version must be greater or equal the current version", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                } 

                bUpdate2Community = true; 
                this.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TextBox_NewVersion_TextChanged(object sender, TextChangedEventArgs e)
        {
            VersionViewModel model = this.DataContext as VersionViewModel;
            if (this.TextBox_NewVersion.Text.Equals(model.CurrentVersion))
            {
                model.ChangeLog = model.CurrentChangeLog.Log;
                return;
            }
        }
    }
}
