/*
 * Maps each condition kind to a fresh verifier instance; every call returns a new object, so no
 * verifier state is shared between conditions.
 */
namespace GarsaNex.ConditionVerify
{
    /// <summary>
    /// create different instance of corresponding verify class.
    /// </summary>
    public static class ConditionVerifyFactory
    {
        /// <summary>
        /// ConditionHelper calls this for conditions whose type text is Command.
        /// </summary>
        public static AbstractConditionVerify CreateCommandVerify()
        {
            return new CommandVerify();
        }

        public static AbstractConditionVerify CreateRegistryVerify()
        {
            return new RegistryVerify();
        }

        public static AbstractConditionVerify CreateSystemEnvVerify()
        {
            return new SystemEnvVerify();
        }

        public static AbstractConditionVerify CreateWMIQueryVerify()
        {
            return new WMIQueryVerify();
        }
    }

}
