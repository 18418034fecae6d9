using GarsaNex.ViewModel.MyTemplateViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Copyandedit code behind
    /// </summary>
    public partial class CopyAndEdit : Window
    {
        #region Constructor
        public CopyAndEdit()
        {
            InitializeComponent();
            // Focus goes to the name box so typing can start as soon as the window opens.
            TextBox_Template.Focus();
        }
        #endregion

        /// <summary>
        /// Works on user validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Template_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter commits; all other keys are ignored.
            if (e.Key.Equals(Key.Return))
            {
                // Without a CopyEditViewModel as DataContext, Enter does nothing.
                CopyEditViewModel model = this.DataContext as CopyEditViewModel;
                if (model != null)
                {
                    //Avoiding to save the original name of the template if user removes the name
                    model.Name = TextBox_Template.Text;
                    model.Copy(this);
                }
            }
        }

    }
}
