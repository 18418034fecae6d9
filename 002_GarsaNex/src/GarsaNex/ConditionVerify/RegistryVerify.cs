using System;
using Microsoft.Win32;

namespace GarsaNex.ConditionVerify
{
    /// <summary>
    /// Verify condition of registry value type.
    /// </summary>
    public class RegistryVerify : AbstractConditionVerify
    {
        public override bool Verify(string key, string strOperator, string value)
        {
            bool retVal = false;
            // The key is trimmed before lookup, so surrounding whitespace in the XML does not
            // matter.
            string result = GetRegistryValue(key.Trim());
            retVal = CompareResult(result, value, strOperator);
            return retVal;
        }

        /// <summary>
        /// Get the specified registry value.
        /// </summary>
        /// <param name="key">must like this : (Registry Root Key+ '\\' + sub Item Name + '\\' + value Name)</param>
        /// <returns></returns>
        private string GetRegistryValue(string key)
        {
            string strRetStr = string.Empty;
            try
            {
                // Splits at the last backslash. For example, "HKEY_LOCAL_MACHINE\SOFTWARE\X\Ver"
                // gives the key path "HKEY_LOCAL_MACHINE\SOFTWARE\X" and the value name "Ver".
                string strRootKei = key.Substring(0, key.LastIndexOf("\\"));
                string strValueName = key.Substring(key.LastIndexOf("\\") + 1);
                // A missing value yields the string.Empty default. A missing key makes GetValue
                // return null, so ToString throws and the catch returns empty.
                strRetStr = Registry.GetValue(strRootKei, strValueName, string.Empty).ToString(); ;
            }
            catch (Exception)
            {
                // Any failure, including a key with no backslash, becomes an empty string rather
                // than null. It is still compared afterwards.
                strRetStr = string.Empty;
                return strRetStr;
            }
            return strRetStr;
        }
    }
}
