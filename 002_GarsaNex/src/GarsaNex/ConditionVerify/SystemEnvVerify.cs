/*
 * Checks a condition against the value of a named environment variable.
 */
using System;

namespace GarsaNex.ConditionVerify
{
    /// <summary>
    /// Verify condition of system environment type
    /// </summary>
    public class SystemEnvVerify : AbstractConditionVerify
    {
        public override bool Verify(string key, string strOperator, string value)
        {
            string result = GetSystemEnv(key.Trim());
            bool retVal = CompareResult(result, value, strOperator);
            return retVal;
        }

        private string GetSystemEnv(string key)
        {
            // An unset variable gives null, which CompareResult turns into false for every
            // operator, including Not equal.
            string sysEnv = Environment.GetEnvironmentVariable(key);
            return sysEnv;
        }
    }

}
