/*
 * Enables Windows Update with the chosen feature and quality deferrals, writes an automatic-update
 * policy value through a reg command, and then runs the update step template through two modal
 * progress dialogs: analysis first, execution second. Restoring runs through the same two dialogs
 * after the DAL recovers the settings, and the backup file at CAction.RecoverWindowsUpdateConfig
 * is deleted afterwards whether or not the restore succeeded. The restore button is enabled when
 * Check finds that file and after a successful enable, and it is disabled after a successful
 * restore or a failed enable.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using GarsaNex.DAL;
using OSOT.Common;
using System.IO;
using System.Xml;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for Update.xaml
    /// </summary>
    public partial class Update : Page
    {
        public bool IsEnableRestoreSettingBtn;
        private WindowsUpdateDal WindowsUpdateDAL = new WindowsUpdateDal();
        private WindowsUpdateSettingTemplateControl WindowsUpdateCtl = new WindowsUpdateSettingTemplateControl();

        public Update()
        {
            InitializeComponent();
            btn_DeferFeatureUpdate.IsChecked = true;
            btn_DeferQualityUpdate.IsChecked = false;
        }

        private void Check(object sender, RoutedEventArgs e)
        {
            btnRestoreSettings.IsEnabled = File.Exists(CAction.RecoverWindowsUpdateConfig);
        }
        private void btnEnableUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs on its own thread and is not awaited, so the registry write can still be in
                // progress while the steps below run, and its exceptions never reach this catch.
                ConfigureOfficeUpdate();

                bool isDeferFeatureUpdateChecked = btn_DeferFeatureUpdate.IsChecked.GetValueOrDefault();
                bool isDeferQualityUpdateChecked = btn_DeferQualityUpdate.IsChecked.GetValueOrDefault();

                WindowsUpdateDAL.EnableWindowsUpdate(isDeferFeatureUpdateChecked, isDeferQualityUpdateChecked);
                AnalyzeAndExecuteStep(WindowsUpdateCtl.GetWindowsUpdateStepTemplate());
                ShowDialog("Succeeded", "Succeeded to enable WindowsUpdate and backup current WindowsUpdate settings.");
                btnRestoreSettings.IsEnabled = true;
            }
            catch (Exception)
            {
                ShowDialog("Failed", "Failed to enable WindowsUpdate.");
                btnRestoreSettings.IsEnabled = false;
            }
        }

        private void btnRunUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Windows Update settings page through its ms-settings URI instead of
            // starting an update here.
            Process.Start("ms-settings:windowsupdate");
        }

        private void btnRestoreSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowsUpdateDAL.RecoverWindowsUpdate();
                AnalyzeAndExecuteStep(WindowsUpdateCtl.GetWindowsUpdateStepTemplate());
                ShowDialog("Succeeded", "Succeeded to restore WindowsUpdate settings");
                btnRestoreSettings.IsEnabled = false;
            }
            catch (Exception)
            {
                ShowDialog("Failed", "Failed to restore WindowsUpdate.");
            }
            finally
            {
                // Because this runs in finally, the backup is removed after a failed restore too,
                // and the next Check will then find no file.
                if (File.Exists(CAction.RecoverWindowsUpdateConfig))
                {
                    File.Delete(CAction.RecoverWindowsUpdateConfig);
                }
            }
        }

        private void ShowDialog(string title, string text)
        {
            var result = System.Windows.Forms.MessageBox.Show(text, title);
        }

        private void AnalyzeAndExecuteStep(XmlDocument xmlDoc)
        {
            // Both dialogs receive the same template, and because ShowDialog blocks, the analysis
            // pass closes before the execution pass opens.
            ProgressBar ProgressBar = new ProgressBar(xmlDoc, ActionName.Analyse);
            ProgressBar.ShowDialog();
            ProgressBar = null;

            ProgressBar = new ProgressBar(xmlDoc, ActionName.WindowsUpdate);
            ProgressBar.ShowDialog();
            ProgressBar = null;
        }

        private void ConfigureOfficeUpdate()
        {
            string cmd = "reg ADD \"HKEY_LOCAL_MACHINE\\software\\policies\\microsoft\\office\\16.0\\common\\officeupdate\" /v enableautomaticupdates /t REG_DWORD /d {0} /f";
            // A ticked box means skip, so it writes 0x0 to turn automatic updates off; unticked
            // writes 0x1.
            bool isSkipUpdate = btn_OfficeUpdate.IsChecked.GetValueOrDefault();

            Thread thread = new Thread(() =>
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    // The /f switch makes reg overwrite an existing value without prompting.
                    ps.AddScript(string.Format(cmd, isSkipUpdate ? "0x0" : "0x1"));
                    ps.Invoke();
                }
            });
            thread.Start();
        }


    }
}
