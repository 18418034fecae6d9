/*
 * Edits a one-step XML document in place for a step editor. FillStepParams writes an action's
 * parameters into the action element, or into a customOptimization or customRollback element
 * beneath it. FillStepCondition writes or removes the step's conditions block, and RemoveStep
 * clears action content. GetOSFilterlist turns a comma-separated OS filter string into display
 * labels using Common.OS.DicOS. The "//" and ".//" XPath lookups take the first match in document
 * order, so every method assumes the document holds a single step with at most one action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GarsaNex.BAL
{
    public class StepXMLBAL
    {
        /// <summary>
        /// this method will set the value of actiontype and action params
        /// </summary>
        /// <param name="xmlDocAddStep">selected step</param>
        /// <param name="dicActionParamValue">the dictionary which contains the param like key and param value</param>
        /// <param name="actionType">action type</param>
        /// <returns>XmlDocument which contains set value</returns>
        public XmlDocument FillStepParams(XmlDocument xmlDocAddStep, Dictionary<string, string> dicActionParamValue, string actionType, string actionParamsType)
        {
            // Becomes true once the "params" key is reached, so every entry enumerated after it
            // goes into the <params> child instead of directly under the target node; the "params"
            // entry's own value is never written.
            bool storeOptionTypeParams = false;
            XmlNode actionNode = null;
            XmlNode nodesearch = xmlDocAddStep.SelectSingleNode("//action");

            // Creates an empty action under the first step when none exists; the document must
            // contain a step, or actionNode is null and AppendChild throws.
            if (nodesearch == null)
            {
                actionNode = xmlDocAddStep.SelectSingleNode("//step");
                XmlNode objNodeAction = xmlDocAddStep.CreateNode(XmlNodeType.Element, "action", null);
                actionNode.AppendChild(objNodeAction);
            }

            // Looked up again because the branch above may have just created the action.
            actionNode = xmlDocAddStep.SelectSingleNode("//action");
            XmlNode customNode = null;
            // Substring match, so any action type label containing this phrase is treated as a
            // custom optimization.
            if (actionType.Contains("Custom Optimization"))
            {
                XmlNode nodeCustomOp = xmlDocAddStep.SelectSingleNode("//customOptimization");
                if (nodeCustomOp != null)
                {
                    // Dropping the old element means new parameters replace earlier ones rather
                    // than merging with them.
                    nodeCustomOp.ParentNode.RemoveChild(nodeCustomOp);
                }

                XmlNode objNodeCustomOp = xmlDocAddStep.CreateNode(XmlNodeType.Element, "customOptimization", null);
                actionNode.AppendChild(objNodeCustomOp);
                // The previous element was removed above, so this lookup finds the one just
                // appended.
                customNode = xmlDocAddStep.SelectSingleNode("//customOptimization");
            }
            else if (actionType.Contains("Custom RollBack"))
            {
                XmlNode nodeCustomRB = xmlDocAddStep.SelectSingleNode("//customRollback");
                if (nodeCustomRB != null)
                {
                    nodeCustomRB.ParentNode.RemoveChild(nodeCustomRB);
                }

                XmlNode objNodeCustomRB = xmlDocAddStep.CreateNode(XmlNodeType.Element,
                                                                   "customRollback", null);
                actionNode.AppendChild(objNodeCustomRB);
                customNode = xmlDocAddStep.SelectSingleNode("//customRollback");
            }
            else
            {
                XmlNode actionNode1 = xmlDocAddStep.SelectSingleNode("//action");
                XmlNodeList xmlNodeList = actionNode1.ChildNodes;

                // Keeps customRollback and customOptimization children and removes every other
                // child, so plain parameters are rewritten from scratch.
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    XmlNode actionChildNode = xmlNodeList[i];
                    if (actionChildNode.Name == "customRollback" ||
                        actionChildNode.Name == "customOptimization")
                    {
                    }
                    else
                    {
                        actionChildNode.ParentNode.RemoveChild(actionChildNode);
                        // ChildNodes is live and shifts after a removal, so the scan restarts from
                        // index 0. For children [a, customRollback, b]: a is removed and the scan
                        // restarts, customRollback is kept, b is removed and the scan restarts
                        // again, leaving [customRollback].
                        i = -1;
                    }
                }
                // Non-custom parameters are written straight into the action element.
                customNode = actionNode;
            }

            // Created up front and always appended at the end, so a dictionary with no "params"
            // key still leaves an empty <params/> element.
            XmlNode paramsNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "params", null);

            foreach (KeyValuePair<string, string> param in dicActionParamValue)
            {
                if (!storeOptionTypeParams)
                {
                    if (param.Key.Equals("params"))
                    {
                        // Marks the switch into params mode; the key itself adds nothing to the
                        // XML.
                        storeOptionTypeParams = true;
                    }
                    else if (param.Key.Equals("Registrytype"))
                    {
                        // The Registrytype key is stored under the element name "type".
                        XmlNode objElement = xmlDocAddStep.CreateNode(XmlNodeType.Element, "type", null);
                        objElement.InnerText = param.Value;
                        customNode.AppendChild(objElement);
                    }
                    else if (param.Key.Equals("messageOnly"))
                    {
                        // messageOnly and skipForHku become attributes, overwriting an existing
                        // value instead of adding a duplicate attribute.
                        if (customNode.Attributes["messageOnly"] != null)
                        {
                            customNode.Attributes["messageOnly"].Value = param.Value;
                        }
                        else
                        {
                            XmlAttribute paramForMessage = xmlDocAddStep.CreateAttribute("messageOnly");
                            paramForMessage.Value = param.Value;
                            customNode.Attributes.Append(paramForMessage);
                        }
                    }
                    else if (param.Key.Equals("skipForHku"))
                    {
                        if (customNode.Attributes["skipForHku"] != null)
                        {
                            customNode.Attributes["skipForHku"].Value = param.Value;
                        }
                        else
                        {
                            XmlAttribute paramForMessage = xmlDocAddStep.CreateAttribute("skipForHku");
                            paramForMessage.Value = param.Value;
                            customNode.Attributes.Append(paramForMessage);
                        }
                    }
                    else
                    {
                        // Any other key becomes a child element with that key as its name, so the
                        // key must be a valid XML element name.
                        XmlNode objElement = xmlDocAddStep.CreateNode(XmlNodeType.Element, param.Key, null);
                        objElement.InnerText = param.Value;
                        customNode.AppendChild(objElement);
                    }
                }
                else
                {
                    // Entries after "params" become children of the params element, in enumeration
                    // order.
                    XmlNode objElement = xmlDocAddStep.CreateNode(XmlNodeType.Element, param.Key, null);
                    objElement.InnerText = param.Value;
                    paramsNode.AppendChild(objElement);
                }
            }
            // Appended after all direct children, so <params> is always the last child of the
            // target node.
            customNode.AppendChild(paramsNode);
            return xmlDocAddStep;
        }

        /// <summary>
        /// this method will set the value of conditionType and action params
        /// </summary>
        /// <param name="xmlDocAddStep">selected step</param>
        /// <param name="dicConditionParams">condition dictionary</param>
        /// <returns>XmlDocument which contains condition set value</returns>
        public XmlDocument FillStepCondition(XmlDocument xmlDocAddStep, Dictionary<string, string> dicConditionParams)
        {
            // A missing "type" key, or a value not listed below, returns the document unchanged.
            if (dicConditionParams.ContainsKey("type"))
            {
                switch (dicConditionParams["type"])
                {
                    // "Never" means the step has no condition, so the whole conditions block is
                    // removed.
                    case ("Never"):
                        RemoveConditonsNode(ref xmlDocAddStep);
                        break;
                    case ("Command"):
                        // The four supported condition types are stored the same way: every
                        // dictionary entry, including "type" itself, becomes a child element of
                        // the condition.
                        FillConditonNode(xmlDocAddStep, dicConditionParams);
                        break;
                    case ("Registry value"):
                        FillConditonNode(xmlDocAddStep, dicConditionParams);
                        break;
                    case ("System environment"):
                        FillConditonNode(xmlDocAddStep, dicConditionParams);
                        break;
                    case ("WMI query"):
                        FillConditonNode(xmlDocAddStep, dicConditionParams);
                        break;
                }
            }
            return xmlDocAddStep;
        }

        private void RemoveConditonsNode(ref XmlDocument xmlDocAddStep)
        {
            // RemoveChild throws ArgumentException unless the conditions element is a direct child
            // of the first step.
            XmlNode conditionsNode = xmlDocAddStep.SelectSingleNode(".//conditions");
            if (conditionsNode != null)
            {
                XmlNode stepNode = xmlDocAddStep.SelectSingleNode(".//step");
                stepNode.RemoveChild(conditionsNode);
            }
        }

        private void FillConditonNode(XmlDocument xmlDocAddStep, Dictionary<string, string> dicConditionParams)
        {
            // Ensures conditions/condition exist before filling them.
            XmlNode conditionNode = AddConditionNode(xmlDocAddStep);
            // Clears the old children and attributes, so the condition holds only this call's
            // entries.
            conditionNode.RemoveAll();
            foreach (KeyValuePair<string, string> param in dicConditionParams)
            {
                // Each key is written as an element named after it; an element already present
                // under that name has its text replaced.
                XmlNode elementNode = conditionNode.SelectSingleNode(@".//" + param.Key);
                if (elementNode == null)
                {
                    elementNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, param.Key, null);
                    elementNode.InnerText = param.Value;
                    conditionNode.AppendChild(elementNode);
                }
                else
                {
                    elementNode.InnerText = param.Value;
                }
            }
        }

        private XmlNode AddConditionNode(XmlDocument xmlDocAddStep)
        {
            // Creates conditions under the first step when missing.
            XmlNode conditionsNode = xmlDocAddStep.SelectSingleNode(".//conditions");
            if (conditionsNode == null)
            {
                XmlNode stepNode = xmlDocAddStep.SelectSingleNode(".//step");
                conditionsNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "conditions", null);
                stepNode.AppendChild(conditionsNode);
            }
            // Reuses the first existing condition, so a step keeps a single condition element.
            XmlNode conditionNode = conditionsNode.SelectSingleNode(@".//" + "condition");
            if (conditionNode == null)
            {
                conditionNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "condition", null);
                conditionsNode.AppendChild(conditionNode);
            }
            return conditionNode;
        }
        /// <summary>
        /// Mirrors the branch logic of FillStepParams but only removes content; the document must
        /// contain an action element, or the check below fails on null.
        /// </summary>
        public XmlDocument RemoveStep(XmlDocument xmlDocAddStep, string actionType)
        {
            XmlNode actionNode = null;
            actionNode = xmlDocAddStep.SelectSingleNode("//action");
            // Removes just the matching custom element, leaving plain parameters and the other
            // custom element.
            if (actionType.Contains("Custom Optimization"))
            {
                XmlNode nodeCustomOp = xmlDocAddStep.SelectSingleNode("//customOptimization");
                if (nodeCustomOp != null)
                {
                    nodeCustomOp.ParentNode.RemoveChild(nodeCustomOp);
                }
            }
            else if (actionType.Contains("Custom RollBack"))
            {
                XmlNode nodeCustomRB = xmlDocAddStep.SelectSingleNode("//customRollback");
                if (nodeCustomRB != null)
                {
                    nodeCustomRB.ParentNode.RemoveChild(nodeCustomRB);
                }
            }
            else
            {
                XmlNode actionNode1 = xmlDocAddStep.SelectSingleNode("//action");
                XmlNodeList xmlNodeList = actionNode1.ChildNodes;

                // Same restart-from-zero removal as in FillStepParams, removing everything except
                // the two custom elements.
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    XmlNode actionChildNode = xmlNodeList[i];
                    if (actionChildNode.Name == "customRollback" ||
                        actionChildNode.Name == "customOptimization")
                    {
                    }
                    else
                    {
                        actionChildNode.ParentNode.RemoveChild(actionChildNode);
                        i = -1;
                    }
                }
            }

            // An action left with no children is removed entirely, so a step with no action
            // content has no action element.
            XmlNode ActionNode = xmlDocAddStep.SelectSingleNode("//action");
            if (!ActionNode.HasChildNodes)
            {
                ActionNode.ParentNode.RemoveChild(ActionNode);
            }
            return xmlDocAddStep;
        }

        /// <summary>
        /// Get the osFilterListKeyValue's value dictionary.
        /// </summary>
        /// <param name="xmlNodeStep">step node</param>
        /// <returns>osFilterListKeyValue's value dictionary</returns>
        public Dictionary<string, string> GetOSFilterlist(string xmlNodeStep)
        {
            // Each token keeps its original text as the value, keyed by a display label, e.g. with
            // DicOS["k"] = "Name", "*,-k" yields {"+ Any Operating System": "*", "-Name": "-k"}.
            Dictionary<string, string> osFilterDict = new Dictionary<string, string>();
            // Tokens are not trimmed, so a space after a comma becomes part of the DicOS lookup
            // key.
            List<string> osFilterList = new List<string>(xmlNodeStep.Split(','));
            foreach (string osValue in osFilterList)
            {
                string tempValue = osValue;
                bool isSub = false;
                // A leading dash marks an excluded OS; the lookup uses the text after the dash.
                if (osValue.StartsWith("-"))
                {
                    isSub = true;
                    tempValue = tempValue.Split('-')[1];
                }
                // DicOS indexing throws KeyNotFoundException for an unknown name, and a repeated
                // token throws on Add because the labels collide.
                if (isSub)
                    osFilterDict.Add("-" + Common.OS.DicOS[tempValue], osValue);
                else if (osValue.Equals("*"))
                    osFilterDict.Add("+ Any Operating System", osValue);
                else
                    osFilterDict.Add("+" + Common.OS.DicOS[tempValue], osValue);
            }
            return osFilterDict;
        }
    }
}
