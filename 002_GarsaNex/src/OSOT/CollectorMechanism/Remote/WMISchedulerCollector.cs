/*
 * Reports whether a scheduled task is enabled, using a TaskService connected either to the local
 * machine or to a remote server with decrypted credentials. Both constructors swallow failures and
 * leave _tskService null, which Collect checks first and reports as an error. Collect then looks
 * up the task by path and handles only the status attribute. Any other attribute name is logged
 * and returned as an error with false.
 */
using System;
using System.Management;
using _Common = GarsaNex.Common;

using Microsoft.Win32.TaskScheduler;
using OSOT;

namespace OSOT.CollectorMechanism.Remote
{
    class WMISchedulerCollector : IAbstractSchedulerCollector
    {
        /// <summary>
        /// Null means construction failed; Collect never tries to connect again, so a new collector
        /// is needed.
        /// </summary>
        TaskService _tskService = null;

        public WMISchedulerCollector()
        {
            try
            {
                _tskService = new TaskService();
            }
            catch(Exception ex)
            {
                _tskService = null;
            }
        }

        public WMISchedulerCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            try
            {
                // The password is stored encrypted and is decrypted only for this call, so
                // TaskService receives it in plain form.
                _tskService = new TaskService(strServerName, strUserName, strDomain, _Common.CryptoProvider.Instance.Decrypt(strPassword), false);
            }
            catch(Exception e)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "[WMISchedulerCollector] Failed to initialize TaskService object.");
                _Logger.Logger.Write(e);
                _tskService = null;
            }
        }

        public override bool Collect(string taskPath, string strAttributeToBeCollected, ref string strResult)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Debug, "[WMISchedulerCollector::Collect] Collecting schedule attribute [" + strAttributeToBeCollected + "] for path [" + taskPath + "]");
            Task objTask = null;
            bool retVal = false;
            if (null == _tskService)
            {
                strResult = "[Error-> Scheduler Collection Module]Failed to create schduler object. Collection aborted.";
                return (retVal);   
             }

            // The task is looked up before the attribute name is checked, so even an invalid
            // attribute triggers a lookup. A null task is reported inside the status case.
            objTask = _tskService.GetTask(taskPath);
            // Attribute names are compared in lower case, so Status and STATUS both match.
            switch (strAttributeToBeCollected.ToLower())
            {
                case "status":
                    {
                        if (null != objTask)
                        {
                            if (objTask.Enabled)
                            {
                                strResult = "Enabled";
                            }
                            else
                            {
                                strResult = "Disabled";
                            }
                            // Only a task found in the status case sets true; every other path
                            // returns false with strResult holding an error message.
                            retVal = true;
                        }
                        else
                        {
                            _Logger.Logger.Write(_Logger.LogLevel.Error, " WMISchedulerCollector::Collect] Schedule Task [" + taskPath + "] Not found. Collection aborted.");
                            strResult = "[Error-> Scheduler Collection Module] Schedule Task Not found. Collection aborted.";
                        }
                    }
                    break;

                default:
                    {
                        _Logger.Logger.Write(_Logger.LogLevel.Error, "[Error-> Scheduler Collection Module] Invalid collection attribute [" + strAttributeToBeCollected + "] specified");
                        strResult = "[Error-> Scheduler Collection Module] Invalid collection attribute [" + strAttributeToBeCollected + "] specified";

                    }
                    break;
            }

            return retVal;
        }
    }
}
