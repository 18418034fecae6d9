using System.Management;

namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// Opens the WMI connection to the registry provider of a machine and marks the collector
    /// connected once it succeeds; a failed connect throws to the caller.
    /// </summary>
    static class RegistryConnection
    {
        public static ConnectionOptions RegistryConnectionOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;
            return options;
        }

        public static ManagementScope ConnectionScope(string serverName, ConnectionOptions options, Local.WMIRegistryCollector collector)
        {
            ManagementScope scope = Connect(serverName, options);
            collector._isConnected = true;
            return scope;
        }

        public static ManagementScope ConnectionScope(string serverName, ConnectionOptions options, Remote.WMIRegistryCollector collector)
        {
            ManagementScope scope = Connect(serverName, options);
            collector._isConnected = true;
            return scope;
        }

        private static ManagementScope Connect(string serverName, ConnectionOptions options)
        {
            ManagementScope scope = new ManagementScope(@"\\" + serverName + @"\root\DEFAULT", options);
            scope.Connect();
            return scope;
        }
    }
}
