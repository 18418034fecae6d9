using System;
using System.Management;
using _Logger;

/// <summary>
/// Namespace for collector classes
/// </summary>
namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Class for collecting Services values via WMI
    /// </summary>
    class WMIServicesCollector:IAbstractServicesCollector
    {
        /// <summary>
        /// Collect a specif service info attribute value
        /// </summary>
        /// <param name="strServiceName">Service Name</param>
        /// <param name="strAttributeToBeCollected">Service attribute info that is to be collected for example - "startmode", "state"</param>
        /// <param name="strResult">format of syntax returned are [attribute:value]</param>
        public override bool Collect(string strServiceName, string strAttributeToBeCollected, ref string strResult)
        {
            Logger.Write(LogLevel.Debug, "[WMIServicesCollector::Collect] Collecting attribute [" + strAttributeToBeCollected + "] for service " + strServiceName);

            bool success = true;
            // Backslashes and single quotes are escaped so that the name fits inside the quoted
            // WMI object path key.
            string escapedServiceName = (strServiceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string strQuery = string.Format("Win32_Service.Name='{0}'", escapedServiceName);

            Logger.Write(LogLevel.Debug, "WMI Service Query [" + strQuery + "]");
            try
            {
                using (ManagementObject s = new ManagementObject(new ManagementPath(strQuery)))
                {
                    // The attribute name must match a Win32_Service property; an unknown name or a
                    // null value throws and is reported as a failure.
                    strResult = s.Properties[strAttributeToBeCollected].Value.ToString();
                }

            }
            catch (Exception exp)
            {
                Logger.Write(LogLevel.Error, "[WMIServicesCollector::Collect] Failed to collect attribute [" + strAttributeToBeCollected + "] for service [" + strServiceName + "]");
                Logger.Write(exp);
                // On failure, strResult carries the exception message rather than a value.
                strResult = exp.Message + " attribute " + strAttributeToBeCollected + " for service " + strServiceName;
                success = false;
            }

            return success;
        }
    }
}
