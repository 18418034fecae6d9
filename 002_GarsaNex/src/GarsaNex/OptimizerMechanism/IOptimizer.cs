#region USING NAMESPACES

using System.Collections.Generic;

#endregion

namespace GarsaNex.OptimizerMechanism
{
    /// <summary>
    /// Base optimization interface to be implemented by any internal collector class.
    /// </summary>
    internal interface IOptimizer
    {
        /// <summary>
        /// To be implemented by all inherited classes.
        /// </summary>
        /// <param name="dtInParams">Parameters to be send to implementing classes. Key being name of argument and
        /// value being value of the corresponding value.</param>
        /// <param name="iErrorCode">To be set as 0 in case of success and 1 in case of failure.</param>
        /// <param name="strErrorMessage">To be set in case of failure.</param>
        /// <returns>True if collection is successful, false otherwise.</returns>
        bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage);
    }
}
