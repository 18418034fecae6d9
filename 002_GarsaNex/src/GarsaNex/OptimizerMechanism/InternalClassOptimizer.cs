/*
 * Runs an internal optimizer named by the "command" parameter. The type is resolved by name, built
 * through its public parameterless constructor, and its public Execute method is invoked when
 * Enabled is true. Every failure sets iErrorCode to CommonHelper.ErrorCode, sets a message, logs
 * it and returns false; success leaves 0 and an empty message.
 */
using System;
using System.Collections.Generic;
using GarsaNex.Common;

namespace GarsaNex.OptimizerMechanism
{
    class InternalClassOptimizer : IOptimizer
    {
        /// <summary>
        /// When false, the type is still resolved and constructed, but Execute is skipped and
        /// Optimize returns true.
        /// </summary>
        private bool _enable = true;
        public bool Enabled
        {
            get { return _enable; }
            set { _enable = value; }
        }

        public bool Optimize(Dictionary<string, string> dtInParams,out int iErrorCode,out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = "";
            try
            {
                if (!dtInParams.ContainsKey("command"))
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The Internal Method: <command> not found in declaration";
                    _Logger.Logger.Write(_Logger.LogLevel.Error, strErrorMessage);
                    return false;
                }

                string command = dtInParams["command"];

                // Without an assembly name, Type.GetType searches only the calling assembly and
                // the core library, and it returns null when nothing matches. The command must
                // therefore be a namespace-qualified type name.
                Type objectInstance = Type.GetType(command);
                if (objectInstance == null)
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The Internal Method <" + command + "> not found in Internal declaration";
                    _Logger.Logger.Write(_Logger.LogLevel.Error, strErrorMessage);
                    return false;
                }

                var constructorInfo = objectInstance.GetConstructor(System.Type.EmptyTypes);
                if (constructorInfo == null)
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The Internal Method <" + command + "> not found in Internal constructor";
                    _Logger.Logger.Write(_Logger.LogLevel.Error, strErrorMessage);
                    return false;
                }

                // Construction happens before the Enabled check, so constructor side effects occur
                // even when execution is disabled.
                object objectRunning = constructorInfo.Invoke(new object[] { });

                var methodInfo = objectInstance.GetMethod("Execute");
                if (methodInfo == null)
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The Internal Method <Execute> not found in Internal declaration " + command;
                    _Logger.Logger.Write(_Logger.LogLevel.Error, strErrorMessage);
                    return false;
                }

               if (Enabled)
               {
                    object result = methodInfo.Invoke(objectRunning, null);
                    // Only a returned false counts as failure; a void or non-bool result is
                    // success. An Execute that takes parameters makes Invoke throw into the
                    // handler below.
                    if (result is bool && !(bool)result)
                    {
                        iErrorCode = CommonHelper.ErrorCode;
                        strErrorMessage = "The Internal Method <Execute> failed in Internal declaration " + command;
                        _Logger.Logger.Write(_Logger.LogLevel.Error, strErrorMessage);
                        return false;
                    }
               }

                return true;
            }
            catch (Exception ex)
            {
                // Also reached for an ambiguous Execute overload, a null parameter dictionary, and
                // exceptions thrown inside Execute, which reflection wraps.
                iErrorCode = CommonHelper.ErrorCode;
                strErrorMessage = "The Internal Method not found in Internal declaration";
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "Unexpected Exception occurred.");
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                return false;
            }
        }
    }
}
