/*
 * Gathers static helpers used across the program: reading the Windows version, edition,
 * architecture and setup state from the registry, expanding %VAR% references in paths, quoting
 * strings for XPath, mapping current-user key names, and saving or loading objects as binary or
 * JSON files. GetCurrentOSVersion combines Environment.OSVersion with GetCurrentOSReleaseVersion
 * and GetCurrentOSEditionId. SaveObject and ResolveObject share the CAction.OsotWorkDir folder,
 * and ResolveObject reads back only the types that the nested RestrictedTypeBinder lets through.
 * The loaders return default(T) on failure, while the savers log and rethrow.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

using Newtonsoft.Json;

using _Logger;
using Microsoft.Win32;
using OSOT.Common;

namespace GarsaNex.Common
{
    class CommonHelper
    {
        /// <summary>
        /// Fallback code that GetErrorCode returns when the exception yields 0.
        /// </summary>
        public static int ErrorCode { get { return -1;} }
        public static int GetErrorCode(Exception ex)
        {
            // Prefers a Win32Exception, either ex itself or its direct inner exception, and takes
            // its native error code; otherwise the HRESULT of ex is used. ex must not be null,
            // since its InnerException is read.
            var e = ex as System.ComponentModel.Win32Exception ?? ex.InnerException as System.ComponentModel.Win32Exception;
            
            int errCode = (null != e) ? e.NativeErrorCode : System.Runtime.InteropServices.Marshal.GetHRForException(ex);
            // A code of 0 is turned into ErrorCode (-1), so the result is never 0.
            if (0 == errCode) { errCode = ErrorCode;}

            return errCode;
        }
        /// <summary>
        /// Expands each %NAME% pair in strInPath with that environment variable's value and copies
        /// the text between pairs unchanged. Returns false, with strOutPath left partial, when a %
        /// has no closing partner or a variable is undefined; a defined but empty variable expands
        /// to nothing. Trace: %TEMP%\x with TEMP=C:\T gives iEnv 1, iEnv2 5 and the name TEMP, then
        /// the tail after index 5 is appended, giving C:\T\x. Input with no % comes back unchanged.
        /// </summary>
        public static bool ResolveEnvPaths(string strInPath, out string strOutPath)
        {
            // iStart is the index of the last closing %, so the unprocessed text begins at
            // iStart+1; -1 makes the scan start at index 0.
            int iStart = -1;
            strOutPath = "";
            int iEnv, iEnv2;

            while (-1 != strInPath.IndexOf("%", iStart+1))
            {
                iEnv = strInPath.IndexOf("%", iStart+1) + 1;
                iEnv2 = strInPath.IndexOf("%", iEnv);

                if(0 == iEnv || -1 == iEnv2)
                {
                    return false;
                }
                // Copies the literal text from after the previous closing % up to the opening %;
                // iEnv points one past that %, so the length is (iEnv-1)-(iStart+1).
                strOutPath = strOutPath + strInPath.Substring(iStart + 1, iEnv - iStart - 2);
                string strEnv = strInPath.Substring(iEnv, iEnv2 - iEnv);

                string strPath = System.Environment.GetEnvironmentVariable(strEnv);
                
                if(null == strPath)
                {
                    return false;
                }

                if(0 != strPath.Length)
                {
                    strOutPath = strOutPath + strPath;
                }
                
                // Scanning resumes after the closing %, so it is never taken as the opening of the
                // next pair.
                iStart = iEnv2;
            }

            // Appends whatever follows the last closing %, or the whole string when there was
            // none.
            strOutPath = strOutPath + strInPath.Substring(iStart + 1, strInPath.Length - iStart - 1);

            Logger.Write(LogLevel.Debug, string.Format("Resolve Environment veriable in path: In {0} & out {1}", strInPath, strOutPath));

            return true;
        }
        public static string WindowSetupStatus()
        {
            string registryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
            string _value = "";
            // The empty-string default is used when the ImageState value is missing.
            _value = Registry.GetValue(registryKey, "ImageState", "").ToString();

            return _value;
        }
        /// <summary>
        /// Reports AMD64 only when PROCESSOR_ARCHITECTURE in the machine environment key equals
        /// AMD64 exactly; every other value, such as ARM64, is classed as x86.
        /// </summary>
        public static OS_ARCHITECTURE GetOSArchitecture()
        {
            OS_ARCHITECTURE osa;
            string registryKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            string _value = "";
            _value = Registry.GetValue(registryKey, "PROCESSOR_ARCHITECTURE", null).ToString();

            if(!_value.Equals(OS_ARCHITECTURE.AMD64.ToString()))
            {
                osa = OS_ARCHITECTURE.x86;
            }
            else 
            {
                osa = OS_ARCHITECTURE.AMD64;
            }
            
            return osa;
        }
        public static int GetCurrentOSReleaseVersion()
        {
            string registryKey = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion";
            // 1511 is the default when ReleaseId is missing; a non-numeric value makes int.Parse
            // throw.
            string strVBValue = Registry.GetValue(registryKey, "ReleaseId", 1511).ToString();

            return int.Parse(strVBValue);
        }
        /// <summary>
        /// Returns EditionID, or an empty string when it is missing; GetCurrentOSVersion checks it
        /// for ServerRdsh.
        /// </summary>
        public static string GetCurrentOSEditionId()
        {
            string registryKey = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion";
            var edition = Registry.GetValue(registryKey, "EditionID", String.Empty).ToString();

            return edition;
        }

        /// <summary>
        /// Maps the major.minor kernel version plus the InstallationType registry value to an
        /// OSVERSION. For 6.1 and later only the exact values Server or Client are matched, so any
        /// other type leaves UNKNOWN; 6.0 treats everything except Server as Vista. Versions not
        /// listed also stay UNKNOWN.
        /// </summary>
        public static OSVERSION GetCurrentOSVersion()
        {
            OSVERSION OsVersion = OSVERSION.UNKNOWN;
            Version version = System.Environment.OSVersion.Version;

            string registryKey = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion";
            var strinstallType = Registry.GetValue(registryKey, "InstallationType", String.Empty).ToString();

            if (version.Major == 5 && version.Minor == 0)    // Windows NT ---  Windows 5.0
            {
                OsVersion = OSVERSION.WINDOWS_2000;
            }
            else if (version.Major == 5 && version.Minor == 1)    // Windows NT ---  Windows 5.1
            {
                OsVersion = OSVERSION.WINDOWS_XP;
            }
            else if (version.Major == 5 && version.Minor == 2)    // Windows NT ---  Windows 5.2
            {
                OsVersion = OSVERSION.WINDOWS_2003;
            }
            else if (version.Major == 6 && version.Minor == 0)    // NT 6
            {
                if (strinstallType == "Server")
                {
                    OsVersion = OSVERSION.WINDOWS_SERVER_2008;
                }
                else
                {
                    OsVersion = OSVERSION.WINDOWS_VISTA;
                }
            }
            else if (version.Major == 6 && version.Minor == 1)    // NT 6.1
            {
                if (strinstallType == "Server")
                {
                    OsVersion = OSVERSION.WINDOWS_SERVER_2008_R2;
                }
                else if (strinstallType == "Client")
                {
                    OsVersion = OSVERSION.WINDOWS_7;
                }
            }
            else if (version.Major == 6 && version.Minor == 2)    // NT 6.2
            {
                if (strinstallType == "Server")
                {
                    OsVersion = OSVERSION.WINDOWS_SERVER_2012;
                }
                else if (strinstallType == "Client")
                {
                    OsVersion = OSVERSION.WINDOWS_8;
                }
                
            }
            else if (version.Major == 6 && version.Minor == 3)    // NT 6.3
            {
                if (strinstallType == "Server")
                {
                    OsVersion = OSVERSION.WINDOWS_SERVER_2012_R2;
                }
                else if (strinstallType == "Client")
                {
                    OsVersion = OSVERSION.WINDOWS_8_1;
                }
                
            }
            else if (version.Major == 10 && version.Minor == 0)    // NT 10.0
            {
                if (strinstallType == "Server")
                {
                    // On 10.0 servers the ReleaseId picks the product: 1507 to 1803 gives 2016 and
                    // 1809 or later gives 2019; a lower ReleaseId leaves UNKNOWN.
                    int relVer = CommonHelper.GetCurrentOSReleaseVersion();
                    if (relVer >= 1507 && relVer <= 1803)
                    {
                        OsVersion = OSVERSION.WINDOWS_SERVER_2016;
                    }
                    else if (relVer >= 1809)
                    {
                        OsVersion = OSVERSION.WINDOWS_SERVER_2019;
                    }
                }
                else if (strinstallType == "Client")
                {
                    OsVersion = OSVERSION.WINDOWS_10;

                    int relVer = CommonHelper.GetCurrentOSReleaseVersion();
                    string edition = GetCurrentOSEditionId();

                    // A client install whose EditionID is ServerRdsh is reclassified by the same
                    // ReleaseId ranges, e.g. ReleaseId 1809 gives WINDOWS_SERVER_2019; outside
                    // those ranges it stays WINDOWS_10.
                    if("ServerRdsh".Equals(edition))
                    {
                        if (relVer >= 1507 && relVer <= 1803)
                        {
                            OsVersion = OSVERSION.WINDOWS_SERVER_2016;
                        }
                        else if (relVer >= 1809)
                        {
                            OsVersion = OSVERSION.WINDOWS_SERVER_2019;
                        }
                    }
                }
                
            }
            return OsVersion;
        }

        /// <summary>
        /// Returns the named attribute's value, or an empty string when node is null or lacks that
        /// attribute.
        /// </summary>
        public static string GetXmlNodeAttr(XmlNode node, string attrName)
        {
            string ret = string.Empty;
            if (null != node && null != node.Attributes[attrName])
            {
                ret = node.Attributes[attrName].Value;
            }
            return ret;
        }
        public static string GetProgramDataPath()
        {
            //--// C:\ProgramData
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return programData;
        }
        /// <summary>
        /// Quotes text as an XPath string literal. XPath literals cannot escape quotes, so text
        /// with no double quote is wrapped in double quotes, text with no single quote in single
        /// quotes, and text with both is split into a concat() of pieces.
        /// </summary>
        public static string ParseXPath(string text)
        {
            //--// Do not contains '"', return "text"
            if (!text.Contains("\""))
            {
                return "\"" + text + "\"";
            }
            
            //--// Do not contains ''', return 'text'
            if (!text.Contains("'"))
            {
                return "'" + text + "'";
            }

            //--// Contain both ''' and '"' return concat('text1', "'", "text2", '"', "text3", ...)
            text = text.Replace("\"", "[\"]");
            // Each single quote closes the current single-quoted piece, adds "'" as its own
            // argument and opens a new piece. The [\"] placeholder from the previous step keeps
            // double quotes out of this pass, because their replacement adds single quotes that
            // must not be rewritten again. Trace: a'b"c becomes a'b["]c, then a',"'",'b["]c, then
            // a',"'",'b','"','c, and finally concat('a',"'",'b','"','c').
            text = text.Replace("'", "',\"'\",'");
            text = text.Replace("[\"]", "','\"','");
            text = "concat('" + text + "')";

            return text;
        }
        /// <summary>
        /// Loads a BinaryFormatter object from CAction.OsotWorkDir + fileName, joined by plain
        /// concatenation. A missing file returns default(T) without logging. Any failure, including
        /// a type refused by RestrictedTypeBinder or a stored object that is not a T, is logged and
        /// also returns default(T).
        /// </summary>
        public static T ResolveObject<T>(string fileName)
        {
            T obj = default(T);
            try
            {
                if (File.Exists(CAction.OsotWorkDir + fileName))
                {
                    IFormatter formatter = new BinaryFormatter();
                    // Limits which types the stream may create; BindToType throws for any other
                    // type, which ends in the catch below.
                    formatter.Binder = new RestrictedTypeBinder();
                    Stream stream = new FileStream(CAction.OsotWorkDir + fileName, FileMode.Open, FileAccess.Read);
                    obj = (T)formatter.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception)
            {
                Logger.Write(LogLevel.Debug, "Failed to get serialization object. " + fileName);
            }
            return obj;
        }

        /// <summary>
        /// Reads the whole file at fullFileName, which is a full path rather than a name inside the
        /// work folder, and parses it as JSON into T. A missing file or a parse error gives
        /// default(T), and only the parse error is logged.
        /// </summary>
        public static T JsonDeserializeObject<T>(string fullFileName)
        {
            T obj = default(T);
            if (!File.Exists(fullFileName))
            {
                return obj;
            }
            try
            {
                string msg = File.ReadAllText(fullFileName);
                obj = JsonConvert.DeserializeObject<T>(msg);
            }
            catch (Exception)
            {
                Logger.Write(LogLevel.Debug, "Failed to deserialize object. " + fullFileName);
            }
            return obj;
        }

        /// <summary>
        /// Writes obj with BinaryFormatter to CAction.OsotWorkDir + fileName and replaces any
        /// existing file. ResolveObject reads it back only if every type in the object graph passes
        /// RestrictedTypeBinder. Failures are logged and rethrown.
        /// </summary>
        public static void SaveObject(object obj, string fileName)
        {
            try
            {
                IFormatter formatter = new BinaryFormatter();
                Stream stream = new FileStream(CAction.OsotWorkDir + fileName, FileMode.Create, FileAccess.Write);
                formatter.Serialize(stream, obj);
                stream.Close();
            }
            catch (Exception)
            {
                Logger.Write(LogLevel.Debug, "Failed to create serialization object. " + fileName);
                throw;
            }
        }

        /// <summary>
        /// Serializes obj to JSON and overwrites fullFileName; JsonDeserializeObject reads such
        /// files back. Failures are logged and rethrown.
        /// </summary>
        public static void JsonSerializeObject(object obj, string fullFileName)
        {
            try
            {
                string msg = JsonConvert.SerializeObject(obj);
                File.WriteAllText(fullFileName, msg);
            }
            catch (Exception)
            {
                Logger.Write(LogLevel.Debug, "Failed to create serialization object. " + fullFileName);
                throw;
            }
        }
        public static void ShowDialog(string title, string text)
        {
            // MessageBox.Show takes the text first and the caption second; it blocks until closed,
            // and the result is not used.
            DialogResult result = MessageBox.Show(text, title);                
        }
        /// <summary>
        /// Rewrites a current-user key name to the HKEY_USERS\temp hive, matching either prefix
        /// without regard to case. Examples: HKCU\Software\X becomes HKEY_USERS\temp\Software\X,
        /// and HKEY_CURRENT_USER\Software becomes HKEY_USERS\temp\Software. Other names come back
        /// unchanged.
        /// </summary>
        public static string UpdateKeyNameToDefaultUserPath(string strKeyName)
        {
            //--// Mapping HKCU to HKEY_USERS\temp. Used in Backup-Restore of HKCU registry
            if(strKeyName.StartsWith("HKCU", StringComparison.OrdinalIgnoreCase) 
                || strKeyName.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {                
                // The first four characters tell the short form HKCU from the long form, which
                // decides the pattern that is replaced.
                string strKey = strKeyName.Substring(0, 4);
                string newKeyName = strKey.Equals("HKCU") ? "HKCU" : "HKEY_CURRENT_USER";

                strKeyName = Regex.Replace(strKeyName, newKeyName, @"HKEY_USERS\temp", RegexOptions.IgnoreCase);
            }

            return strKeyName;
        }

        public static bool IsHkcuScope(string strKeyName)
        {
            // Tests the two prefixes with the default StartsWith, which is case-sensitive.
            return strKeyName.StartsWith("HKCU") || strKeyName.StartsWith("HKEY_CURRENT_USER");
        }

        //--// Only lets the program's own types and plain framework data types be read back.
        internal sealed class RestrictedTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the assembly-qualified name without throwing. A name that does not
                // load, or a type that IsAllowedType refuses, raises SerializationException, and
                // deserialization stops.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (null == type || !IsAllowedType(type))
                {
                    throw new SerializationException("Type is not allowed: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type and generic types by each type argument,
            /// recursively, before the type itself is checked. Types from this assembly or
            /// CAction's assembly are allowed whole. From the core library only primitives, enums,
            /// string, value types in System (e.g. DateTime) and the System.Collections and
            /// System.Collections.Generic namespaces pass, and every other type is refused.
            /// Example: List&lt;string&gt; passes, while Dictionary&lt;string, T&gt; fails when T
            /// comes from any other assembly.
            /// </summary>
            private static bool IsAllowedType(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowedType(argument))
                        {
                            return false;
                        }
                    }
                }
                if (type.Assembly == typeof(CommonHelper).Assembly || type.Assembly == typeof(CAction).Assembly)
                {
                    return true;
                }
                if (type.Assembly != typeof(object).Assembly)
                {
                    return false;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string)
                    || (type.IsValueType && "System".Equals(type.Namespace))
                    || "System.Collections".Equals(type.Namespace)
                    || "System.Collections.Generic".Equals(type.Namespace);
            }
        }
    }
}
