/*
 * Looks up an installed product's version with a Win32_Product query by exact name in the local
 * default namespace. Collect escapes the name, builds the WQL text and passes it to FindProduct,
 * which returns the first match or null. Collect turns that into a Result string and a true or
 * false outcome, logging each failure.
 */
using System;
using System.Management;
using OSOT.CollectorMechanism.Remote;
using _Common = GarsaNex.Common;

using OSOT;
namespace OSOT.CollectorMechanism.Remote
{
    class WMIProgramCollector : IAbstractProgramCollector
    {
        public WMIProgramCollector()
        { }
        public override bool Collect(string programName, ref string Result)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMIProgramCollector::Collect] Collecting version of  program " + programName);
            bool retVal = true;
            // Backslashes are doubled before quotes are escaped, so O'Brien\Tool becomes
            // O\'Brien\\Tool inside the quoted literal. Escaping quotes first would double their
            // added backslashes and end the literal early.
            string escapedProgramName = (null == programName) ? null : programName.Replace("\\", "\\\\").Replace("'", "\\'");
            string winMGMTPath = string.Format("SELECT Version FROM Win32_Product WHERE Name='{0}'", escapedProgramName);
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "WMI Query [" + winMGMTPath + "]");
            // The query names no server or namespace, so the local default namespace is used. A
            // missing product yields no object and is reported below.
            using (ManagementObject queryVersion = FindProduct(winMGMTPath))
            {
                if (queryVersion != null)
                {
                    try
                    {
                        // A product with no Version value has a null Value, so ToString throws and
                        // the catch below reports it.
                        Result = queryVersion.Properties["Version"].Value.ToString();
                    }
                    catch (System.Exception ex)
                    {
                        _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIProgramCollector::Collect] Failed to collect version of program [" + programName + "]");
                        _Logger.Logger.Write(ex);
                        Result = ex.Message + " for program " + programName;
                        retVal = false;
                    }
                }
                else
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIProgramCollector::Collect] Failed to query WMI for program [" + programName + "]");
                    Result = "[Error-> Program Collection Module] Failed to query WMI for program " + programName + ".Collection Aborted.";
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first product before the searcher and collection are disposed; the caller's
        /// using block disposes the returned object. Any query failure is logged and becomes null,
        /// so Collect reports a failed query and an absent product with the same message.
        /// </summary>
        private static ManagementObject FindProduct(string query)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection products = searcher.Get())
                {
                    foreach (ManagementObject product in products)
                    {
                        return product;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Logger.Logger.Write(ex);
            }
            return null;
        }
    }
}
