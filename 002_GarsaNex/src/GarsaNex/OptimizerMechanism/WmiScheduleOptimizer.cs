/*
 * Enables or disables Windows scheduled tasks through the TaskScheduler library's TaskService,
 * either locally or on a named server. Optimize reads the method name, task name, target state and
 * an elevated flag from the parameter dictionary. Non-elevated requests go to ChangeTaskState,
 * which loads the task, changes its Enabled setting and registers the definition again. Elevated
 * requests are handed to ScheduledTaskHelper.
 */
using System;
using System.Collections.Generic;
using GarsaNex.Common;
using Microsoft.Win32.TaskScheduler;
using _Logger;

namespace GarsaNex.OptimizerMechanism
{
    class WmiScheduleOptimizer : IOptimizer
    {
        /// <summary>
        /// Service connection created once per instance; ChangeTaskState uses it for the lookup and
        /// for re-registration.
        /// </summary>
        TaskService m_tService = null;

        public WmiScheduleOptimizer()
        {
            m_tService = new TaskService();
        }

        public WmiScheduleOptimizer(string strMachineName)
        {
            // Connects to strMachineName with null user, domain and password.
            m_tService = new TaskService(strMachineName, null, null, (string)null, false);
        }

        /// <summary>
        /// Accepts state text "ENABLED" or "DISABLED" in any letter case, such as "Disabled";
        /// anything else, or an empty state, returns false with CommonHelper.ErrorCode. A task that
        /// isn't found also returns false. The edited definition is registered again under the same
        /// name in the root folder, and a null result from that call counts as failure.
        /// bGetMethodpass marks that the lookup succeeded, so the catch can tell a lookup error
        /// from a registration error.
        /// </summary>
        bool ChangeTaskState(string strTaskName, string strState, out int iErrorCode, out string strErrorMessage)
        {
            bool bGetMethodpass = false;
            bool toReturn = false;
            iErrorCode = 0;
            strErrorMessage = "";
            try
            {
                // Used only in the log text: "." for a local service, otherwise the remote server
                // name.
                string strRemoteServer = (
                    string.IsNullOrEmpty(m_tService.TargetServer) ||
                    m_tService.TargetServer.Equals(".")
                    ) ? "." : " at remote server " + m_tService.TargetServer + ".";
                _Logger.Logger.Write("Changing the state of task " + strTaskName + " to " + strState + strRemoteServer);
                if (string.IsNullOrEmpty(strState))
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Invalid state " + strState + " for task " + strTaskName + ". Check In parameters.";
                    iErrorCode = CommonHelper.ErrorCode;
                    return false;
                }

                Task sTask = m_tService.GetTask(strTaskName);
                if (sTask == null)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " The specified task with name " + strTaskName + " does not exist in the system.";
                    iErrorCode = CommonHelper.ErrorCode;
                    return false;
                }
                bGetMethodpass = true;
                TaskDefinition tTaskDefinitions = sTask.Definition;
                switch(strState.ToUpper())
                {
                    case "DISABLED":
                        tTaskDefinitions.Settings.Enabled = false;
                        break;
                    case "ENABLED":
                        tTaskDefinitions.Settings.Enabled = true;
                        break;
                    default:
                        _Logger.Logger.Write(LogLevel.Debug, "Invalid task state " + strState);
                        strErrorMessage = OptimizationManager.ModuleName + " Invalid state " + strState + " for task " + strTaskName + ". Check In parameters.";
                        iErrorCode = CommonHelper.ErrorCode;
                        return false;
                }
                sTask = m_tService.RootFolder.RegisterTaskDefinition
                    (
                    strTaskName,
                    tTaskDefinitions
                    );
                if (sTask == null)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to change the state of task with name " + strTaskName + " to " + strState + ".";
                    iErrorCode = CommonHelper.ErrorCode;
                    return false;
                }
                toReturn = true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Error, e);
                if (!bGetMethodpass)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " The specified task with name " + strTaskName + " does not exist in the system.";
                }
                else
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to change the state of task with name " + strTaskName + " to " + strState + ".";
                }
                iErrorCode = CommonHelper.GetErrorCode(e);
            }
            return toReturn;
        }

        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            bool bPass = false;
            iErrorCode = 0;
            strErrorMessage = "";
            MethodName methode = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[RegistryParams.methodName.ToString()]);
            switch (methode)
            {
                case MethodName.ChangeTaskState:
                    {
                        string strTaskName = dtInParams[SchTasksParams.taskName.ToString()];
                        string strTaskState = dtInParams[SchTasksParams.status.ToString()];
                        // elevated is required and is parsed with bool.Parse, so text other than
                        // true or false (in any case) throws out of Optimize.
                        bool bIsElevated = bool.Parse(dtInParams[SchTasksParams.elevated.ToString()]);
                        if (bIsElevated)
                        {
                            // The elevated path uses its own new local TaskService rather than
                            // m_tService. It leaves iErrorCode 0 and strErrorMessage empty
                            // whatever RunTask returns.
                            using (TaskService ts = new TaskService())
                            {
                                var scheduledTask = new ScheduledTaskHelper(ts, "ElevatedTask");
                                bPass = scheduledTask.RunTask(strTaskName, strTaskState);
                            }
                        }
                        else
                        {
                            bPass = ChangeTaskState(strTaskName, strTaskState, out iErrorCode, out strErrorMessage);
                        }
                        break;
                    }
                // Any other method returns false with the generic error code.
                default:
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The registry Method: " + dtInParams[RegistryParams.methodName.ToString()] + " has not implemented.";
                    break;
            }
            return bPass;
        }
    }
}
