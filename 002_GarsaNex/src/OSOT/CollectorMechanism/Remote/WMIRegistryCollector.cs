/*
 * Reads registry values and checks whether keys exist through the WMI StdRegProv class over a
 * ManagementScope. It also loads or unloads hive files under a remote registry key, using native
 * logon and impersonation. The constructors build the scope through RegistryConnection; the remote
 * one keeps the server, user, domain and encrypted password in _parameters. The load and unload
 * paths reuse those parameters to log on, open the remote base key, take its raw handle and call
 * RegistryHelper's native load or unload wrappers. The public load and unload entry points first
 * split a full key path into a hive code and a subkey.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;
using OSOT.CollectorMechanism.Remote;
using _Common = GarsaNex.Common;

using OSOT;

using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace OSOT.CollectorMechanism.Remote
{
    /// <summary>
    /// Holds the connection details reused by the load and unload paths and by RemoteEnviroment.
    /// Password stays encrypted and is decrypted at each logon.
    /// </summary>
    struct RemoteEnvironmentParameters
    {
        public string ServerName;
        public string UserName;
        public string Password;
        public string Domain;


        RemoteEnvironmentParameters(string serverName, string userName, string password, string domain)
        {
            this.ServerName = serverName;
            this.UserName = userName;
            this.Password = password;
            this.Domain = domain;
        }
    }
    class WMIRegistryCollector : IAbstractRegistryCollector
    {
        /// <summary>
        /// Returned as errorCode when a hive file loads but its subkey cannot then be opened.
        /// </summary>
        private const uint REGDB_E_KEYMISSING = 0x80040152;
        private const Int32 LOGON32_PROVIDER_DEFAULT = 0;
        /// <summary>
        /// With logon type 9 the new token uses the given credentials only for outbound network
        /// access, while the local identity stays the same.
        /// </summary>
        private const Int32 LOGON32_LOGON_NEW_CREDENTIALS = 9;

        ConnectionOptions _optionsObj = null;
        ManagementScope _connectionScope = null;
        /// <summary>
        /// The local constructor leaves this at its default, so all its fields are null there; the
        /// load and unload paths read it for the server name and credentials.
        /// </summary>
        private RemoteEnvironmentParameters _parameters;
        /// <summary>
        /// Assignments in this file only ever set it false, and GetValue proceeds only when it is
        /// true; the instance itself is handed to RegistryConnection.ConnectionScope.
        /// </summary>
        public bool _isConnected = false;

        /// <summary>
        /// Returns non-zero on success and fills phToken with a handle that must later be released
        /// with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int LogonUser(
        string lpszUserName,
        string lpszDomain,
        string lpszPassword,
        int dwLogonType,
        int dwLogonProvider,
        ref IntPtr phToken
        );
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(
        IntPtr hToken,
        int impersonationLevel,
        ref IntPtr hNewToken
        );

        /// <summary>
        /// Ends any impersonation on the current thread. It is called before logon so the token is
        /// created under the process identity, and again afterwards to stop impersonating.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        /// <summary>
        /// Releases the logon token handle; the load and unload paths call it on both their normal
        /// and finally paths.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);
        /// <summary>
        /// Connects to this machine by its own name. Exceptions are passed on, so construction
        /// either succeeds or fails outright.
        /// </summary>
        public WMIRegistryCollector()
        {
            try
            {
                _optionsObj = RegistryConnection.RegistryConnectionOptions();
                _connectionScope = RegistryConnection.ConnectionScope(Environment.MachineName, _optionsObj, this);
                _Logger.Logger.Write("[WMIRegistryCollector] WMI connection to server [" + Environment.MachineName + "] successful.");
            }
            catch(Exception e)
            {
                _isConnected = false;
                throw e;
            }
        }

        /// <summary>
        /// strPassword is the encrypted form: it is decrypted for the WMI options but stored still
        /// encrypted in _parameters.
        /// </summary>
        public WMIRegistryCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMIRegistryCollector] Connecting to WMI for Server [" + strServerName + "] User Name [" + strUserName + "] Domain [" + strDomain);

            try
            {
                _optionsObj = RegistryConnection.RegistryConnectionOptions();
                // Credentials are set when either part is given. Because null concatenates as
                // empty, a null domain with user svc gives the user name \svc.
                if (null != strDomain || null != strUserName)
                {
                    _optionsObj.Username = strDomain + "\\" + strUserName;
                    _optionsObj.Password = _Common.CryptoProvider.Instance.Decrypt(strPassword);
                }

                _connectionScope = RegistryConnection.ConnectionScope(strServerName, _optionsObj, this);

                // _parameters is filled only after the scope is created, so a failed connection
                // passes the exception on before any of it is stored.
                _parameters.ServerName = strServerName;
                _parameters.UserName = strUserName;
                _parameters.Password = strPassword;
                _parameters.Domain = strDomain;
                _Logger.Logger.Write("[WMIRegistryCollector] WMI Remote connection to server [" + strServerName + "] successful.");
            }
            catch(Exception e)
            {
                _isConnected = false;
                throw e;
            }
        }


        /// <summary>
        /// Inverse of the root-name mapping in RegistryHelper. Any other value maps to PerformanceData.
        /// </summary>
        void HkeyTypeToRegHive(UInt32 uiHkeyType, out Microsoft.Win32.RegistryHive rhOut)
        {
            // Each case compares with a RegistryHive value read as unsigned, which equals the
            // native HKEY code; for example LocalMachine becomes 0x80000002.
            switch (uiHkeyType)
            {
                case unchecked((UInt32)RegistryHive.Users):
                    rhOut = RegistryHive.Users;
                    break;

                case unchecked((UInt32)RegistryHive.ClassesRoot):
                    rhOut = RegistryHive.ClassesRoot;
                    break;

                case unchecked((UInt32)RegistryHive.CurrentConfig):
                    rhOut = RegistryHive.CurrentConfig;
                    break;
                case unchecked((UInt32)RegistryHive.CurrentUser):
                    rhOut = RegistryHive.CurrentUser;
                    break;

                case unchecked((UInt32)RegistryHive.LocalMachine):
                    rhOut = RegistryHive.LocalMachine;
                    break;

                default:
                    rhOut = RegistryHive.PerformanceData;
                    break;
            }

        }

        /// <summary>
        /// Scans left to right for %NAME% pairs, copying the literal text between them and
        /// replacing each name with its value from RemoteEnviroment, which reads the connected
        /// machine. iTmpIndex marks the closing % of the last pair handled. The method fails on a %
        /// with no partner or on a variable whose value is empty. For example, "%SystemRoot%\x.dat"
        /// yields the empty text before position 0, the name SystemRoot between positions 1 and 11,
        /// and then the tail "\x.dat" from position 12.
        /// </summary>
        bool ResolveEnvPaths(string strInPath, out string strOutPath)
        {
            // Resolve env
            strOutPath = "";
            int iTmpIndex = -1;
            RemoteEnviroment remoteEnvironment = new RemoteEnviroment(_connectionScope, _parameters);
            
            while (-1 != strInPath.IndexOf("%", iTmpIndex + 1))
            {
                // iStartIndex is the first character of the name and iEndIndex is the closing %;
                // if there is no closing %, the path is rejected below.
                int iStartIndex = strInPath.IndexOf("%", iTmpIndex + 1) + 1;
                int iEndIndex = strInPath.IndexOf("%", iStartIndex);

                if (0 != iStartIndex && -1 != iEndIndex)
                {
                    // The length iStartIndex - iTmpIndex - 2 covers the text from just after the
                    // previous closing % up to, but not including, the opening %.
                    strOutPath += strInPath.Substring(iTmpIndex + 1, iStartIndex - iTmpIndex - 2);

                    string strVar = strInPath.Substring(iStartIndex, iEndIndex - iStartIndex);
                    string strResVar = remoteEnvironment.GetEnvironmentVariable(strVar);
                    // An empty variable value fails the whole path, so LoadFileToRegistry stops
                    // before loading anything.
                    if ( strResVar.Equals(string.Empty) )
                    {
                        return (false);
                    }
                    if (0 != strResVar.Length)
                        strOutPath += strResVar;
                }
                else
                {
                    return (false);
                }
                iTmpIndex = iEndIndex;
            }


            
            // Appends the tail after the last closing %. With no % at all, iTmpIndex is still -1
            // and the whole input is copied.
            strOutPath += strInPath.Substring(iTmpIndex + 1, strInPath.Length - iTmpIndex - 1);
            _Logger.Logger.Write(_Logger.LogLevel.Debug, String.Format("Resolve Environment veriable in path: In {0} & out {1}", strInPath, strOutPath));

            return (true);
        }

        /// <summary>
        /// Reads the private hkey field of the RegistryKey by reflection to get its native handle.
        /// It returns 0 on success and -1 when the field cannot be read, the handle is zero or
        /// reflection throws. The handle still belongs to rkIn and is valid only while rkIn stays
        /// open.
        /// </summary>
        int RegistryKeyToHkey(Microsoft.Win32.RegistryKey rkIn, out IntPtr pHkeyOut)
        {
            int retVal = 0;
            pHkeyOut = IntPtr.Zero;

            try
            {
                System.Type type = rkIn.GetType();
                System.Reflection.FieldInfo fieldInfo = type.GetField("hkey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                System.Runtime.InteropServices.SafeHandle safeHandle = (System.Runtime.InteropServices.SafeHandle)fieldInfo.GetValue(rkIn);

                pHkeyOut = safeHandle.DangerousGetHandle();
                retVal = (IntPtr.Zero == pHkeyOut) ? -1 : 0;
            }
            catch (Exception e)
            {
                retVal = -1;
            }
            return retVal;
        }

        /// <summary>
        /// Loads a hive file under subKeyPath of the given hive on _parameters.ServerName while
        /// impersonating the stored credentials. The steps must run in order: revert, log on,
        /// impersonate, open the remote base key, resolve %vars% in the file path, take the raw
        /// handle, call RegLoadKey, then confirm the subkey opens. Results come back through
        /// errorCode and strResult. Exceptions, including the Win32Exception raised for a non-zero
        /// RegLoadKey status, are caught at the bottom and reported as errorCode -1 with the
        /// exception message.
        /// </summary>
        bool LoadFileToRegistry(
                                                UInt32 hkeyType,
                                                string subKeyPath,
                                                string fileName,
                                                ref int errorCode,
                                                ref string strResult
                                          )
        {
            bool bRetVal = false;
            
            try
            {
                Microsoft.Win32.RegistryHive rhType;
                HkeyTypeToRegHive(hkeyType, out rhType);


                IntPtr ptokenHandle = new IntPtr(0);
                // Clearing any current impersonation first makes LogonUser run under the process
                // identity.
                bool reverted = RevertToSelf();

                if (reverted == false)
                {
                    return bRetVal;
                }

                int returnValue = LogonUser(_parameters.UserName, _parameters.Domain, _Common.CryptoProvider.Instance.Decrypt(_parameters.Password), LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref ptokenHandle);
                if (returnValue != 0)
                {
                    try
                    {
                        // The finally block below closes the token and reverts, even when an early
                        // return or an exception leaves this block.
                        WindowsIdentity _wi = new WindowsIdentity(ptokenHandle);
                        WindowsImpersonationContext _wif = _wi.Impersonate();

                        if (_wif != null)
                        {
                            // Opened while impersonating, so the remote registry connection uses
                            // the logged-on credentials.
                            Microsoft.Win32.RegistryKey remoteBaseRegKey = RegistryKey.OpenRemoteBaseKey(rhType, _parameters.ServerName);

                            // Check for environment variables in file name path.
                            string resolvedFilePath = string.Empty;
                            // Variables are resolved against the connected machine through the WMI
                            // scope, because RegLoadKey on a remote key reads the file path on
                            // that machine.
                            if (! ResolveEnvPaths(fileName, out resolvedFilePath))
                            {
                                 strResult = "[Error->Registry Collection Module] Failed to resolve privided file path " + fileName + ".";
                                errorCode = -1;
                                return (false);
                            }

                            IntPtr pHkeySubkeyParent;
                            errorCode = RegistryKeyToHkey(remoteBaseRegKey, out pHkeySubkeyParent);

                            if (0 != errorCode)
                            {
                               strResult = "[Error->Registry Collection Module] Failed to connect registry key " + subKeyPath + ".";
                                errorCode = -1;
                                return (false);

                            }


                            // The handle is passed as a 32-bit value through ToInt32. A non-zero
                            // status is turned into a Win32Exception built from the thread's last
                            // error and handled by the outer catch.
                            long result = _Common.RegistryHelper.RegLoadKey((UInt32)pHkeySubkeyParent.ToInt32(), subKeyPath, resolvedFilePath);
                            if (0 != result)
                            {
                                int ept_lastError = Marshal.GetLastWin32Error();
                                Win32Exception ept_except = new Win32Exception(ept_lastError);
                                _Logger.Logger.Write(_Logger.LogLevel.Error, ept_except.ToString());
                                throw ept_except;
                            }

                            // Opening the new key confirms that the load took effect. If the key
                            // cannot be opened, errorCode is REGDB_E_KEYMISSING even though the
                            // hive is loaded.
                            RegistryKey subkey = remoteBaseRegKey.OpenSubKey(subKeyPath);
                            try
                            {
                                if (subkey == null)
                                {
                                    strResult = "[Error->Registry Collection Module] File is loaded at given registry Key " + subKeyPath + " but could not find the key in the registry.";
                                    errorCode = unchecked((int)REGDB_E_KEYMISSING);
                                    return (false);
                                }
                                subkey.Close();
                            }
                            finally
                            {
                                if (subkey != null)
                                {
                                    subkey.Dispose();
                                }
                            }


                            bRetVal = true;

                            // Closing and zeroing the token here stops the finally block from
                            // closing the same handle a second time.
                            if (ptokenHandle != IntPtr.Zero)
                            {
                                CloseHandle(ptokenHandle); //close the resulting token.
                                ptokenHandle = IntPtr.Zero;
                            }
                            RevertToSelf();
                        }
                    }
                    finally
                    {
                        if (ptokenHandle != IntPtr.Zero)
                        {
                            CloseHandle(ptokenHandle);
                        }
                        RevertToSelf();
                    }
                }

            }
            catch (Exception ex)
            {
                errorCode = -1;
                strResult = ex.Message;
                bRetVal = false;
            }

          return(bRetVal);
        }

        /// <summary>
        /// Splits the full key path through RegistryHelper into a hive code and a subkey. A path
        /// that cannot be split gives errorCode -1 before any logon or native call.
        /// </summary>
        public override bool LoadRegistryKey(string subKeyPath, string fileName, out int errorCode, out string strResult )
        {
            errorCode = 0;
            strResult = string.Empty;
            bool bRetVal = false;

            try
            {
                uint hkeyType;
                string subKey;

                if (!_Common.RegistryHelper.Instance.SplitRegKey(subKeyPath, out hkeyType, out subKey))
                {
                    errorCode = -1;
                    strResult = "[Error-> Registry Collection Module] Invalid registry Key " + subKeyPath + ". Please check the input parameters.";
                    return (false);
                }

                bRetVal = LoadFileToRegistry(hkeyType, subKey, fileName, ref errorCode, ref strResult);
            }
            catch (Exception ex)
            {
                errorCode = -1;
                strResult = "[Error ->Registry Collection Module] " + ex.Message;  
                bRetVal = false;
            }

            return(bRetVal);
        }


        /// <summary>
        /// Follows the same revert, logon and impersonate sequence as LoadFileToRegistry, but calls
        /// RegUnLoadKey and skips path resolution and the follow-up key check. Here impersonation
        /// starts outside the try, so the finally block that closes the token and reverts runs only
        /// once the impersonation context is non-null.
        /// </summary>
        bool UnloadFileFromRegistry(
                                                UInt32 hkeyType,
                                                string subKeyPath,
                                                ref int errorCode,
                                                ref string strResult
                                          )
        {
            bool bRetVal = false;

            try
            {
                Microsoft.Win32.RegistryHive rhType;
                HkeyTypeToRegHive(hkeyType, out rhType);

                IntPtr ptokenHandle = new IntPtr(0);
                bool reverted = RevertToSelf();


                if (reverted == false)
                {
                    return bRetVal;
                }

                int returnValue = LogonUser(_parameters.UserName, _parameters.Domain, _Common.CryptoProvider.Instance.Decrypt(_parameters.Password), LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref ptokenHandle);
                if (returnValue != 0)
                {
                    WindowsIdentity _wi = new WindowsIdentity(ptokenHandle);
                    WindowsImpersonationContext _wif = _wi.Impersonate();

                    if (_wif != null)
                    {
                        try
                        {

                            Microsoft.Win32.RegistryKey remoteBaseRegKey = RegistryKey.OpenRemoteBaseKey(rhType, _parameters.ServerName);

                            IntPtr pHkeySubkeyParent;
                            errorCode = RegistryKeyToHkey(remoteBaseRegKey, out pHkeySubkeyParent);

                            if (0 != errorCode)
                            {
                                strResult = "[Error->Registry Collection Module] Failed to connect registry key " + subKeyPath + ".";
                                errorCode = -1;
                                return (false);

                            }

                            // As with loading, a non-zero status becomes a Win32Exception from the
                            // last error, which the outer catch reports as errorCode -1.
                            long result = _Common.RegistryHelper.RegUnLoadKey((UInt32)pHkeySubkeyParent.ToInt32(), subKeyPath);
                            if (0 != result)
                            {
                                int ept_lastError = Marshal.GetLastWin32Error();
                                Win32Exception ept_except = new Win32Exception(ept_lastError);
                                _Logger.Logger.Write(_Logger.LogLevel.Error, ept_except.ToString());
                                throw ept_except;
                            }

                            bRetVal = true;

                            if (ptokenHandle != IntPtr.Zero)
                            {
                                CloseHandle(ptokenHandle); //close the resulting token.
                                ptokenHandle = IntPtr.Zero;
                            }
                            RevertToSelf();
                        }
                        finally
                        {
                            if (ptokenHandle != IntPtr.Zero)
                            {
                                CloseHandle(ptokenHandle);
                            }
                            RevertToSelf();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                errorCode = -1;
                strResult = ex.Message;
                bRetVal = false;
            }

            return (bRetVal);
        }

        /// <summary>
        /// errorCode and strResult start as 0 and empty, so a successful unload returns true with
        /// no error text.
        /// </summary>
        public override bool UnLoadRegistryKey(string subKeyPath, out int errorCode ,out string strResult  )
        {
            bool bRetVal = false;
            strResult = string.Empty;
            errorCode = 0;
            try
            {
                uint hkeyType;
                string subKey;

                if (!_Common.RegistryHelper.Instance.SplitRegKey(subKeyPath, out hkeyType, out subKey))
                {
                    errorCode = -1;
                    strResult = "[Error-> Registry Collection Module] Invalid registry Key " + subKeyPath + ". Please check the input parameters.";
                    
                    return (false);
                }

                bRetVal = UnloadFileFromRegistry(hkeyType, subKey, ref errorCode, ref strResult);
            }
            catch (Exception ex)
            {
                errorCode = -1;
                strResult ="[Error ->Registry Collection Module] " +  ex.Message;
                bRetVal = false;
            }

            return (bRetVal);
        }
        /// <summary>
        /// A null valueName switches from reading a value to checking whether the key exists; that
        /// check reports absence only in strResult.
        /// </summary>
        public override bool Collect(string strKeyPath, string valueName, string valType, ref string strResult)
        {
            if (null != valueName)
            {
                return GetValue(strKeyPath, valueName, valType, ref strResult);
            }
            else
            {
                return RegKeyExists(strKeyPath, ref strResult);

            }
        }
        /// <summary>
        /// Calls the StdRegProv getter chosen by valType, passing the hive code and the subkey
        /// after the first backslash. For example, HKLM\Software\X becomes hDefKey
        /// HKEY_LOCAL_MACHINE and sSubKeyName Software\X.
        /// </summary>
        public bool GetValue(string strKeyPath, string valueName, string valType, ref string strResult)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMIRegistryCollector::Collect] Collecting for key [" + strKeyPath + "] and value [" + valueName + "]");
            string strMethodToBeInvoked = string.Empty;
            if (_isConnected)
            {

                try
                {
                    strMethodToBeInvoked = ConvertGetValueType(valType);
                    // The class is bound to the StdRegProv provider in the DEFAULT namespace of
                    // the scope chosen by the constructor, so local and remote reads take the same
                    // path.
                    ManagementClass registryObject = new ManagementClass(_connectionScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());
                    ManagementBaseObject inParams = registryObject.GetMethodParameters(strMethodToBeInvoked);
                    inParams["hDefKey"] = GetBaseKeyFromPath(strKeyPath);
                    inParams["sSubKeyName"] = strKeyPath.Substring(strKeyPath.IndexOf("\\") + 1);
                    inParams["sValueName"] = valueName; ;

                    ManagementBaseObject outParams = registryObject.InvokeMethod(strMethodToBeInvoked, inParams, null);


                   // String getters return sValue, while the DWORD and binary getters return
                   // uValue. When sValue is absent or null, reading or converting it throws, and
                   // the catch tries uValue. A missing value therefore fails both attempts and
                   // returns false.
                   try
                    {
                        strResult = RegValueToString(outParams["sValue"]);
                    }
                    catch
                    {
                        try
                        {
                            strResult = RegValueToString(outParams["uValue"]);
                        }
                        catch (System.SystemException ex)
                        {
                            strResult = "[Error-> Registry Collection Module] Failed to get value " + valueName + " for key "+ strKeyPath;
                            _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIRegistryCollector::Collect] Failed to get value ["+ valueName +"] for key ["+strKeyPath+"]");
                            _Logger.Logger.Write(ex);
                            return false;
                        }
                    }
                   
                }
                catch(Exception ex)
                {
                    strResult = "[Error-> Registry Collection Module] Error Initializing WMI for registry collection. Please check the input parameters.";
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIRegistryCollector::Collect] Error Initializing WMI for registry collection. Please check the input parameters.");
                    _Logger.Logger.Write(ex);
                    return false;
                }
            }
            else
            {
                strResult = "[Error-> Registry Collection Module] Failed to connect to WMI. Collection Aborted.";
                _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIRegistryCollector::Collect] Failed to connect to WMI. Collection Aborted.");
                return false;

            }
            return true;
        }

        /// <summary>
        /// Converts a StdRegProv output value to text as the local collector does: bytes as
        /// uppercase hex digits, multi-strings joined with spaces.
        /// </summary>
        private static string RegValueToString(object value)
        {
            // For example, the bytes 0x0A, 0xFF give "0AFF". A DWORD arrives as a number and uses
            // ToString. A null value throws, and GetValue relies on that to try the next output
            // property.
            byte[] bytes = value as byte[];
            if (null != bytes)
                return BitConverter.ToString(bytes).Replace("-", "");
            string[] strings = value as string[];
            if (null != strings)
                return string.Join(" ", strings);
            return value.ToString();
        }

        /// <summary>
        /// Calls StdRegProv.EnumKey on the key and treats a non-zero ReturnValue, or any exception,
        /// as a missing key. It returns true in every case, and when the key exists it leaves
        /// strResult as passed in.
        /// </summary>
        public bool RegKeyExists(string strKeyPath, ref string strResult)
        {
            try
            {
                ManagementClass registryObject = new ManagementClass(_connectionScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());
                ManagementBaseObject methodParameters = registryObject.GetMethodParameters("EnumKey");
                methodParameters["hDefKey"] = GetBaseKeyFromPath(strKeyPath);
                methodParameters["sSubKeyName"] = strKeyPath.Substring(strKeyPath.IndexOf("\\") + 1);
                ManagementBaseObject result = registryObject.InvokeMethod("EnumKey", methodParameters, null);
                // ReturnValue is the provider's status code, where 0 means the key was found and
                // could be enumerated.
                uint ReturnValue = Convert.ToUInt32(result.Properties["ReturnValue"].Value);
                
                if (ReturnValue != 0)
                {
                    strResult = "Registry key not found.";
                      
                }

            }
            catch (Exception Ex)
            {
                
                strResult = "Registry key not found.";
                _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMIRegistryCollector::EnumerateKeys] Key [" + strKeyPath + "] does not exist");
                _Logger.Logger.Write(Ex);
            }
            return true;
        }

        /// <summary>
        /// Every branch returns, so only the first segment is examined. Short and long root names
        /// are matched; unknown roots give HKEY_LOCAL_MACHINE.
        /// </summary>
        public BaseKey GetBaseKeyFromPath(string strKeyPath)
        {

            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMIRegistryCollector::GetBaseKeyFromPath] Base Key [" + strKeyPath + "]");
            // The path is split on backslashes and each part is upper-cased, so "hkcu\Software"
            // gives HKEY_CURRENT_USER.
            string[] strKeyPathParts = strKeyPath.Split(@"\".ToCharArray());
            foreach (string partialKeyPath in strKeyPathParts)
            {
                switch (partialKeyPath.ToUpper())
                {
                    case "HKCR":
                    case "HKEY_CLASSES_ROOT":
                        {
                            return BaseKey.HKEY_CLASSES_ROOT;

                        }
                    case "HKCU":
                    case "HKEY_CURRENT_USER":
                        {
                            return BaseKey.HKEY_CURRENT_USER;
                        }
                    case "HKLM":
                        {
                            return BaseKey.HKEY_LOCAL_MACHINE;
                        }
                    case "HKU":
                    case "HKEY_USERS":
                        {
                            return BaseKey.HKEY_USERS;
                        }
                    case "HKCC":
                    case "HKEY_CURRENT_CONFIG":
                        {
                            return BaseKey.HKEY_CURRENT_CONFIG;
                        }
                    default:
                        {
                            return BaseKey.HKEY_LOCAL_MACHINE;
                        }
                }

            }
            return BaseKey.HKEY_LOCAL_MACHINE;
        }
        /// <summary>
        /// Maps a registry type name, in any letter case, to the StdRegProv getter method;
        /// unrecognized type names fall back to GetStringValue. A null strEntry throws from
        /// ToUpper, and GetValue's catch reports that as an initialization error.
        /// </summary>
        public string ConvertGetValueType(string strEntry)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMIRegistryCollector::ConvertGetValueType] Value Type [" + strEntry + "]");
            string strMethodToBeInvoked = string.Empty;
            switch (strEntry.ToUpper())
            {
                case "REG_SZ":
                default:
                    {
                        strMethodToBeInvoked = "GetStringValue";
                    }
                    break;

                case "REG_BINARY":
                    {
                        strMethodToBeInvoked = "GetBinaryValue";
                    }
                    break;

                case "REG_DWORD":
                    {
                        strMethodToBeInvoked = "GetDWORDValue";
                    }
                    break;
                case "REG_EXPAND_SZ":
                    {
                        strMethodToBeInvoked = "GetExpandedStringValue";
                    }
                    break;
                case "REG_MULTI_SZ":
                    {
                        strMethodToBeInvoked = "GetMultiStringValue";
                    }
                    break;
            }
            return strMethodToBeInvoked;
        }
    }
}
