using System.Xml;
using GarsaNex.DAL;

namespace GarsaNex.BAL
{
    /// <summary>
    /// Business logic of the application history.
    /// </summary>
    public class HistoryBAL
    {

        /// <summary>
        /// Save the information of optimization.
        /// </summary>
        /// <param name="fileName">output file name</param>
        /// <param name="doc">information of optimization</param>
        /// <returns>whether save successfully</returns>
        public static bool SaveOptimizeResult(string fileName, XmlDocument doc)
        {
            // HistoryManager takes the document first and the file name second. Its result is
            // passed through unchanged.
            return HistoryManager.Instance.SaveOptimizeResult(doc, fileName);
        }

        /// <summary>
        /// Save the information of rollback.
        /// </summary>
        /// <param name="fileName">output file name</param>
        /// <param name="doc">information of rollback</param>
        /// <returns>whether save successfully</returns>
        public static bool SaveRollbackResult(string fileName, XmlDocument doc)
        {
            // Same delegation for rollback results, again reordered to (doc, fileName).
            return HistoryManager.Instance.SaveRollbackResult(doc, fileName);
        }

    }
}
