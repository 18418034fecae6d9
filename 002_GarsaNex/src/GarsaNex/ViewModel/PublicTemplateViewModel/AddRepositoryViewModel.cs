using System.Windows;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.PublicTemplateViewModel
{
    /// <summary>
    /// The add-repository dialog: the typed address joins the end of the repository list.
    /// </summary>
    class AddRepositoryViewModel : ViewModelBase
    {
        private readonly ConfigRepositoryViewModel configRepositoryViewModel;
        private string name;

        public AddRepositoryViewModel(ConfigRepositoryViewModel configRepositoryViewModel)
        {
            this.configRepositoryViewModel = configRepositoryViewModel;
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// An empty name adds nothing and leaves the dialog open.
        /// </summary>
        public void AddRepository(Window window)
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                return;
            }
            configRepositoryViewModel.AddRepository(Name.Trim());
            window.Close();
        }
    }
}
