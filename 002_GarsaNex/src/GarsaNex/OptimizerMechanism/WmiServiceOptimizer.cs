/*
 * Changes the start mode of a Windows service through WMI's Win32_Service class, on the local
 * machine or a named one. The constructor only prepares a ManagementScope with connection options
 * and stores the machine name. Each ChangeServiceStartMode call points that shared scope at one
 * service instance, connects, and invokes ChangeStartMode on it. Optimize reads the method name
 * and its parameters from a dictionary and routes ChangeStartMode requests there.
 */
using System;
using System.Collections.Generic;
using System.Management;
using GarsaNex.Common;
using _Logger;

namespace GarsaNex.OptimizerMechanism
{
    class WmiServiceOptimizer : IOptimizer
    {
        /// <summary>
        /// Shared across calls: Connect overwrites its Path for each service, so the
        /// ManagementObject has to be built right after Connect sets the path.
        /// </summary>
        ManagementScope m_msConnection = null;
        /// <summary>
        /// Machine name used in the WMI path and in log text; "." means the local machine.
        /// </summary>
        string m_strMachineName;

        public WmiServiceOptimizer()
        {
            m_msConnection = null;
            if (!Initialize(".", null, null, null))
            {
                m_msConnection = null;
            }
        }

        public WmiServiceOptimizer(string strMachineName)
        {
            m_msConnection = null;
            if (!Initialize(strMachineName, null, null, null))
            {
                m_msConnection = null;
            }
        }

        /// <summary>
        /// Only fills in ConnectionOptions and stores the machine name, without contacting the
        /// machine, so a bad machine name surfaces later in Connect. Credentials stay unset when
        /// null is passed for them, as both constructors do.
        /// </summary>
        bool Initialize(string strMachineName, string strDmain, string strUser, string strPassword)
        {
            bool bReturn = false;
            try
            {
                ConnectionOptions coOption = new ConnectionOptions();
                coOption.Impersonation = ImpersonationLevel.Impersonate;
                coOption.Authentication = AuthenticationLevel.Default;
                coOption.EnablePrivileges = true;
                if (strUser != null)
                {
                    string strFulUser = strDmain;
                    if (strDmain != null) strFulUser = strFulUser + "\\";
                    strFulUser = strFulUser + strUser;
                    coOption.Username = strFulUser;
                }
                if (strPassword != null) coOption.Password = strPassword;

                m_msConnection = new ManagementScope();
                m_msConnection.Options = coOption;
                m_strMachineName = strMachineName;
                bReturn = true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Error, e);
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Points the shared scope at one Win32_Service instance and connects; for example, machine
        /// "." and service "Spooler" give \\.\root\cimv2:Win32_Service.Name='Spooler'. It returns 0
        /// on success, CommonHelper.ErrorCode when no scope exists, or the exception's code.
        /// </summary>
        int Connect(string strServiceName)
        {
            int ret = 0;
            try
            {
                if (m_msConnection == null) return CommonHelper.ErrorCode;
                string strFormat = String.Format(@"\\{0}\root\cimv2:Win32_Service.Name='{1}'", m_strMachineName, strServiceName);
                m_msConnection.Path = new ManagementPath(strFormat);
                m_msConnection.Connect();
                ret = 0;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Error, e);
                ret = CommonHelper.GetErrorCode(e);
            }
            return ret;
        }

        /// <summary>
        /// AUTO in any letter case is rewritten to the name of ServiceStartMode.Automatic; any
        /// other value, such as Manual, is passed to WMI as given. A null start mode throws at
        /// ToUpper and is reported through the catch. A nonzero ReturnValue from ChangeStartMode
        /// becomes iErrorCode.
        /// </summary>
        bool ChangeServiceStartMode(string strServiceName, string strStartMode, out int iErrorCode, out string strErrorMessage)
        {
            bool toReturn = false;
            iErrorCode = 0;
            strErrorMessage = "";
            string st = strStartMode;
            
            try
            {
                if (st.ToUpper() == "AUTO") { st = ServiceStartMode.Automatic.ToString(); }
                _Logger.Logger.Write(String.Format("changing the start mode of service {0} to {1}{2}", strServiceName, st, (m_strMachineName == ".") ? m_strMachineName : " at remote server " + m_strMachineName + "."));
                // If the connection failed, the scope may still hold an earlier path, so stop here.
                int iConnect = Connect(strServiceName);
                if (iConnect != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to change start mode of service " + strServiceName + " to " + st + ".";
                    iErrorCode = iConnect;
                    return false;
                }

                // Binds to the instance named by the path Connect just set.
                ManagementObject mo = new ManagementObject(m_msConnection, m_msConnection.Path, new ObjectGetOptions());

                ManagementBaseObject inParams = mo.GetMethodParameters(MethodName.ChangeStartMode.ToString());
                inParams[ServiceParams.startMode.ToString()] = st;

                ManagementBaseObject outParams = mo.InvokeMethod(MethodName.ChangeStartMode.ToString(), inParams, null);
                // Convert.ToUInt32 accepts whichever numeric type WMI boxed ReturnValue as.
                uint result = Convert.ToUInt32(outParams["ReturnValue"]);
                if (result != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to change start mode of service " + strServiceName + " to " + st + ".";
                    iErrorCode = (int)result;
                    return false;
                }
                toReturn = true;
            }
            catch (Exception e)
            {
                _Logger.Logger.Write(LogLevel.Error, e);
                iErrorCode = CommonHelper.GetErrorCode(e);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to change start mode of service " + strServiceName + " to " + st + ".";
            }
            return toReturn;
        }
        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            bool toReturn = false;
            iErrorCode = 0;
            strErrorMessage = "";
            // methodName is read with the ServiceParams key and must name a MethodName member
            // exactly; Change is recognised but refused.
            MethodName methode = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[ServiceParams.methodName.ToString()]);
            switch (methode)
            {
                case MethodName.ChangeStartMode:
                    {
                        string strServiceName = dtInParams[ServiceParams.serviceName.ToString()];
                        string strStartMode = dtInParams[ServiceParams.startMode.ToString()];
                        toReturn = ChangeServiceStartMode(strServiceName, strStartMode, out iErrorCode, out strErrorMessage);
                        break;
                    }
                case MethodName.Change:
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = "The Service optimization Method: Change has not implemented.";
                    break;
                default:
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = string.Format("The Service optimization Method: {0} has not implemented.", dtInParams[RegistryParams.methodName.ToString()]);
                    break;
            }
            return toReturn;
        }

        private enum StartMode
        {
            Boot = 0,
            System = 1,
            Automatic = 2,
            Manual = 3,
            Disabled = 4,
        }
    }
}
