using System.Management;

namespace GarsaNex.ConditionVerify
{
    /// <summary>
    /// Verify condition of WMI query type.
    /// </summary>
    public class WMIQueryVerify : AbstractConditionVerify
    {
        /// <summary>
        /// The value argument is ignored; only the operator decides how the result set is judged.
        /// </summary>
        public override bool Verify(string key, string strOperator, string value)
        {
            ManagementObjectCollection retCollection = GetWQLCollection(key);
            return CompareWMIQueryResult(retCollection, strOperator);
        }

        /// <summary>
        /// Run the specified WQL query.
        /// </summary>
        /// <param name="wql">a querry sentance based on WQL</param>
        /// <returns>the searched result using the specified querry sentance</returns>
        private ManagementObjectCollection GetWQLCollection(string wql)
        {
            // With no scope given, the searcher uses the default WMI namespace of the local
            // machine.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql);

            return searcher.Get();
        }
    }

}
