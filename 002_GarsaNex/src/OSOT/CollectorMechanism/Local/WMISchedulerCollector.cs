/*
 * Reports whether a named scheduled task is enabled, using TaskService from the
 * Microsoft.Win32.TaskScheduler library, either locally or on a given server with credentials. A
 * constructor that fails leaves the service null, and Collect then returns false with an error
 * message instead of throwing.
 */
using System;
using _Logger;
using Microsoft.Win32.TaskScheduler;

namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Handles collection of the scheduled task attributes
    /// </summary>
    class WMISchedulerCollector : IAbstractSchedulerCollector
    {
        private TaskService _tskService;                    // Provides access to task scheduler

        public WMISchedulerCollector()
        {
            try
            {
                _tskService = new TaskService();
            }
            catch(Exception)
            {
                _tskService = null;
            }
        }

        public WMISchedulerCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            try
            {
                // Any failure here is logged and leaves the service null, which Collect checks
                // before every lookup.
                _tskService = new TaskService(strServerName, strUserName, strDomain, strPassword, false);
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, @"[WMISchedulerCollector] Failed to initialize TaskService object.");
                Logger.Write(ex);
                _tskService = null;
            }
        }

        /// <summary>
        /// Collects the specified task collection attribute
        /// </summary>
        /// <param name="taskPath"></param>
        /// <param name="strAttributeToBeCollected"></param>
        /// <param name="strResult"></param>
        /// <returns></returns>
        public override bool Collect(string taskPath, string strAttributeToBeCollected, ref string strResult)
        {
            Logger.Write(LogLevel.Debug, "[WMISchedulerCollector::Collect] Collecting schedule attribute [" + strAttributeToBeCollected + "] for path [" + taskPath + "]");

            bool bResult = false;

            // A null service means the constructor failed, so no lookup is attempted.
            if (_tskService == null)
            {
                strResult = "[Error-> Scheduler Collection Module]Failed to create schduler object. Collection aborted.";
                return bResult;
            }

            // The task is fetched before the attribute is checked, and a missing task counts as an
            // error only for the status attribute.
            Task task = _tskService.GetTask(taskPath);
            string strAttr = strAttributeToBeCollected.ToLower();

            // Only status is supported, case-insensitively. It yields Enabled or Disabled from the
            // task's Enabled flag and is the only path that returns true.
            switch (strAttr)
            {
                case "status":
                    if (task != null)
                    {
                        if(task.Enabled)
                        {
                            strResult = "Enabled";
                        }
                        else
                        {
                            strResult = "Disabled";
                        }

                        bResult = true;
                    }
                    else
                    {
                        Logger.Write(LogLevel.Error, @" WMISchedulerCollector::Collect] Schedule Task [" + taskPath + "] Not found. Collection aborted.");
                        strResult = @"[Error-> Scheduler Collection Module] Schedule Task Not found. Collection aborted.";
                    }
                    break;

                default:
                    Logger.Write(LogLevel.Error, "[Error-> Scheduler Collection Module] Invalid collection attribute [" + strAttributeToBeCollected + "] specified");
                    strResult = "[Error-> Scheduler Collection Module] Invalid collection attribute [" + strAttributeToBeCollected + "] specified";
                    // Any other attribute, including an empty one, is rejected and returns false.
                    break;
            }

            return bResult;
        }
    }
}
