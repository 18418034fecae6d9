/*
 * Defines records for registry values, services, scheduled tasks and shell commands, each carrying
 * a step name. Every constructor passes its step name through UpdateWithRecoverPrefix, so a name
 * starting with "Enable " is stored with "Recover " in its place.
 */
using System.Text.RegularExpressions;

namespace GarsaNex.Common
{
    class WUBackupObject
    {
        public string StepName { get; set; }
        /// <summary>
        /// The prefix test ignores case, and only "Enable " with its trailing space is rewritten.
        /// Example: "enable Firewall" becomes "Recover Firewall". Any other name is stored as
        /// given.
        /// </summary>
        public void UpdateWithRecoverPrefix(string stepName)
        {
            if (stepName.StartsWith("Enable ", System.StringComparison.OrdinalIgnoreCase))
            {
                var regex = new Regex("Enable ", RegexOptions.IgnoreCase);
                stepName = regex.Replace(stepName, "Recover ");
            }
            StepName = stepName;
        }
    }
    class RegistryItem : WUBackupObject
    {
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public string Command { get; set; }
        public string KeyName { get; set; }
        public string ValueName { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }

        public RegistryItem(string stepName, string keyName, string valueName, string type, string data)
        {
            UpdateWithRecoverPrefix(stepName);
            KeyName = keyName;
            ValueName = valueName;
            Type = type;
            Data = data;
        }
    }

    class ServiceItem : WUBackupObject
    {
        public string ServiceName { get; set; }
        public string StartMode { get; set; }
        public ServiceItem(string stepName, string serviceName, string startMode)
        {
            UpdateWithRecoverPrefix(stepName);
            ServiceName = serviceName;
            StartMode = startMode;
        }       
    }

    class SchTaskItem : WUBackupObject
    {
        public string TaskName { get; set; }
        public string Status { get; set; }
        public SchTaskItem(string stepName, string taskName, string status)
        {
            UpdateWithRecoverPrefix(stepName);
            TaskName = taskName;
            Status = status;
        }       
    }

    class ShellExecuteItem : WUBackupObject
    {
        public string TaskName { get; set; }
        public string Command { get; set; }
        /// <summary>
        /// Parameters come as command then taskName, the reverse of the property order.
        /// </summary>
        public ShellExecuteItem(string stepName, string command, string taskName)
        {
            UpdateWithRecoverPrefix(stepName);
            Command = command;
            TaskName = taskName;
        }       
    }
}
