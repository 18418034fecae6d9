/*
 * Enables or disables another Windows scheduled task with SYSTEM rights. It registers a
 * short-lived helper task that runs schtasks.exe /change against the target, starts that helper
 * with schtasks /Run, and then deletes it. The public RunTask builds and registers the definition,
 * then hands over to the private RunTask. That lookup only works if registration used the same
 * TaskName path. The TaskService passed in is held for the object's lifetime and disposed in the
 * finalizer.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32.TaskScheduler;

namespace GarsaNex.Common
{
    class ScheduledTaskHelper
    {
        #region Variables
        private readonly TaskService _taskService;
        /// <summary>
        /// Resolved while the object is constructed; if the SystemRoot variable is missing, the
        /// throw makes construction fail.
        /// </summary>
        private readonly string _system32Root = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot") ?? throw new InvalidOperationException(), "system32");
        private string TaskName { get; }
        private readonly string _taskPath = @"VMware\OptimizationToolTask";
        private readonly string taskManager = "schtasks.exe";
        #endregion

        #region ScheduledTaskHelper
        public ScheduledTaskHelper(TaskService taskSrv, string taskName = @"ElevatedTask")
        {
            _taskService = taskSrv;
            // The current millisecond (0 to 999) is appended so repeated helpers usually get
            // different names; taskName "ElevatedTask" created at .347 gives
            // VMware\OptimizationToolTask\ElevatedTask347.
            TaskName = Path.Combine(_taskPath, taskName + DateTime.Now.Millisecond);
        }
        ~ScheduledTaskHelper()
        {
            _taskService.Dispose();
        }
        #endregion

        #region RunTask
        /// <summary>
        /// A failed preparation is only logged, and an invalid definition is never registered, so
        /// both cases surface as false from the lookup in the private RunTask rather than as
        /// exceptions.
        /// </summary>
        public bool RunTask(string targetTn, string status)
        {
            using (TaskDefinition taskDefinition = _taskService.NewTask())
            {
                PrepareTaskDefinition(taskDefinition, targetTn, status);
                CreateTask(taskDefinition);
            }
            return RunTask();
        }
        #endregion

        #region PrepareTaskDefinition
        void PrepareTaskDefinition(TaskDefinition taskDefinition, string targetTn, string status)
        {
            try
            {
                // The description doubles as the registration path in CreateTask, so it must equal
                // TaskName or the later GetTask lookup finds nothing.
                taskDefinition.RegistrationInfo.Description = TaskName;
                taskDefinition.Principal.UserId = @"NT AUTHORITY\SYSTEM";
                // The start boundary is about an hour ahead: at 14:37 it is 15:37 today, and at
                // 23:10 the added 24 hours carry it to 00:10 tomorrow.
                using (DailyTrigger dailyTrigger = new DailyTrigger(1)
                {
                    StartBoundary = DateTime.Today + TimeSpan.FromHours(DateTime.Now.Hour+1) + TimeSpan.FromMinutes(DateTime.Now.Minute)
                })
                {
                    taskDefinition.Triggers.Add(dailyTrigger);
                    var execFullName = Path.Combine(_system32Root, taskManager);
                    // Only the exact, case-sensitive "DISABLED" disables the target; every other
                    // status, including "Disabled", enables it.
                    var action = status.Equals("DISABLED") ? "disable" : "enable";
                    // Quotes are stripped so the name stays one quoted argument; for target
                    // \Foo\Bar and status DISABLED the arguments become /change /TN "\Foo\Bar"
                    // /disable.
                    string safeTn = (targetTn ?? string.Empty).Replace("\"", string.Empty);
                    string arguments = @"/change /TN " + "\"" + safeTn + "\"" + @" /" + action;
                    taskDefinition.Actions.Add(new ExecAction(execFullName, arguments, null));
                    // Demand start must be allowed because the task is launched with schtasks
                    // /Run, not by its trigger; the battery settings keep it from being blocked or
                    // stopped on battery power.
                    taskDefinition.Settings.AllowDemandStart = true;
                    taskDefinition.Settings.DisallowStartIfOnBatteries = false;
                    taskDefinition.Settings.DisallowStartOnRemoteAppSession = false;
                    taskDefinition.Settings.StopIfGoingOnBatteries = false;
                    taskDefinition.Settings.Enabled = true;
                }
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "Cannot create elevated scheduled task" + e.Message);
            }
        }
        #endregion

        #region CreateTask
        void CreateTask(TaskDefinition taskDefinition)
        {
            // When validation fails nothing is registered, and RunTask then returns false because
            // GetTask cannot find TaskName.
            if (taskDefinition.Validate())
            {
                var task = _taskService.RootFolder.RegisterTaskDefinition(
                    taskDefinition.RegistrationInfo.Description, taskDefinition);
            }
        }
        #endregion

        #region RunTask
        bool RunTask()
        {
            try
            {
                var task = _taskService.GetTask(TaskName);
                if (task == null)
                {
                    return false;
                }
                // The same Process object runs schtasks twice, first /Run and then, after changing
                // Arguments, /Delete /F without a prompt, waiting for each; exit codes are not
                // read, so true means both commands ran, not that the target changed.
                Process process = new Process
                {
                    StartInfo =
                    {
                        WorkingDirectory = _system32Root,
                        UseShellExecute = false,
                        FileName = taskManager,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = @"/Run /TN " + "\"" + TaskName + "\"" + @" /I"
                    }
                };
                process.Start();
                process.WaitForExit();
                process.StartInfo.Arguments = @"/Delete /TN " + "\"" + TaskName + "\"" + @" /F";
                process.Start();
                process.WaitForExit();
                return true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "Cannot execute elevated scheduled task" + TaskName + " with error: " + e.Message);
                return false;
            }
        }
        #endregion
    }
}
