using System;
using System.Management;

namespace GarsaNex.ConditionVerify
{
    /// <summary>
    /// Abstrace Condition Verify.
    /// </summary>
    public  abstract class AbstractConditionVerify
    {
        /// <summary>
        /// Verify whether the condition is sutisfied.
        /// </summary>
        /// <param name="key">condition expression</param>
        /// <param name="strOperator">operator type</param>
        /// <param name="value">condition value</param>
        /// <returns></returns>
        public abstract bool Verify(string key, string strOperator, string value);

        /// <summary>
        /// Compare to see if the result value match the expect.
        /// </summary>
        /// <param name="actualResult">actual result value</param>
        /// <param name="expectedResult">expect result value</param>
        /// <param name="strOperator">comapre option</param>
        /// <returns></returns>
        protected bool CompareResult(string actualResult, string expectedResult, string strOperator)
        {
            // A null on either side fails every operator, including the negated ones. So an unset
            // environment variable never satisfies "Not equal".
            if (actualResult == null || expectedResult == null)
            {
                return false;
            }

            // Operator names are matched exactly and case-sensitively; any other text yields
            // false. String comparisons are ordinal and case-sensitive.
            switch (strOperator)
            {
                case "Equals":
                    return actualResult.Equals(expectedResult);
                case "Not equal":
                    return !actualResult.Equals(expectedResult);
                case "Contains":
                    return actualResult.Contains(expectedResult);
                case "Not contain":
                    return !actualResult.Contains(expectedResult);
                // "In" treats the expected value as a container and does a substring test. For
                // example, actual "10" is In "1,10,20", but actual "1" is also In "10".
                case "In":
                    return expectedResult.Contains(actualResult);
                case "Not in":
                    return !expectedResult.Contains(actualResult);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compare to see if the retCollection match the expect
        /// </summary>
        /// <param name="retCollection">retCollection</param>
        /// <param name="strOperator">searchCondition</param>
        /// <returns></returns>
        protected bool CompareWMIQueryResult(ManagementObjectCollection retCollection, string strOperator)
        {
            // Only the emptiness of the result is checked; the content of the returned objects is
            // never compared.
            switch (strOperator)
            {
                case "Result is Empty":
                    return retCollection.Count == 0;
                case "Result is Not Empty":
                    return retCollection.Count > 0;
                default:
                    return false;
            }
        }

    }

}
