/*
 * Looks up an installed product by exact name through WMI's Win32_Product class and returns its
 * version, for the installed-program custom check.
 */
using System;
using System.Linq;
using System.Management;
using GarsaNex.Common;

namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Handles collection of the Program version
    /// </summary>
    class WMIProgramCollector: IAbstractProgramCollector
    {
        public WMIProgramCollector()
        {
        }
        public override bool Collect(string programName, ref string Result)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMIProgramCollector::Collect] Collecting version of  program " + programName);
            bool isSuccessful = true;
            try
            {
                // Backslashes and single quotes are escaped so the name can sit inside the quoted
                // WQL literal; a null name is treated as empty.
                string escapedProgramName = (programName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "Select Version from  Win32_Product where Name='"+escapedProgramName+"'");
                var searchers = searcher.Get();
                if(searchers.Count > 0)
                {
                    // Only the first match's version is used. Any exception, including one from
                    // reading Version, is caught below and reported as a not-found program with a
                    // false return.
                    ManagementObject firstSearcher = searchers.OfType<ManagementObject>().FirstOrDefault();
                    Result = firstSearcher["Version"].ToString();
                }
                else
                {
                    Result = " Not found program " + programName;
                    isSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIProgramCollector::Collect] Failed to collect version of program ["+programName+"]");
                _Logger.Logger.Write(ex);
                Result = " Not found program " + programName;
                isSuccessful = false;
            }
            return isSuccessful;
        }
    }
}
