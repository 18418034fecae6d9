/*
 * Reads attributes of a Windows service on a remote machine through WMI. The constructor decrypts
 * the password, connects to the machine's root\CIMV2 namespace with an NTLM domain authority and
 * throws if that fails. Collect then queries Win32_Service by name over the same scope and copies
 * one property's value into strResult.
 */
using System;
using System.Management;

namespace OSOT.CollectorMechanism.Remote
{
    using _Logger;
    using GarsaNex.Common;

    internal class WMIServicesCollector : IAbstractServicesCollector
    {
        ConnectionOptions _optionsObj = null;
        /// <summary>
        /// Connected once in the constructor and reused by every Collect call.
        /// </summary>
        ManagementScope _connectionScope = null;
        bool _isConnected = true;

        public WMIServicesCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            this._optionsObj = new ConnectionOptions();
            this._optionsObj.Username = strUserName;
            // The password arrives encrypted and is decrypted only here.
            this._optionsObj.Password = CryptoProvider.Instance.Decrypt(strPassword);

            // A domain "DOMAIN" gives the authority "ntlmdomain:DOMAIN".
            this._optionsObj.Authority = "ntlmdomain:" + strDomain;

            this._connectionScope = new ManagementScope(@"\\" + strServerName + @"\root\CIMV2", this._optionsObj);

            try
            {
                this._connectionScope.Connect();
                this._isConnected = true;
                Logger.Write("[WMIRegistryCollector] WMI Remote connection to server [" + strServerName + "] successful.");
            }
            catch (Exception e)
            {
                this._isConnected = false;
                Logger.Write(LogLevel.Error, "[WMIServicesCollector]WMI Connection failed.");
                Logger.Write(LogLevel.Error, e);
                // Rethrowing makes construction fail instead of returning an unconnected
                // collector.
                throw e;
            }

        }

        /// <summary>
        /// Returns true with the value in strResult when the attribute is read; false with an error
        /// text when reading fails; false with strResult unchanged when the query itself throws.
        /// </summary>
        public override Boolean Collect(string strServiceName, string strAttributeToBeCollected, ref string strResult)
        {
            try
            {
                if (this._isConnected == false)
                {
                    strResult = "[Error-> Services Collection Module] Failed to connect to WMI. Collection Aborted.";
                    Logger.Write(LogLevel.Error, "[WMIRegistryCollector::Collect] Failed to connect to WMI. Collection Aborted.");
                    return false;
                }

                Logger.Write(LogLevel.Debug, "[WMIServicesCollector::Collect] Collecting attribute [" + strAttributeToBeCollected + "] for service " + strServiceName);
                bool bSuccess = false;

                // Backslashes and single quotes are escaped for the WQL string literal, so a'b
                // becomes a\'b; a null name becomes empty and matches nothing.
                string escapedServiceName = (strServiceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                ObjectQuery getPropertyQuery = new ObjectQuery(@"Select * from Win32_Service WHERE Name = '" + escapedServiceName + "'");

                ManagementObjectSearcher queryResult = new ManagementObjectSearcher(this._connectionScope, getPropertyQuery);

                // When no service matches, the loop never runs: the result is false and strResult
                // is left unchanged.
                foreach (ManagementObject currQueryResult in queryResult.Get())
                {
                    if (currQueryResult != null)
                    {
                        try
                        {
                            // An unknown property name makes the indexer throw and a null value
                            // makes ToString throw; both land in the catch below and yield false.
                            strResult = currQueryResult[strAttributeToBeCollected].ToString();
                            bSuccess = true;
                        }
                        catch (Exception e)
                        {
                            Logger.Write(LogLevel.Error, "[WMIServicesCollector::Collect] Failed to collect attribute [" + strAttributeToBeCollected + "] for service [" + strServiceName + "]");
                            Logger.Write(e);
                            strResult = "[Error-> Services Collection Module] Failed to retrieve attribute " + strAttributeToBeCollected + " for service " + strServiceName;
                            bSuccess = false;
                        }

                    }
                    else
                    {
                        Logger.Write(LogLevel.Error, "[WMIServicesCollector::Collect] Failed to query WMI for service [" + strServiceName + "]");
                        strResult = "[Error-> Services Collection Module] Failed to query WMI for service " + strServiceName + ".Collection Aborted.";

                        bSuccess = false;
                    }
                }
                // With several results the last decides; service names are unique on a machine, so
                // normally there is one.
                return bSuccess;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
