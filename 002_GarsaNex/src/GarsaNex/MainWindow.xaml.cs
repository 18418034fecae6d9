/*
 * Runs the application's main WPF window. The constructor loads resources, builds the UI,
 * initializes the repository and pins the working directory to the executable's folder. It shows
 * the update tab only on three OS versions and points the history archive at a per-machine folder.
 * On load it creates the template management page, can queue a post-reboot restore, and starts two
 * background workers: one reveals the new-version button and one reveals the notify indicator. A
 * preview mouse handler on the tab control stops the user leaving the template tab with unsaved
 * edits. On unload the restore state is saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Diagnostics;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using GarsaNex.CloudTemplate;
using GarsaNex.RestoreMechanism;
using GarsaNex.LocalTemplate;
using GarsaNex.Common;
using GarsaNex.CLI;
using OSOT.CloudTemplate;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarsaNex
{
   public partial class MainWindow : Window
   {
      #region
       private TemplateManagement templateManagement;
      #endregion

      #region Public
      public MainWindow()
       {
           UnitTestHelper.LoadResources(this);

           InitializeComponent();

            InitRepository();

            // run from the application folder
            var currentFolder = System.AppDomain.CurrentDomain.BaseDirectory;
            // Relative paths used later resolve against the application folder, however the
            // process was started.
            System.IO.Directory.SetCurrentDirectory(currentFolder);


           OSVERSION version = CommonHelper.GetCurrentOSVersion();
           // On any other version the update tab keeps whatever visibility the XAML gives it.
           if (version == OSVERSION.WINDOWS_10
               || version == OSVERSION.WINDOWS_SERVER_2016
               || version == OSVERSION.WINDOWS_SERVER_2019)
           {
               tabUpdate.Visibility = Visibility.Visible;
           }

           // The path has the form root\Archive\machine-name, so each machine keeps its history in
           // its own folder.
           HistoryManager.Instance.ArchiveFolder = LocalTemplateManager.GetPublicTemplateRootPath() + "\\Archive\\" + System.Environment.MachineName;
       }

      #endregion

      #region private

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         //Init template management
         this.templateManagement = new TemplateManagement();

         // Background priority queues StartRestore behind pending higher-priority dispatcher work
         // such as layout and rendering, so the window can finish appearing first.
         if (CmdOptions.RestoreOptimizeAfterReboot)
         {
            // allow other stuff to complete before running
            this.Dispatcher.BeginInvoke(new Action(StartRestore),
               System.Windows.Threading.DispatcherPriority.Background);
         }

         versionLable.Content = GetVersionLabel();

         // then do a time consuming version check to not delay load
         using (var bw = new BackgroundWorker())
         {
            bw.DoWork += bwVersionCheck_DoWork;
            bw.RunWorkerCompleted += bwVersionCheck_RunWorkerCompleted;
            bw.RunWorkerAsync();
         }

         // and whether a public template has a newer version than the local one
         using (var bw = new BackgroundWorker())
         {
            bw.DoWork += bw_DoWorkNotify;
            bw.RunWorkerCompleted += bw_RunWorkerCompletedNotify;
            bw.RunWorkerAsync();
         }
      }

      private void bw_RunWorkerCompletedNotify(object sender, RunWorkerCompletedEventArgs e)
      {
         // Error is checked first because reading Result on a failed worker throws. Only a true
         // bool shows the indicator.
         if (e.Error == null && e.Result is bool && (bool)e.Result)
         {
            notify.Visibility = Visibility.Visible;
         }
      }

      private void bwVersionCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         if (e.Result != null && e.Result is string)
         {
            string onlineVersion = e.Result as string;
            string curVersion = GetVersion();

            // make button visible if online version different
            if (
               onlineVersion != null
               && onlineVersion != String.Empty
               && curVersion != null
               && curVersion != String.Empty
               && onlineVersion.Contains(curVersion) == false)
            {
               btnNewVersion.Visibility = Visibility.Visible;
            }
         }
      }

      private void bwVersionCheck_DoWork(object sender, DoWorkEventArgs e)
      {
         string Version = VersionManager.GetFlingVersion();
         e.Result = Version;
      }

      private void bw_DoWorkNotify(object sender, DoWorkEventArgs e)
      {
         bool bNotify = false;
         // A null list yields no notification, and Result stays false.
         var PublicTemplates = PublicTemplateManager.ListAllPublicTemplates(null);
         if (PublicTemplates != null) { 
            var structured = LocalTemplateManager.GetAllLocalTemplateMark();
            foreach(var remote in PublicTemplates)
            {
               TemplateMark mark = new TemplateMark();
               mark.Id = remote.Id;
               mark.Version = remote.Version;
               // Each remote template's id and version are compared with the local marks. The loop
               // stops at the first Update status, since one is enough to notify.
               var status = PublicTemplateManager.GetDownloadStatus(mark, structured);
               if (PublicTemplateManager.Status.Update == status) { 
                  bNotify = true;
                  break;
               }
            }
         }
         e.Result = bNotify;
      }

      /// <summary>
      /// Returns an empty string if GetVersion fails.
      /// </summary>
      private string GetVersionLabel()
      {
         string strValue = string.Empty;
         try
         {
            strValue = string.Empty;
            var version = GetVersion();
            strValue = strValue + version;
         }
         catch (Exception) { }
         return strValue;
      }

      private static string GetVersion()
      {
         string strValue = string.Empty;
         try
         {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            strValue = strValue + version.Major.ToString();
            strValue = strValue + version.Minor.ToString();
            strValue = strValue + version.Build.ToString();
            strValue = strValue + version.Revision.ToString();
         }
         catch (Exception) { }
         return strValue;
      }

      private void StartRestore()
      {
         // A false result leaves nothing to restore, so no message is shown.
         if (OptimizeAfterReboot.LoadInstance())
         {
            // The final argument of 30000 matches the 30-second wait stated in the message.
            // RestoreState runs only after the box returns.
            System.Windows.Forms.MessageBoxEx.Show(
               "Waiting 30 seconds for machine cool off...",
               "Restore Mode",
               System.Windows.Forms.MessageBoxButtons.OK,
               System.Windows.Forms.MessageBoxIcon.Information,
               30000U); // 30 seconds
            OptimizeAfterReboot.Instance.RestoreState();
         }
      }

      private void Window_Unloaded(object sender, RoutedEventArgs e)
      {
         // Persists the restore state so a later start with the restore option can load it.
         OptimizeAfterReboot.SaveInstance();
      }

      private void tabControlVMware_PreLeftBtnDown(object sender, MouseButtonEventArgs e)
      {
         DependencyObject dep = e.OriginalSource as DependencyObject;
         // A Run is a text element, not a Visual, and VisualTreeHelper.GetParent throws for such
         // objects. Clicks on text runs are therefore ignored.
         if (dep is Run)
         {
            return;
         }
         // Walks up from the clicked element until it reaches the TabItem that contains it.
         while ((dep != null) && !(dep is TabItem))
         {
            dep = VisualTreeHelper.GetParent(dep);
         }

         TabItem tabItem = dep as TabItem;
         if (tabItem == null)
            return; // avoid error for using template page content "IsHitTestVisible = false;" case

         // Acts only when the click lands on a different tab while the template tab is selected.
         if (
            dep is TabItem
            && !(dep as TabItem).Name.Equals("tabITemplate")
            && this.tabITemplate.IsSelected
            )
         {
            // Taken from the frame's content because the page shown there may not be the instance
            // created in Window_Loaded.
            templateManagement = this.frameTemplateManagement.Content as TemplateManagement;

            if (templateManagement.bGroupModified || templateManagement.bStepModified)
            {
               DialogResult result = System.Windows.Forms.MessageBox.Show(
                     string.Format("{0} had been changed, Do you want to save before leave?", templateManagement.SelectedTemplateFileViewModel.Name),
                     "Warning", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);

               // Marking the event handled stops the click, so the template tab stays selected.
               if (System.Windows.Forms.DialogResult.Cancel == result)
               {
                  e.Handled = true;
                  return;
               }
               else if (System.Windows.Forms.DialogResult.Yes == result)
               {
                  this.templateManagement.SaveTemplate();
               }
               // Both Yes and No reach here, and No switches tabs without saving. The handler is
               // detached while the selection is set in code and attached again afterwards.
               // Deselecting and then selecting forces the clicked tab to become selected.
               this.tabControlVMware.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(this.tabControlVMware_PreLeftBtnDown);
               if (tabItem.IsSelected)
               {
                  tabItem.IsSelected = false;
               }
               tabItem.IsSelected = true;
               this.tabControlVMware.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.tabControlVMware_PreLeftBtnDown);
            }
         }
      }

      private void tabControlVMware_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {

      }

      private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         Process.Start("http://labs.example/flings/os-optimization-tool");
      }

      private void TMLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         Process.Start("https://techzone.example/");
      }
      private void InitRepository()
      {
         RepositoryManager.InitRepository();
      }
      #endregion

      private void btnNewVersion_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // Any failure to open the page is swallowed.
            System.Diagnostics.Process.Start(@"https://labs.example/flings/os-optimization-tool");
         }
         catch
         {
            // ignore
         }
      }

      private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         Window win = sender as Window;

         // The threshold is 1000 device-independent pixels: at a width of 999 the logo panel is
         // hidden, and at 1000 it is shown. Hidden still reserves the panel's layout space.
         if (win.ActualWidth < 1000)
            logoPanel.Visibility = Visibility.Hidden;
         else
            logoPanel.Visibility = Visibility.Visible;
      }
   }
}
