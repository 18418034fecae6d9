using System.Management;

namespace OSOT.CollectorMechanism.Remote
{
    /// <summary>
    /// Reads the system environment variables of the machine that a registry collector is
    /// connected to, with the same credentials.
    /// </summary>
    class RemoteEnviroment
    {
        private readonly ManagementScope _scope;

        public RemoteEnviroment(ManagementScope registryScope, RemoteEnvironmentParameters parameters)
        {
            _scope = new ManagementScope(@"\\" + parameters.ServerName + @"\root\CIMV2", registryScope.Options);
        }

        /// <summary>
        /// An empty string when the machine has no such system variable.
        /// </summary>
        public string GetEnvironmentVariable(string name)
        {
            var query = new SelectQuery("Win32_Environment", "SystemVariable=TRUE AND Name='" + name.Replace("'", "''") + "'");
            using (var searcher = new ManagementObjectSearcher(_scope, query))
            {
                foreach (ManagementObject variable in searcher.Get())
                {
                    return (variable["VariableValue"] ?? string.Empty).ToString();
                }
            }
            return string.Empty;
        }
    }
}
