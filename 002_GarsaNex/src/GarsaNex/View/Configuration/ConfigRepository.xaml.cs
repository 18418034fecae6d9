/*
 * Enables or disables the repository window's Delete, Up and Down buttons each time the selected
 * repository changes, using the selection and list held by the ConfigRepositoryViewModel in
 * DataContext. Delete stays off for four fixed built-in repository URLs. Up is turned off for the
 * first entry and Down for the last. DataContext must already be that view model when the handler
 * runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.Model;
using GarsaNex.ViewModel.PublicTemplateViewModel;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// ConfigRepository.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigRepository : Window
    {
        public ConfigRepository()
        {
            InitializeComponent();
        }

        private void Repository_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The "as" cast gives null for any other DataContext type, so the next line depends on
            // the view model being set.
            ConfigRepositoryViewModel dataContext = this.DataContext as ConfigRepositoryViewModel;
            RepositoryModel repository = dataContext.SelectedRepository;
            if (repository != null)
            {
                ObservableCollection<RepositoryModel> repos = dataContext.Repositories;

                // These four built-in entries cannot be deleted; any other URL turns Delete back
                // on.
                if (repository.RepositoryUrl == "Default"
                    || repository.RepositoryUrl == "http://repository-one.example"
                    || repository.RepositoryUrl == "https://repository-two.example/group/dp/osot"
                    || repository.RepositoryUrl == "http://repository-three.example")
                {
                    btn_Delete.IsEnabled = false;
                }
                else
                {
                    btn_Delete.IsEnabled = true;
                }

                // Both are reset first so a disabled state left by the previous selection does not
                // carry over.
                btn_Up.IsEnabled = true;
                btn_Down.IsEnabled = true;

                int index = repos.IndexOf(repository);
                // With three entries, index 0 disables Up, index 2 disables Down and index 1
                // leaves both enabled.
                if (index == 0)
                {
                    btn_Up.IsEnabled = false;
                }
                else if (index == repos.Count - 1)
                {
                    btn_Down.IsEnabled = false;
                }
            }
        }

    }
}
