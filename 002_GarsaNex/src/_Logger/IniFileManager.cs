/*
 * Reads and writes single key values in one INI file through the Windows profile-string functions
 * in kernel32. The file path is fixed when the object is constructed. Both methods report success
 * as a bool and send any exception to Logger instead of throwing, so callers only see false.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace _Logger
{
    public class IniFileManager
    {
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string strSection, string strKey, string strVal, string strFilePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, StringBuilder sbRetVal, int iSize, string strFilePath);

        public IniFileManager(string strIniFilePath)
        {
            IniFilePath = strIniFilePath;
        }

        private string IniFilePath { get; set; }

        public bool ReadValue(string strSection, string strKey, out string strValue)
        {
            strValue = null;

            bool ret = false;

            try
            {
                StringBuilder sbValue;

                // A missing file returns false without calling the API.
                if (File.Exists(IniFilePath) == false)
                {
                    return false;
                }

                // The buffer holds 1024 characters, and the same size is passed to the API, so
                // longer values come back truncated.
                sbValue = new StringBuilder(1024);

                int iRetSize = GetPrivateProfileString(strSection, strKey, "", sbValue, 1024, IniFilePath);

                // A return of 0 means nothing was copied. A key present with an empty value also
                // gives 0, so it is reported as not found, the same as a missing key, because the
                // default is "".
                if (iRetSize != 0)
                {
                    strValue = sbValue.ToString();
                    ret = true;
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Error, e);
            }

            return ret;
        }

        public bool WriteValue(string strSection, string strKey, string strValue)
        {
            bool ret = false;

            try
            {
                // A nonzero return from WritePrivateProfileString means the write succeeded. Zero
                // leaves the result false.
                int iRetSize = WritePrivateProfileString(strSection, strKey, strValue, IniFilePath);

                if (iRetSize != 0)
                {
                    ret = true;
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Error, e);
            }

            return ret;
        }
    }
}
