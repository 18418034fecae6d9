/*
 * Holds the fixed names describing Windows Update state for backup and recovery: the step template
 * resource, twelve registry values, two services, two scheduled tasks and the backup file names.
 * Each backup name carries a REG_, SV_ or ST_ prefix followed by the registry value, service or
 * task name, and WindowsUpdateDAL strips the prefix to get that name. RegistrySetting,
 * WindowsUpdateSchTask and WindowsService are the serializable records read back from those
 * backups.
 */
using System;
using System.Collections.Generic;

namespace GarsaNex.Common
{
    class WindowsUpdateSetting
    {
        /// <summary>
        /// Embedded resource name of the step template XML.
        /// </summary>
        public static readonly string WindowsUpdateStepTemplate = "GarsaNex.Tool.WindowsUpdate.xml";
        /// <summary>
        /// Filled once by the static constructor before the class is first used; entries name a
        /// value by key path and value name only.
        /// </summary>
        public static readonly List<RegistrySetting> RegistryKeys = new List<RegistrySetting>();
        public static readonly string[] Services = new string[2] { "wuauserv", "UsoSvc" };
        public static readonly string[] ScheduledTasks = new string[2] { "Scheduled Start", "Backup Scan" };
        /// <summary>
        /// The twelve REG_ names match the value names in RegistryKeys, REG_Start being the Start
        /// value under the UsoSvc service key; the two .txt names carry no prefix and so take no
        /// part in prefix-based recovery.
        /// </summary>
        public static readonly string[] BackupFiles = new string[]{"REG_DoNotConnectToWindowsUpdateInternetLocations",
                                                                    "REG_SetDisableUXWUAccess",
                                                                    "REG_DisableWindowsUpdateAccess",
                                                                    "REG_DeferFeatureUpdatesPeriodInDays",
                                                                    "REG_DeferQualityUpdatesPeriodInDays",
                                                                    "REG_NoAutoUpdate",
                                                                    "REG_AUOptions",
                                                                    "REG_ScheduledInstallDay",
                                                                    "REG_ScheduledInstallTime",
                                                                    "REG_ScheduledInstallEveryWeek",
                                                                    "REG_AllowMUUpdateService",
                                                                    "REG_Start",
                                                                    "SV_wuauserv",
                                                                    "SV_UsoSvc",
                                                                    "ST_Backup Scan",
                                                                    "ST_Scheduled Start",
                                                                    "enable_wu.txt",
                                                                    "recover_wu.txt"};

        /// <summary>
        /// Eleven values lie under the Windows Update policy keys and one under the UsoSvc service
        /// key.
        /// </summary>
        static WindowsUpdateSetting()
        {
            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", @"SetDisableUXWUAccess"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", @"DoNotConnectToWindowsUpdateInternetLocations"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", @"DisableWindowsUpdateAccess"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", @"DeferFeatureUpdatesPeriodInDays"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", @"DeferQualityUpdatesPeriodInDays"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", @"NoAutoUpdate"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", @"AUOptions"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", @"ScheduledInstallDay"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", @"ScheduledInstallTime"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", @"ScheduledInstallEveryWeek"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", @"AllowMUUpdateService"));

            RegistryKeys.Add(new RegistrySetting(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UsoSvc", @"Start"));
        }
    }

    /// <summary>
    /// The two-argument constructor sets only path and key, so keyType and value stay null unless
    /// assigned separately.
    /// </summary>
    [Serializable]
    public class RegistrySetting
    {
        public string path;
        public string key;
        public string keyType;
        public string value;
        public RegistrySetting()
        { }
        public RegistrySetting(string path, string key)
        {
            this.path = path;
            this.key = key;
        }
    }
    /// <summary>
    /// Name and state of one scheduled task, read back from an ST_ backup.
    /// </summary>
    [Serializable]
    public class WindowsUpdateSchTask
    {
        public string TaskName;
        public string State;
    }
    /// <summary>
    /// Name and status of one service, read back from an SV_ backup.
    /// </summary>
    [Serializable]
    public class WindowsService
    {
        public string Name;
        public string Status;
    }
}
