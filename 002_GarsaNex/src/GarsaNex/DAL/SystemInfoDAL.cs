/*
 * Gathers a snapshot of the machine into a SystemInfoModel. Processor, OS caption and Windows
 * folder, physical memory, display controller, video memory and network adapter come from WMI.
 * Culture name, process bitness, registry version details, the cmd.exe banner and the Word version
 * are added to these. Each WMI value starts as "N.A" and is replaced from the first returned
 * instance when present. FormatRam turns byte counts into GB, MB or KB text, and GetOSbuildNumber
 * supplies the build and revision appended to the version name.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Management;
using _Logger;
using GarsaNex.Model;

namespace GarsaNex.DAL
{
    public class SystemInfoDAL
    {
        #region--GetOperatingSystemInfo
        public static SystemInfoModel getOperatingSystemInfo()
        {
            SystemInfoModel sysfirmData = new SystemInfoModel();
            string szCulture,szLocation;
            using (ManagementObjectSearcher Processor_searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor"))
            {
                sysfirmData.Processor = "N.A";
                // Only the first returned instance is used, so a machine with several processors
                // reports one name.
                if (Processor_searcher.Get().Count != 0)
                {
                    ManagementObject Processor_MObject = Processor_searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (Processor_MObject != null)
                    {
                        sysfirmData.Processor = Processor_MObject["Name"] == null ? "N.A" : Processor_MObject["Name"].ToString();
                    }
                }
            }

            using (ManagementObjectSearcher OS_searcher = new ManagementObjectSearcher("SELECT Caption,WindowsDirectory FROM Win32_OperatingSystem"))
            {
                sysfirmData.OsName = "N.A";
                sysfirmData.WinDirectory = "N.A";
                if (OS_searcher.Get().Count != 0)
                {
                    ManagementObject mo = OS_searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (mo != null)
                    {
                        sysfirmData.OsName = (mo["Caption"] == null) ? "N.A" : mo["Caption"].ToString();
                        sysfirmData.WinDirectory = (mo["WindowsDirectory"] == null) ? "N.A" : mo["WindowsDirectory"].ToString();
                    }
                }
            }
            using (ManagementObjectSearcher RAM_searcher= new ManagementObjectSearcher("Select TotalPhysicalMemory from Win32_ComputerSystem"))
            {
                sysfirmData.RAM = "N.A";
                if (RAM_searcher.Get().Count != 0)
                {
                    ManagementObject Ram_MObject = RAM_searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    sysfirmData.RAM = "N.A";
                    if (Ram_MObject != null)
                    {
                        if (Ram_MObject["TotalPhysicalMemory"] != null)
                        {
                            // The value is turned into a long and back to text so FormatRam can
                            // parse it; 17179869184 bytes becomes "16.00 GB".
                            string ram = FormatRam(System.Convert.ToInt64(Ram_MObject["TotalPhysicalMemory"]).ToString());
                            sysfirmData.RAM = ram.ToString();
                        }
                    }
                }
            }

             szCulture = CultureInfo.CurrentCulture.EnglishName;
             // Takes the text between the first '(' and the last ')': "English (United States)"
             // gives "United States". A name without parentheses gives a negative length, and
             // Substring throws.
             szLocation = szCulture.Substring(szCulture.IndexOf('(') + 1, szCulture.LastIndexOf(')') - szCulture.IndexOf('(') - 1);
            sysfirmData.Locate = szLocation;

            // IntPtr.Size reflects this process, so a 32-bit process on 64-bit Windows reports
            // 32-bit; any other size leaves SystemType unset.
            if (IntPtr.Size == 4)
            {
                sysfirmData.SystemType = "32-bit";
            }
            else if (IntPtr.Size == 8)
            {
                sysfirmData.SystemType = "64-bit";
            }			

            sysfirmData.Version = Environment.OSVersion.ServicePack;
            // When there is no service pack text, or the caption names Windows 10, Version is
            // overwritten with ReleaseId and edition and build are read from the registry.
            if (sysfirmData.Version.Equals(string.Empty) || sysfirmData.OsName.Contains("Windows 10"))
            {
                string version = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
                sysfirmData.Version = version;
                string OSedition = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "").ToString();
                sysfirmData.OsEdition = OSedition;
                string currentBuild = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", "").ToString();

                // Known builds map to their release names, such as 19043 to 21H1; an unlisted
                // build leaves VersionName as it was.
                switch (currentBuild)
                {
                    case "10240":
                        sysfirmData.VersionName = "1507";
                        break;
                    case "14393":
                        sysfirmData.VersionName = "1607";
                        break;
                    case "16299":
                        sysfirmData.VersionName = "1709";
                        break;
                    case "17134":
                        sysfirmData.VersionName = "1803";
                        break;
                    case "17763":
                        sysfirmData.VersionName = "1809";
                        break;
                    case "18362":
                        sysfirmData.VersionName = "1903";
                        break;
                    case "18363":
                        sysfirmData.VersionName = "1909";
                        break;
                    case "19041":
                        sysfirmData.VersionName = "2004";
                        break;
                    case "19042":
                        sysfirmData.VersionName = "20H2";
                        break;
                    case "19043":
                        sysfirmData.VersionName = "21H1";
                        break;
                }

                // With an empty command, cmd only runs exit, so its output is just the startup
                // banner, from which the build and revision are taken.
                GetOSbuildNumber(string.Empty,out string revisionnum);
                if (!string.IsNullOrEmpty(revisionnum))
                {
                    // Build 19043 with revision text 19043.1288 gives a VersionName of "21H1
                    // (19043.1288)".
                    sysfirmData.VersionName = sysfirmData.VersionName + " (" + revisionnum + ")";
                }
            }
			
            // The default value of Word's CurVer key is stored as the Office version; if the key
            // or value is missing, OfficeVersion stays unset.
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(@"Word.Application\CurVer", false);
            if (registryKey != null)
            {
                if (registryKey.GetValue("") != null)
                {
                    sysfirmData.OfficeVersion = registryKey.GetValue("") as string;
                }
            }

            using (ManagementObjectSearcher DC_searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_DisplayControllerConfiguration"))
            {
                sysfirmData.DisplayControl = "N.A";
                if (DC_searcher.Get().Count != 0)
                {
                    ManagementObject DC_MObject = DC_searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (DC_MObject != null)
                    {
                        sysfirmData.DisplayControl = DC_MObject["Caption"] == null ? "N.A" : DC_MObject["Caption"].ToString();
                    }
                }
            }
            using (ManagementObjectSearcher DAR_searcher = new ManagementObjectSearcher("SELECT AdapterRAM FROM Win32_VideoController"))
            {
                sysfirmData.DisplayAdapterRAM = "N.A";
                if (DAR_searcher.Get().Count != 0)
                {
                    ManagementObject DAR_MObject = DAR_searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (DAR_MObject != null)
                    {
                        // AdapterRAM is a byte count and goes through the same FormatRam scaling
                        // as system memory.
                        sysfirmData.DisplayAdapterRAM = (DAR_MObject["AdapterRAM"] == null) ? "N.A" : FormatRam(DAR_MObject["AdapterRAM"].ToString());
                    }
                }
            }
            // Only physical adapters are queried, and the first one returned is reported.
            using (ManagementObjectSearcher NA_searcher = new ManagementObjectSearcher("SELECT Description FROM Win32_NetworkAdapter WHERE PhysicalAdapter=True"))
            {
                sysfirmData.NetworkAdapter = "N.A";
                if (NA_searcher.Get().Count != 0)
                {
                    ManagementObject NA_MObject = NA_searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (NA_MObject != null)
                    {
                        sysfirmData.NetworkAdapter = NA_MObject["Description"] == null ? "N.A" : NA_MObject["Description"].ToString();
                    }
                }
            }
            return sysfirmData;
        }

        /// <summary>
        /// Runs cmd.exe with redirected streams, sends the command followed by exit, and extracts a
        /// build.revision number from the first output line; on any exception it logs at Debug and
        /// leaves outPut empty.
        /// </summary>
        public static void GetOSbuildNumber(string command, out string outPut)
        {
            outPut = string.Empty;
            try
            {
                using (Process process = new Process())
                {
                    // Trailing '&' characters are removed and exit is appended so cmd ends after
                    // the input; an empty command sends only exit.
                    command = command.Trim().TrimEnd('&') + "exit";
                    process.StartInfo.FileName = "cmd.exe";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    process.StandardInput.WriteLine(command);
                    process.StandardInput.AutoFlush = true;
                    // All output is read before WaitForExit so the child cannot block on a full
                    // output pipe while this thread waits.
                    string line = process.StandardOutput.ReadToEnd();
                    line = line.Split('\n')[0];
                    // The '.' matches any character. On a banner line such as "Microsoft Windows
                    // [Version 10.0.19043.1288]", the first run of three or more digits is 19043,
                    // which gives 19043.1288.
                    Regex regex = new Regex(@"\d{3,}.\d+");
                    Match match = regex.Match(line);
                    if (match.Success)
                    {
                        outPut = match.Value;
                    }
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception excep)
            {
                Logger.Write(_Logger.LogLevel.Debug, "Unexpected Exception occurred while requesting Windows version: " + excep.Message);
            }
        }

        #endregion

        #region--FormatRam
        /// <summary>
        /// Parses a byte count with the current culture and divides by the largest unit it strictly
        /// exceeds; the unit letters in the custom format strings are copied into the result
        /// literally.
        /// </summary>
        private static string FormatRam(string size)
        {
            double formated_size = System.Convert.ToDouble(size);
            string text = "0.00 GB";
            // The boundaries are strict: exactly 1073741824 bytes is not over 1 GB and becomes
            // "1024.00 MB", while 512 bytes becomes "0.50 KB".
            if (formated_size > 1073741824d)
            {
                formated_size /= 1073741824d;
            }
            else if (formated_size > 1048576d)
            {
                formated_size /= 1048576d;
                text = "0.00 MB";
            }
            else
            {
                formated_size /= 1024d;
                text = "0.00 KB";
            }
            string formated_RCAM = formated_size.ToString(text);
            return formated_RCAM;
        }
        #endregion
    }
}
