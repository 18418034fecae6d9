/*
 * Dialog for moving release versions from a full list into either an include list or an exclude
 * list, with the lists and moves held by a ReleaseVersionSelectionModel built from the given XML
 * attribute. The list a selection is in decides which buttons and radio buttons are enabled, and
 * the checked radio button then decides whether Add and Remove work on the include or the exclude
 * side. Callers use the hiding ShowDialog to learn which button the user ended with, then
 * GetResult for the string to keep: the model's selected list after OK, or its original value
 * otherwise. Any exception during a move shows a message and closes the dialog as cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.Model;
using System.Xml;

namespace GarsaNex.View.Configuration
{
	/// <summary>
	/// Interaction logic for ReleaseVersionSelection.xaml
	/// </summary>
	public partial class ReleaseVersionSelection : Window
	{
		ReleaseVersionSelectionModel viewModel;
		/// <summary>
		/// Starts at 0, which is neither member. If the window is closed any way other than OK,
		/// Cancel or a failed move, ShowDialog returns 0 and GetResult treats it as cancelled.
		/// </summary>
		WindowAction _userAction;
        public enum WindowAction
        {
            OSSELECTION_OK = 1,
            OSSELECTION_CANCEL = 2
        }

        /// <summary>
        /// Builds only the controls; it sets no view model or data context.
        /// </summary>
        public ReleaseVersionSelection()
		{
			this.InitializeComponent();
		}
		
        public ReleaseVersionSelection(XmlAttribute runOnReleaseVerAttribute)
		{
            this.InitializeComponent();
			viewModel = new ReleaseVersionSelectionModel(runOnReleaseVerAttribute);
			this.DataContext = viewModel;
		}
		
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Selecting the first entry raises lstAllOS_SelectionChanged, which enables the Add
			// buttons and both radio buttons.
			this.lstAllOS.SelectedIndex = 0;
		}

        private void lstAllOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.rbExclude.IsEnabled = true;
            this.rbInclude.IsEnabled = true;

            btnAddLHS.IsEnabled = true;
            btnAddAllLHS.IsEnabled = true;

            btnRemoveRHS.IsEnabled = false;
            btnRemoveAllRHS.IsEnabled = false;
        }

        private void lstIncludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.rbInclude.IsEnabled = true;
            // Forcing Include and disabling Exclude makes the Remove buttons act on this list,
            // since they read rbInclude to choose their source.
            this.rbInclude.IsChecked = true;
            this.rbExclude.IsEnabled = false;

            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;

            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }

        private void lstExcludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.rbExclude.IsEnabled = true;
            this.rbExclude.IsChecked = true;
            this.rbInclude.IsEnabled = false;

            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;

            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }

        private void btnAddLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If nothing is selected, or the item is not a ReleaseVersionInfo, the as cast
                // passes null to the model.
                if (rbInclude.IsChecked == true)
                    this.viewModel.MoveToIncludeList(lstAllOS.SelectedItem as ReleaseVersionInfo);
                else
                    this.viewModel.MoveToExcludeList(lstAllOS.SelectedItem as ReleaseVersionInfo);
            }
            catch(Exception exp)
            {
                System.Windows.MessageBox.Show("Failed to perform the required action. Please try again.");
                // A failed move is recorded as a cancel, so GetResult hands back the model's
                // original value rather than a partly edited list.
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        private void btnAddAllLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked == true)
                    this.viewModel.MoveAllToIncludeList();
                else
                    this.viewModel.MoveAllToExcludeList();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        private void btnRemoveRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In exclude mode the item comes from lstExcludeOS, not lstIncludeOS.
                if (rbInclude.IsChecked == true)
                    this.viewModel.MoveToOSListFromInclude(lstIncludeOS.SelectedItem as ReleaseVersionInfo);
                else
                    this.viewModel.MoveToOSListFromExclude(lstExcludeOS.SelectedItem as ReleaseVersionInfo);
            }
            catch(Exception exp)
            {
                System.Windows.MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        private void btnRemoveAllRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked == true)
                    this.viewModel.MoveAllToOSListFromInclude();
                else
                    this.viewModel.MoveAllToOSListFromExclude();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog with new, so a caller holding this object through a Window
        /// reference gets the base bool? result instead of the WindowAction.
        /// </summary>
        public new WindowAction ShowDialog()
        {
            base.ShowDialog();
            return this._userAction;
        }

        public String GetResult()
        {
            // Cancel, a failed move and a close by any other route all return the model's
            // OriginalValue unchanged.
            if (_userAction != WindowAction.OSSELECTION_OK)
                return this.viewModel.OriginalValue;

            return this.viewModel.GetSelectedReleaseVersionList();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            _userAction = WindowAction.OSSELECTION_OK;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _userAction = WindowAction.OSSELECTION_CANCEL;
            Close();
        }

       
    }
}
