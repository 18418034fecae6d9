#region USING NAMESPACES


#endregion

namespace GarsaNex.OptimizerMechanism
{
    /// <summary>
    /// Contract for classes run directly for ActionType.VMwareInternalClass. The return value
    /// reports success.
    /// </summary>
    interface IInternalOptimizer
    {
        /// <summary>
        /// To be implemented by an inherited class.
        /// </summary>
        bool Execute();
    }
}
