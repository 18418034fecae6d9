/*
 * Code-behind for a window that takes a repository name. Pressing Return copies the text box
 * contents into the AddRepositoryViewModel data context and asks it to add the repository, passing
 * this window.
 */
using System.Windows;
using System.Windows.Input;
using GarsaNex.ViewModel.PublicTemplateViewModel;

namespace GarsaNex.View.Configuration
{
    public partial class AddRepository : Window
    {
        public AddRepository()
        {
            InitializeComponent();
            // Focus goes to the name box so the user can type at once.
            TextBox_Repository.Focus();
        }
        private void Repository_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                AddRepositoryViewModel dataContext = this.DataContext as AddRepositoryViewModel;
                // If the DataContext is not an AddRepositoryViewModel, Return is ignored.
                if (dataContext != null)
                {
                    dataContext.Name = TextBox_Repository.Text;
                    dataContext.AddRepository(this);
                }
            }
        }
    }
}
