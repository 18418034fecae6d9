/*
 * Lets the user edit, reorder and save the list of public template repository addresses. The list
 * is seeded from PublicTemplateManager.repositoryList, where one known URL is shown as "Default".
 * Add, Delete, MoveUp and MoveDown change only the bound collection, and nothing is saved until
 * OK. OK rewrites the config file and the shared repositoryList from the collection in display
 * order, mapping "Default" back to its URL. It then asks the owning PublicTemplateViewModel to
 * reload its template list and closes the window.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.PublicTemplateViewModel
{
    class ConfigRepositoryViewModel : ViewModelBase
    {
        public ObservableCollection<RepositoryModel> Repositories 
        { 
            get
            {
                return repositories;
            }
            set
            {
                repositories = value;
                OnPropertyChanged("Repositories");
            }
        }

        public RepositoryModel SelectedRepository 
        { 
            get
            {
                return selectedRepository;
            }
            set
            {
                selectedRepository = value;
                OnPropertyChanged("SelectedRepository");
            }
        }

        public ICommand AddCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand UpCommand { get; set; }
        public ICommand DownCommand { get; set; }
        public ICommand OKCommand { get; set; }
        /// <summary>
        /// Owner view model, used only so that OK can call its Refresh after the repository list
        /// changes.
        /// </summary>
        private PublicTemplateViewModel publicTemplateViewModel;

        /// <summary>
        /// Resolved once at construction; InitContent and OK both check that this path exists
        /// before acting.
        /// </summary>
        private string configPath = LocalTemplateManager.GetConfigFilePath();
        private ObservableCollection<RepositoryModel> repositories = new ObservableCollection<RepositoryModel>();
        /// <summary>
        /// Starts as an entry that is not in Repositories; InitContent replaces it with the first
        /// entry when the list is not empty.
        /// </summary>
        private RepositoryModel selectedRepository = new RepositoryModel();

        public ConfigRepositoryViewModel(PublicTemplateViewModel publicTemplateViewModel)
        {
            this.publicTemplateViewModel = publicTemplateViewModel;
            InitCommand();
            InitContent();
        }

        private void InitCommand()
        {
            AddCommand = new RelayCommand(o => { Add(o); });
            DeleteCommand = new RelayCommand(o => { Delete(o); });
            UpCommand = new RelayCommand(o => { MoveUp(o); });
            DownCommand = new RelayCommand(o => { MoveDown(o); });
            OKCommand = new RelayCommand(o => { OK(o); });
        }

        /// <summary>
        /// Opens the add dialog modally with this view model in its data context; entries added
        /// through AddRepository appear at once but are not saved until OK.
        /// </summary>
        private void Add(object obj)
        {
            AddRepository addRepository = new AddRepository();
            addRepository.DataContext = new AddRepositoryViewModel(this);
            addRepository.ShowDialog();
        }

        /// <summary>
        /// Removes the selected entry from the bound list only; if the selection is not in the
        /// list, nothing is removed.
        /// </summary>
        private void Delete(object obj)
        {
            Repositories.Remove(SelectedRepository);
        }

        /// <summary>
        /// Swaps the selected entry with the one above it; for [A, B, C] with C selected, index is
        /// 2 and the result is [A, C, B], while the first entry (index 0) does not move.
        /// </summary>
        private void MoveUp(object obj)
        {
            if (SelectedRepository != null)
            {
                int index = Repositories.IndexOf(SelectedRepository);
                if (index > 0)
                {
                    RepositoryModel changedSelectedValue = SelectedRepository;
                    // The swap is made on a copy, then the property setter replaces the whole
                    // collection and raises PropertyChanged; the moved entry is selected again
                    // afterwards so it stays selected in the new collection.
                    ObservableCollection<RepositoryModel> obj1 = new ObservableCollection<RepositoryModel>(Repositories);
                    RepositoryModel tempModel = obj1[index - 1];
                    obj1[index - 1] = SelectedRepository;
                    obj1[index] = tempModel;
                    Repositories.Clear();
                    Repositories = obj1;
                    SelectedRepository = changedSelectedValue;
                }
            }
        }

        /// <summary>
        /// Mirrors MoveUp: for [A, B, C] with A selected the result is [B, A, C]; the last entry
        /// fails the index check and stays put.
        /// </summary>
        private void MoveDown(object obj)
        {
            if (SelectedRepository != null)
            {
                int index = Repositories.IndexOf(SelectedRepository);
                if (index < Repositories.Count - 1)
                {
                    RepositoryModel changedSelectedValue = SelectedRepository;
                    ObservableCollection<RepositoryModel> obj1 = new ObservableCollection<RepositoryModel>(Repositories);
                    RepositoryModel tempModel = obj1[index + 1];
                    obj1[index + 1] = SelectedRepository;
                    obj1[index] = tempModel;
                    Repositories.Clear();
                    Repositories = obj1;
                    SelectedRepository = changedSelectedValue;

                }
            }
        }

        /// <summary>
        /// Saves only when the config file already exists; otherwise the file and repositoryList
        /// stay unchanged, but Refresh and closing still happen.
        /// </summary>
        private void OK(object obj)
        {
            if (System.IO.File.Exists(configPath))
            {
                using (FileStream fileStream = new FileStream(configPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // Seek and SetLength(0) empty the file, so the new list replaces the old
                    // contents instead of overwriting only their start.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.SetLength(0);
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        // repositoryList is rebuilt in the same loop that writes the file, one URL
                        // per line, so the file and the in-memory list hold the same entries in
                        // the same order.
                        CloudTemplate.PublicTemplateManager.repositoryList.Clear();
                        foreach (RepositoryModel repositoryModel in Repositories)
                        {
                            String tmp = repositoryModel.RepositoryUrl;
                            // Reverses the mapping done in InitContent so that the file holds the
                            // real URL rather than the display label.
                            if (tmp.Equals("Default"))
                            {
                                tmp = "http://templates.example";
                            }
                            streamWriter.WriteLine(tmp);
                            CloudTemplate.PublicTemplateManager.repositoryList.Add(tmp);
                        }
                    }
                }
            }
            publicTemplateViewModel.Refresh(null);

            // The command parameter is expected to be the dialog window; any other value leaves
            // the window open.
            if (obj is Window)
            {
                var window = obj as Window;
                window.Close();
            }
        }

        /// <summary>
        /// Appends a new entry at the end of the list; it is written out only when OK runs.
        /// </summary>
        public void AddRepository(string repository)
        {
            RepositoryModel repositoryModel = new RepositoryModel(repository);
            Repositories.Add(repositoryModel);
        }

        /// <summary>
        /// Fills the list from the in-memory repositoryList rather than by reading the file; the
        /// file check only decides whether to show an error and leave the list empty.
        /// </summary>
        private void InitContent()
        {
            if (!System.IO.File.Exists(configPath))
            {
                MessageBox.Show("Not found config.txt file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < CloudTemplate.PublicTemplateManager.repositoryList.Count; ++i)
            {
                String tmp = CloudTemplate.PublicTemplateManager.repositoryList[i];
                if (tmp.Equals("http://templates.example"))
                {
                    tmp = "Default";
                }

                RepositoryModel repositoryModel = new RepositoryModel(tmp);
                Repositories.Add(repositoryModel);
            }
            // Selecting the first entry gives MoveUp, MoveDown and Delete a valid target right
            // away.
            if (Repositories.Count > 0)
            {
                SelectedRepository = Repositories[0];
            }
        }
    }
}
