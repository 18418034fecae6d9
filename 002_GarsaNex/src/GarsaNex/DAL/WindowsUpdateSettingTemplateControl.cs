/*
 * Keeps one process-wide XmlDocument of step definitions and builds the file that restores Windows
 * Update settings. A caller first loads either the embedded enable template or the recovery file,
 * may adjust step selection or fill in a tool path, and may prune steps marked unselected.
 * GenerateWuRecoverFile walks the steps of the Enable Windows Update group and sorts their
 * parameters by action type. BackupWuStep then reads each target's present state from the registry
 * and through PowerShell and writes steps that put those values back. Service and task steps whose
 * target cannot be queried are left out of the file.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Xml;
using GarsaNex.Common;
using ActionType = GarsaNex.Common.ActionType;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace GarsaNex.DAL
{
    class WindowsUpdateSettingTemplateControl
    {
        /// <summary>
        /// Because this is static, every instance reads and edits the same document, and each Load
        /// discards what was there.
        /// </summary>
        private static XmlDocument xmlDoc = new XmlDocument();
        public XmlDocument GetWindowsUpdateStepTemplate()
        {
            return xmlDoc;
        }

        public void LoadEnableWUStep()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarsaNex.Tools.WindowsUpdate.xml"))
            {
                xmlDoc.Load(stream);
                stream.Close();
            }
        }

        public void LoadRecoverWUStep()
        {
            // Reads from the same path that BackupWuStep writes, so it expects a recovery file
            // already written there.
            xmlDoc.Load(CAction.RecoverWindowsUpdateConfig);
        }

        /// <summary>
        /// Sets the step's selection and substitutes lgpoPath for the {0} placeholder in its data
        /// node, which is the last child of the step's first child. A missing step throws, and a
        /// step name containing a single quote breaks the XPath. Once the placeholder is replaced,
        /// a later call finds none to fill.
        /// </summary>
        public void UpdateLGPOExecutionStep(string stepName, string lgpoPath, bool selectionValue) {
            var stepNode = xmlDoc.SelectSingleNode($"//step[@name='{stepName}']");
            stepNode.Attributes["defaultSelected"].Value = selectionValue.ToString().ToLower();
            var dataNode = stepNode.FirstChild.LastChild;
            dataNode.InnerText = string.Format(dataNode.InnerText, lgpoPath);
        }

        /// <summary>
        /// Unlike the method above, a missing step is ignored here. The lowercased value is "true"
        /// or "false", the exact form RemoveUnselectedStep filters on.
        /// </summary>
        public void UpdateSingleNodeSelection(string stepName, bool selectionValue)
        {
            var nodeToUpdate = xmlDoc.SelectSingleNode($"//step[@name='{stepName}']");
            if (nodeToUpdate != null)
            {
                nodeToUpdate.Attributes["defaultSelected"].Value = selectionValue.ToString().ToLower();
            }
        }

        static string GetScheduledTaskState(string taskName)
        {
            string taskState = null;
            // Get-ScheduledTask matches the bare task name, so any folder path is dropped:
            // "\Folder\Sub\MyTask" becomes "MyTask". Tasks with that name in several folders all
            // match, and the last state read wins.
            var taskFullName = taskName.Split('\\');
            taskName = taskFullName[taskFullName.Length - 1];
            try {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript("param($taskName) (Get-ScheduledTask -TaskName $taskName).State").AddParameter("taskName", taskName);

                    var output = ps.Invoke();

                    // Returns null for a null result, for no result, or for any exception; callers
                    // skip the task in each of these cases.
                    foreach (var element in output)
                    {
                        if (element == null)
                        {
                            return null;
                        }
                        taskState = element.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
            
            return taskState;
        }

        static string GetServiceStartType(string serviceName)
        {
            string serviceStartType = null;
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript("param($serviceName) (Get-Service -Name $serviceName).StartType").AddParameter("serviceName", serviceName);

                    var output = ps.Invoke();

                    // No result or a null result gives null, while an exception gives an empty
                    // string; callers treat both alike through IsNullOrEmpty.
                    foreach (var element in output)
                    {
                        if (element == null)
                        {
                            return null;
                        }
                        serviceStartType = element.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                return string.Empty;
            }

            return serviceStartType;
        }


        public void RemoveUnselectedStep()
        {
            // Only the exact lowercase value false is removed; steps lacking the attribute stay.
            XmlNodeList selctableStepNode = xmlDoc.SelectNodes("//step[@defaultSelected='false']");
            foreach (XmlNode node in selctableStepNode)
            {
                XmlNode parentNode = node.ParentNode;
                parentNode.RemoveChild(node);
            }
        }

        public void GenerateWuRecoverFile()
        {
            // Selects every step in the group whatever its defaultSelected value. The path
            // requires a sequence root with the group directly beneath it.
            XmlNodeList selectedStepNode = xmlDoc.SelectNodes("/sequence/group[@name='Enable Windows Update']/step");
            List <RegistryItem> registryItems = new List<RegistryItem>();
            List<ServiceItem> serviceItems = new List<ServiceItem>();
            List<SchTaskItem> schTaskItems = new List<SchTaskItem>();
            List<ShellExecuteItem> shellExecuteItems = new List<ShellExecuteItem>();

            if (selectedStepNode == null)
            {
                return;
            }
            foreach (XmlNode stepNode in selectedStepNode)
            {
                var actionTypeCollection = typeof(ActionType);
                // Each step needs an action type that exactly names an ActionType member, because
                // Enum.Parse here is case-sensitive. A missing type throws
                // InvalidOperationException and an unknown name throws ArgumentException, which
                // stops generation before any file is written.
                var innerText = stepNode.SelectSingleNode("./action/type")?.InnerText;
                if (innerText == null) throw new InvalidOperationException();
                var actionType = (ActionType)Enum.Parse(actionTypeCollection, innerText);
                if (stepNode.Attributes == null) continue;
                var stepName = stepNode.Attributes["name"].Value;
                switch (actionType)
                {
                    case ActionType.Registry:
                        // Missing parameter elements become null in the item rather than failing
                        // here.
                        var keyName = stepNode.SelectSingleNode("./action/params/keyName")?.InnerText;
                        var valueName = stepNode.SelectSingleNode("./action/params/valueName")?.InnerText;
                        var type = stepNode.SelectSingleNode("./action/params/type")?.InnerText;
                        var data = stepNode.SelectSingleNode("./action/params/data")?.InnerText;
                        registryItems.Add(new RegistryItem(stepName, keyName, valueName, type, data));
                        break;
                    case ActionType.Service:
                        var serviceName = stepNode.SelectSingleNode("./action/params/serviceName")?.InnerText;
                        var startMode = stepNode.SelectSingleNode("./action/params/startMode")?.InnerText;
                        serviceItems.Add(new ServiceItem(stepName, serviceName, startMode));
                        break;
                    case ActionType.SchTasks:
                        var taskName = stepNode.SelectSingleNode("./action/params/taskName")?.InnerText;
                        var status = stepNode.SelectSingleNode("./action/params/status")?.InnerText;
                        schTaskItems.Add(new SchTaskItem(stepName, taskName, status));
                        break;
                    case ActionType.ShellExecute:
                        // A shell step's task name is an attribute on the step element, not a
                        // parameter. It ties the command to a scheduled task whose present state
                        // later decides the command's verb.
                        var taskNameForShell = stepNode.Attributes["taskName"];
                        var command = stepNode.SelectSingleNode("./action/command")?.InnerText;
                        shellExecuteItems.Add(new ShellExecuteItem(stepName, command, taskNameForShell != null ? taskNameForShell.Value : null));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // An empty group writes nothing and leaves any earlier recovery file in place.
            if (selectedStepNode.Count > 0)
            {
                BackupWuStep(registryItems, serviceItems, schTaskItems, shellExecuteItems);
            }
        }

        public void BackupWuStep(List<RegistryItem> registryList, List<ServiceItem> serviceList, List<SchTaskItem> schTaskList, List<ShellExecuteItem> shellExecuteItems)
        {
            // Each run overwrites the recovery file. Its steps sit directly under sequence:
            // pre-steps first, then registry, service, task and shell steps in that order.
            string outputFileName = CAction.RecoverWindowsUpdateConfig;
            XmlWriter writer = null;

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                writer = XmlWriter.Create(outputFileName, settings);

                writer.WriteStartDocument();
                writer.WriteStartElement("sequence");
                WritePreStep(writer);
                WriteRegistryStep(writer, registryList);
                WriteServiceStep(writer, serviceList);
                WriteSchTaskStep(writer, schTaskList);
                WriteShellExecuteStep(writer, shellExecuteItems);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            finally
            {
                if (writer != null) writer.Close();
            }
        }

        public void WritePreStep(XmlWriter writer) 
        {
            // These two services are written with start mode Automatic rather than their current
            // setting, but only when their start type can be read.
            List<ServiceItem> preServiceItems = new List<ServiceItem>()
            {
                new ServiceItem("Recover svservice", "svservice", "Automatic"),
                new ServiceItem("Recover svdriver", "svdriver", "Automatic"),
            };
            WriteServiceStep(writer, preServiceItems, true);
        }

        public void WritePostStep(XmlWriter writer)
        {
            // Neither item has a task name, so both would be written unchanged, with the {0}
            // placeholder kept literally in the command.
            List<ShellExecuteItem> postShellExecuteItems = new List<ShellExecuteItem>()
            {
                new ShellExecuteItem("Recover Windows Update by LGPO", "\"{0}LGPO.exe\" /t %ALLUSERSPROFILE%\\VMware\\OSOT\\recover_wu.txt", null),
                new ShellExecuteItem("GPO Updates", "Gpupdate", null),
            };
            WriteShellExecuteStep(writer, postShellExecuteItems);
        }

        public void WriteRegistryStep(XmlWriter writer, List<RegistryItem> list)
        {
            foreach (RegistryItem item in list)
            {
                // keyName must begin with a registry root name. Registry.GetValue returns null
                // when the key or value is absent, and the step then deletes the value on
                // recovery. Otherwise it re-adds the value with the template's type and the
                // current data, so an existing value 1 gives command ADD and data 1.
                var value = Registry.GetValue(item.KeyName, item.ValueName, null);
                writer.WriteStartElement("step");
                writer.WriteAttributeString("name", item.StepName);
                writer.WriteAttributeString("defaultSelected", "true");
                writer.WriteStartElement("action");
                writer.WriteStartElement("type");
                writer.WriteString("Registry");
                writer.WriteEndElement();
                writer.WriteStartElement("command");
                writer.WriteString(value == null ? "DELETEVALUE" : "ADD");
                writer.WriteEndElement();
                writer.WriteStartElement("params");
                writer.WriteStartElement("keyName");
                writer.WriteString(item.KeyName);
                writer.WriteEndElement();
                writer.WriteStartElement("valueName");
                writer.WriteString(item.ValueName);
                writer.WriteEndElement();
                if (value != null)
                {
                    writer.WriteStartElement("type");
                    writer.WriteString(item.Type);
                    writer.WriteEndElement();
                    writer.WriteStartElement("data");
                    writer.WriteString(value.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public void WriteServiceStep(XmlWriter writer, List<ServiceItem> list, bool useItemStartMode = false)
        {
            foreach (ServiceItem item in list)
            {
                // A service whose start type cannot be read is left out. Otherwise the recorded
                // mode is the current one, so a service now set to Manual is restored to Manual,
                // unless useItemStartMode asks for the item's own mode.
                var startType = GetServiceStartType(item.ServiceName);
                if (string.IsNullOrEmpty(startType)) {
                    continue;
                }
                writer.WriteStartElement("step");
                writer.WriteAttributeString("name", item.StepName);
                writer.WriteAttributeString("defaultSelected", "true");
                writer.WriteStartElement("action");
                writer.WriteStartElement("type");
                writer.WriteString("Service");
                writer.WriteEndElement();
                writer.WriteStartElement("params");
                writer.WriteStartElement("serviceName");
                writer.WriteString(item.ServiceName);
                writer.WriteEndElement();
                writer.WriteStartElement("startMode");
                writer.WriteString(useItemStartMode ? item.StartMode : startType);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public void WriteSchTaskStep(XmlWriter writer, List<SchTaskItem> list)
        {
            foreach (SchTaskItem item in list)
            {
                var taskState = GetScheduledTaskState(item.TaskName);
                if (string.IsNullOrEmpty(taskState))
                {
                    continue;
                }
                writer.WriteStartElement("step");
                writer.WriteAttributeString("name", item.StepName);
                writer.WriteAttributeString("defaultSelected", "true");
                writer.WriteStartElement("action");
                writer.WriteStartElement("type");
                writer.WriteString("SchTasks");
                writer.WriteEndElement();
                writer.WriteStartElement("params");
                writer.WriteStartElement("taskName");
                writer.WriteString(item.TaskName);
                writer.WriteEndElement();
                writer.WriteStartElement("status");
                // Only the exact state Disabled is kept as Disabled; every other state, such as
                // Ready or Running, is recorded as Enabled.
                writer.WriteString(taskState.Equals("Disabled") ? "Disabled" : "Enabled");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public void WriteShellExecuteStep(XmlWriter writer, List<ShellExecuteItem> list)
        {
            foreach (ShellExecuteItem item in list)
            {
                // A shell step tied to a task is dropped when the task cannot be found. Its
                // command is switched between Enable-ScheduledTask and Disable-ScheduledTask to
                // match the task's present state, and steps without a task name are written as
                // given.
                if (!string.IsNullOrEmpty(item.TaskName))
                {
                    var taskState = GetScheduledTaskState(item.TaskName);
                    if (string.IsNullOrEmpty(taskState))
                    {
                        continue;
                    }

                    if (taskState.Equals("Disabled"))
                    {
                        // replace Enable cmd to Disable
                        if (item.Command.Contains("Enable-ScheduledTask"))
                        {
                            // This changes the caller's item as well as the written text.
                            item.Command = item.Command.Replace("Enable-ScheduledTask", "Disable-ScheduledTask");
                        }
                    }
                    else
                    {
                        // replace Disable cmd to Enable
                        if (item.Command.Contains("Disable-ScheduledTask"))
                        {
                            item.Command = item.Command.Replace("Disable-ScheduledTask", "Enable-ScheduledTask");
                        }
                    }
                }

                writer.WriteStartElement("step");
                writer.WriteAttributeString("name", item.StepName);
                writer.WriteAttributeString("defaultSelected", "true");
                writer.WriteStartElement("action");
                writer.WriteStartElement("type");
                writer.WriteString("ShellExecute");
                writer.WriteEndElement();
                writer.WriteStartElement("command");
                // Shell steps carry their command directly under action, with no params element.
                writer.WriteString(item.Command);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
