namespace GarsaNex.OptimizerMechanism
{
    /// <summary>
    /// Implements the different optimization functions releted classes.
    /// </summary>
    internal abstract class OptimizerClassFactory
    {
        /// <summary>
        /// Creates the optimizer based on actiontype.
        /// </summary>
        /// <param name="eActionType">action type</param>
        /// <returns>The Class object based on action type.</returns>
        public static IOptimizer CreateOptimizer(ActionType eActionType)
        {
            IOptimizer objOptimizer;

            // Only these five action types produce an optimizer. Any other type returns null, and
            // the caller records that step as failed without running it.
            switch (eActionType)
            {
                case ActionType.VMwareInternalClass:
                    objOptimizer = new InternalClassOptimizer();
                    break;
                case ActionType.Registry:
                    objOptimizer = new WmiRegistryOptimizer();
                    break;
                case ActionType.Service:
                    objOptimizer = new WmiServiceOptimizer();
                    break;
                 case ActionType.SchTasks:
                    objOptimizer = new WmiScheduleOptimizer();
                    break;
                 case ActionType.ShellExecute:
                    objOptimizer = new WmiCommandLineOptimizer();
                    break;
                default:
                    objOptimizer = null;
                    break;
            }

            return objOptimizer;
        }
    }
}
