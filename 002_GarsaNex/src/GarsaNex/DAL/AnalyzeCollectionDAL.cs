/*
 * Turns an optimization template XML document into view-model data. GetOptimizationCollection
 * deserializes the template's root group into a GroupItem tree. getAnalyzeCollection walks every
 * action element, reads attributes from its step and group ancestors plus any collected results,
 * and builds one AnalyzeCollectionModel per action, deciding whether it should be optimized and
 * checked. As a side effect, getAnalyzeCollection replaces the static CAction.AnalysisGraphData
 * dictionary with fresh per-category pass/fail counts, so code reading those counts depends on it
 * having run first. GetTemplateInfoXMLDAL looks up one group or step by name and copies its
 * descriptive attributes into a TemplateNodeInformationModel.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using GarsaNex.Common;
using GarsaNex.Model;

namespace GarsaNex.DAL
{
    public class AnalyzeCollectionDAL
    {

        /// <summary>
        /// Scratch values for getAnalyzeCollection; because they are instance fields they are
        /// overwritten for each action and still hold the last processed action's values after the
        /// call returns.
        /// </summary>
        string strGroupName = string.Empty;
        string strStepName = string.Empty;
        string strStepDescription = string.Empty;
        string strStepCategory = string.Empty;
        string strErrorString = string.Empty;
        /// <summary>
        /// Starts true and is re-read for each step, so a step without a defaultSelected attribute
        /// counts as selected.
        /// </summary>
        bool defaultSelected = true;
        string strUseCaseCategory = string.Empty;
        string strUseCaseLevel = string.Empty;

        string strOsReleaseId = string.Empty;
        string strOsEdition = string.Empty;
        AnalyzeCollectionModel collectionModel = new AnalyzeCollectionModel();

        /// <summary>
        /// Returns the root group of the template as a collection of group items.
        /// </summary>
        /// <param name="templateXMLDoc"> Template xml Document.</param>
        /// <returns> Collection holding the deserialized root group.</returns>
        public ObservableCollection<Model.AnalyzeModel.GroupItem> GetOptimizationCollection(XmlDocument templateXMLDoc)
        {
            // The template must have a group directly under the sequence root; if it is absent
            // rootNode is null and reading OuterXml throws NullReferenceException.
            XmlNode rootNode = templateXMLDoc.SelectSingleNode("/sequence/group");
            ObservableCollection<Model.AnalyzeModel.GroupItem> optimizationCollection = new ObservableCollection<Model.AnalyzeModel.GroupItem>();
            // The whole root group, with every nested element, is deserialized in one pass, then
            // passed to ExcludeStepByStepType and then InitGroupSelection before being wrapped in
            // a one-item collection.
            Model.AnalyzeModel.GroupItem group = DeserializeToObject<Model.AnalyzeModel.GroupItem>(rootNode.OuterXml);
            Model.AnalyzeModel.GroupItem.ExcludeStepByStepType(group);
            Model.AnalyzeModel.GroupItem.InitGroupSelection(group);
            optimizationCollection.Add(@group);
            return optimizationCollection;
        }

        /// <summary>
        /// convert xml string to the object.
        /// </summary>
        /// <param name="xml">xml string.</param>
        /// <typeparam name="T">type of the resulting object.</typeparam>
        public T DeserializeToObject<T>(string xml) where T : class
        {
            // A new XmlSerializer is built on every call; if the string's root element does not
            // match what T maps to, or the XML is malformed, Deserialize throws
            // InvalidOperationException.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader tr = new StringReader(xml))
            {
                return (T)ser.Deserialize(tr);
            }
        }

        /// <summary>
        /// Get all the Steps as Analyze Collection Model
        /// </summary>
        /// <param name="templateXMLDoc"></param>
        public ObservableCollection<AnalyzeCollectionModel> getAnalyzeCollection(XmlDocument templateXMLDoc)
        {
            // AnalyzeCollectionModel object to store the setting collection
            ObservableCollection<AnalyzeCollectionModel> collection = new ObservableCollection<AnalyzeCollectionModel>();

            // Get all xmlnodes having name 'action' to avoid redundant steps
            XmlNodeList nodes = templateXMLDoc.SelectNodes("//action");
            // Holds the group name of the previous action, so groupIndex advances only when the
            // group name changes between consecutive actions.
            string preGroupName = string.Empty;
            // The static graph data is replaced on every call, so counts from an earlier call are
            // discarded; the Total key has a capital T and cannot collide with category keys,
            // which are lowercased below.
            OSOT.Common.CAction.AnalysisGraphData = new System.Collections.Generic.Dictionary<string, OSOT.Common.CAction.Pair<int, int>>();
            OSOT.Common.CAction.AnalysisGraphData.Add("Total", new OSOT.Common.CAction.Pair<int, int>(0, 0));
            // Because a change is measured only against the previous action, groups met in the
            // order A, A, B, A get indices 1, 1, 2, 3; the counter also advances for the HKCU load
            // and unload steps that are never added.
            int groupIndex = 0;
            foreach (XmlNode node in nodes)
            {
                // A fresh model for each action; this local hides the collectionModel field of the
                // same name.
                AnalyzeCollectionModel collectionModel = new AnalyzeCollectionModel();
                // Get the parent step node and the grandparent group node of the action
                XmlNode parentNode = node.ParentNode;
                XmlNode grandParentNode = parentNode.ParentNode;

                bool isMessageOnly = false;
                var attMessageOnly = node.Attributes["messageOnly"];
                if(attMessageOnly !=null)
                {
                    // Convert.ToBoolean accepts only true or false text, ignoring case and
                    // surrounding white space; any other value throws FormatException.
                    isMessageOnly = System.Convert.ToBoolean(attMessageOnly.Value);
                }

                // Only actions with both a step parent and a group grandparent are processed; any
                // other action adds nothing.
                if (parentNode != null && grandParentNode != null)
                {
                    strGroupName = grandParentNode.Attributes["name"] != null ? grandParentNode.Attributes["name"].Value : "";
                    if (!strGroupName.Equals(preGroupName))
                    {
                    groupIndex++;
                    } 
                    preGroupName = strGroupName;                
                    // Get Step Name 
                    strStepName = parentNode.Attributes["name"] != null ? parentNode.Attributes["name"].Value : ""; // Eg: DetailInformation



                    // Get Description Value
                    if (!strStepName.Equals("Load HKCU for editing") && !strStepName.Equals("Unload HKCU for editing"))
                    {
                        // The two HKCU load and unload steps never reach this point, so they
                        // produce no entry in the result.
                        strStepDescription = parentNode.Attributes["description"] != null ? parentNode.Attributes["description"].Value : "";

                        // Get the Setting Category - Useful for grouping in Pivot
                        strStepCategory = parentNode.Attributes["category"] != null ? parentNode.Attributes["category"].Value.ToLower() : ""; // Eg: General
                        // The error text always starts with the lowercased category; any collected
                        // errorString is appended below it on a new line.
                        strErrorString = "Setting Type : " + strStepCategory;
                        // Add DefaultSelected Attribute to AnalyzeCollectionModel
                        defaultSelected = parentNode.Attributes["defaultSelected"] != null ? bool.Parse(parentNode.Attributes["defaultSelected"].Value) : true;
                        // bool.Parse on the line above throws on anything but true or false, and
                        // nothing here catches it, so a malformed defaultSelected attribute ends
                        // the whole call.
                        strUseCaseCategory = parentNode.Attributes["useCaseCategory"] != null ? parentNode.Attributes["useCaseCategory"].Value : "";
                        strUseCaseLevel = parentNode.Attributes["useCaseLevel"] != null ? parentNode.Attributes["useCaseLevel"].Value : "";
                        strOsReleaseId = parentNode.Attributes["osReleaseId"] != null ? parentNode.Attributes["osReleaseId"].Value : "";
                        // Unlike the other step attributes, osEdition is read from the group
                        // element.
                        strOsEdition = parentNode.ParentNode.Attributes["osEdition"] != null ? parentNode.ParentNode.Attributes["osEdition"].Value : "";
                        // Returns <collection> tag for current situation
                        XmlNode collectionNode = node.SelectSingleNode("./collection");
                        // A collection element carries collected results; expectedValue,
                        // actualValue and meetCondition must all be present, since each InnerText
                        // is read without a null check.
                        if (collectionNode != null)
                        {
                            // Get the option recommended state
                            collectionModel.RecommendedState = collectionNode.SelectSingleNode(".//expectedValue").InnerText;
                            // Get the current value
                            collectionModel.CurrentState = collectionNode.SelectSingleNode(".//actualValue").InnerText;
                            collectionModel.MeetCondition = collectionNode.SelectSingleNode(".//meetCondition").InnerText;
                            // The error element is optional; when it is present, its errorCode
                            // text must parse as an integer or Convert.ToInt32 throws.
                            XmlNode temp = collectionNode.SelectSingleNode(".//error");
                            if (temp != null)
                            {
                                // Get the error code
                                collectionModel.Errorcode = Convert.ToInt32(temp.SelectSingleNode(".//errorCode").InnerText);
                                XmlNode errorStringNode = temp.SelectSingleNode(".//errorString");
                                if (errorStringNode != null)
                                {
                                    strErrorString = strErrorString + "\n" + errorStringNode.InnerText;
                                }
                            }
                            // A collected action without a category is skipped entirely: it is
                            // neither counted in the graph data nor added to the returned
                            // collection.
                            if (strStepCategory == "") continue;
                            OSOT.Common.CAction.Pair<int, int> cntPair = null;
                            // The first action of each category creates its counter pair; First
                            // counts compliant actions and Second counts the rest.
                            if (!OSOT.Common.CAction.AnalysisGraphData.ContainsKey(strStepCategory))
                            {
                                cntPair = new OSOT.Common.CAction.Pair<int, int>();
                                cntPair.First = 0;
                                cntPair.Second = 0;
                                OSOT.Common.CAction.AnalysisGraphData.Add(strStepCategory, cntPair);
                            }
                            cntPair = OSOT.Common.CAction.AnalysisGraphData[strStepCategory];

                            // Compliant means the current state contains the recommended state,
                            // ignoring case, and the error code is not COLLECTION_FAIL. For
                            // example, recommended Disabled and current Service Disabled counts
                            // under First. An empty recommended state is contained in any string,
                            // so it passes unless collection failed.
                            if (collectionModel.CurrentState.ToLower().Contains(collectionModel.RecommendedState.ToLower()) && collectionModel.Errorcode != Convert.ToInt32(OSOT.CollectorMechanism.CollectionErrorCodes.COLLECTION_FAIL))
                            {
                                cntPair.First++;
                                OSOT.Common.CAction.AnalysisGraphData["Total"].First++;
                            }
                            else
                            {
                                cntPair.Second++;
                                OSOT.Common.CAction.AnalysisGraphData["Total"].Second++;
                            }
                        }
                        else
                        {
                            // Actions without collected results get N.A for both states, are
                            // marked not collected and are never counted in the graph data.
                            collectionModel.RecommendedState = "N.A";
                            collectionModel.CurrentState = "N.A";
                            collectionModel.IsCollected = false;
                        }
                        // Uncheck the Step if Default Selected attribute is false
                        if (!defaultSelected)
                        {
                            // This only ever clears the check; a true attribute leaves the check
                            // as the model already has it.
                            collectionModel.ValueChildIsChecked = false;
                        }

                        // Errorstring is set for every added action, so an uncollected action
                        // shows only the Setting Type line.
                        collectionModel.Errorstring = strErrorString;
                        collectionModel.Entity = strGroupName;
                        // EntityIndex numbers runs of consecutive actions from the same group,
                        // starting at 1.
                        collectionModel.EntityIndex = groupIndex;
                        // Assign Step Name
                        collectionModel.Step = strStepName;
                        // Assign Step Description
                        collectionModel.Description = strStepDescription;
                        // Assign Setting Category
                        collectionModel.Category = strStepCategory;
                        collectionModel.useCaseCategory = strUseCaseCategory;
                        collectionModel.UseCaseLevel = strUseCaseLevel;
                        collectionModel.OsReleaseId = strOsReleaseId;
                        collectionModel.OsEdition = strOsEdition;
                        // SELECT single node to get the type of action taken place like ACL,service or App Patch
                        XmlNode actionType = node.SelectSingleNode(".//type");
                        // The type element is required, as actionType is used without a null
                        // check; custom checks and message-only actions are listed but never
                        // offered for optimization or checked.
                        if (actionType.InnerText.Equals("Custom Check")|| isMessageOnly)
                        {                         
                            collectionModel.IsShouldOptimize = false;
                            collectionModel.ValueChildIsChecked = false;
                            switch (actionType.InnerText)
                            {
                                // A Custom Check reads its pass value from the collection element,
                                // so such an action must have been collected; a passing check has
                                // its category replaced with default.
                                case "Custom Check": XmlNode pass = collectionNode.SelectSingleNode(".//pass"); bool isCompliant = Convert.ToBoolean(pass.InnerText);
                                    // To avoid green ticks
                                    if (isCompliant)
                                        collectionModel.Category = "default";
                                    break;
                                default: break;
                            }
                        }
                        else
                        {
                            XmlNode commandTag = node.SelectSingleNode(".//command");
                            // A registry value deletion whose current state is N.A and whose
                            // recommended state is empty is taken as already done: Status is set
                            // and it is not offered for optimization.
                            if(commandTag != null && actionType.InnerText.Equals("Registry") && 
                                commandTag.InnerText.Equals("DELETEVALUE") && 
                                collectionModel.CurrentState.Equals("N.A") && string.IsNullOrEmpty(collectionModel.RecommendedState))
                                {
                                collectionModel.Status = true;
                                collectionModel.IsShouldOptimize = false;
                                collectionModel.ValueChildIsChecked = false;
                            }
                            else if (!collectionModel.MeetCondition.Equals(string.Empty))
                            {
                                // A non-empty meetCondition takes priority over the value
                                // comparison below and leaves the action unchecked, not
                                // optimizable and not collected.
                                collectionModel.IsShouldOptimize = false;
                                collectionModel.ValueChildIsChecked = false;
                                collectionModel.IsCollected = false;
                            }
                            else if (collectionModel._expectedValue.ToLower().Equals(collectionModel._actualValue.ToLower()) ||
                                    (!string.IsNullOrEmpty(collectionModel._expectedValue) && collectionModel._actualValue.ToLower().Contains(collectionModel._expectedValue.ToLower())))
                            {                                
                                // Reached when expected and actual values match exactly ignoring
                                // case, or the actual value contains a non-empty expected value. A
                                // match on N.A or a collection failure still needs optimizing and
                                // is flagged as not collected; any other match is compliant and
                                // left unchecked.
                                if (collectionModel._expectedValue.Equals("N.A"))
                                {
                                    collectionModel.IsShouldOptimize = true;
                                    collectionModel.IsCollected = false;
                                }
                                else if (Convert.ToInt32(OSOT.CollectorMechanism.CollectionErrorCodes.COLLECTION_FAIL) == collectionModel.Errorcode)
                                {
                                    collectionModel.IsShouldOptimize = true;
                                    collectionModel.IsCollected = false;
                                }
                                else
                                {
                                    collectionModel.IsShouldOptimize = false;
                                    collectionModel.ValueChildIsChecked = false;
                                }
                            }
                            else
                                collectionModel.IsShouldOptimize = true;

                        }

                        // Every action that reaches this point is added, in the document order of
                        // the action elements.
                        collection.Add(collectionModel);
                    }
                }
            }

            return collection;
        }

    }
    /// <summary>
    /// Reads the descriptive attributes of one template group, or of one step inside a named group.
    /// </summary>
    public class GetTemplateInfoXMLDAL
    {
        /// <summary>
        /// Get the Template Node Information from XML.
        /// </summary>
        /// <param name="childName"></param>
        /// <param name="parentName"></param>
        /// <param name="xmlDoc"></param>
        public TemplateNodeInformationModel getTemplateNodeInformation(string childName, string parentName, XmlDocument xmlDoc)
        {
            try
            {
                // Model to store the template node information
                TemplateNodeInformationModel templateNodeModel = new TemplateNodeInformationModel();
                // Check whether the given string is in Group Name or Step Name
                if (childName != string.Empty)
                {
                    // The ParseXPath output is placed directly after @name=, so it has to form a
                    // complete XPath literal including quotes; if several elements match, the
                    // first in document order is used.
                    string parsedParentName = CommonHelper.ParseXPath(parentName);
                    string parsedChildName = CommonHelper.ParseXPath(childName);
                    XmlNode currentNode = xmlDoc.SelectSingleNode("//group[@name=" + parsedParentName + "]/step[@name=" + parsedChildName + "]");
                    // If no step matches, currentNode is null, and the resulting exception is
                    // caught below, so the method returns null.
                    XmlNode parentNode = currentNode.ParentNode;
                    // Assign Group Name to TemplateNodeModel
                    if (parentNode.Attributes["name"] != null)
                        templateNodeModel.GroupName = parentNode.Attributes["name"].Value;
                    // Assign Step Name to TemplateNodeModel
                    if (currentNode.Attributes["name"] != null)
                        templateNodeModel.StepName = currentNode.Attributes["name"].Value;
                    // Assign Description value to TemplateNodeModel
                    if (currentNode.Attributes["description"] != null)
                        templateNodeModel.Description = currentNode.Attributes["description"].Value;
                    // Assign Category to TemplateNodeModel
                    if (currentNode.Attributes["category"] != null)
                        templateNodeModel.Category = currentNode.Attributes["category"].Value;
                    // Assign Group Description to TemplateNodeModel
                    if (parentNode.Attributes["description"] != null)
                        templateNodeModel.GroupDescription = parentNode.Attributes["description"].Value;
                }
                else
                {
                    // With an empty childName only the group is looked up, and only its name and
                    // description are filled in.
                    string parsedParentName = CommonHelper.ParseXPath(parentName);
                    XmlNode currentNode = xmlDoc.SelectSingleNode("//group[@name=" + parsedParentName + "]");
                    // Assign Group Name
                    if (currentNode.Attributes["name"] != null)
                        templateNodeModel.GroupName = currentNode.Attributes["name"].Value;
                    // Assign Group Description
                    if (currentNode.Attributes["description"] != null)
                        templateNodeModel.GroupDescription = currentNode.Attributes["description"].Value;
                }
                // Attributes missing from the XML leave the matching model properties at their
                // defaults.
                return templateNodeModel;
            }
            catch(System.Exception e)
            {
                // Any failure, including a name that matches no node, is logged at debug level and
                // reaches the caller as a null result instead of an exception.
                _Logger.Logger.Write(_Logger.LogLevel.Debug, e); 
                return null;
            }
        }
    }
}
