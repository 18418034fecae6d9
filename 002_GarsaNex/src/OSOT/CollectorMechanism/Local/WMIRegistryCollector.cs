/*
 * Reads registry values and checks key existence on the local or a remote machine by invoking the
 * WMI StdRegProv class over a management scope, and mounts or unmounts user hives through
 * RegistryHelper. Collect is the entry point. With a value name it calls GetValue, which maps the
 * value type to a StdRegProv getter with ConvertGetValueType and the path's root to a hive with
 * GetBaseKeyFromPath. With a null value name it checks the key through RegKeyExists. GetValue
 * queries only while _isConnected is true, and the constructors set it false when building the
 * scope through RegistryConnection fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using _Logger;
using GarsaNex.Common;

/// <summary>
/// Namespace for collector classes
/// </summary>
namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Class for collecting Registry values via WMI
    /// </summary>
    class WMIRegistryCollector : IAbstractRegistryCollector
    {
        private ConnectionOptions _optionsObj;
        private ManagementScope _connectionScope;
        /// <summary>
        /// Public and initialised false. GetValue refuses to query while it is false, and
        /// RegistryConnection.ConnectionScope receives this object.
        /// </summary>
        public bool _isConnected = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        public WMIRegistryCollector()
        {
            try
            {
                // Connects to the local machine with the default options; a failure is swallowed
                // and leaves the collector unconnected.
                _optionsObj = RegistryConnection.RegistryConnectionOptions();
                _connectionScope = RegistryConnection.ConnectionScope(Environment.MachineName, _optionsObj, this);
                Logger.Write("[WMIRegistryCollector] WMI connection to server [" + Environment.MachineName + "] successful.");
            }
            catch(Exception)
            {
                _isConnected = false;
            }
        }
        /// <summary>
        /// Initializes a WMIRegistryCollector object
        /// </summary>
        /// <param name="strServerName"></param>
        /// <param name="strUserName"></param>
        /// <param name="strDomain"></param>
        /// <param name="strPassword"></param>
        public WMIRegistryCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector] Connecting to WMI for Server [" + strServerName + "] User Name [" + strUserName + "] Domain [" + strDomain);

            try
            {
                _optionsObj = RegistryConnection.RegistryConnectionOptions();

                if (strDomain != null || strUserName != null)
                {
                    _optionsObj.Username = strDomain + "\\" + strUserName;
                    _optionsObj.Password = strPassword;
                }

                _connectionScope = RegistryConnection.ConnectionScope(strServerName, _optionsObj, this);
                Logger.Write("[WMIRegistryCollector] WMI Remote connection to server [" + strServerName + "] successful.");
            }
            catch (Exception)
            {
                _isConnected = false;
            }
        }

        /// <summary>
        /// Load user registry
        /// </summary>
        /// <param name="subKeyPath">HKEY_USERS\Template</param>
        /// <param name="fileName">C://users//user//ntuser.dat</param>
        /// <param name="errorCode">Returned error code and 0 for success</param>
        /// <param name="strResult">Returned description of error or nothing if no error</param>
        public override bool LoadRegistryKey(string subKeyPath, string fileName, out int errorCode, out string strResult)
        {
            // Delegates to RegistryHelper for this machine's name, with subKeyPath as the mount
            // point and fileName as the hive file.
            return RegistryHelper.Instance.Load(Environment.MachineName, "", subKeyPath, fileName, out errorCode, out strResult); 
        }

        /// <summary>
        /// Unload user registry
        /// </summary>
        /// <param name="subKeyPath">HKEY_USERS\Template</param>
        /// <param name="errorCode">Returned error code and 0 for success</param>
        /// <param name="strResult">Returned description of error or nothing if no error</param>
        public override bool UnLoadRegistryKey(string subKeyPath, out int errorCode, out string strResult)
        {
            return RegistryHelper.Instance.Unload(Environment.MachineName, "", subKeyPath, out errorCode, out strResult); 
        }
        /// <summary>
        /// Collects the value for the specified registry setting
        /// </summary>
        /// <param name="strKeyPath"></param>
        /// <param name="valueName"></param>
        /// <param name="valType"></param>
        /// <param name="strResult"></param>
        /// <returns></returns>
        public override bool Collect(string strKeyPath, string valueName, string valType, ref string strResult)
        {
            // Only a null valueName selects the key-existence check; an empty string still reads a
            // value through GetValue.
            if (valueName != null)
            {
                return GetValue(strKeyPath, valueName, valType, ref strResult);
            }

            return RegKeyExists(strKeyPath, ref strResult);
        }

        /// <summary>
        /// Converts byte array into a more readable string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public string ToHexString(byte[] bytes)
        {
            // Each byte becomes two uppercase hex digits with no separator, so bytes 0x0A and 0xFF
            // give "0AFF"; a null array yields an empty string.
            string aryString = String.Empty;

            if(bytes != null)
            {
                StringBuilder strBld = new StringBuilder();

                for (int iCounter = 0; iCounter < bytes.Length; iCounter++)
                {
                    strBld.Append(bytes[iCounter].ToString("X2"));
                }

                aryString = strBld.ToString();
            }

            return aryString;
        }
        /// <summary>
        /// Get's the value of a registry setting based on the valueName, keyName and valueType
        /// </summary>
        /// <param name="strKeyPath"></param>
        /// <param name="valueName"></param>
        /// <param name="valType"></param>
        /// <param name="strResult"></param>
        /// <returns></returns>
        public bool GetValue(string strKeyPath, string valueName, string valType, ref string strResult)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector::Collect] Collecting for key [" + strKeyPath + "] and value [" + valueName + "]");
            if (_isConnected == true)
            {
                try
                {
                    // The value type picks the StdRegProv method, for example REG_DWORD gives
                    // GetDWORDValue; unknown or empty types use GetStringValue.
                    string strClassType = ConvertGetValueType(valType);
                    string strActualResult = string.Empty;

                    ManagementClass registry = new ManagementClass(_connectionScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());

                    ManagementBaseObject inParam = registry.GetMethodParameters(strClassType);
                    // hDefKey comes from the first path segment, and sSubKeyName is everything
                    // after the first backslash. HKLM\SOFTWARE\X gives HKEY_LOCAL_MACHINE and
                    // SOFTWARE\X. A path without a backslash is passed whole, since IndexOf
                    // returns -1 and -1 + 1 is 0.
                    inParam["hDefKey"] = GetBaseKeyFromPath(strKeyPath);

                    string subPath = strKeyPath.Substring(strKeyPath.IndexOf(@"\", StringComparison.Ordinal) + 1);

                    inParam["sSubKeyName"] = strKeyPath.Substring(strKeyPath.IndexOf(@"\", StringComparison.Ordinal) + 1);

                    // Leaving sValueName unset for (Default) makes StdRegProv read the key's
                    // unnamed default value.
                    if (!valueName.Equals("(Default)"))
                    {
                        inParam["sValueName"] = valueName;
                    }

                    ManagementBaseObject outParams = registry.InvokeMethod(strClassType, inParam, null);

                    // A ReturnValue of 0 means the read succeeded; any other value is reported as
                    // a failed read with a false return.
                    if (System.Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        // The output property depends on the getter: binary and DWORD results come
                        // back in uValue, and string kinds in sValue, which is also where the
                        // GetStringValue fallback for unlisted types is read.
                        switch (valType.ToUpper())
                        {
                            case "REG_BINARY":
                                // GenericResult: convert binary value to HexString
                                strResult = ToHexString(outParams["uValue"] as byte[]);

                                break;

                            case "REG_DWORD":
                                strResult = outParams["uValue"].ToString();
                                break;
                            case "REG_MULTI_SZ":

                                string[] ary = (string[])outParams["sValue"];
                                // Multi-string entries are joined with single spaces, so the
                                // entries a and b give "a b".
                                strResult = string.Join(" ", ary);

                                break;
                            case "REG_EXPAND_SZ":
                                strResult = outParams["sValue"].ToString();
                                break;
                            case "REG_SZ":
                                strResult = outParams["sValue"].ToString();
                                break;
                            default:
                                strResult = outParams["sValue"].ToString();
                                break;
                        }
                    }
                    else
                    {
                        strResult = "[Error-> Registry Collection Module] Failed to get value " + valueName + " for key " + strKeyPath;
                        Logger.Write(LogLevel.Information, "[WMIRegistryCollector::Collect] Failed to get value [" + valueName + "] for key [" + strKeyPath + "]");
                        return false;
                    }
                }
                catch(Exception exp)
                {
                    // Any exception in the query lands here and returns false, including one from
                    // a null valType.
                    strResult = "[Error-> Registry Collection Module] Error Initializing WMI for registry collection. Please check the input parameters.";
                    Logger.Write(LogLevel.Error, "[WMIRegistryCollector::Collect] Error Initializing WMI for registry collection. Please check the input parameters.");
                    Logger.Write(exp);
                    return false;
                }
            }
            else
            {
                strResult = "[Error-> Registry Collection Module] Failed to connect to WMI. Collection Aborted.";
                Logger.Write(LogLevel.Error, "[WMIRegistryCollector::Collect] Failed to connect to WMI. Collection Aborted.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Tells us if the registry key exists or not
        /// </summary>
        /// <param name="strKeyPath"></param>
        /// <param name="strResult"></param>
        /// <returns></returns>
        public bool RegKeyExists(string strKeyPath, ref string strResult)
        {
            try
            {
                // Calls StdRegProv.EnumKey on the key. A non-zero ReturnValue or an exception sets
                // strResult to the not-found text, while a zero ReturnValue leaves strResult as
                // the caller passed it. This method does not consult _isConnected.
                ManagementClass registry = new ManagementClass(_connectionScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());

                ManagementBaseObject inParams = registry.GetMethodParameters("EnumKey");
                inParams["hDefKey"] = GetBaseKeyFromPath(strKeyPath);
                inParams["sSubKeyName"] = strKeyPath.Substring(strKeyPath.IndexOf("\\") + 1);
                
                ManagementBaseObject outParams = registry.InvokeMethod("EnumKey", inParams, null);
                uint check = Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);

                if (check != 0)
                {
                    strResult = "Registry key not found.";
                }
            }
            catch(Exception exp)
            {
                strResult = "Registry key not found.";
                Logger.Write(LogLevel.Error, "[WMIRegistryCollector::EnumerateKeys] Key [" + strKeyPath + "] does not exist");
                Logger.Write(exp);
            }

            return true;
        }
        /// <summary>
        /// Gets the base key from the path provided
        /// </summary>
        /// <param name="strKeyPath"></param>
        /// <returns></returns>
        public BaseKey GetBaseKeyFromPath(string strKeyPath)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector::GetBaseKeyFromPath] Base Key [" + strKeyPath + "]");

            // Every branch of the switch returns, so only the first path segment is examined.
            // HKCU\Software gives HKEY_CURRENT_USER, while Software\X or an empty path falls to
            // the default HKEY_LOCAL_MACHINE.
            String [] strPath = strKeyPath.Split('\\');

            foreach (string str in strPath)
            {
                switch (str.ToUpper())
                {
                    case "HKCR":
                        return BaseKey.HKEY_CLASSES_ROOT;
                    case "HKCU":
                        return BaseKey.HKEY_CURRENT_USER;
                    case "HKLM":
                        return BaseKey.HKEY_LOCAL_MACHINE;
                    case "HKU":
                        return BaseKey.HKEY_USERS;
                    case "HKCC":
                        return BaseKey.HKEY_CURRENT_CONFIG;
                    case "HKEY_CLASSES_ROOT":
                        return BaseKey.HKEY_CLASSES_ROOT;
                    case "HKEY_CURRENT_USER":
                        return BaseKey.HKEY_CURRENT_USER;
                    case "HKEY_LOCAL_MACHINE":
                        return BaseKey.HKEY_LOCAL_MACHINE;
                    case "HKEY_USERS":
                        return BaseKey.HKEY_USERS;
                    case "HKEY_CURRENT_CONFIG":
                        return BaseKey.HKEY_CURRENT_CONFIG;
                    default:
                        return BaseKey.HKEY_LOCAL_MACHINE;
                }
            }

            return BaseKey.HKEY_LOCAL_MACHINE;
        }

        /// <summary>
        /// Converts the WMI method specified based on Entry string provided
        /// </summary>
        /// <param name="strEntry"></param>
        /// <returns></returns>
        public string ConvertGetValueType(string strEntry)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector::ConvertGetValueType] Value Type [" + strEntry + "]");
            // Matched case-insensitively; REG_SZ and any unlisted type share GetStringValue.
            switch (strEntry.ToUpper())
            {
                case "REG_BINARY":
                    return "GetBinaryValue";
                case "REG_DWORD":
                    return "GetDWORDValue";
                case "REG_EXPAND_SZ":
                    return "GetExpandedStringValue";
                case "REG_MULTI_SZ":
                    return "GetMultiStringValue";
                case "REG_SZ":
                default:
                    return "GetStringValue";
            }

        }
    }
}
