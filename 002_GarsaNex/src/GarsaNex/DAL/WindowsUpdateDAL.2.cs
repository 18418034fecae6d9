/*
 * Builds the Windows Update execution-step document for enabling or recovering Windows Update,
 * through one WindowsUpdateSettingTemplateControl kept for the object's life. Each action loads
 * the template, selects its step groups, picks LGPO steps when CommonHelper finds the LGPO
 * executable and plain registry steps otherwise, backs up or recovers the related items, and
 * removes unselected steps. GetExecutionStep returns the document from the same control, so it
 * reflects the last action run; errors are logged and rethrown.
 */
using System;
using System.Xml;
using System.Management.Automation;
using System.IO;
using GarsaNex.Common;
using GarsaNex.Helper;
using _Logger;

namespace GarsaNex.DAL
{
    class WindowsUpdateDAL
    {
        WindowsUpdateSettingTemplateControl wuCtl = new WindowsUpdateSettingTemplateControl();

        public void EnableWindowsUpdate()
        {
            try
            {
                string lgpoPath = string.Empty;

                // Loading comes first so the selection calls below act on the loaded template.
                wuCtl.LoadXmlDocWithoutNamespace();
                wuCtl.UpdateNodeSelectionByGroupName("Enable WindowsUpdate", true);
                if (CommonHelper.GetLGPOExePath(ref lgpoPath))
                {
                    // With LGPO, registry values are backed up through LGPO and the enable script
                    // is written to a fixed path for the LGPO step.
                    wuCtl.BackupRegistrySettingsByLGPO(WindowsUpdateSetting.RegistryKeys);
                    string script = CommonHelper.GetEmbeddedResourceContent("GarsaNex.Tool.WindowsUpdate.enable_wu.txt");
                    File.WriteAllText(@"C:\ProgramData\EvteTo\OSOT\enable_wu.txt", script);
                    wuCtl.UpdateNodeSelectionByGroupName("Enable WindowsUpdate related registry items", true);
                    wuCtl.UpdateLGPOExecutionStep("Enable WindowsUpdate by LGPO", lgpoPath, true);
                }
                else
                {
                    // Without LGPO, values are backed up as serialized objects and the LGPO step
                    // is deselected, so RemoveUnselectedStep drops it.
                    wuCtl.BackupRegistrySettingsBySerializableObject(WindowsUpdateSetting.RegistryKeys);
                    wuCtl.UpdateNodeSelectionByGroupName("Enable WindowsUpdate related registry items", true);
                    wuCtl.UpdateSingleNodeSelection("Enable WindowsUpdate by LGPO", false);
                }
                // Scheduled tasks and services are backed up either way.
                wuCtl.BackupScheduledTask(WindowsUpdateSetting.ScheduledTasks);
                wuCtl.BackupService(WindowsUpdateSetting.Services);
                wuCtl.RemoveUnselectedStep();
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, ex);
				throw ex;
            }
        }

        public void RecoverWindowsUpdate()
        {
            try
            {
                wuCtl.LoadXmlDocWithoutNamespace();
                wuCtl.UpdateNodeSelectionByGroupName("Recover WindowsUpdate", true);
                string LGPOExecutionStepPath = string.Empty;

                // The loop below tests this path, not the returned flag, to choose how registry
                // values are recovered.
                if (CommonHelper.GetLGPOExePath(ref LGPOExecutionStepPath))
                {
                    wuCtl.UpdateLGPOExecutionStep("Recover WindowsUpdate by LGPO", LGPOExecutionStepPath, true);
                    wuCtl.UpdateNodeSelectionByGroupName("Recover WindowsUpdate related registry items", true);
                }
                else
                {
                    wuCtl.UpdateNodeSelectionByGroupName("Recover WindowsUpdate related registry items", true);

                    wuCtl.UpdateSingleNodeSelection("Recover WindowsUpdate by LGPO", false);
                }

                foreach (string backupFile in WindowsUpdateSetting.BackupFiles)
                {
                    // REG_ entries are recovered individually only when the path is empty;
                    // otherwise they match no branch and are skipped, like the .txt names.
                    // "REG_AUOptions" recovers AUOptions, "ST_Backup Scan" the task Backup Scan.
                    if (backupFile.StartsWith("REG_") && string.IsNullOrEmpty(LGPOExecutionStepPath))
                    {
                        RegistrySetting regSetting = CommonHelper.ResolveObject<RegistrySetting>(backupFile);
                        wuCtl.RecoverRegistrySetting(regSetting, backupFile.Replace("REG_", string.Empty));
                    }
                    else if (backupFile.StartsWith("ST_"))
                    {
                        WindowsUpdateSchTask schTask = CommonHelper.ResolveObject<WindowsUpdateSchTask>(backupFile);
                        wuCtl.RecoverSchTask(schTask, backupFile.Replace("ST_", string.Empty));
                    }
                    else if (backupFile.StartsWith("SV_"))
                    {
                        WindowsService service = CommonHelper.ResolveObject<WindowsService>(backupFile);
                        wuCtl.RecoverService(service, backupFile.Replace("SV_", string.Empty));
                    }
                }

                wuCtl.RemoveUnselectedStep();
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the document shaped by the last EnableWindowsUpdate or RecoverWindowsUpdate
        /// call.
        /// </summary>
        public XmlDocument GetExecutionStep()
        {
            return wuCtl.GetWindowsUpdateStepTemplate();
        }
    }
}
