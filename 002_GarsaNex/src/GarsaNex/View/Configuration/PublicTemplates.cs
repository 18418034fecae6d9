/*
 * Code-behind for a page listing public templates. Combo boxes, a search box and an update-only
 * check box drive a PublicTemplateViewModel, and selecting a template fills in its change log,
 * comments and website link. Change logs are fetched on a BackgroundWorker and kept in a static
 * LRU cache keyed by template id and shared by every instance of the page. The part of a log that
 * is shown depends on the template's state. The view model is created in page_loaded, and the
 * handlers that cast DataContext depend on that step having run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarsaNex.CloudTemplate;
using GarsaNex.LocalTemplate;
using GarsaNex.ViewModel.PublicTemplateViewModel;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for PublicTemplates.xaml
    /// </summary>
    public partial class PublicTemplates : Page
    {
        /// <summary>
        /// At most 200 template ids keep their change logs in the cache.
        /// </summary>
        private const int CACHE_CAPACITY = 200;
        private const long CACHE_EXPIRATIONMILLIS = 1200000; // ms = 20mins

        /// <summary>
        /// Stores change log that has been read from server.
        /// Changes Logs stored on the cache will expire within 20 minutes.
        /// </summary>
        public static GarsaNex.Common.LRUCache<String, List<ChangeLog>> ChangeLogs = new GarsaNex.Common.LRUCache<string, List<ChangeLog>>(CACHE_CAPACITY, CACHE_EXPIRATIONMILLIS);

        public PublicTemplates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each load creates a fresh view model, replacing any earlier one. It then climbs the
        /// visual tree to the hosting MainWindow to hide its notification element.
        /// </summary>
        private void page_loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = new PublicTemplateViewModel();

            //Close notification management.
            DependencyObject obj = VisualTreeHelper.GetParent(this);
            // The loop moves up one parent at a time until it reaches the MainWindow that hosts
            // the page.
            while (!(obj is MainWindow))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            MainWindow mainWindow = obj as MainWindow;
            mainWindow.notify.Visibility = Visibility.Collapsed;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A refresh runs only when all three combos have a selection, so changes made while
            // some are still empty do not trigger a reload.
            if (cmbOS.SelectedValue != null && cmbPublisher.SelectedValue != null && cmbSort.SelectedValue != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// After narrowing the list to updatable templates, the first one is selected. If none are
        /// left, the flags switch the view to its empty state.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
            if (dataContext != null)
            {
                dataContext.FindUpdateOnly();

                if (dataContext.PublicTemplateCollection.Count > 0)
                {
                    dataContext.SelectedPublicTemplate = dataContext.PublicTemplateCollection[0];
                }
                else
                {
                    dataContext.IsNoTemplate = true;
                    dataContext.IsLoadComplete = false;
                }
            }
        }

        /// <summary>
        /// The flags and the selection are reset only when the restored list has items; an empty
        /// list leaves the flags as they were.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
            if (dataContext != null)
            {
                dataContext.NotFindUpdateOnly();

                if (dataContext.PublicTemplateCollection.Count > 0)
                {
                    dataContext.IsNoTemplate = false;
                    dataContext.IsLoadComplete = true;
                    dataContext.SelectedPublicTemplate = dataContext.PublicTemplateCollection[0];
                }
            }
        }

        private void Refresh()
        {
            PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
            // Reloads the list using the filters and search text currently held by the view model.
            dataContext.Refresh(null);
        }

        #region ChangeLog event handler
        /// <summary>
        /// Appends a change log entry to the log text.
        /// </summary>
        /// <param name="changeLog"></param>
        /// <param name="log"></param>
        private void AppendLog(ChangeLog changeLog, ref String log)
        {
            // Each entry adds three lines: "Version " with the version, the log text, and a blank
            // line. For example, version 1.2 with log "Fix" gives "Version 1.2", "Fix", "".
            log += "Version " + changeLog.Version + Environment.NewLine;
            log += changeLog.Log + Environment.NewLine;
            log += Environment.NewLine;
        }

        /// <summary>
        /// For DownLoad, every entry is appended in list order. For Update, only entries newer than
        /// the version recorded in templateMarkList for the selected template are appended. For
        /// UpToDate, only the first entry whose version string equals that recorded version is
        /// appended. Any other status returns an empty string.
        /// </summary>
        private String GetDetailLogs(PublicTemplateManager.Status status, List<ChangeLog> changLogList)
        {
            PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
            String result = String.Empty;

            switch (status)
            {
                case PublicTemplateManager.Status.DownLoad:
                    foreach (ChangeLog changeLog in changLogList)
                    {
                        AppendLog(changeLog, ref result);
                    }
                    break;
                case PublicTemplateManager.Status.Update:
                    // System.Version compares each numeric part in turn, so with "1.9" recorded,
                    // entries "1.10" and "2.0" are appended while "1.8" is not.
                    String version = dataContext.templateMarkList.Where(mark => mark.Id.Equals(dataContext.SelectedPublicTemplate.TemplateInfo.Id)).Select(mark => mark.Version).FirstOrDefault();
                    Version latest = new System.Version(version);

                    foreach (ChangeLog changeLog in changLogList)
                    {
                        try
                        {
                            Version v = new Version(changeLog.Version);
                            if (v > latest)
                            {
                                AppendLog(changeLog, ref result);
                            }
                        }
                        catch (Exception)
                        {
                            //do nothing.
                        }
                    }
                    break;
                case PublicTemplateManager.Status.UpToDate:
                    String versionOnServer = dataContext.templateMarkList.Where(mark => mark.Id.Equals(dataContext.SelectedPublicTemplate.TemplateInfo.Id)).Select(mark => mark.Version).FirstOrDefault();

                    foreach (ChangeLog changeLog in changLogList)
                    {
                        // The match is on exact strings, so "1.2" and "1.2.0" do not match here.
                        if (changeLog.Version.Equals(versionOnServer))
                        {
                            AppendLog(changeLog, ref result);
                            break;
                        }
                    }
                    break;
            }

            return result;
        }

        private void TemplateItemsCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
            if (dataContext.SelectedPublicTemplate == null || dataContext.SelectedPublicTemplate.TemplateInfo == null)
            {
                return;
            }

            // Cleared first so the previous template's log is not left showing while this one
            // loads.
            dataContext.ChangeLog = String.Empty;

            // Retrieves a change log from the server.
            // Stored on a Dictionary and then add the change logs to the textbox.

            // if a change log exists on Cache, add to the textbox control.
            String templateId = dataContext.SelectedPublicTemplate.TemplateInfo.Id;
            
            List<ChangeLog> changeLogs = new List<ChangeLog>();           

            // TryGet replaces the list created above with the cached list. The cached-display
            // block below runs whenever that out value is non-null.
            bool IsExist = ChangeLogs.TryGet(templateId, out changeLogs);

            //IF CACHE EXPIRED: RUN BACKGROUND WORKER.
            if (!IsExist)
            {
                // On a cache miss, the log is fetched off the UI thread. bw_DoWorkGetLogs receives
                // the id, and bw_DoWorkGetLogsCompleted displays the result.
                using (System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker())
                {
                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWorkGetLogs);
                    bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_DoWorkGetLogsCompleted);
                    bw.RunWorkerAsync(templateId);
                }
            }

            //Add change logs from Cache.
            if (changeLogs != null)
            { 
                //Display change log for UpToDate template.
                if (dataContext.SelectedPublicTemplate.IsUpTodate)
                {
                    dataContext.ChangeLog = GetDetailLogs(PublicTemplateManager.Status.UpToDate, changeLogs);
                }

                //Display change log for out of updated template that can be downloaded.
                if (dataContext.SelectedPublicTemplate.IsDownload)
                {
                    dataContext.ChangeLog = GetDetailLogs(PublicTemplateManager.Status.DownLoad, changeLogs);
                }

                //Display change logs for downloaded template but new version available.
                if (dataContext.SelectedPublicTemplate.IsUpdate)
                {
                    dataContext.ChangeLog = GetDetailLogs(PublicTemplateManager.Status.Update, changeLogs);
                }
            }

            // Retrieves user comments from the server.
            dataContext.Comments.Clear();
            // Comments are looked up with the id wrapped in '#', so "abc" becomes "#abc#". This
            // runs after the plain id has been used for the cache.
            templateId = "#" + templateId + "#";

            IEnumerable<GarsaNex.CloudTemplate.Comment> allComments = CommentManager.GetComments(templateId);
            dataContext.Comments = new ObservableCollection<CloudTemplate.Comment>(allComments);
            dataContext.IsNoComment = (dataContext.Comments.Count==0) ? true : false;

            //Description
            WebsiteLink.Inlines.Clear();
             
            // A null website becomes "", which adds an empty run to the link;
            // Hyperlink_RequestNavigate then does nothing for it.
            if (dataContext.SelectedPublicTemplate.TemplateInfo.Website == null)
                dataContext.SelectedPublicTemplate.TemplateInfo.Website = ""; 
            WebsiteLink.Inlines.Add(dataContext.SelectedPublicTemplate.TemplateInfo.Website);

            //Reset view id to default
            TemplateManagement.viewId = null;
            // Keeps the selected item visible, for example after the check box handlers select the
            // first item.
            TemplateItemsCtrl.ScrollIntoView(TemplateItemsCtrl.SelectedItem);
        }

        /// <summary>
        /// Runs on the worker thread. An empty response from GetChangeLog leaves the list empty and
        /// caches nothing.
        /// </summary>
        private void bw_DoWorkGetLogs(object sender, System.ComponentModel.DoWorkEventArgs e)
        {                   
            String templateId = e.Argument as String;
            List<ChangeLog> changeLogs = new List<ChangeLog>();                       
            String xmlAsString = PublicTemplateManager.GetChangeLog(templateId);
                
            if (!xmlAsString.Equals(String.Empty))
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver set, external references in the XML are not fetched while it
                // loads.
                doc.XmlResolver = null;
                doc.LoadXml(xmlAsString);
                changeLogs = PublicTemplateManager.ParseChangeLog(doc);

                // if change log for a particular template does not exists, 
                // add to the Cache.
                ChangeLogs.Set(templateId, changeLogs);
            }

            // The id is returned together with its list so the completion handler can check that
            // the result still belongs to the current selection.
            Dictionary<String, List<ChangeLog>> resultDic = new Dictionary<string, List<ChangeLog>>();
            resultDic.Add(templateId, changeLogs);     

            e.Result = resultDic;
        }

        /// <summary>
        /// Runs back on the UI thread. It returns early if nothing is selected or if the worker
        /// threw.
        /// </summary>
        private void bw_DoWorkGetLogsCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
            if (dataContext.SelectedPublicTemplate == null)
            {
                return;
            }

            // Display change logs

            if (e.Error != null)
            {
                return;
            }

            Dictionary<String, List<ChangeLog>> templateChangeLogKVP = e.Result as Dictionary<String, List<ChangeLog>>;
            String templateId = dataContext.SelectedPublicTemplate.TemplateInfo.Id;

            // If the user picked another template while the fetch ran, the current id is not the
            // key and the result is dropped. The flag order matches the cached path.
            if (templateId != null && templateChangeLogKVP.ContainsKey(templateId))
            {
                if (dataContext.SelectedPublicTemplate.IsUpTodate)
                {
                    dataContext.ChangeLog = GetDetailLogs(PublicTemplateManager.Status.UpToDate, templateChangeLogKVP[templateId]);
                }
                if (dataContext.SelectedPublicTemplate.IsDownload)
                {
                    dataContext.ChangeLog = GetDetailLogs(PublicTemplateManager.Status.DownLoad, templateChangeLogKVP[templateId]);
                }
                if (dataContext.SelectedPublicTemplate.IsUpdate)
                {
                    dataContext.ChangeLog = GetDetailLogs(PublicTemplateManager.Status.Update, templateChangeLogKVP[templateId]);
                }
            }
        }
        #endregion


        /// <summary>
        /// On Return, the search text is copied into the view model and the list is reloaded.
        /// </summary>
        private void Search_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Return))
            {
                PublicTemplateViewModel dataContext = this.DataContext as PublicTemplateViewModel;
                dataContext.Search = txtboxSearch.Text;
                Refresh();
            }
        }

        /// <summary>
        /// Opens the link text in the default handler only when it parses as an absolute http or
        /// https URI; a text with no scheme opens nothing. The event is marked handled whenever the
        /// text is non-empty.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            var run = (sender as System.Windows.Documents.Hyperlink).Inlines.FirstOrDefault() as System.Windows.Documents.Run;
            String URI = run.Text;

            if (URI != null && URI != "")
            {
                Uri website;
                if (Uri.TryCreate(URI.Trim(), UriKind.Absolute, out website)
                    && (website.Scheme == Uri.UriSchemeHttp || website.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(website.AbsoluteUri));
                }
                e.Handled = true;
            }
        }
    }
}
