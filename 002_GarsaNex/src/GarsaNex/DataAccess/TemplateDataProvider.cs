/*
 * Keeps one XML template in memory and exposes it as Group and Step model objects for reading and
 * editing. A single shared instance is reached through Instance. Assigning CurrentTemplate loads
 * the document through TemplateCollectionManager, stamps numeric id attributes on its group and
 * step elements and raises TemplateSelctionChanged. Every later lookup finds elements by those ids
 * with XPath, so the numbering must run before any read or edit. Add, update, move and remove
 * methods change _templateDoc in place, and BuildXMLActionNodeFromStepModel writes action elements
 * in the same layout BuildStepNode reads them; nothing here saves the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.ComponentModel;
using GarsaNex.Model.Common;


namespace GarsaNex.DataAccess
{
    public class TemplateDataProvider
    {
        /// <summary>
        /// Double-checked lazy creation: volatile makes a fully constructed instance visible to
        /// other threads, and the lock on syncRoot ensures only one instance is created if two
        /// threads find it null at once.
        /// </summary>
        private static volatile TemplateDataProvider instance;
        private static object syncRoot = new object();
        public event EventHandler TemplateSelctionChanged;
        public event EventHandler InvalidTemplateSelection;

        /// <summary>
        /// Replaced on each load by the document returned from TemplateCollectionManager; all reads
        /// and edits below work on this object.
        /// </summary>
        public XmlDocument _templateDoc = new XmlDocument();
        /// <summary>
        /// While true, a load failure raises InvalidTemplateSelection without showing a message
        /// box.
        /// </summary>
        public bool _IsFirstLoaded = true;
        /// <summary>
        /// Error flag shared by BuildStepNode, which clears it when a step cannot be built, and
        /// GetChildNodes, which reads it after each step and sets it back to true.
        /// </summary>
        public bool _isStepLoaded = true;
        private string _currentTemplate = string.Empty;
        private bool _isLoaded = false;
        /// <summary>
        /// Next id to hand out during numbering. The CurrentTemplate setter resets it to 1, leaving
        /// 0 free, and AddGroup treats 0 as the document root.
        /// </summary>
        public int _nodeCount = 0;

        /// <summary>
        /// False after a failed load or while a load is running; true only once a document was
        /// returned and numbered.
        /// </summary>
        public bool	IsLoaded 
        { 
	        get
            {
                return _isLoaded;
            }
        }

        public static TemplateDataProvider Instance
        {
            
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new TemplateDataProvider();
                    }
                }

                return instance;
            }
        }      
        
        public string CurrentTemplate
        {
            get
            {
                return _currentTemplate;
            }
            
            // Order matters: the counter is reset before LoadXMLWithId numbers the new document,
            // and listeners are told only after loading. They are told even when loading failed,
            // after InvalidTemplateSelection has already been raised.
            set
            {              
                _nodeCount = 1;
                _currentTemplate = value;
                LoadXMLWithId();

                if (TemplateSelctionChanged != null)
                {
                    TemplateSelctionChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Numbers elements depth first in document order, recursing only into groups. Only group
        /// and step elements with a name attribute get an id; a group without a name is skipped
        /// together with everything under it, and step children are never visited. Example: groups
        /// A (step s1, then group B holding step s2) followed by C become A=1, s1=2, B=3, s2=4,
        /// C=5.
        /// </summary>
        private void AssignIdToXML(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                // The NodeType test skips text and comment nodes, whose Attributes collection is
                // null.
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlAttribute attrName = node.Attributes["name"];
                    if (attrName != null)
                    {
                        switch (node.Name.ToLower())
                        {
                            case "group":
                                XmlAttribute attrIdGroup = _templateDoc.CreateAttribute("id");
                                attrIdGroup.Value = _nodeCount.ToString();
                                node.Attributes.Append(attrIdGroup);
                                _nodeCount++;
                                if (node.HasChildNodes == true)
                                {
                                    AssignIdToXML(node.ChildNodes);
                                }
                                break;
                            case "step":
                                XmlAttribute attrIdStep = _templateDoc.CreateAttribute("id");
                                attrIdStep.Value = _nodeCount.ToString();
                                node.Attributes.Append(attrIdStep);
                                _nodeCount++;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the document for the current template name; LoadXMLWithId stores it in
        /// _templateDoc.
        /// </summary>
        public XmlDocument LoadTemplate()
        {
            return TemplateCollectionManager.LoadTemplate(CurrentTemplate);
        }

        public void LoadXMLWithId()
        {
            // Cleared first so that any early exit or exception leaves the provider marked as not
            // loaded.
            _isLoaded = false;
            try
            {
                // A null name skips loading and leaves _isLoaded false, with no event raised by
                // this method.
                if (CurrentTemplate != null)
                {
                    _templateDoc = LoadTemplate();
                    if (_templateDoc != null)
                    {
                        // Only first-level groups are passed in, so a step placed directly under
                        // sequence gets no id and cannot be found by the id lookups below.
                        AssignIdToXML(_templateDoc.SelectNodes("/sequence/group"));
                        _isLoaded = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as a malformed file, lands here and _isLoaded stays false. A
                // message box is shown only when _IsFirstLoaded is false, and
                // InvalidTemplateSelection is raised in both cases.
                if (_IsFirstLoaded == false)
                {
                    MessageBox.Show("Error loading the template. Check if the selected template is a valid XML file.", "Template Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (InvalidTemplateSelection != null)
                {
                    InvalidTemplateSelection(this, null);
                }
            }
        }

        /// <summary>
        /// Builds one Group per first-level group in document order. Each such group must carry id,
        /// name and description attributes, because a missing one makes the attribute indexer
        /// return null and the Value read throw.
        /// </summary>
        public Group[] GetFirstLevelGroup()
        {
            List<Group> groups = new List<Group>();
            XmlNodeList groupNodes = _templateDoc.SelectNodes("/sequence/group");
            if (groupNodes != null)
            {
                foreach (XmlNode nd in groupNodes)
                {
                    groups.Add(new Group(nd.Attributes["id"].Value,
                                         nd.Attributes["name"].Value,
                                         nd.Attributes["description"].Value));
                }
            }

            return groups.ToArray();
        }

        public void UpdateGroup(Group changeGroup)
        {
            // The id is inserted unquoted, so for Id 3 the query is //group[@id=3], a numeric
            // comparison that matches the id stamped during numbering. An unknown id changes
            // nothing.
            XmlNode updateNode = _templateDoc.SelectSingleNode("//group[@id=" + changeGroup.Id + "]");
            if (updateNode != null)
            {
                updateNode.Attributes["name"].Value = changeGroup.Name;
                // Description is written only if the group already has that attribute, while name
                // must be present.
                if (updateNode.Attributes["description"] != null)
                {
                    updateNode.Attributes["description"].Value = changeGroup.Description;
                }
            }
        }

        /// <summary>
        /// Returns the text of the first match for path below node, or an empty string when nothing
        /// matches, so optional parameters never yield null.
        /// </summary>
        private static string GetInnerText(XmlNode node, string path)
        {
            XmlNode found = node.SelectSingleNode(path);
            return found?.InnerText ?? string.Empty;
        }

        /// <summary>
        /// Builds a Step model from a step element and its action child. Action type and registry
        /// command are matched case-insensitively, and an unknown type or command leaves the action
        /// null but still builds the Step. If anything throws, typically a missing required
        /// attribute, _isStepLoaded is cleared and an empty Step is returned, which GetChildNodes
        /// then drops.
        /// </summary>
        public Step BuildStepNode(XmlNode node)
        {
            Step bas;
            try
            {
                BaseAction action = null;
                string runOnOs = string.Empty;
                XmlNode typeNode = node.SelectSingleNode("./action/type");
                if (typeNode != null)
                {
                    // Example: type Registry with command DeleteValue gives a RegistryAction with
                    // command DELETEVALUE plus the keyName and valueName texts; absent parameter
                    // elements come through as empty strings.
                    switch (typeNode.InnerText.ToLower())
                    {
                        case "registry":
                            XmlNode commandNode = node.SelectSingleNode("./action/command");
                            if (commandNode != null)
                            {
                                switch (commandNode.InnerText.ToLower())
                                {
                                    case "add":
                                        action = new RegistryAction("Registry", "ADD",
                                            GetInnerText(node, "./action/params/keyName"),
                                            GetInnerText(node, "./action/params/valueName"),
                                            GetInnerText(node, "./action/params/type"),
                                            GetInnerText(node, "./action/params/data"));
                                        break;
                                    case "deletekey":
                                        action = new RegistryAction("Registry", "DELETEKEY",
                                            GetInnerText(node, "./action/params/keyName"));
                                        break;
                                    case "deletevalue":
                                        action = new RegistryAction("Registry", "DELETEVALUE",
                                            GetInnerText(node, "./action/params/keyName"),
                                            GetInnerText(node, "./action/params/valueName"));
                                        break;
                                    case "load":
                                        action = new RegistryAction("Registry", "LOAD",
                                            GetInnerText(node, "./action/params/keyName"),
                                            GetInnerText(node, "./action/params/fileName"));
                                        break;
                                    case "unload":
                                        action = new RegistryAction("Registry", "UNLOAD",
                                            GetInnerText(node, "./action/params/keyName"));
                                        break;
                                }
                            }
                            break;
                        case "service":
                            action = new ServiceAction("Service",
                                GetInnerText(node, "./action/params/serviceName"),
                                GetInnerText(node, "./action/params/startMode"));
                            break;
                        case "schtasks":
                            action = new ScheduleAction("SchTasks",
                                GetInnerText(node, "./action/params/command"),
                                GetInnerText(node, "./action/params/taskName"),
                                GetInnerText(node, "./action/params/status"),
                                GetInnerText(node, "./action/params/elevated"));
                            break;
                    }

                    // runOnOs is optional only when the step has an action type; in the else
                    // branch below it is required like the other attributes.
                    if (node.Attributes["runOnOs"] != null)
                    {
                        runOnOs = node.Attributes["runOnOs"].Value;
                    }
                    string description = node.Attributes["description"].Value;
                    bas = new Step(node.Attributes["id"].Value,
                                   node.Attributes["name"].Value,
                                   description,
                                   node.Attributes["category"].Value,
                                   runOnOs,
                                   node.Attributes["useCaseCategory"].Value,
                                   node.Attributes["useCaseLevel"].Value,
                                   node.Attributes["osReleaseId"].Value,
                                   node.Attributes["osEdition"].Value,
                                   action);
                }
                else
                {
                    bas = new Step(node.Attributes["id"].Value,
                                   node.Attributes["name"].Value,
                                   node.Attributes["description"].Value,
                                   node.Attributes["category"].Value,
                                   node.Attributes["runOnOs"].Value,
                                   node.Attributes["useCaseCategory"].Value,
                                   node.Attributes["useCaseLevel"].Value,
                                   node.Attributes["osReleaseId"].Value,
                                   node.Attributes["osEdition"].Value,
                                   null);
                }
                return bas;
            }
            catch (Exception)
            {
                _isStepLoaded = false;
            }
          
            // Reached only from the catch block, since the successful paths return inside the try.
            return bas = new Step();
        }

        /// <summary>
        /// Lists the direct children of the group with the given id, in document order, as Group
        /// and Step models. An empty Id yields an empty array. Any other Id must name an existing
        /// group, since its child list is read without a null check. Children other than group and
        /// step elements, such as comments, are skipped.
        /// </summary>
        public BaseTemplateEntity[] GetChildNodes(string Id)
        {
            List<BaseTemplateEntity> childNodes = new List<BaseTemplateEntity>();
            if (Id != string.Empty)
            {
                XmlNode parentNode = _templateDoc.SelectSingleNode("//group[@id=" + Id + "]");

                foreach (XmlNode nd in parentNode.ChildNodes)
                {
                    switch (nd.Name.ToLower())
                    {
                        case "group":
                            childNodes.Add(new Group(nd.Attributes["id"].Value,
                                       nd.Attributes["name"].Value,
                                       nd.Attributes["description"].Value));
                            break;
                        case "step":
                            Step step = BuildStepNode(nd);
                            // A step whose BuildStepNode call failed is left out, and the flag is
                            // reset so the next step starts clean.
                            if (_isStepLoaded == true)
                            {
                                _isStepLoaded = true;
                                childNodes.Add(step);
                            }
                            else
                            {
                                _isStepLoaded = true;
                            }
                            break;
                    }
                }
            }

            return childNodes.ToArray();
        }

        /// <summary>
        /// Adds an empty group element carrying the caller's id, name and description. No id is
        /// generated here and _nodeCount is not advanced, so the caller supplies the numeric id.
        /// parentId "0" selects the sequence root, and other values select any element with that
        /// id. With isNestedLevel true the group becomes the parent's last child; with false it
        /// goes at the end of the child list the parent itself sits in.
        /// </summary>
        public void AddGroup(Group addGroup, string parentId, bool isNestedLevel)
        {
            // Every exception raised in this block, including the ones thrown below, is caught and
            // discarded, so the caller cannot tell whether the group was added. A null parentId
            // also returns without change.
            try
            {
                if (parentId != null)
                {
                    XmlNode parentNode;
                    if (parentId == "0")
                    {
                        // Searching .//sequence from the document finds the root sequence element,
                        // the parent of first-level groups.
                        parentNode = _templateDoc.SelectSingleNode(".//sequence");
                    }
                    else
                    {
                        parentNode = _templateDoc.SelectSingleNode("//*[@id=" + parentId + "]");
                    }
                    if (parentNode != null)
                    {
                        XmlNode newGroup = _templateDoc.CreateElement("group");
                        if (newGroup != null)
                        {
                            XmlAttribute newGroupName = _templateDoc.CreateAttribute("name");
                            if (newGroupName != null) { newGroupName.Value = addGroup.Name; }
                            else{throw new Exception("Error: Cannot update [name] attribute.Update operation will be aborted.");}
                            XmlAttribute newGroupDescription = _templateDoc.CreateAttribute("description");
                            if (newGroupDescription != null) { newGroupDescription.Value = addGroup.Description; }
                            else { throw new Exception("Error: Cannot update [description] attribute.Update operation will be aborted."); }
                            XmlAttribute newGroupId = _templateDoc.CreateAttribute("id");      
                            newGroupId.Value = addGroup.Id;
                            newGroup.Attributes.Append(newGroupName);
                            newGroup.Attributes.Append(newGroupDescription);
                            newGroup.Attributes.Append(newGroupId);
                            if (isNestedLevel == true)
                            {
                                parentNode.AppendChild(newGroup);
                            }
                            else
                            {
                                parentNode.ParentNode.AppendChild(newGroup);
                            }
                        }
                        else
                        {
                            throw new Exception("Error: Failed to create <group> node.Update operation will be aborted.");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
           
        }
        /// <summary>
        /// Builds a detached action element from an action model in the layout BuildStepNode reads
        /// back: a type element, then for registry a command element and params, and for service
        /// and schtasks only params. The result is never null. A null actionParam gives an empty
        /// action element, and an unrecognised type gives one holding only its type.
        /// </summary>
        private XmlNode BuildXMLActionNodeFromStepModel(BaseAction actionParam)
        {
            XmlNode xmlActionNode = _templateDoc.CreateElement("action");
            if (xmlActionNode != null && actionParam != null)
            {
                //add a type node

                XmlNode xmlTypeNode = _templateDoc.CreateElement("type");
                // The type text is written as given; only the switch below compares it lowercased.
                xmlTypeNode.InnerText = actionParam.ActionType;
                xmlActionNode.AppendChild(xmlTypeNode);
                switch (actionParam.ActionType.ToLower())
                {
                    case "registry":
                        RegistryAction regAction = actionParam as RegistryAction;
                        //add command node
                        XmlNode cmdNode = _templateDoc.CreateElement("command");
                        cmdNode.InnerText = regAction.Command;
                        xmlActionNode.AppendChild(cmdNode);
                        XmlNode xmlParamNode = _templateDoc.CreateElement("params");
                        xmlActionNode.AppendChild(xmlParamNode);
                        switch (regAction.Command.ToUpper())
                        {
                            case "ADD":
                                XmlNode xmlKeyNameNode = _templateDoc.CreateElement("keyName");
                                xmlKeyNameNode.InnerText = regAction.KeyName;
                                xmlParamNode.AppendChild(xmlKeyNameNode);
                                // ADD writes valueName, type and data only when both ValueName and
                                // Type are non-empty. Otherwise params holds just keyName, and
                                // BuildStepNode reads the others back as empty strings.
                                if (regAction.ValueName != string.Empty && regAction.Type != string.Empty)
                                {
                                    //Add a valueName node
                                    XmlNode xmlValueNameNode = _templateDoc.CreateElement("valueName");
                                    xmlValueNameNode.InnerText = regAction.ValueName;

                                    //Add a type node
                                    XmlNode xmlValueTypeNode = _templateDoc.CreateElement("type");
                                    xmlValueTypeNode.InnerText = regAction.Type;

                                    //Add a data node
                                    XmlNode xmlDataNode = _templateDoc.CreateElement("data");
                                    xmlDataNode.InnerText = regAction.Data;

                                    //Append nodes to params
                                    xmlParamNode.AppendChild(xmlValueNameNode);
                                    xmlParamNode.AppendChild(xmlValueTypeNode);
                                    xmlParamNode.AppendChild(xmlDataNode);
                                }
                                break;
                            case "LOAD":
                                XmlNode xmlKeyNameNodeForLoad = _templateDoc.CreateElement("keyName");
                                xmlKeyNameNodeForLoad.InnerText = regAction.KeyName;

                                XmlNode xmlfileNameNodeForLoad = _templateDoc.CreateElement("fileName");
                                // The file name is taken from ValueName and written as fileName,
                                // the element BuildStepNode reads for LOAD.
                                xmlfileNameNodeForLoad.InnerText = regAction.ValueName;

                                //Append nodes to params
                                xmlParamNode.AppendChild(xmlKeyNameNodeForLoad);
                                xmlParamNode.AppendChild(xmlfileNameNodeForLoad);

                                break;
                            case "DELETEKEY":
                                XmlNode xmlKeyNameNodeForDeleteKey = _templateDoc.CreateElement("keyName");
                                xmlKeyNameNodeForDeleteKey.InnerText = regAction.KeyName;
                                xmlParamNode.AppendChild(xmlKeyNameNodeForDeleteKey);
                                break;
                            case "DELETEVALUE":
                                XmlNode xmlKeyNameNodeForDeleteValue = _templateDoc.CreateElement("keyName");
                                xmlKeyNameNodeForDeleteValue.InnerText = regAction.KeyName;
                                XmlNode xmlValueNameNodeForDeleteValue = _templateDoc.CreateElement("valueName");
                                xmlValueNameNodeForDeleteValue.InnerText = regAction.ValueName;
                                xmlParamNode.AppendChild(xmlKeyNameNodeForDeleteValue);
                                xmlParamNode.AppendChild(xmlValueNameNodeForDeleteValue);
                                break;
                            case "UNLOAD":
                                XmlNode xmlKeyNameNodeForUnLoad = _templateDoc.CreateElement("keyName");
                                xmlKeyNameNodeForUnLoad.InnerText = regAction.KeyName;
                                xmlParamNode.AppendChild(xmlKeyNameNodeForUnLoad);
                                break;

                        }
                        break;
                    case "service":
                        ServiceAction serviceAction = actionParam as ServiceAction;

                        //Add params node
                        XmlNode xmlServiceParamNode = _templateDoc.CreateElement("params");
                        xmlActionNode.AppendChild(xmlServiceParamNode);

                        //Add serviceName node
                        XmlNode xmlValueServiceNameNode = _templateDoc.CreateElement("serviceName");
                        xmlValueServiceNameNode.InnerText = serviceAction.ServiceName;

                        //Add startMode node
                        XmlNode xmlValueStartModeNode = _templateDoc.CreateElement("startMode");
                        xmlValueStartModeNode.InnerText = serviceAction.StartMode;

                        //Add To Params Node
                        xmlServiceParamNode.AppendChild(xmlValueServiceNameNode);
                        xmlServiceParamNode.AppendChild(xmlValueStartModeNode);

                        break;
                    case "schtasks":
                        ScheduleAction schAction = actionParam as ScheduleAction;
                        //add command node
                        XmlNode xmlParamNodeScheduler = _templateDoc.CreateElement("params");
                        xmlActionNode.AppendChild(xmlParamNodeScheduler);
                        XmlNode cmdNodeScheduleTask = _templateDoc.CreateElement("command");
                        cmdNodeScheduleTask.InnerText = schAction.Command;
                        xmlParamNodeScheduler.AppendChild(cmdNodeScheduleTask);
                        //Add taskName
                        XmlNode xmlTaskName = _templateDoc.CreateElement("taskName");
                        xmlTaskName.InnerText = schAction.TaskName;
                        xmlParamNodeScheduler.AppendChild(xmlTaskName);
                        //Add status
                        XmlNode xmlStatus = _templateDoc.CreateElement("status");
                        xmlStatus.InnerText = schAction.Status;
                        xmlParamNodeScheduler.AppendChild(xmlStatus);
                        //Add elevated
                        XmlNode xmlElevated = _templateDoc.CreateElement("elevated");
                        xmlElevated.InnerText = schAction.Elevated;
                        xmlParamNodeScheduler.AppendChild(xmlElevated);
                        break;
                       
                }
            }
            return xmlActionNode;
        }
        /// <summary>
        /// Updates the step with changeStep.Id in place. Name, description and category are
        /// overwritten or created, runOnOs is set, and the action element is replaced, while the
        /// use-case and OS attributes are left unchanged. The step must exist, because a failed
        /// lookup makes the first attribute access throw, and that exception is passed on to the
        /// caller.
        /// </summary>
        public void UpdateStep(Step changeStep)
        {
            try
            {
                XmlNode UpdateNode = _templateDoc.SelectSingleNode("//step[@id=" + changeStep.Id + "]");
                if (UpdateNode.Attributes["name"] != null)
                {
                    UpdateNode.Attributes["name"].Value = changeStep.Name;
                }
                else
                {
                    XmlAttribute attrStepName = _templateDoc.CreateAttribute("name");
                    attrStepName.Value = changeStep.Name;
                    UpdateNode.Attributes.Append(attrStepName);
                }
                if (UpdateNode.Attributes["description"] != null)
                {
                    UpdateNode.Attributes["description"].Value = changeStep.Description;
                }
                else
                {
                    XmlAttribute attrStepDescription = _templateDoc.CreateAttribute("description");
                    attrStepDescription.Value = changeStep.Description;
                    UpdateNode.Attributes.Append(attrStepDescription);

                }
                if (UpdateNode.Attributes["category"] != null)
                {
                    UpdateNode.Attributes["category"].Value = changeStep.Category;
                }
                else
                {
                    XmlAttribute attrStepCategory = _templateDoc.CreateAttribute("category");
                    attrStepCategory.Value = changeStep.Category;
                    UpdateNode.Attributes.Append(attrStepCategory);

                }
                // When the attribute exists but the new value is empty, this falls to the else
                // branch, which appends a runOnOs attribute holding the empty value.
                if (UpdateNode.Attributes["runOnOs"] != null && changeStep.RunonOS != string.Empty)
                {
                    UpdateNode.Attributes["runOnOs"].Value = changeStep.RunonOS;
                }
                else
                {
                    XmlAttribute attrStepRunonOs = _templateDoc.CreateAttribute("runOnOs");
                    attrStepRunonOs.Value = changeStep.RunonOS;
                    UpdateNode.Attributes.Append(attrStepRunonOs);

                }

                // Looked up before the new node is added, so it still refers to the old action.
                // The new one is appended first and the old one then removed, leaving the action
                // as the last child.
                XmlNode oldActionNode = UpdateNode.SelectSingleNode(".//action");
                //Build action node properly
                XmlNode newActionNode = BuildXMLActionNodeFromStepModel(changeStep.ActionParam);
                if (newActionNode != null)
                {
                    UpdateNode.AppendChild(newActionNode);
                    UpdateNode.RemoveChild(oldActionNode);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Adds a step element with all nine attributes taken from addStep, including its id, as
        /// the last child of the element whose id is parentId. As in AddGroup, exceptions are
        /// swallowed, and a null or unknown parentId leaves the document unchanged.
        /// </summary>
        public void AddStep(Step addStep, string parentId)
        {
            try
            {
                if (parentId != null)
                {
                    XmlNode parentNode = _templateDoc.SelectSingleNode("//*[@id=" + parentId + "]");
                    if (parentNode != null)
                    {
                        XmlNode newStepNode = _templateDoc.CreateElement("step");
                        if (newStepNode != null)
                        {
                            XmlAttribute newStepName = _templateDoc.CreateAttribute("name");
                            if (newStepName != null) { newStepName.Value = addStep.Name; }
                            else { throw new Exception("Error: Cannot update [name] attribute.Update operation will be aborted."); }
                            XmlAttribute newStepDescription = _templateDoc.CreateAttribute("description");
                            if (newStepDescription != null) { newStepDescription.Value = addStep.Description; }
                            else { throw new Exception("Error: Cannot update [description] attribute.Update operation will be aborted."); }
                            XmlAttribute newStepCategory = _templateDoc.CreateAttribute("category");
                            newStepCategory.Value = addStep.Category;
                            XmlAttribute newStepRunonOs = _templateDoc.CreateAttribute("runOnOs");
                            newStepRunonOs.Value = addStep.RunonOS;
                            XmlAttribute newStepUseCaseCategory = _templateDoc.CreateAttribute("useCaseCategory");
                            newStepUseCaseCategory.Value = addStep.UseCaseCategory;
                            XmlAttribute newStepUseCaseLevel = _templateDoc.CreateAttribute("useCaseLevel");
                            newStepUseCaseLevel.Value = addStep.UseCaseLevel;
                            XmlAttribute newStepOsReleaseId = _templateDoc.CreateAttribute("osReleaseId");
                            newStepOsReleaseId.Value = addStep.OsReleaseId;
                            XmlAttribute newStepOsEdition = _templateDoc.CreateAttribute("osEdition");
                            newStepOsEdition.Value = addStep.OsEdition;
                            XmlAttribute newStepId = _templateDoc.CreateAttribute("id");
                            newStepId.Value = addStep.Id;

                            newStepNode.Attributes.Append(newStepName);
                            newStepNode.Attributes.Append(newStepDescription);
                            newStepNode.Attributes.Append(newStepCategory);
                            newStepNode.Attributes.Append(newStepRunonOs);
                            newStepNode.Attributes.Append(newStepUseCaseCategory);
                            newStepNode.Attributes.Append(newStepUseCaseLevel);
                            newStepNode.Attributes.Append(newStepOsReleaseId);
                            newStepNode.Attributes.Append(newStepOsEdition);
                            newStepNode.Attributes.Append(newStepId);


                            XmlNode newActionNode = BuildXMLActionNodeFromStepModel(addStep.ActionParam);
                            // BuildXMLActionNodeFromStepModel always returns an element, so the
                            // step gets an action child even when addStep.ActionParam is null.
                            if (newActionNode != null)
                            {
                                newStepNode.AppendChild(newActionNode);
                                // The step is attached to the document only after its attributes
                                // and action are complete.
                                parentNode.AppendChild(newStepNode);

                            }
                            else { throw new Exception("Error: Cannot create <action> node.Update operation will be aborted."); }
                        }
                        else
                        {
                            throw new Exception("Error: Failed to create <step> node.Update operation will be aborted.");
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Swaps the element with this id and its next sibling, so it works for groups as well as
        /// steps. At the end of its parent nothing changes, and an unknown id throws.
        /// </summary>
        public void MoveStepToDown(string Id)
        {
            try
            {
                XmlNode changeNode = _templateDoc.SelectSingleNode("//*[@id=" + Id + "]");
                if (changeNode != null)
                {
                    XmlNode nextNode = changeNode.NextSibling;
                    if (nextNode != null)
                    {

                        // Detach first, then insert after the sibling, which keeps its own place;
                        // example: children a, b, c with b moved down become a, c, b.
                        changeNode.ParentNode.RemoveChild(changeNode);
                        nextNode.ParentNode.InsertAfter(changeNode, nextNode);
                    }
                }
                else
                {
                    throw new Exception("Error: Failed to create <step> node.Update operation will be aborted. ");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Mirror of MoveStepToDown: swaps with the previous sibling and does nothing when the
        /// element is already first.
        /// </summary>
        public void MoveStepToUp(string Id)
        {
            try
            {
                XmlNode changeNode = _templateDoc.SelectSingleNode("//*[@id=" + Id + "]");
                if (changeNode != null)
                {
                    XmlNode prevNode = changeNode.PreviousSibling;
                    if (prevNode != null)
                    {
                        changeNode.ParentNode.RemoveChild(changeNode);
                        prevNode.ParentNode.InsertBefore(changeNode, prevNode);
                    }
                }
                else
                {
                    throw new Exception("Error: Failed to create <step> node.Update operation will be aborted. ");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Removes the element with this id together with all its children. The id must exist,
        /// since the lookup result is used without a null check.
        /// </summary>
        public void RemoveNodeFromXML(string Id)
        {
            XmlNode deletedNode = _templateDoc.SelectSingleNode("//*[@id=" + Id + "]");
            if (deletedNode.ParentNode != null)
            {
                deletedNode.ParentNode.RemoveChild(deletedNode);
            }
        }
    }
}
