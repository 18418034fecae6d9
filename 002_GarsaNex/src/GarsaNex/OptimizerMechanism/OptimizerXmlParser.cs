/*
 * Reads an XML optimization template, walks its action elements by index and turns each into a
 * string dictionary of parameters for the caller to run, then writes results and resume state back
 * into the same in-memory document. Action lookups go through one list of every action element,
 * gathered when the parser is built, so the same index refers to the same element in GetAction,
 * SetActionResult, IsRebootRequired and the comparison and rollback checks. Global variables under
 * a globalVarList element hold the index of the last action that needed a reboot, so a run can
 * resume after it. Most errors are logged and turned into false, empty or zero results instead of
 * being thrown.
 */
#pragma warning disable 1591

namespace GarsaNex.OptimizerMechanism
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using _Logger;
    using GarsaNex.Common;

    internal class OptimizerXmlParser
    {
        /// <summary>
        /// The template being read and written; SetResult and AddGlobalVariable append to it, and
        /// XmlDoc, OptimizeTemplateDoc and Save expose that modified state.
        /// </summary>
        private XmlDocument xmlDoc;
        /// <summary>
        /// Every action element in the document, at any depth, in document order; an action's index
        /// is its position here. Stays null when construction fails, which makes
        /// GetTotalActionCount return 0.
        /// </summary>
        private XmlNodeList xmlActions;

        /// <summary>
        /// Leaves both fields null, so callers get no actions; most lookups then hit a null
        /// reference that their catch blocks turn into false or empty results, while Save has no
        /// catch and throws.
        /// </summary>
        public OptimizerXmlParser()
        {
            this.xmlDoc = null;
            this.xmlActions = null;
        }

        /// <summary>
        /// Loads the template from a file path. If loading fails, the error is only logged: xmlDoc
        /// holds a new empty document and xmlActions stays null, so the parser reports zero actions
        /// rather than throwing.
        /// </summary>
        public OptimizerXmlParser(string strXmlPath)
        {
            try
            {
                this.xmlDoc = new XmlDocument();
                this.xmlDoc.Load(strXmlPath);
                this.xmlActions = this.xmlDoc.SelectNodes("//action");                
            }
            catch 
            {
                Logger.Write(LogLevel.Error, "Failed to Initialize the parser. Invalid template file " + strXmlPath + ".");
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's document, so results written later appear in the
        /// caller's object too. A null document makes SelectNodes throw; the catch logs it and the
        /// parser reports zero actions.
        /// </summary>
        public OptimizerXmlParser(XmlDocument objXmlDocs)
        {
            try
            {
                this.xmlDoc = objXmlDocs;
                this.xmlActions = this.xmlDoc.SelectNodes("//action");
            }
            catch 
            {
                Logger.Write(LogLevel.Error, "Failed to Initialize the parser. Invalid template document.");
            }
        }

        /// <summary>
        /// Shorthand that uses an empty string as the default when no matching element exists.
        /// </summary>
        private string GetNodeInnerText(XmlNode xNode, string strName)
        {
            return GetNodeInnerText(xNode, string.Empty, strName) ?? string.Empty;
        }

        /// <summary>
        /// Finds the first descendant at any depth matching strName and returns its text; a
        /// relative path also works, since "collection/actualValue" becomes
        /// ".//collection/actualValue". A missing element gives strDefaultValue, but an element
        /// that exists and is empty gives an empty string, not the default. XPath errors, such as a
        /// name that is not a valid path, are logged and also give the default.
        /// </summary>
        private string GetNodeInnerText(XmlNode xNode, string strDefaultValue, string strName)
        {
            string strInnerText = strDefaultValue;
            try
            {
                string strPath = ".//" + strName;
                XmlNode xnActionChild = xNode.SelectSingleNode(strPath);
                if (xnActionChild != null)
                {
                    strInnerText = xnActionChild.InnerText;
                }
            }
            catch
            {
                Logger.Write(LogLevel.Debug, "Failed to get inner text of xml node " + strName);
            }
            return strInnerText;
        }

        /// <summary>
        /// Same descendant search as GetNodeInnerText but returns the node itself, or null when
        /// nothing matches or the path is invalid.
        /// </summary>
        private XmlNode GetChildNodeOfName(XmlNode xnParent, string strName)
        {
            XmlNode xnChild = null;
            try
            {
                string strPath = ".//" + strName;
                xnChild = xnParent.SelectSingleNode(strPath);
            }
            catch 
            {
                Logger.Write(LogLevel.Debug, "Failed to get xml node " + strName);
            }
            return xnChild;
        }

        /// <summary>
        /// Picks which element of action iIndx describes the work: for rollback, the first
        /// customRollback descendant if any; otherwise, or when none exists, the first
        /// customOptimization descendant; failing both, the action element itself. Returns false
        /// only when the index yields no action or an exception occurs, such as when xmlActions is
        /// null.
        /// </summary>
        private bool GetActionNode(int iIndx, bool bRollback, out XmlNode xnActionNode)
        {
            bool bResult = false;
            xnActionNode = null;
            try
            {
                XmlNode xnActionParent = xmlActions[iIndx];
                if (xnActionParent != null)
                {
                    // Try to get rollback node
                    if (bRollback)
                    {
                        xnActionNode = GetChildNodeOfName(xnActionParent, ActionType.customRollback.ToString());
                    }

                    // If rollback is not found or if it is an optimization node
                    if (xnActionNode == null)
                    {
                        // Try to get the custom optimization node.
                        xnActionNode = GetChildNodeOfName(xnActionParent, ActionType.customOptimization.ToString());

                        // If optimization node is not found or not exist.
                        if (xnActionNode == null)
                        {
                            // Take xml node of action parent.
                            xnActionNode = xnActionParent;
                        }
                    }
                    Logger.Write(LogLevel.Debug, string.Format("Got the {0} node for action of type {1} at Index {2}",
                                                                xnActionNode.Name, bRollback ? "Rollback" : "Optimization", iIndx));
                    bResult = true;
                }
            }
            catch(Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// A null child gives null here instead of throwing.
        /// </summary>
        private XmlNode GetParentNode(XmlNode xnChildNode)
        {
            XmlNode xnParentNode = null;
            if (xnChildNode != null)
            {
                xnParentNode = xnChildNode.ParentNode;
            }
            return xnParentNode;
        }

        /// <summary>
        /// Builds registry arguments. The command is upper-cased, so a template value "load"
        /// matches LOAD. LOAD adds only fileName; UNLOAD adds nothing more; any other command reads
        /// valueName, data and the template's "type" element, stored under the datatype key, from a
        /// params descendant, and leaves them out entirely when params is missing. With
        /// bResultRequired the collected actual value is added, and the error code read from
        /// collection/error/errorCode is stored under the collectionErrorCode key.
        /// </summary>
        private void GetRegistryParams(XmlNode xnAction, bool bResultRequired, out Dictionary<string, string> argList)
        {
            argList = new Dictionary<string, string>();
            string strCommand = GetNodeInnerText(xnAction, RegistryParams.command.ToString()).ToUpper();
            argList[RegistryParams.command.ToString()] = strCommand;
            argList[RegistryParams.keyName.ToString()] = GetNodeInnerText(xnAction, RegistryParams.keyName.ToString());

            // SkipForHku
            if (xnAction.Attributes["skipForHku"] != null)
            {
                bool bSkipForHku;
                bool.TryParse(xnAction.Attributes["skipForHku"].Value, out bSkipForHku);
                argList[RegistryParams.skipForHku.ToString()] = bSkipForHku.ToString().ToLower();
            }
            else
            {
                argList[RegistryParams.skipForHku.ToString()] = bool.FalseString.ToLower();
            }

            if (strCommand == RegistryCommands.LOAD.ToString())
            {
                argList[RegistryParams.fileName.ToString()] = GetNodeInnerText(xnAction, RegistryParams.fileName.ToString());
            }
            else if (strCommand != RegistryCommands.UNLOAD.ToString())
            {
                XmlNode xnParams = GetChildNodeOfName(xnAction, "params");
                if (xnParams != null)
                {
                    argList[RegistryParams.valueName.ToString()] = GetNodeInnerText(xnParams, RegistryParams.valueName.ToString());
                    argList[RegistryParams.datatype.ToString()] = GetNodeInnerText(xnParams, RegistryParams.type.ToString());
                    argList[RegistryParams.data.ToString()] = GetNodeInnerText(xnParams, RegistryParams.data.ToString());
                }
            }
            if (bResultRequired)
            {
                argList[Result.actualValue.ToString()] = GetNodeInnerText(xnAction, "collection/" + Result.actualValue.ToString());
                argList[Result.collectionErrorCode.ToString()] = GetNodeInnerText(xnAction, "collection/error/" + Result.errorCode.ToString());
            }
        }

        /// <summary>
        /// Service arguments are serviceName and startMode, each empty when absent, plus the
        /// collected result fields under the same keys as registry actions when bResultRequired is
        /// set.
        /// </summary>
        private void GetServiceParams(XmlNode xnAction, bool bResultRequired, out Dictionary<string, string> argList)
        {
            argList = new Dictionary<string, string>();
            argList[ServiceParams.serviceName.ToString()] = GetNodeInnerText(xnAction, ServiceParams.serviceName.ToString());
            argList[ServiceParams.startMode.ToString()] = GetNodeInnerText(xnAction, ServiceParams.startMode.ToString());

            if (bResultRequired)
            {
                argList[Result.actualValue.ToString()] = GetNodeInnerText(xnAction, "collection/" + Result.actualValue.ToString());
                argList[Result.collectionErrorCode.ToString()] = GetNodeInnerText(xnAction, "collection/error/" + Result.errorCode.ToString());
            }
        }

        /// <summary>
        /// timeOut defaults to "120" only when no timeOut element exists; an empty timeOut element
        /// yields "". Collected results are not added here, whatever bResultRequired says.
        /// </summary>
        private void GetShellExecuteParams(XmlNode xnAction, bool bResultRequired, out Dictionary<string, string> argList)
        {
            argList = new Dictionary<string, string>();
            argList[ShellExecuteParams.command.ToString()] = GetNodeInnerText(xnAction, ShellExecuteParams.command.ToString());
            argList[ShellExecuteParams.timeOut.ToString()] = GetNodeInnerText(xnAction, 120.ToString(), ShellExecuteParams.timeOut.ToString());
        }

        /// <summary>
        /// Reads the same command and timeOut keys, with the same "120" default, as
        /// GetShellExecuteParams.
        /// </summary>
        private void GetInternalParams(XmlNode xnAction, bool bResultRequired, out Dictionary<string, string> argList)
        {
            argList = new Dictionary<string, string>();
            argList[ShellExecuteParams.command.ToString()] = GetNodeInnerText(xnAction, ShellExecuteParams.command.ToString());
            argList[ShellExecuteParams.timeOut.ToString()] = GetNodeInnerText(xnAction, 120.ToString(), ShellExecuteParams.timeOut.ToString());
        }

        /// <summary>
        /// elevated falls back to "false" when the element is missing or empty, while taskName and
        /// status stay empty when missing.
        /// </summary>
        private void GetSchTasksParams(XmlNode xnAction, bool bResultRequired, out Dictionary<string, string> argList)
        {
            argList = new Dictionary<string, string>();
            argList[SchTasksParams.taskName.ToString()] = GetNodeInnerText(xnAction, SchTasksParams.taskName.ToString());
            string strElevated = GetNodeInnerText(xnAction, SchTasksParams.elevated.ToString());
            if (!string.IsNullOrEmpty(strElevated))
            {
                argList[SchTasksParams.elevated.ToString()] = strElevated;
            }
            else
            {
                argList[SchTasksParams.elevated.ToString()] = "false";
            }
            argList[SchTasksParams.status.ToString()] = GetNodeInnerText(xnAction, SchTasksParams.status.ToString());

            if (bResultRequired)
            {
                argList[Result.actualValue.ToString()] = GetNodeInnerText(xnAction, "collection/" + Result.actualValue.ToString());
                argList[Result.collectionErrorCode.ToString()] = GetNodeInnerText(xnAction, "collection/error/" + Result.errorCode.ToString());
            }
        }

        /// <summary>
        /// Builds an element named strRootNodeName holding result, errorCode and errorString
        /// children, filled from the dictionary entries with those names, and appends it as the
        /// last child of xnAction. All three keys must be present: a missing key throws
        /// KeyNotFoundException before anything is attached, so the action is left untouched and
        /// false is returned. A null value becomes empty text.
        /// </summary>
        private bool SetResult(XmlNode xnAction, string strRootNodeName, Dictionary<string, string> dctResultList)
        {
            bool bResult = true;
            try
            {
                XmlNode xnResultNode = this.xmlDoc.CreateElement(strRootNodeName);
                XmlNode xnResultChild = this.xmlDoc.CreateElement(Result.result.ToString());
                xnResultChild.InnerText = string.IsNullOrEmpty(dctResultList[Result.result.ToString()]) ? string.Empty : dctResultList[Result.result.ToString()];

                XmlNode xnResultCodeChild = this.xmlDoc.CreateElement(Result.errorCode.ToString());
                xnResultCodeChild.InnerText = string.IsNullOrEmpty(dctResultList[Result.errorCode.ToString()]) ? string.Empty : dctResultList[Result.errorCode.ToString()];

                XmlNode xnResultString = this.xmlDoc.CreateElement(Result.errorString.ToString());
                xnResultString.InnerText = string.IsNullOrEmpty(dctResultList[Result.errorString.ToString()]) ? string.Empty : dctResultList[Result.errorString.ToString()];

                // The children are attached to the new element before it joins the document, so
                // the action only ever gains a complete result node.
                xnResultNode.AppendChild(xnResultChild);
                xnResultNode.AppendChild(xnResultCodeChild);
                xnResultNode.AppendChild(xnResultString);
                xnAction.AppendChild(xnResultNode);
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Reads isRebootRequired from the action's parent element, so every action in the same
        /// step shares the value. A missing or empty attribute gives false; a value bool.TryParse
        /// rejects, such as "1", is logged and also gives false, since TryParse sets the out value
        /// to false on failure.
        /// </summary>
        public bool IsRebootRequired(int iIndx)
        {
            bool bRebootRequired = false;
            try
            {
                XmlAttribute xAttrRReq = this.xmlActions[iIndx].ParentNode.Attributes[AttributeName.isRebootRequired.ToString()];
                if (xAttrRReq != null && !string.IsNullOrEmpty(xAttrRReq.Value))
                {
                    if (!bool.TryParse(xAttrRReq.Value, out bRebootRequired))
                    {
                        Logger.Write(LogLevel.Debug, "Attribute isRebootRequired = " + xAttrRReq.Value + " of step " + this.xmlActions[iIndx].ParentNode.Name + " is invalid.");
                    }
                }                
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bRebootRequired;
        }

        /// <summary>
        /// Appends a new element named strVariableName under the first globalVarList element and
        /// returns true; if no such element exists nothing is added and false is returned. An
        /// existing variable of the same name is not replaced, and lookups by name return the first
        /// match in document order.
        /// </summary>
        private bool AddGlobalVariable(string strVariableName, string strVariableValue)
        {
            bool bResult = false;
            try
            {
                string strPath = ".//" + GlobalVarList.globalVarList.ToString();
                XmlNode xnGlobalVariable = this.xmlDoc.SelectSingleNode(strPath);
                if (xnGlobalVariable != null)
                {
                    XmlNode xnParam = this.xmlDoc.CreateElement(strVariableName);
                    xnParam.InnerText = strVariableValue;
                    xnGlobalVariable.AppendChild(xnParam);
                    bResult = true;
                    Logger.Write("Add Global variable " + strVariableName + " = " + strVariableValue);
                }
                Save(@"V:\GarsaNex\Rollback\" + "Test.xml");
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// Returns the first variable of that name through strVariableValue and detaches it.
        /// Returns false, with an empty value, when globalVarList or the variable is missing. Only
        /// the first match is removed, so another variable of the same name, if one was added,
        /// becomes visible to the next lookup.
        /// </summary>
        private bool RemoveGlobalVariable(string strVariableName, out string strVariableValue)
        {
            bool bResult = false;
            strVariableValue = "";
            try
            {
                string strPath = ".//" + GlobalVarList.globalVarList.ToString();
                XmlNode xnGlobalVariableParent = this.xmlDoc.SelectSingleNode(strPath);
                if (xnGlobalVariableParent != null)
                {
                    XmlNode xnGlobalVariableChild = GetChildNodeOfName(xnGlobalVariableParent, strVariableName);
                    if (xnGlobalVariableChild != null)
                    {
                        strVariableValue = xnGlobalVariableChild.InnerText;
                        xnGlobalVariableChild = xnGlobalVariableParent.RemoveChild(xnGlobalVariableChild);
                        bResult = (xnGlobalVariableChild != null);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// Same search as RemoveGlobalVariable without detaching anything; a miss gives false and
        /// an empty value.
        /// </summary>
        private bool GetGlobalVariable(string strVariableName, out string strVariableValue)
        {
            bool bResult = false;
            strVariableValue = "";
            try
            {
                string strPath = ".//" + GlobalVarList.globalVarList.ToString();
                XmlNode xnGlobalVariableParent = this.xmlDoc.SelectSingleNode(strPath);
                if (xnGlobalVariableParent != null)
                {
                    XmlNode xnGlobalVariableChild = GetChildNodeOfName(xnGlobalVariableParent, strVariableName);
                    if (xnGlobalVariableChild != null)
                    {
                        strVariableValue = xnGlobalVariableChild.InnerText;
                        bResult = true;
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// Returns the live document, including any results and variables written so far; XmlDoc
        /// gives the same object.
        /// </summary>
        public XmlDocument OptimizeTemplateDoc()
        {
            return this.xmlDoc;
        }

        /// <summary>
        /// Writes the document as it stands; there is no catch here, so a bad path or a null
        /// document throws to the caller.
        /// </summary>
        public void Save(string strXmlPath)
        {
            this.xmlDoc.Save(strXmlPath);
            Logger.Write(LogLevel.Debug, "resultant Xml file saved at: " + strXmlPath);
        }

        public XmlDocument XmlDoc
        {
            get
            {
                return this.xmlDoc;
            }
        }

        /// <summary>
        /// Zero when construction failed or the template has no action elements, which lets callers
        /// loop from 0 to this count without a null check.
        /// </summary>
        public int GetTotalActionCount()
        {
            if (this.xmlActions != null)
            {
                return this.xmlActions.Count;
            }
            return 0;
        }

        /// <summary>
        /// Main entry for running one action. Chooses the element through GetActionNode, reads its
        /// "type" text and parses it case-sensitively into ActionType; an unknown name throws and
        /// is caught, giving false. Names that parse but have no case below, such as optimization,
        /// are logged as errors with a 1-based action number and give false. On success argList
        /// also carries customAction, the chosen element's name, and isRebootRequired.
        /// </summary>
        public bool GetAction(int iIndx, out ActionType actType, bool bRollback, out Dictionary<string, string> argList, out XmlNode actionNode)
        {
            bool bResult = true;
            actionNode = null;
            argList = null;
            actType = ActionType.optimization;
            try
            {
                if (!GetActionNode(iIndx, bRollback, out actionNode))
                {
                    Logger.Write(LogLevel.Debug, "Failed to get Action node at Index " + iIndx);
                    return false;
                }
                // The type search covers all descendants, so the first "type" element in document
                // order is used; the action's own type must come before a registry params/type
                // element nested in the same node.
                string strType = GetNodeInnerText(actionNode, "type");
                if ("" != strType)
                {
                    actType = (ActionType)Enum.Parse(typeof(ActionType), strType);
                }
                else
                {
                    Logger.Write(LogLevel.Debug, "Failed to get type of Action node at Index " + iIndx);
                    return false;
                }

                // Collected values are read only when rolling back through a node that is not a
                // customRollback element, that is the customOptimization element or the action
                // itself. For example, bRollback true with no customRollback child gives true;
                // forward runs and dedicated rollback nodes give false.
                bool bResultRequired = bRollback && (ActionType.customRollback.ToString() != actionNode.Name);
                switch (actType)
                {
                    case ActionType.VMwareInternalClass:
                        GetInternalParams(actionNode, bResultRequired, out argList);
                        break;                   
                    case ActionType.Registry:
                        GetRegistryParams(actionNode, bResultRequired, out argList);
                        break;
                    case ActionType.Service:
                        GetServiceParams(actionNode, bResultRequired, out argList);
                        break;
                    case ActionType.ShellExecute:
                        GetShellExecuteParams(actionNode, bResultRequired, out argList);
                        break;
                    case ActionType.SchTasks:
                        GetSchTasksParams(actionNode, bResultRequired, out argList);
                        break;
                    default:
                        Logger.Write(LogLevel.Error, "Invalid action type " + strType + " for Action number " + (iIndx + 1));
                        return false;
                }
                if (argList != null)
                {
                    argList[ActionType.customAction.ToString()] = actionNode.Name;
                    // bool.ToString gives "True" or "False", unlike the lower-case skipForHku and
                    // elevated values.
                    argList[AttributeName.isRebootRequired.ToString()] = IsRebootRequired(iIndx).ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
                bResult = false;
            }            
            return bResult;
        }

        /// <summary>
        /// Appends a result element under action iIndx itself, not under the element GetAction
        /// chose. An out-of-range index or a null xmlActions makes it return false.
        /// </summary>
        public bool SetActionResult(int iIndx, string strRootNodeName, Dictionary<string, string> dctResultList)
        {
            bool bResult = false;
            try
            {
                bResult = SetResult(this.xmlActions[iIndx], strRootNodeName, dctResultList);
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// Reads lastRebootId and returns the index after it, so a run resumes with the action
        /// following the one that needed the reboot: a stored "4" gives 5. A value that is not an
        /// integer gives 0, and a missing variable gives 0 without logging. The variable is removed
        /// once read, so a second call returns 0 unless SetLastRebootIdIfRequired has stored a new
        /// one.
        /// </summary>
        public int GetNewActionIndexAndRemoveLast()
        {
            int iIndx = 0;
            string strGlobalVariableValue = "0";
            if (GetGlobalVariable(GlobalVarList.lastRebootId.ToString(), out strGlobalVariableValue))
            {
                if (!int.TryParse(strGlobalVariableValue, out iIndx))
                {
                    iIndx = 0;
                }
                else
                {
                    iIndx = iIndx + 1;
                }
                Logger.Write("Optimization will start from Action of Index " + iIndx + ".");
                string strLastReboot;
                if (RemoveGlobalVariable(GlobalVarList.lastRebootId.ToString(), out strLastReboot))
                    {
                        Logger.Write("Last reboot ID " + strLastReboot + " is removed successfully from " + GlobalVarList.globalVarList.ToString() + ".");
                }
            }
            return iIndx;
        }

        /// <summary>
        /// Records iIndx as lastRebootId only when its step is marked isRebootRequired; returns
        /// false both when no reboot is needed and when globalVarList is missing.
        /// </summary>
        public bool SetLastRebootIdIfRequired(int iIndx)
        {
            bool bResult = false;
            if (this.IsRebootRequired(iIndx))
            {
                bResult = AddGlobalVariable(GlobalVarList.lastRebootId.ToString(), iIndx.ToString());
            }
            return bResult;
        }

        /// <summary>
        /// True only for Registry, Service and SchTasks actions whose collected actualValue equals
        /// expectedValue ignoring case and whose collected error code is "0" or empty. Registry
        /// LOAD and UNLOAD commands, ShellExecute and every other type give false, as does a
        /// missing or unparsable type element. For example, actual "auto", expected "AUTO" and an
        /// empty error code give true.
        /// </summary>
        public bool CompareActualExpected(int iActIndx)
        {
            bool bResult = false;
            try
            {
                XmlNode xnAction = this.xmlActions[iActIndx];
                XmlNode xnActionType = xnAction.SelectSingleNode(".//type");
                ActionType actType = (ActionType)Enum.Parse(typeof(ActionType), xnActionType.InnerText);
                string strActualValue, strExpectedValue;
                switch (actType)
                {
                    case ActionType.Registry:
                    case ActionType.Service:
                    case ActionType.SchTasks:
                        if (actType == ActionType.Registry)
                        {
                            string strCommand = GetNodeInnerText(xnAction, RegistryParams.command.ToString()).ToUpper();
                            if (strCommand == RegistryCommands.LOAD.ToString() || strCommand == RegistryCommands.UNLOAD.ToString())
                            {
                                return false;
                            }
                        }
                        strActualValue = GetNodeInnerText(xnAction, "collection/" + Result.actualValue.ToString()).ToUpper();
                        strExpectedValue = GetNodeInnerText(xnAction, "collection/" + Result.expectedValue.ToString()).ToUpper();
                        if (strActualValue.Equals(strExpectedValue))
                        {
                            string strErrorCode = GetNodeInnerText(xnAction, "collection/error/" + Result.errorCode.ToString());
                            // Only the exact text "0" or an empty string passes; "00" or " 0"
                            // counts as an error.
                            if ("0".Equals(strErrorCode) || "".Equals(strErrorCode))
                            {
                                bResult = true;
                            }
                        }
                        break;
                    case ActionType.ShellExecute:
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// Rollback is allowed only when the action has an optimization descendant whose result
        /// text, upper-cased, is not FAILED; an empty or missing result counts as valid, and an
        /// action with no optimization element gives false.
        /// </summary>
        public bool IsRollbackValid(int iActIndx)
        {
            bool bResult = false;
            try
            {
                XmlNode xnOptimize = GetChildNodeOfName(this.xmlActions[iActIndx], ActionType.optimization.ToString());

                if (xnOptimize != null)
                {
                    if (ResultValue.FAILED.ToString() != GetNodeInnerText(xnOptimize, Result.result.ToString()).ToUpper())
                    {
                        bResult = true;
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return bResult;
        }

        /// <summary>
        /// Returns the name attribute of the action's parent step; a missing attribute throws
        /// inside the try and yields "", as does a missing action.
        /// </summary>
        public string GetStepNameOfAction(int iIndx)
        {
            string strStepName = "";
            try
            {
                if (this.xmlActions[iIndx] != null && this.xmlActions[iIndx].ParentNode != null)
                {
                    strStepName = this.xmlActions[iIndx].ParentNode.Attributes[AttributeName.name.ToString()].Value;
                }
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Debug, e);
            }
            return strStepName;
        }

        /// <summary>
        /// Returns true only when globalVarList holds an autoLogin element whose alUserName and
        /// alPassword descendants both have non-empty text; when one is empty, false is returned
        /// but both out values still hold whatever was found. There is no try block here, so a null
        /// document throws.
        /// </summary>
        public bool IsDefaultLoginEntry(out string userName, out string password)
        {
            userName = string.Empty;
            password = string.Empty;
            string strXPath = ".//" + GlobalVarList.globalVarList.ToString();
            XmlNode globalVarsNode = this.xmlDoc.SelectSingleNode(strXPath);
            if(globalVarsNode == null)
            {
                return false;
            }

            XmlNode defaultLoginParams = globalVarsNode.SelectSingleNode(".//" + GlobalVarList.autoLogin.ToString());
            if(defaultLoginParams == null)
            {
                return false;
            }
            userName = GetNodeInnerText(defaultLoginParams, GlobalVarList.alUserName.ToString());
            password = GetNodeInnerText(defaultLoginParams, GlobalVarList.alPassword.ToString());
            if(userName == string.Empty || password == string.Empty)
            {
                return false;
            }
            return true;
        }
    }
}
