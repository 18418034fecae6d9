namespace GarsaNex.OptimizerMechanism
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Management;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using _Logger;
    using GarsaNex.Common;

    /// <summary>
    /// Implements the WMI command line optimization functions.
    /// </summary>
    internal class WmiCommandLineOptimizer : IOptimizer
    {
        /// <summary>
        /// ManagementScope object of WMI
        /// </summary>
        private ManagementScope m_msConnection;

        /// <summary>
        /// Variable for Connection;
        /// </summary>
        private int m_iConnection;

        /// <summary>
        /// Variable for the started process Id
        /// </summary>
        private uint m_uiProcessId;

        /// <summary>
        /// ManualReset for blocking the thread till the process has exited.
        /// </summary>
        private ManualResetEvent m_mrEvent;

        /// <summary>
        /// Variable for process exit code.
        /// </summary>
        private int m_iExitCode;

        /// <summary>
        /// Variable for storing return value of process creation.
        /// </summary>
        private int m_iReturnValue;

        /// <summary>
        /// Variable for getting computer name.
        /// </summary>
        private string m_strMachineName;

        /// <summary>
        /// For handling access to m_uiProcessId variable.
        /// </summary>
        private object lockthis = new object();

        /// <summary>
        /// Exit codes of processes that stopped before the started process id was known.
        /// </summary>
        private Dictionary<uint, int> m_dictEarlyStops = new Dictionary<uint, int>();

        /// <summary>
        /// Tells whether m_uiProcessId holds the id of the process started by the current command.
        /// </summary>
        private bool m_bProcessIdSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiCommandLineOptimizer" /> class.
        /// </summary>
        public WmiCommandLineOptimizer()
        {
            // Initialize returns true when the connection succeeds, so the failure message is
            // logged on the success path.
            if (Initialize("."))
            {
                Logger.Write("Failed to made connection with Wmi on localmachine.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiCommandLineOptimizer" /> class.
        /// </summary>
        /// <param name="strMachineName">Machine name</param>
        public WmiCommandLineOptimizer(string strMachineName)
        {
            if (Initialize(strMachineName))
            {
                Logger.Write("Failed to made connection with Wmi on " + strMachineName + ".");
            }
        }

        /// <summary>
        /// Initializes the objects used by the command execution functions.
        /// </summary>
        /// <param name="strMachineName">Machine name</param>
        /// <returns>Returns true if the connection result is 0 or false otherwise.</returns>
        private bool Initialize(string strMachineName)
        {
            // Initialize the variables
            m_iExitCode = 0;
            m_msConnection = null;
            m_uiProcessId = 0;
            m_mrEvent = null;
            m_iReturnValue = 0;
            m_strMachineName = strMachineName;

            // Connect returns nonzero on failure. Execute returns this value as its error code
            // when no scope exists.
            m_iConnection = Connect(strMachineName, null, null, null);

            if (0 == m_iConnection)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Connects to the WMI on a given Server with a given Credentials.
        /// </summary>
        /// <param name="strMachineName">server on which to conenct</param>
        /// <param name="strDmain">domain name</param>
        /// <param name="strUser">domain user name</param>
        /// <param name="strPassword">domain user password</param>
        /// <returns>int vlaue of the connection result</returns>
        private int Connect(string strMachineName, string strDmain, string strUser, string strPassword)
        {
            int iErrorCode = 0;

            try
            {
                if ("." == strMachineName)
                {
                    // Connect to local machine
                    // Get WMI process object
                    m_msConnection = new ManagementScope("\\\\.\\root\\CIMV2:Win32_Process");
                    // The local path returns CommonHelper.ErrorCode even after a successful
                    // Connect, so its result depends on that shared value.
                    if (null != m_msConnection)
                    {
                        m_msConnection.Connect();
                    }

                    return CommonHelper.ErrorCode;
                }
                else
                {
                    // Connect to remote machine
                    ConnectionOptions connection = new ConnectionOptions();
                    connection.Impersonation = ImpersonationLevel.Impersonate;
                    connection.Authentication = AuthenticationLevel.Default;
                    connection.EnablePrivileges = true;

                    // Concatenate the username appending domainname.
                    if (null != strUser)
                    {
                        string strUserName = strDmain;
                        if (null != strDmain)
                        {
                            strUserName += "\\";
                        }

                        strUserName += strUser;

                        // When strDmain is null, += on a null string yields just the user name,
                        // with no backslash.
                        connection.Username = strUserName;
                    }

                    // Appending the given password in connection
                    if (null != strPassword)
                    {
                        connection.Password = strPassword;
                    }

                    // Connect to WMI through IPaddress and Username and Password
                    m_msConnection = new ManagementScope();
                    m_msConnection.Options = connection;
                    m_msConnection.Path = new ManagementPath(@"\\" + strMachineName + @"\root\CIMV2:Win32_Process");
                    m_msConnection.Connect();
                }
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, ex);
                iErrorCode = CommonHelper.GetErrorCode(ex);
            }

            return iErrorCode;
        }

        /// <summary>
        /// Checks whether a process with the given id is running.
        /// </summary>
        /// <param name="processId">Process ID</param>
        /// <returns>Returns true if the process is found other wise returns false.</returns>
        private bool ProcessRun(uint processId)
        {
            bool bReturnValue = false;

            if (null == m_msConnection)
            {
                return false;
            }

            SelectQuery squery = new SelectQuery("Select * from Win32_Process Where ProcessId = "
                + processId.ToString());

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(m_msConnection, squery))
            {
                using (ManagementObjectCollection moCollection = searcher.Get())
                {
                    if (0 != moCollection.Count)
                    {
                        bReturnValue = true;
                    }
                }
            }

            return bReturnValue;
        }

        /// <summary>
        /// Checks if a given command need to show its execution status window.
        /// </summary>
        /// <param name="strCommand">command name</param>
        /// <returns>Returns true if it show executin window othrwise false.</returns>
        private bool IsShowExecutingWindow(string strCommand)
        {
            if (strCommand.Contains("/cleanup-image /startcomponentcleanup")
                || strCommand.Contains("compact /compactos:always")
                || strCommand.Contains("ngen executequeueditems")
                || strCommand.Contains("DiskCleanup\\script.bat"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the given command
        /// </summary>
        /// <param name="strCommand">command to executed</param>
        /// <param name="iTimeOutInMs">wait time for complition of execution</param>
        /// <param name="bRebootRequired">if reboot is required.</param>
        /// <param name="iErrorCode">error code</param>
        /// <param name="strErrorMessage">error message</param>
        /// <returns>Returns true if the operation performed successfully otherwise returns false.</returns>
        private bool Execute(string strCommand, int iTimeOutInMs, bool bRebootRequired, out int iErrorCode, out string strErrorMessage)
        {
            bool bResult = false;

            // initially set the out parameters
            iErrorCode = 0;
            strErrorMessage = string.Empty;

            try
            {
                if (null == m_msConnection)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to connect to WMI.";
                    iErrorCode = m_iConnection;
                    return false;
                }

                // A new event for each command. The handler sets it only when the stop event
                // belongs to the process started here.
                m_mrEvent = new ManualResetEvent(false);

                lock (lockthis)
                {
                    m_bProcessIdSet = false;
                    m_dictEarlyStops.Clear();
                }

                WqlEventQuery qOperation = new WqlEventQuery("Win32_ProcessStopTrace");

                // The watcher is started before the process is created, so a process that ends
                // very quickly still has its stop event caught.
                using (ManagementEventWatcher officeWatcher = new ManagementEventWatcher(m_msConnection, qOperation))
                {
                    officeWatcher.EventArrived += new EventArrivedEventHandler(ProcessStoptEventArrived);
                    officeWatcher.Start();

                    // Get WMI Create method
                    using (ManagementClass managementClass
                        = new ManagementClass(m_msConnection, new ManagementPath("CIMV2:Win32_Process"), new ObjectGetOptions()))
                    {
                        ManagementBaseObject inParams = managementClass.GetMethodParameters(MethodName.Create.ToString());

                        try
                        {
                            // populate create method parameters
                            inParams["CommandLine"] = strCommand;
                            inParams["CurrentDirectory"] = AppDomain.CurrentDomain.BaseDirectory;

                            // Setting winooow visibilty option.
                            using (ManagementClass startupInfo = new ManagementClass(
                            m_msConnection, new ManagementPath("CIMV2:Win32_ProcessStartup"), new ObjectGetOptions()))
                            {
                                if (IsShowExecutingWindow(strCommand)) // For long running commands only
                                {
                                    // The window is shown only for the long running commands
                                    // listed in IsShowExecutingWindow, and those also get three
                                    // times the timeout.
                                    startupInfo["ShowWindow"] = 1;

                                    // add some extra time
                                    iTimeOutInMs *= 3;
                                }
                                else
                                {
                                    startupInfo["ShowWindow"] = 0;
                                }

                                inParams["ProcessStartupInformation"] = startupInfo;
                            }

                            using (ManagementBaseObject outParams = managementClass.InvokeMethod(MethodName.Create.ToString(), inParams, null))
                            {
                                m_iReturnValue = Convert.ToInt32(outParams["returnValue"]);

                                // Check the return value
                                if (0 != m_iReturnValue)
                                {
                                    officeWatcher.Stop();

                                    strErrorMessage = OptimizationManager.ModuleName + " Failed to execute the command " + strCommand;

                                    iErrorCode = m_iReturnValue;

                                    // return and say failed
                                    return false;
                                }

                                // The process id is set under the same lock as the handler. Events
                                // that arrive earlier are recorded and checked here.
                                lock (lockthis)
                                {
                                    m_uiProcessId = (uint)outParams["processId"];
                                    m_bProcessIdSet = true;

                                    int iEarlyExitCode;
                                    if (m_dictEarlyStops.TryGetValue(m_uiProcessId, out iEarlyExitCode))
                                    {
                                        m_iExitCode = iEarlyExitCode;
                                        m_mrEvent.Set();
                                    }

                                    m_dictEarlyStops.Clear();
                                }

                                // Wait for the process to exit
                                if (!m_mrEvent.WaitOne(iTimeOutInMs, false))
                                {
                                    officeWatcher.Stop();

                                    // return and say failed because of time out.
                                    return false;
                                }

                                officeWatcher.Stop();
                            }
                        }
                        finally
                        {
                            if (inParams != null)
                            {
                                inParams.Dispose();
                            }
                        }
                    }

                    // Trace for debug purpose
                    Logger.Write("Process ID: " + m_uiProcessId.ToString());
                    Logger.Write("Reture value of process Creation: " + m_iReturnValue.ToString());
                    Logger.Write("Exit code of process: " + m_iExitCode.ToString());

                    // Check the exit code
                    if (0 != m_iExitCode)
                    {
                        // Exit code 3010 is accepted when a reboot is expected.
                        if (!(3010 == m_iExitCode && bRebootRequired))
                        {
                            strErrorMessage = OptimizationManager.ModuleName + " The command " + strCommand  + " executed but returns an error.";
                            iErrorCode = m_iExitCode;

                            // return and say failed
                            return false;
                        }
                    }

                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Debug, ex);

                // m_iReturnValue keeps its last value across calls on the same instance, so it
                // decides which of the two messages is used.
                if (0 != m_iReturnValue)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to execute the command " + strCommand;
                }
                else
                {
                    strErrorMessage = OptimizationManager.ModuleName + " The command " + strCommand + " executed but returns an error.";
                }

                iErrorCode = CommonHelper.GetErrorCode(ex);
            }

            return bResult;
        }

        /// <summary>
        /// Handler for event generation for given process id has completed the execution.
        /// </summary>
        /// <param name="sender">object associated with event.</param>
        /// <param name="eaeArgs">Event arguments related to the requested process id.</param>
        private void ProcessStoptEventArrived(object sender, EventArrivedEventArgs eaeArgs)
        {
            lock (lockthis)
            {
                ManagementBaseObject mbInvokeParam = (ManagementBaseObject)eaeArgs.NewEvent;

                if (!m_bProcessIdSet)
                {
                    m_dictEarlyStops[(uint)mbInvokeParam.Properties["ProcessId"].Value] = (int)(uint)mbInvokeParam.Properties["ExitStatus"].Value;
                }
                else if ((uint)mbInvokeParam.Properties["ProcessId"].Value == m_uiProcessId)
                {
                    // Get the exit status
                    m_iExitCode = (int)(uint)mbInvokeParam.Properties["ExitStatus"].Value;

                    // Now set the event
                    m_mrEvent.Set();
                }
            }
        }

        /// <summary>
        /// Converst the time out to miliseconds.
        /// </summary>
        /// <param name="strTimeOut">time out value string.</param>
        /// <returns>Milisecond value of timeout.</returns>
        private int ConvertTimeOut(string strTimeOut)
        {
            // The default timeout is 7200000 ms, which is 120 minutes. Values are given in
            // minutes, and anything below 120 is raised to 120. For example, "30" becomes 7200000
            // and "180" becomes 10800000.
            int iTimeOut = 7200000;

            try
            {
                if (int.TryParse(strTimeOut, out iTimeOut))
                {
                    // There is no overflow check; in an unchecked context a very large number of
                    // minutes wraps around, possibly to a negative value.
                    iTimeOut = iTimeOut * 60000;

                    if (7200000 > iTimeOut)
                    {
                        Logger.Write(LogLevel.Debug, string.Format("The provided time out [{0} min] is less than default timeout so using default timeout [{1} min.].", iTimeOut / 60000, 120));
                        iTimeOut = 7200000;
                    }
                }
                else
                {
                    Logger.Write(LogLevel.Debug, string.Format("The provided time out [{0} min.] is invalid so using default timeout [{1} min.].", strTimeOut, 120));
                    iTimeOut = 7200000;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Debug, ex);
                iTimeOut = 7200000;
            }

            return iTimeOut;
        }

        /// <summary>
        /// Optimizes the Operating system for given section.
        /// </summary>
        /// <param name="dtInParams">input parameter of each optimizer</param>
        /// <param name="iErrorCode">error code</param>
        /// <param name="strErrorMessage">error message</param>
        /// <returns>true if success and false otherwise</returns>
        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            bool bResult = false;

            // initially set the out parameters
            iErrorCode = 0;
            strErrorMessage = string.Empty;

            // Enum.Parse throws on an unknown method name. The exception reaches Run, which
            // catches it.
            MethodName eMethodName = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[ShellExecuteParams.methodName.ToString()]);

            // Execute the command line
            if (MethodName.Create == eMethodName)
            {
                string strCommand = dtInParams[ShellExecuteParams.command.ToString()];
                int iTimeOut = ConvertTimeOut(dtInParams[ShellExecuteParams.timeOut.ToString()]);

                // Check whether a reboot is required.
                bool bForce = false;
                // A missing key throws, but an unparsable value is treated as false, which means
                // exit code 3010 is then not accepted.
                if (!bool.TryParse(dtInParams[AttributeName.isRebootRequired.ToString()], out bForce))
                {
                    Logger.Write(LogLevel.Debug, "isRebootRequired value is invalid so treating it as false");
                }

                Logger.Write(string.Format("Executing the command {0}{1} with time out {2}", strCommand, m_strMachineName == "." ? m_strMachineName : " at remote server " + m_strMachineName + ".", iTimeOut));

                bResult = Execute(strCommand, iTimeOut, bForce, out iErrorCode, out strErrorMessage);
            }
            else
            {
                iErrorCode = CommonHelper.ErrorCode;
                strErrorMessage = string.Format("The Shell execution Method: {0} has not implemented.", dtInParams[RegistryParams.methodName.ToString()]);
            }

            return bResult;
        }
    }
}
