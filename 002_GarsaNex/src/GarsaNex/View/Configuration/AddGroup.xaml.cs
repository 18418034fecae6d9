/*
 * Dialog that collects a group name, a description and a level choice, and on Add hands them to
 * the TemplateManagement instance given to the constructor, then closes. The Add path runs
 * validation first, so an empty name stops it with a message and puts focus back on the name box.
 * The two level check boxes act as an exclusive pair that can never both be cleared: checking one
 * clears the other, and clearing the last checked one is undone with an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for AddGroup.xaml
    /// </summary>
    public partial class AddGroup : Window
    {
        /// <summary>
        /// Set only when the constructor receives a non-null instance; Add passes the new group's
        /// details to it.
        /// </summary>
        TemplateManagement objTempManage;
        public AddGroup(TemplateManagement objTemp)
        {
            InitializeComponent();
            if (objTemp != null)
            {
                objTempManage = objTemp;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateGroupDetails() == true)
            {
                bool isCurrentLevel = false;
                // IsChecked is a nullable bool, so Equals(true) is false for both the unchecked
                // and the indeterminate state.
                if (chkCurrentlevel.IsChecked.Equals(true))
                {
                    isCurrentLevel = true;
                }
                objTempManage.AddGroupDetails(txtName.Text, txtDes.Text, isCurrentLevel);
                this.Close();
            }
        }
        /// <summary>
        /// This method is to check the validations for name field
        /// </summary>
        private bool ValidateGroupDetails()
        {
            // Only an exactly empty name is rejected; a name made of spaces passes.
            if (txtName.Text.Equals(""))
            {
                System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtName.Focus();
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// This method is to check the validation between Current Level and Nested Level
        /// </summary>

        private void chkCurrentlevel_Checked(object sender, RoutedEventArgs e)
        {
            // The other box may not exist yet if this fires while InitializeComponent is still
            // building the controls. Clearing Nested here raises its Unchecked handler, which
            // finds Current already checked and so shows no message.
            if (chkNestedlevel != null)
            {
                chkNestedlevel.IsChecked = false;
            }
        }

        private void chkCurrentlevel_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkNestedlevel.IsChecked.Equals(false))
            {
                System.Windows.Forms.MessageBox.Show("Please check at least one level either Current Level or Nested Level.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                chkCurrentlevel.IsChecked = true;
            }
        }

        private void chkNestedlevel_Checked(object sender, RoutedEventArgs e)
        {
            if (chkCurrentlevel != null)
            {
                chkCurrentlevel.IsChecked = false;
            }
        }

        private void chkNestedlevel_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkCurrentlevel.IsChecked.Equals(false))
            {
                System.Windows.Forms.MessageBox.Show("Please check at least one level either Current Level or Nested Level.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                chkNestedlevel.IsChecked = true;
            }
        }

        /// <summary>
        /// This method is to clear the controls in Add Group Window
        /// </summary>

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtDes.Text = "";
            txtName.Text = "";
            // Checking Current Level here also clears Nested Level through
            // chkCurrentlevel_Checked.
            chkCurrentlevel.IsChecked = true;
            txtName.Focus();
        }

        /// <summary>
        /// This method is to Close Add Group Window
        /// </summary>

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
