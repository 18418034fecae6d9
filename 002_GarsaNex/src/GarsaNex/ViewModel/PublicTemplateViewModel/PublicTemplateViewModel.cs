/*
 * Loads the public template catalogue for display and handles the per-template actions.
 * ShowTemplateList disables the filter controls and starts two BackgroundWorkers. One fetches
 * templates using a ListFilter built from the filter properties and wraps each in a
 * TemplateInfoViewModel whose status comes from templateMarkList; the other reloads comments once
 * per Refresh. The list worker's completion handler re-enables the controls, publishes the
 * collection and picks the selected template. Download and like run on their own workers and
 * update the bound item in place, and the repository dialog opened by Config calls Refresh when it
 * saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GarsaNex.CloudTemplate;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.Common;
using OSOT.CloudTemplate;
using GarsaNex.UserControls;
using System.Collections.ObjectModel;
using static GarsaNex.View.Configuration.PublicTemplates;
using GarsaNex.View.Configuration.PublicTemplate;

namespace GarsaNex.ViewModel.PublicTemplateViewModel
{
    class PublicTemplateViewModel : ViewModelBase
    {
        public ObservableCollection<TemplateInfoViewModel> PublicTemplateCollection
        {
            get
            {
                return publicTemplateCollection;
            }
            set
            {
                publicTemplateCollection = value;
                OnPropertyChanged("PublicTemplateCollection");
            }
        }

        /// <summary>
        /// Plain property with no change notification; bw_RunListWorkerCompleted reads it to decide
        /// whether FindUpdateOnly trims the freshly loaded list.
        /// </summary>
        public bool IsUpdateOnlyChecked { get; set; }

        public string OSVersion
        {
            get 
            {
                return osVersion;
            }
            set
            {
                osVersion = value;
                OnPropertyChanged("OSVersion");
            }
        }

        public string Publisher
        {
            get 
            {
                return publisher;
            }
            set
            {
                publisher = value;
                OnPropertyChanged("Publisher");
            }
        }

        public string SortBy
        {
            get 
            {
                return sortBy;
            }
            set
            {
                sortBy = value;
                OnPropertyChanged("SortBy");
            }
        }

        public string Search
        {
            get 
            {
                return search;
            }
            set
            {
                search = value;
                OnPropertyChanged("Search");
            }
        }

        /// <summary>
        /// Builds a fresh ListFilter on every read. osVersion is comma separated, so "1,2" becomes
        /// ["1", "2"] and the default "0" becomes ["0"]. A null field leaves the ListFilter
        /// default, and an empty search string sets no keyword.
        /// </summary>
        private ListFilter Filter
        {
            get
            {
                ListFilter listFilter = new ListFilter();
                if(osVersion != null)
                {
                   listFilter.os = new List<string>(osVersion.Split(','));
                }
                if(publisher != null)
                {
                    listFilter.publisher = publisher;
                }
                if(sortBy != null)
                {
                    listFilter.sortBy = sortBy;
                }
                if(search != null && search.Length > 0)
                {
                    listFilter.keyword = search;
                }
                return listFilter;
            }
        }

        public bool IsDataLoading
        {
            get 
            { 
                return isDataLoading; 
            }
            set 
            { 
                isDataLoading = value;
                OnPropertyChanged("IsDataLoading");
            }
        }

        public TemplateInfoViewModel SelectedPublicTemplate
        {
            get 
            {
                return selectedPublicTemplate;
            }            
            set
            {
                selectedPublicTemplate = value;
                OnPropertyChanged("SelectedPublicTemplate");
            }
        }

        public bool IsLoadComplete
        {
            get 
            { 
                return isLoadComplete; 
            }
            set 
            {
                isLoadComplete = value;
                OnPropertyChanged("IsLoadComplete");
            }
        }

        public bool IsTemplate
        {
            get 
            {
                return isTemplate;
            }
            set
            {
                isTemplate = value;
                OnPropertyChanged("IsTemplate");
            }
        }

        public bool IsNoTemplate
        {
            get
            {
                return isNoTemplate;
            }
            set
            {
                isNoTemplate = value;
                OnPropertyChanged("IsNoTemplate");
            }
        }

        public bool IsNoComment
        {
            get
            {
                return isNoComment;
            }
            set
            {
                isNoComment = value;
                OnPropertyChanged("IsNoComment");
            }
        }

        public ObservableCollection<Comment> Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
                OnPropertyChanged("Comments");
            }
        }

        public bool IsOSEnabled
        {
            get 
            {
                return isOSEnabled;
            }            
            set
            {
                isOSEnabled = value;
                OnPropertyChanged("IsOSEnabled");
            }
        }

        public bool IsPublisherEnabled
        {
            get 
            {
                return isPublisherEnabled;
            }            
            set
            {
                isPublisherEnabled = value;
                OnPropertyChanged("IsPublisherEnabled");
            }
        }

        public bool IsSortEnabled
        {
            get 
            {
                return isSortEnabled;
            }            
            set
            {
                isSortEnabled = value;
                OnPropertyChanged("IsSortEnabled");
            }
        }

        public bool IsUpdateOnlyEnabled
        {
            get 
            {
                return isUpdateOnlyEnabled;
            }            
            set
            {
                isUpdateOnlyEnabled = value;
                OnPropertyChanged("IsUpdateOnlyEnabled");
            }
        }

        public bool IsSearchEnabled
        {
            get 
            {
                return isSearchEnabled;
            }            
            set
            {
                isSearchEnabled = value;
                OnPropertyChanged("IsSearchEnabled");
            }
        }

        public bool IsRefreshEnabled
        {
            get 
            {
                return isRefreshEnabled;
            }            
            set
            {
                isRefreshEnabled = value;
                OnPropertyChanged("IsRefreshEnabled");
            }
        }

        public bool IsConfigEnabled
        {
            get 
            {
                return isConfigEnabled;
            }            
            set
            {
                isConfigEnabled = value;
                OnPropertyChanged("IsConfigEnabled");
            }
        }

        public string ChangeLog
        {
            get
            {
                return changelog;
            }
            set
            {
                changelog = value;
                OnPropertyChanged("ChangeLog");
            }
        }

        public ICommand DownLoadCommand { get; set; }
        public ICommand LikeCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand ConfigCommand { get; set; }
        public ICommand AddCommentCommand { get; set; }

        private ObservableCollection<TemplateInfoViewModel> publicTemplateCollection = new ObservableCollection<TemplateInfoViewModel>();
        /// <summary>
        /// The filter strings start as "0", which Filter passes on unchanged, so the first load
        /// uses these values rather than the ListFilter defaults.
        /// </summary>
        private string osVersion = "0";
        private string publisher = "0";
        private string sortBy = "0";
        private string search;
        private bool isDataLoading;
        private bool isLoadComplete;
        private bool isTemplate;
        private bool isNoTemplate;
        private bool isNoComment;
        private string changelog;

        /// <summary>
        /// Starts as an empty placeholder; the list completion handler replaces it once templates
        /// arrive.
        /// </summary>
        private TemplateInfoViewModel selectedPublicTemplate = new TemplateInfoViewModel();
        private ObservableCollection<Comment> comments = new ObservableCollection<Comment>();
        /// <summary>
        /// Ids the current user has liked; each list fetch reloads them and uses them to set IsLike
        /// on every wrapped template.
        /// </summary>
        private List<string> likedIds = new List<string>();

        private bool isOSEnabled = true;
        private bool isPublisherEnabled = true;
        private bool isSortEnabled = true;
        private bool isUpdateOnlyEnabled = true;
        private bool isSearchEnabled = true;
        private bool isRefreshEnabled = true;
        private bool isConfigEnabled = true;
        /// <summary>
        /// Local template marks, read at construction and again after each successful download, so
        /// that later list loads compute statuses that include newly downloaded templates.
        /// </summary>
        public List<TemplateMark> templateMarkList = new List<TemplateMark>();
        private Object lockThis = new Object();
        /// <summary>
        /// Flag values captured by DownLoad before it clears them, so the worker can restore them
        /// if the download fails; as instance fields, they are overwritten by each new download.
        /// </summary>
        bool bOriginalIsDownload;
        bool bOriginalIsUpdate;
        /// <summary>
        /// Static and therefore shared by every instance: a Refresh on any instance sets it, and
        /// the next comment worker clears it after reloading comments once.
        /// </summary>
        private static bool refresh = true;
        public PublicTemplateViewModel()
        {
            InitContent();
            InitCommands();
        }
        private void InitContent()
        {
            templateMarkList = LocalTemplateManager.GetAllLocalTemplateMark();
            ShowTemplateList();
        }
        private void InitCommands()
        {
            DownLoadCommand = new RelayCommand(o => { DownLoad(o); });
            LikeCommand = new RelayCommand(o => { Like(o); });
            RefreshCommand = new RelayCommand(o => { Refresh(o); });
            ConfigCommand = new RelayCommand(o => { Config(o); });
            AddCommentCommand = new RelayCommand(o => { AddComment(o); });
        }

        /// <summary>
        /// Flips each control flag rather than setting it, so calls must come in pairs:
        /// ShowTemplateList flips them to disabled at load start, and bw_RunListWorkerCompleted
        /// flips them back when the load ends. Starting from all true, one call gives all false and
        /// the next gives all true again.
        /// </summary>
        public void IsEnabledControls()
        {
            IsOSEnabled = !IsOSEnabled;
            IsPublisherEnabled = !IsPublisherEnabled;
            IsSortEnabled = !IsSortEnabled;
            IsUpdateOnlyEnabled = !IsUpdateOnlyEnabled;
            IsSearchEnabled = !IsSearchEnabled;
            IsRefreshEnabled = !IsRefreshEnabled;
            IsConfigEnabled = !IsConfigEnabled;
        }

        /// <summary>
        /// Expects the clicked Button as the parameter, with a TemplateInfoViewModel as its
        /// DataContext; any other parameter does nothing. Certified templates download at once;
        /// otherwise the user must confirm the DownloadWarning dialog, whose title and button text
        /// depend on whether this is an update.
        /// </summary>
        private void DownLoad(object obj)
        {
            if (obj is Button)
            {
                Button btn = obj as Button;
                TemplateInfoViewModel selecttedPublicTemplate = (TemplateInfoViewModel)btn.DataContext;
                bOriginalIsDownload = selecttedPublicTemplate.IsDownload;
                bOriginalIsUpdate = selecttedPublicTemplate.IsUpdate;
                OSOT.CloudTemplate.TemplateInfo templateInfo = selecttedPublicTemplate.TemplateInfo;
                bool bIsDownload = false;
                if (templateInfo.Certified)
                {
                    bIsDownload = true;
                }
                else
                {
                    DownloadWarning downloadWarning = new DownloadWarning();
                    if (selecttedPublicTemplate.IsUpdate)
                    {
                        downloadWarning.Title = "Update";
                        downloadWarning.btnDownload.Content = "Update (I understand the risk)";
                    }
                    else
                    {
                        downloadWarning.Title = "Download";
                        downloadWarning.btnDownload.Content = "Download (I understand the risk)";
                    }
                    downloadWarning.ShowDialog();

                    if (downloadWarning.bDownload)
                    {
                        bIsDownload = true;
                    }
                }

                if (bIsDownload)
                {
                    // Clearing both flags hides the download and update buttons while the work
                    // runs; the saved originals bring them back on failure.
                    selecttedPublicTemplate.IsDownload = false;
                    selecttedPublicTemplate.IsUpdate = false;

                    // The spinner is looked up among the button's WrapPanel siblings and stored on
                    // the template so that the worker can stop it; if the button is not in a
                    // WrapPanel, the loading value already on the template is used.
                    if (btn.Parent is WrapPanel)
                    {
                        WrapPanel wrap = (WrapPanel)btn.Parent;
                        foreach (var x in wrap.Children)
                        {
                            if (x is Loading)
                            {
                                Loading item = x as Loading;
                                if (item != null)
                                {
                                    selecttedPublicTemplate.loading = item as Loading;
                                    break;
                                }
                            }
                        }
                    }
                    selecttedPublicTemplate.loading.Start();
                    using (BackgroundWorker bw = new BackgroundWorker())
                    {
                        bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                        // The worker receives the template itself, so its flag and counter changes
                        // show up directly in the bound item.
                        bw.RunWorkerAsync(selecttedPublicTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. PublicTemplateManager.Download returns a file name on success
        /// or null on failure, and the spinner is stopped in both cases and when an exception is
        /// caught.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Object item = e.Argument;
            TemplateInfoViewModel newTemplate = item as TemplateInfoViewModel;
            String id = newTemplate.TemplateInfo.Id;

            try
            {
                String fileName = PublicTemplateManager.Download(id);
                if (newTemplate.loading != null)
                {
                    newTemplate.loading.Stop();
                }
                if (fileName != null)
                {

                    // On success the file is stored as a local template, configuration flags
                    // record a new template (and, for VMware-published ones, a built-in update),
                    // the item is marked up to date and its download count rises by one locally.
                    LocalTemplateManager.DownloadPublicTemplate(newTemplate.TemplateInfo, fileName);
                    if (newTemplate.TemplateInfo.Publisher == PublisherType.VMware)
                    {
                        Configuration.FlagBuiltInTemplateUpdate = true;
                    }
                    Configuration.FlagNewTemplateAdd = true;
                    newTemplate.IsUpTodate = true;
                    newTemplate.NumDownload += 1;
                    // Reloading the marks lets the next list load report this template as up to
                    // date.
                    templateMarkList = LocalTemplateManager.GetAllLocalTemplateMark();
                }
                else
                {
                    // A null file name restores the buttons that were visible before the click.
                    newTemplate.IsDownload = bOriginalIsDownload;
                    newTemplate.IsUpdate = bOriginalIsUpdate;
                    e.Result = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the download or the local save restore the buttons and are
                // reported in a message box.
                if (newTemplate.loading != null)
                {
                    newTemplate.loading.Stop();
                }
                newTemplate.IsDownload = bOriginalIsDownload;
                newTemplate.IsUpdate = bOriginalIsUpdate;
                MessageBox.Show(ex.Message.ToString(), "Fabrikam OS Optimization Tool", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Expects the clicked Button, whose DataContext is the template; the server call runs on a
        /// worker.
        /// </summary>
        private void Like(object obj)
        {
            Button btn = obj as Button;
            TemplateInfoViewModel selectedPublicTemplate = (TemplateInfoViewModel)btn.DataContext;
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += new DoWorkEventHandler(bw_DoWorkLike);
                bw.RunWorkerAsync(selectedPublicTemplate);
            }
        }

        /// <summary>
        /// Likes or unlikes on the server according to the current IsLike, and only after that call
        /// returns does it flip IsLike and adjust NumLike. If the call throws, the local state
        /// stays unchanged and the error is shown.
        /// </summary>
        void bw_DoWorkLike(object sender, DoWorkEventArgs e)
        {
            TemplateInfoViewModel item = e.Argument as TemplateInfoViewModel;
            String id = item.TemplateInfo.Id;

            try {
                if (!item.IsLike)
                {
                    PublicTemplateManager.Like(id);
                }
                else
                {
                    PublicTemplateManager.Unlike(id);
                }
                item.IsLike = !item.IsLike;
                if (item.IsLike)
                {
                    item.NumLike += 1;
                }
                else if (item.NumLike > 0)
                {
                    item.NumLike -= 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Fabrikam OS Optimization Tool", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Public so that ConfigRepositoryViewModel can reload after saving repositories. It marks
        /// comments for reload, clears ChangeLogs and the current list, then starts a new load with
        /// the current filter.
        /// </summary>
        public void Refresh(object obj)
        {
            refresh = true;
            ChangeLogs.Clear();
            PublicTemplateCollection.Clear();
            ShowTemplateList();
        }

        /// <summary>
        /// The loading flags and disabled controls are set before the workers start, and the list
        /// and comment workers then run in parallel.
        /// </summary>
        private void ShowTemplateList()
        {
            IsDataLoading = true;
            IsLoadComplete = !IsDataLoading;
            IsEnabledControls();
            FillTemplateList(Filter);
            GetComments();
        }
        private void GetComments()
        {
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += new DoWorkEventHandler(bw_DoWorkGetComments);
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reloads comments only while the static refresh flag is set, so repeated list loads
        /// without a Refresh do not fetch them again.
        /// </summary>
        void bw_DoWorkGetComments(object sender, DoWorkEventArgs e)
        {
            if (refresh)
            {
                CommentManager.RefreshComments();
                refresh = false;
            }
        }
        /// <summary>
        /// Clearing IsNoTemplate hides the empty-list message while loading.
        /// </summary>
        private void FillTemplateList(ListFilter listFilter)
        {
            IsNoTemplate = false;
            IsDataLoading = true;
            IsLoadComplete = !IsDataLoading;
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += new DoWorkEventHandler(bw_DoWorkList);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunListWorkerCompleted);
                bw.RunWorkerAsync(listFilter);
            }
        }
        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so the bound properties are
        /// updated there. It re-enables the controls in every case. A non-null collection result is
        /// published and, if IsUpdateOnlyChecked is set, trimmed to templates with updates.
        /// </summary>
        private void bw_RunListWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            IsDataLoading = false;
            IsEnabledControls();
            if (e.Result != null && e.Result is ObservableCollection<TemplateInfoViewModel>)
            {
                try
                {
                    PublicTemplateCollection = e.Result as ObservableCollection<TemplateInfoViewModel>;
                    if (IsUpdateOnlyChecked)
                    {
                        FindUpdateOnly();
                    }
                    // Success returns early; a null result (a failed fetch or no templates) or a
                    // list emptied by the update-only filter falls through to the no-template
                    // state below.
                    if (PublicTemplateCollection.Count > 0)
                    {
                        // With no TemplateManagement.viewId, the first template is selected;
                        // otherwise the template with that id is selected, or null if none
                        // matches.
                        if (TemplateManagement.viewId == null || TemplateManagement.viewId.Equals(""))
                        {
                            SelectedPublicTemplate = PublicTemplateCollection[0];
                        }
                        else
                        {
                            SelectedPublicTemplate = PublicTemplateCollection.Where(templateInfoViewModel => templateInfoViewModel.TemplateInfo.Id.Equals(TemplateManagement.viewId)).FirstOrDefault();
                        }
                        IsLoadComplete = !IsDataLoading;
                        IsTemplate = true;
                        IsNoTemplate = !IsTemplate;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            IsLoadComplete = false;
            IsTemplate = false;
            IsNoTemplate = !IsTemplate;

        }
        /// <summary>
        /// Runs on the worker thread and fetches templates with the ListFilter passed in. A null or
        /// empty list leaves e.Result null, which the completion handler treats as no templates.
        /// </summary>
        private void bw_DoWorkList(Object sender, DoWorkEventArgs e)
        {
            List<TemplateInfo> templates = new List<TemplateInfo>();
            try
            {
                Object item = e.Argument;
                templates = PublicTemplateManager.ListAllPublicTemplates(item as ListFilter);

                if (templates != null && templates.Count > 0)
                {
                    likedIds = PublicTemplateManager.GetLikedIds();
                    ObservableCollection<TemplateInfoViewModel> templateInfoViewModelCollection = new ObservableCollection<TemplateInfoViewModel>();

                    foreach (TemplateInfo template in templates)
                    {
                        TemplateInfoViewModel templateInfoViewModel = new TemplateInfoViewModel();
                        // Ids must parse as integers; a non-numeric id throws and ends in the
                        // catch below. Ids from 636008 to 636023 inclusive keep their publisher
                        // and every other id is set to Community, so "636010" keeps it and
                        // "700000" becomes Community.
                        int iTempId = int.Parse(template.Id);
                        if (iTempId < 636008 || iTempId > 636023)
                        {
                            template.Publisher = PublisherType.Community;
                        }
                        templateInfoViewModel.TemplateInfo = template;       // just id, name, desc,..

                        // Only the id and version are compared with the local marks to decide the
                        // status.
                        TemplateMark templateMark = new TemplateMark();
                        templateMark.Id = template.Id;
                        templateMark.Version = template.Version;

                        PublicTemplateManager.Status status = PublicTemplateManager.GetDownloadStatus(templateMark, templateMarkList);

                        // Each listed status sets exactly one of the three flags; any other status
                        // leaves all three false.
                        switch (status)
                        {
                            case PublicTemplateManager.Status.DownLoad:
                                templateInfoViewModel.IsDownload = true;
                                templateInfoViewModel.IsUpdate = false;
                                templateInfoViewModel.IsUpTodate = false;
                                break;
                            case PublicTemplateManager.Status.Update:
                                templateInfoViewModel.IsUpdate = true;
                                templateInfoViewModel.IsDownload = false;
                                templateInfoViewModel.IsUpTodate = false;
                                break;
                            case PublicTemplateManager.Status.UpToDate:
                                templateInfoViewModel.IsUpTodate = true;
                                templateInfoViewModel.IsUpdate = false;
                                templateInfoViewModel.IsDownload = false;
                                break;
                        }
                        
                        templateInfoViewModel.IsLike = likedIds.Contains(template.Id);

                        templateInfoViewModelCollection.Add(templateInfoViewModel);
                    }
                    e.Result = templateInfoViewModelCollection;
                }
            }
            catch (Exception ex)
            {
                // Any failure while fetching or wrapping is reported as a connection failure and
                // leaves the result null.
                MessageBox.Show("Connect to public repository failed.", "Fabrikam OS Optimization Tool", MessageBoxButton.OK, MessageBoxImage.Hand);
                e.Result = null;
            }
        }
        /// <summary>
        /// Opens the repository dialog modally, passing this view model so that its OK can call
        /// Refresh.
        /// </summary>
        private void Config(object obj)
        {
            ConfigRepository configRepository = new ConfigRepository();
            ConfigRepositoryViewModel configRepositoryViewModel = new ConfigRepositoryViewModel(this);
            configRepository.DataContext = configRepositoryViewModel;
            configRepository.ShowDialog();
        }
        /// <summary>
        /// Opens the comment dialog prefilled with the selected template's name and id; for name
        /// Sample and id 123 the text is "Sample (#123#)".
        /// </summary>
        private void AddComment(object obj)
        {
            AddComment addComment = new AddComment();
            String contentString = SelectedPublicTemplate.TemplateInfo.Name + " (#" + SelectedPublicTemplate.TemplateInfo.Id + "#)";
            AddCommentViewModel addCommentViewModel = new AddCommentViewModel(contentString);
            addComment.DataContext = addCommentViewModel;
            addComment.ShowDialog();
        }

        /// <summary>
        /// Removes every entry whose IsUpdate is false, iterating backwards so that RemoveAt does
        /// not skip items: for [A(update), B, C(update)], index 2 stays and index 1 is removed,
        /// giving [A, C].
        /// </summary>
        public void FindUpdateOnly()
        {
            tempTemplateCollection = new ObservableCollection<TemplateInfoViewModel>(PublicTemplateCollection); // 将public放到tmp中
            for (int i = PublicTemplateCollection.Count - 1; i >= 0; i--)
            {
                TemplateInfoViewModel temp = PublicTemplateCollection[i];
                if (!temp.IsUpdate)
                {
                    PublicTemplateCollection.RemoveAt(i);
                    continue;
                }
            }
        }
        /// <summary>
        /// Set only by FindUpdateOnly and null until then.
        /// </summary>
        ObservableCollection<TemplateInfoViewModel> tempTemplateCollection = null;
        /// <summary>
        /// Restores the full list saved by the last FindUpdateOnly; if called before any
        /// FindUpdateOnly, it sets the collection to null.
        /// </summary>
        public void NotFindUpdateOnly()
        {
            PublicTemplateCollection = tempTemplateCollection;
        }
    }
}
