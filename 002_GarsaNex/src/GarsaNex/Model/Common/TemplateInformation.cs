/*
 * Describes template content as plain objects: a tree of entities in which a Group holds child
 * entities and a Step carries its metadata, a list of OSInfo entries and one action. The action is
 * a BaseAction subtype, a registry, service or scheduled-task operation, that records its type
 * string and the strings needed to perform it; nothing in these classes runs the action. Because
 * Group.Children is typed as BaseTemplateEntity, a group can hold both steps and further groups,
 * nesting to any depth. All values are kept as the strings supplied, with no validation.
 */
using System;
using System.Collections.Generic;
using GarsaNex.Common;

namespace GarsaNex.Model.Common
{
    #region Action Class

    /// <summary>
    /// Root of the action types; ActionType has a private setter, so it is fixed by the constructor
    /// and cannot be reassigned from outside.
    /// </summary>
    public class BaseAction
    {
        public BaseAction(string actionType)
        {
            ActionType = actionType;
        }

        public string ActionType { get; private set; }
    }

    public class RegistryAction : BaseAction
    {
        /// <summary>
        /// Form that supplies a value name, type and data; FileName stays null.
        /// </summary>
        public RegistryAction(string actionType, string command, string keyName, string valueName, string type, string data)
            : base(actionType)
        {
            Command = command;
            KeyName = keyName;
            ValueName = valueName;
            Type = type;
            Data = data;
        }

        /// <summary>
        /// Form that names a file for the key; ValueName, Type and Data stay null.
        /// </summary>
        public RegistryAction(string actionType, string command, string keyName, string fileName) : base(actionType)
        {
            Command = command;
            KeyName = keyName;
            FileName = fileName;
        }

        /// <summary>
        /// Key-only form; ValueName, Type, Data and FileName all stay null.
        /// </summary>
        public RegistryAction(string actionType, string command, string keyName)
            : base(actionType)
        {
            Command = command;
            KeyName = keyName;
        }
        public string Command { get; set; }
        public string KeyName { get; set; }
        public string ValueName { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }
        public string FileName { get; set; }
    }

    public class ServiceAction : BaseAction
    {
        public ServiceAction(string actionType, string serviceName, string startMode)
            : base(actionType)
        {
            ServiceName = serviceName;
            StartMode = startMode;
        }
        public string ServiceName { get; set; }
        public string StartMode { get; set; }
    }

    public class ScheduleAction : BaseAction
    {
        /// <summary>
        /// Elevated is kept as text and defaults to the string "false" when omitted, not to a
        /// boolean.
        /// </summary>
        public ScheduleAction(string actionType, string command, string taskName, string status, string elevated = "false")
            : base(actionType)
        {
            Command = command;
            TaskName = taskName;
            Status = status;
            Elevated = elevated;
        }
        public string Command { get; set; }
        public string TaskName { get; set; }
        public string Status { get; set; }
        public string Elevated { get; set; }
    }
    #endregion

    public class BaseTemplateEntity
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public BaseTemplateEntity(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        /// <summary>
        /// Leaves Id and Name null; Step's parameterless constructor relies on it.
        /// </summary>
        public BaseTemplateEntity()
        {
        }
    }

    public class Group : BaseTemplateEntity
    {
        /// <summary>
        /// Created once per group; Children returns this same list and has no setter, so callers
        /// add or remove children in place.
        /// </summary>
        private List<BaseTemplateEntity> _children = new List<BaseTemplateEntity>();

        public Group(string id, string groupName, string description) : base(id, groupName)
        {
            this.Description = description;            
        }

        public string Description { get; set; }

        public List<BaseTemplateEntity> Children
        {
            get
            {
                return _children;
            }
        }
    }

    public class Step : BaseTemplateEntity
    {
        private List<OSInfo> _OSNameCollection = new List<OSInfo>();

        /// <summary>
        /// stepName is stored twice, as Name through the base constructor and as StepName, so the
        /// two agree only until one of them is reassigned.
        /// </summary>
        public Step(string id, string stepName, string description, string category, string runonOS, string useCaseCategory, string useCaseLevel, string osReleaseId, string osEdition, BaseAction actionParam) : base(id, stepName)
        {
            this.StepName = stepName;
            this.Description = description;
            this.Category = category;
            this.ActionParam = actionParam;
            this.RunonOS = runonOS;
            this.UseCaseCategory = useCaseCategory;
            this.UseCaseLevel = useCaseLevel;
            this.OsReleaseId = osReleaseId;
            this.OsEdition = osEdition;
        }

        /// <summary>
        /// Leaves every string and ActionParam null; OSNameCollection still starts as an empty
        /// list.
        /// </summary>
        public Step() : base()
        {

        }

        public string StepName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string RunonOS { get; set; }
        public string UseCaseCategory { get; set; }
        public string UseCaseLevel { get; set; }
        public string OsReleaseId { get; set; }
        public string OsEdition { get; set; }
        public BaseAction ActionParam { get; set; }

        /// <summary>
        /// The setter replaces the list outright, so a caller can assign null and later reads then
        /// return null.
        /// </summary>
        public List<OSInfo> OSNameCollection
        {
            get
            {
                return _OSNameCollection;
            }
            set
            {
                _OSNameCollection = value;
            }
        }
    }
}
