/*
 * Reads one named property of Win32_OperatingSystem, either locally or on a remote server through
 * an NTLM-authenticated scope. The remote constructor does not throw when the connection fails.
 * Instead it records the message and clears _isConnected, and Collect then reports that message
 * without querying. Collect relies on a searcher having been built whenever _isConnected is true.
 */
using System;
using System.Linq;
using System.Management;
using _Common = GarsaNex.Common;
using OSOT;

namespace OSOT.CollectorMechanism.Remote
{
    class WMIOSCollector : IAbstractOSCollector
    {
        ManagementObjectSearcher _searcher;
        string _errorMessage;
        /// <summary>
        /// Starts true, so the local constructor, which does nothing that can fail here, leaves the
        /// collector ready to query.
        /// </summary>
        bool _isConnected = true;

        public WMIOSCollector()
        {
            _searcher = new ManagementObjectSearcher(@"root\CIMV2", "Select * from Win32_OperatingSystem");
        }

        public WMIOSCollector(string serverName, string userName, string password, string domainName)
        {
            try
            {
                ConnectionOptions myConnectionOptions = new ConnectionOptions();
                myConnectionOptions.Username = userName;
                // The password arrives encrypted and is decrypted only to fill the connection
                // options.
                myConnectionOptions.Password = _Common.CryptoProvider.Instance.Decrypt(password);
   
                myConnectionOptions.Authority = "ntlmdomain:" + domainName;
                ManagementScope manScope = new ManagementScope(@"\\" + serverName + @"\root\CIMV2", myConnectionOptions);
                // Connecting at once makes bad credentials or an unreachable host fail here, in
                // the catches below, rather than at the first query.
                manScope.Connect();
                ObjectQuery objQuery = new ObjectQuery("Select * from Win32_OperatingSystem");
                _searcher = new ManagementObjectSearcher(manScope, objQuery);
            }
            catch (ManagementException e)
            {
                _errorMessage = e.Message;
                _isConnected = false;
            }
            catch (UnauthorizedAccessException e)
            {
                _errorMessage = e.Message;
                _isConnected = false;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                _errorMessage = e.Message;
                _isConnected = false;
            }
        }

        public override bool Collect(string attributeToCollect, ref string Result)
        {
            if (_isConnected)
            {
                try
                {
                    // If several instances come back, the last one's value wins. If none come
                    // back, Result is left as passed in and true is still returned.
                    foreach (ManagementObject _managementObject in _searcher.Get())
                    {
                        // An unknown property name throws a ManagementException, which the catch
                        // below reports. A null property value becomes an empty string.
                        Result = System.Convert.ToString(_managementObject[attributeToCollect]);
                    }
                    return true;
                }
                catch (ManagementException e)
                {
                    Result = e.Message;
                    return false;
                }
            }
            else
            {
                Result = _errorMessage;
                return false;
            }

        }
    }
}
