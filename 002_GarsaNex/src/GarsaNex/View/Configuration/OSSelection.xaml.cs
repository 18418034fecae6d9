/*
 * A modal dialog that edits a run-on-OS setting by moving OS entries from an all-OS list into an
 * include list or an exclude list, through an OSSelectionModel built from the given XML attribute.
 * The selection handlers enable or disable the radio buttons and the move buttons, so each add or
 * remove acts on the list the user touched last. ShowDialog blocks until OK, Cancel or a failed
 * move records _userAction and closes the window. GetResult is meant to be read after that: on
 * cancel it returns the model's original value, otherwise the model's selected list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GarsaNex.Model;
using GarsaNex.Common;
using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for OSSelection.xaml
    /// </summary>
    public partial class OSSelection : Window
    {
        #region Predefined Enumerations

        /// <summary>
        /// Values start at 1, so a _userAction that was never assigned (0) matches neither member.
        /// </summary>
        public enum WindowAction
        {
            OSSELECTION_OK = 1,
            OSSELECTION_CANCEL = 2
        }

        #endregion

        OSSelectionModel viewModel;
        /// <summary>
        /// Stays at its default 0 if the window is closed from the title bar; GetResult then treats
        /// that as not-cancel and returns the edited list.
        /// </summary>
        WindowAction _userAction;

        public OSSelection()
        {
            InitializeComponent();
        }
        public OSSelection(XmlAttribute runOnOsAttribute)
        {
            InitializeComponent();
            // The model becomes the DataContext, so the XAML list bindings read their items from
            // it.
            viewModel = new OSSelectionModel(runOnOsAttribute);
            this.DataContext = viewModel;
        }

        #region Window Loading & Initialization Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the index raises lstAllOS_SelectionChanged, which enables the add buttons
            // before the user clicks anything.
            lstAllOS.SelectedIndex = 0;
        }

        #endregion

        #region List Events

        /// <summary>
        /// Selecting in the all-OS list allows adding to either side, so both radio buttons are
        /// enabled and only the add buttons are active.
        /// </summary>
        private void lstAllOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rbExclude.IsEnabled = true;
            rbInclude.IsEnabled = true;
            btnAddLHS.IsEnabled = true;
            btnAddAllLHS.IsEnabled = true;
            btnRemoveRHS.IsEnabled = false;
            btnRemoveAllRHS.IsEnabled = false;
        }
        /// <summary>
        /// Selecting in the include list forces Include mode and disables Exclude, so the remove
        /// buttons below act on the include list.
        /// </summary>
        private void lstIncludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rbInclude.IsEnabled = true;
            rbInclude.IsChecked = true;
            rbExclude.IsEnabled = false;

            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;
            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }
        private void lstExcludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rbExclude.IsEnabled = true;
            rbExclude.IsChecked = true;
            rbInclude.IsEnabled = false;

            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;
            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }

        #endregion

        #region LHS,RHS List Handling 

        /// <summary>
        /// The checked radio button picks the target list; the selected item is cast with 'as', so
        /// a non-OSInfo selection is passed as null.
        /// </summary>
        private void btnAddLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked == true)
                {
                    viewModel.MoveToIncludeList(lstAllOS.SelectedItem as OSInfo);
                }
                else
                {
                    viewModel.MoveToExcludeList(lstAllOS.SelectedItem as OSInfo);
                }
            }
            catch (Exception )
            {
                // Any exception from the model ends the dialog as a cancel, so GetResult returns
                // the unchanged original value.
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
                return;
            }
        }

        private void btnAddAllLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked == true)
                {
                    viewModel.MoveAllToIncludeList();
                }
                else
                {
                    viewModel.MoveAllToExcludeList();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
                return;
            }
        }

        private void btnRemoveRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked == true)
                {
                    viewModel.MoveToOSListFromInclude(lstIncludeOS.SelectedItem as OSInfo);
                }
                else
                {
                    viewModel.MoveToOSListFromExclude(lstExcludeOS.SelectedItem as OSInfo);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
                return;
            }
        }

        private void btnRemoveAllRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked == true)
                {
                    viewModel.MoveAllToOSListFromInclude();
                }
                else
                {
                    viewModel.MoveAllToOSListFromExclude();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
                return;
            }
        }

        #endregion

        #region OK, CANCEL Buttons 

        /// <summary>
        /// Replaces Window.ShowDialog's bool? result with the recorded WindowAction once the window
        /// has closed.
        /// </summary>
        public WindowAction ShowDialog()
        {
            base.ShowDialog();
            return _userAction;
        }

        /// <summary>
        /// On OK this returns the model's serialized selection; on cancel it returns the original
        /// attribute text, so callers can write the result back either way.
        /// </summary>
        public string GetResult()
        {
            if (_userAction == WindowAction.OSSELECTION_CANCEL)
            {
                return viewModel.OriginalValue;
            }
            return viewModel.GetSelectedOSList();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            _userAction = WindowAction.OSSELECTION_OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _userAction = WindowAction.OSSELECTION_CANCEL;
            this.Close();
        }

        #endregion
    }
}
