namespace GarsaNex.OptimizerMechanism
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Xml;
    using _Logger;
    using GarsaNex.Common;
    using GarsaNex.RestoreMechanism;

    /// <summary>
    /// Implements Optimization Related tasks
    /// </summary>
    public class OptimizationManager
    {
        // Variable for working with operating system optimizer corresponding parser class
        private OptimizerXmlParser _objOptimizerXmlParser;

        /// <summary>
        /// This stays null until SetProgressUpdateHandler is called. Progress is only reported when
        /// it has been set.
        /// </summary>
        private IProgressReporter _bwProgressHandlerThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptimizationManager"/> class.
        /// sets the generic Xml that defines optimizer functionality with parser class
        /// </summary>
        /// <param name="objXmlDoc">optimizer xml loaded with data in XmlDocument</param>
        public OptimizationManager(XmlDocument objXmlDoc)
        {
            _objOptimizerXmlParser = new OptimizerXmlParser(objXmlDoc);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptimizationManager"/> class.
        /// </summary>
        /// <param name="strXmlFilePath">XML path</param>
        public OptimizationManager(string strXmlFilePath)
        {
            _objOptimizerXmlParser = new OptimizerXmlParser(strXmlFilePath);
        }

        /// <summary>
        /// Gets the class name for logger purpose
        /// </summary>
        /// <value>returns class name</value>
        public static string ModuleName
        {
            get
            {
                // This text is put in front of every error message in this module and in the
                // command line optimizer.
                return "[Error-> Registry Optimizer Module]";
            }
        }

        /// <summary> 
        /// Returns results in Dictonary
        /// </summary>
        /// <param name="bResult"> operation done successfully or not.</param>
        /// <param name="iErrorCode"> error code of operation </param>
        /// <param name="strErrorMessage"> Error message</param>
        /// <param name="bSkipped">Result of step if it is skipped</param>
        /// <returns>Returns a dictionary storing result</returns>
        private Dictionary<string, string> GetResultDictonary(
            bool bResult,
            int iErrorCode,
            string strErrorMessage,
            bool bSkipped)
        {
            Dictionary<string, string> dtResult = null;

            try
            {
                dtResult = new Dictionary<string, string>(3);

                string strResult = ResultValue.SKIPPED.ToString();
                if (!bSkipped)
                {
                    // -3 marks an outcome that cannot be determined. It is reported as UNKNOWN
                    // whatever bResult says, but a skip still takes priority over it.
                    if (-3 == iErrorCode)
                    {
                        strResult = ResultValue.UNKNOWN.ToString();
                    }
                    else
                    {
                        strResult = bResult
                            ? ResultValue.SUCCESS.ToString()
                            : ResultValue.FAILED.ToString();
                    }
                }

                dtResult[Result.result.ToString()] = strResult;
                dtResult[Result.errorCode.ToString()] = iErrorCode.ToString();
                dtResult[Result.errorString.ToString()] = strErrorMessage;

                LogLevel eLogLevel = LogLevel.Information;
                string strLogMessage = "The Action status is " + strResult + ".";

                // Only FAILED is logged as an error. SKIPPED and UNKNOWN are logged as
                // information.
                if (strResult == ResultValue.FAILED.ToString())
                {
                    strLogMessage = strLogMessage + " Error " + iErrorCode.ToString() + ": " + strErrorMessage;
                    eLogLevel = LogLevel.Error;
                }

                Logger.Write(eLogLevel, strLogMessage);
            }
            catch (Exception ex)
            {
                // If anything here throws, the method returns null or a partly filled dictionary.
                // Callers that index into the result would then throw.
                Logger.Write(LogLevel.Debug, ex);
            }

            return dtResult;
        }

        /// <summary>
        /// This Exec executes each child element of optimizer element separately
        /// This separtion gives a better control in function operation and
        /// rolling back from failures or crashes
        /// </summary>
        /// <param name="bRollback"> whether to optimize or to go to origional state from optimization</param>
        /// <param name="iErrorCode">error Code returned from function</param>
        /// <param name="strErrorMessage">error message related to any error or exception</param>
        /// <returns>returns true if operation is success else false</returns>
        private bool Exec(bool bRollback, out int iErrorCode, out string strErrorMessage)
        {
            // intially set the out parameters
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            int iActionCount = _objOptimizerXmlParser.GetTotalActionCount();
            if (0 == iActionCount)
            {
                // An empty template counts as failure, and the out values stay 0 and empty.
                return false;
            }

            bool bOveralResult = true;

            string strRollbackOrOptimization = bRollback
                ? ActionType.rollback.ToString()
                : ActionType.optimization.ToString();

            // Resumes from the index the parser returns rather than from zero, so after a reboot
            // the steps finished before it are not run again. The loop stops only on equality with
            // the total count, so it relies on the returned index never being greater than the
            // total.
            int iActionCountTemp = _objOptimizerXmlParser.GetNewActionIndexAndRemoveLast();
            for (int iActionCounter = iActionCountTemp; iActionCounter != iActionCount; iActionCounter++)
            {
                ActionType eActionType = ActionType.optimization;

                string strStepName = _objOptimizerXmlParser.GetStepNameOfAction(iActionCounter);

                try
                {
                    bool bResult;
                    bool bSuccess;

                    Logger.Write(LogLevel.Debug, "Executing action number: " + iActionCounter.ToString());

                    Dictionary<string, string> dtActionParams;
                    XmlNode objActionNode;
                    Dictionary<string, string> dtResult;

                    if (null != _bwProgressHandlerThread)
                    {
                        // Progress is taken before the step runs, so it only reaches 100 after the
                        // loop ends. For example, step 3 of 12 reports 25 percent.
                        double dProgressPercentage = ((double)(iActionCounter) / (double)iActionCount) * 100.0;

                        Logger.Write(LogLevel.Trace, "Total " + dProgressPercentage.ToString(CultureInfo.InvariantCulture) + "% Action Execution completed.");

                        _bwProgressHandlerThread.ReportProgress(
                           Convert.ToInt32(dProgressPercentage),
                            strStepName);
                    }

                    // During rollback a step is skipped when it has nothing valid to restore.
                    // During optimization it is skipped when the actual state already matches the
                    // expected one, so repeating a run leaves compliant steps untouched.
                    if (bRollback
                        ? !_objOptimizerXmlParser.IsRollbackValid(iActionCounter)
                        : _objOptimizerXmlParser.CompareActualExpected(iActionCounter))
                    {
                        Logger.Write(
                            LogLevel.Information,
                            "Skipping the "
                            + (bRollback ? ActionType.rollback.ToString() : ActionType.optimization.ToString()) + " of step " + strStepName);

                        // Skipped steps get no result written to the template and never reach the
                        // reboot handling below.
                        continue;
                    }

                    bSuccess = _objOptimizerXmlParser.GetAction(iActionCounter, out eActionType, bRollback, out dtActionParams, out objActionNode);
                    dtResult = null;
                    bResult = false;

                    if (bSuccess)
                    {
                        bResult = Run(objActionNode, eActionType, dtActionParams, bRollback, out dtResult);
                    }

                    if (!bSuccess || !bResult)
                    {
                        bOveralResult = false;
                        // The error code comes from shared state in CommonHelper, not from the
                        // failed step itself.
                        iErrorCode = CommonHelper.ErrorCode;

                        bool bSkipped = false;

                        if (!bSuccess)
                        {
                            strErrorMessage = ModuleName + "Failed to get Action parameters of step " + strStepName + ". Please check template.";
                            // A step whose parameters could not be read is recorded as SKIPPED,
                            // even though the overall result is set to failure.
                            bSkipped = true;
                        }
                        else
                        {
                            strErrorMessage = ModuleName + "Failed to execute Action of step " + strStepName + " & of type " + eActionType.ToString() + ".";
                        }

                        Logger.Write(LogLevel.Error, strErrorMessage);

                        dtResult = GetResultDictonary(bOveralResult, iErrorCode, strErrorMessage, bSkipped);
                    }

                    if (!_objOptimizerXmlParser.SetActionResult(iActionCounter, strRollbackOrOptimization, dtResult))
                    {
                        Logger.Write(LogLevel.Debug, "Falied to set the result of " + eActionType.ToString() + " for step " + strStepName);
                    }

                    if (!bRollback)
                    {
                        // Check for reboot required : if it fails then break
                        if (_objOptimizerXmlParser.IsRebootRequired(iActionCounter))
                        {
                            // dtResult is set on every path that reaches this point: Run always
                            // fills it in, and on failure it is rebuilt above. A step that is
                            // skipped by condition reports SKIPPED here, so it also counts as not
                            // successful.
                            string strActionResult = dtResult[Result.result.ToString()];
                            if (!strActionResult.ToLower().Equals(ResultValue.SUCCESS.ToString().ToLower()))
                            {
                                // Answering No ends the whole run. Answering Yes skips the reboot
                                // and resume handling for this step only.
                                if (!AskContinueAfterFailedRebootStep(strStepName))
                                {
                                    break;
                                }

                                continue;
                            }
                        }

                        // Set the last reboot id if a task which was to be performed after reboot is reached.
                        if (_objOptimizerXmlParser.SetLastRebootIdIfRequired(iActionCounter))
                        {
                            // copying the restore optimization element to the state kept for after reboot
                            OptimizeAfterReboot.Instance.SaveState(
                                new RestoreOptimization(
                                OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, "restoreOptimization", _objOptimizerXmlParser.OptimizeTemplateDoc()));
                            OptimizeAfterReboot.SaveInstance();
                            string username;
                            string password;
                            OptimizeAfterReboot.PerformRebootAndLaunch(_objOptimizerXmlParser.IsDefaultLoginEntry(out username, out password), username, password);

                            // exit GarsaNex
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception fails this step only; the loop goes on with the next one. No
                    // result is written for this step.
                    bOveralResult = false;
                    Logger.Write(LogLevel.Debug, "Unexpected Exception occurred.");
                    Logger.Write(LogLevel.Error, ex);
                    iErrorCode = CommonHelper.GetErrorCode(ex);
                    strErrorMessage = ModuleName + "Failed to execute Action of step " + strStepName + " & of type " + eActionType.ToString() + ".";
                    Logger.Write(LogLevel.Error, strErrorMessage);
                }
            }

            return bOveralResult;
        }

        /// <summary>
        /// Display the popup to stop the reboot. Kept apart from Exec so that the engine itself
        /// names no WPF type.
        /// </summary>
        private static bool AskContinueAfterFailedRebootStep(string strStepName)
        {
            MessageBoxResult boxResult = System.Windows.MessageBoxResult.No;
            MessageBoxResult msgResult
                = MessageBox.Show(
                "The optimization for step \"" + strStepName + "\" has failed. The system reboot has been aborted. Do you want to continue with "
                + "the remaining optimization ?", "Optimization failed",
                System.Windows.MessageBoxButton.YesNo,
                MessageBoxImage.Question, boxResult);
            return MessageBoxResult.No != msgResult;
        }

        /// <summary>
        /// Runs the action higher level operation corresponding action
        /// </summary>
        /// <param name="actionNode">action xml node containning action parameters</param>
        /// <param name="eActionType">different action types</param>
        /// <param name="dtParams">list of parameters corresponding to perticuler optimization</param>
        /// <param name="bRollback">optimization or rollback</param>
        /// <param name="dtResult">optimization result list</param>
        /// <returns>returns true when parameters are set</returns>
        private bool Run(XmlNode actionNode, ActionType eActionType, Dictionary<string, string> dtParams, bool bRollback, out Dictionary<string, string> dtResult)
        {
            bool bResult = true;
            bool bOpResult = false;
            IOptimizer objOptimizer = OptimizerClassFactory.CreateOptimizer(eActionType);
            int iErrorCode = 0;
            string strErrorMessage = string.Empty;
            bool bSkipped = false;

            // During rollback if the Custom rollback is not specified then no need to perform any rollback op for this action.
            bool bPerformRollback = bRollback && (ActionType.customRollback.ToString() != dtParams[ActionType.customAction.ToString()]);

            Logger.Write(LogLevel.Information, "Executing Action of type " + eActionType.ToString());

            // Check if condition is met
            bool bIsCondMet = ConditionVerify.ConditionHelper.MeetCondition(actionNode);
            if (false == bIsCondMet)
            {
                bSkipped = true;
            }
            else
            {
                switch (eActionType)
                {
                    case ActionType.VMwareInternalClass:
                        dtParams[RegistryParams.methodName.ToString()] = MethodName.Create.ToString();
                        if (bPerformRollback)
                        {
                            // There is no reverse of a command, so rollback of this type is
                            // recorded as skipped instead of running it again.
                            bSkipped = true;
                        }

                        break;
                    case ActionType.Registry:
                        {
                            string strRegCommand = dtParams[RegistryParams.command.ToString()];

                            Logger.Write(eActionType.ToString() + " " + strRegCommand.ToUpper());
                            // Enum.Parse is case sensitive and throws on an unknown command, so
                            // the default branch is reached only for values defined in the enum
                            // but not handled here.
                            RegistryCommands eRegCommand = (RegistryCommands)Enum.Parse(typeof(RegistryCommands), strRegCommand);
                            switch (eRegCommand)
                            {
                                case RegistryCommands.LOAD:
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.Load.ToString();
                                    break;
                                case RegistryCommands.ADD:
                                    if (bPerformRollback)
                                    {
                                        string strActualValue = dtParams[Result.actualValue.ToString()];
                                        string strCollectionErrorCode = dtParams[Result.collectionErrorCode.ToString()];

                                        // An empty value name or an actual value of "N.A" means
                                        // the value did not exist before optimization. Rollback
                                        // therefore deletes it instead of restoring it.
                                        if (string.Empty == dtParams[RegistryParams.valueName.ToString()]
                                            || "N.A" == strActualValue)
                                        {
                                            // Delete key, because during optimization it has been created.
                                            dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteValue.ToString();
                                        }
                                        else if (
                                            string.Empty != strActualValue
                                            || "0" == strCollectionErrorCode
                                            || string.Empty == strCollectionErrorCode)
                                        {
                                            // Change to actual value
                                            dtParams[RegistryParams.methodName.ToString()] = MethodName.CreateKey.ToString();
                                            dtParams[RegistryParams.data.ToString()] = strActualValue;
                                        }
                                        else
                                        {
                                            // Delete key, because during optimization it has been created.
                                            dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteValue.ToString();
                                        }
                                    }
                                    else
                                    {
                                        dtParams[RegistryParams.methodName.ToString()] = MethodName.CreateKey.ToString();
                                    }

                                    break;
                                case RegistryCommands.DELETEKEY:
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteKey.ToString();
                                    break;
                                case RegistryCommands.DELETEVALUE:
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteValue.ToString();
                                    break;
                                case RegistryCommands.UNLOAD:
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.Unload.ToString();
                                    break;
                                default:
                                    strErrorMessage = "The registry Command: " + strRegCommand + " is not implemented.";
                                    iErrorCode = CommonHelper.ErrorCode;
                                    bSkipped = true;
                                    break;
                            }

                            break;
                        }

                    case ActionType.Service:
                        {
                            string strAttrName;
                            if (dtParams.ContainsKey(ServiceParams.startMode.ToString()))
                            {
                                dtParams[RegistryParams.methodName.ToString()] = MethodName.ChangeStartMode.ToString();
                                strAttrName = ServiceParams.startMode.ToString();
                            }
                            else
                            {
                                dtParams[RegistryParams.methodName.ToString()] = MethodName.Change.ToString();
                                strAttrName = ServiceParams.attributeName.ToString();
                            }

                            // The value recorded before optimization becomes the target, so the
                            // same optimizer call puts it back.
                            if (bPerformRollback)
                            {
                                string strActualValue = dtParams[Result.actualValue.ToString()];
                                dtParams[strAttrName] = strActualValue;
                            }

                            break;
                        }

                    case ActionType.ShellExecute:
                        dtParams[RegistryParams.methodName.ToString()] = MethodName.Create.ToString();
                        if (bPerformRollback)
                        {
                            bSkipped = true;
                        }

                        break;
                    case ActionType.SchTasks:
                        dtParams[RegistryParams.methodName.ToString()] = MethodName.ChangeTaskState.ToString();
                        if (bPerformRollback)
                        {
                            string strActualValue = dtParams[Result.actualValue.ToString()];
                            dtParams[SchTasksParams.status.ToString()] = strActualValue;
                        }

                        break;
                    default:
                        strErrorMessage = "Invalid Action " + eActionType.ToString();
                        iErrorCode = CommonHelper.ErrorCode;
                        bSkipped = true;
                        break;
                }

                // A null optimizer, which is returned for types the factory does not know, leaves
                // bOpResult false without setting an error. The step is then recorded as FAILED.
                if (!bSkipped && null != objOptimizer)
                {
                    try
                    {
                        bOpResult = objOptimizer.Optimize(dtParams, out iErrorCode, out strErrorMessage);
                    }
                    catch (Exception ex)
                    {
                        // Only an exception makes Run return false. A normal failure of the
                        // optimizer still returns true, and the failure shows up only in dtResult.
                        bResult = false;
                        Logger.Write(LogLevel.Debug, "Unexpected Exception occurred.");
                        Logger.Write(LogLevel.Error, ex);
                    }
                }
            }

            //// Create the result dictionary
            dtResult = GetResultDictonary(bOpResult, iErrorCode, strErrorMessage, bSkipped);

            return bResult;
        }

        /// <summary>
        /// Sets up handler to display progress
        /// </summary>
        /// <param name="bwThreadObject">Background thread object to whom result is to be send</param>
        public void SetProgressUpdateHandler(IProgressReporter bwThreadObject)
        {
            _bwProgressHandlerThread = bwThreadObject;
        }

        /// <summary>
        /// saves the xml loaded after changes
        /// </summary>
        /// <param name="strXmlPath">XML file path to save the template as XML file</param>
        public void Save(string strXmlPath)
        {
            _objOptimizerXmlParser.XmlDoc.Save(strXmlPath);
            Logger.Write("resultant Xml file saved at: " + strXmlPath);
        }

        /// <summary>
        /// Optimize operating system based on rollback parameter
        /// </summary>
        /// <param name="bRollback">to optimize or unoptimize</param>
        /// <param name="iErrorCode">error Code returned from function</param>
        /// <param name="strErrorMessage">error message related to any error or exception</param>
        /// <returns>returns true if no error</returns>
        public bool Optimize(bool bRollback, out int iErrorCode, out string strErrorMessage)
        {
            try
            {
                Logger.Write(LogLevel.Information, "Executing Request for " + (bRollback
                       ? ActionType.rollback.ToString()
                       : ActionType.optimization.ToString()));

                ////Keeping HKEY_USERS for creating and deleting registry of all the users
                RegistryHelper.Instance.Load(".", ModuleName, "HKEY_USERS\\temp", "C:\\Users\\Default\\NTUSER.DAT", out iErrorCode, out strErrorMessage);

                // Execute the template tasks.
                bool bResult = Exec(bRollback, out iErrorCode, out strErrorMessage);

                Logger.Write(bResult ? LogLevel.Information : LogLevel.Error, "Status of Request for " + (bRollback
                       ? ActionType.rollback.ToString()
                       : ActionType.optimization.ToString())
                    + " is " + iErrorCode.ToString() + ": " + strErrorMessage);

                return bResult;
            }
            finally
            {
                // The finally block overwrites the out parameters with the unload result, so
                // callers see the status of the unload, not the status of the run.
                RegistryHelper.Instance.Unload(".", ModuleName, "HKEY_USERS\\temp", out iErrorCode, out strErrorMessage);
            }
        }
    }
}
