/*
 * Decides whether an XML action may run by checking the conditions stored near it. MeetCondition
 * looks under the action's parent for a conditions element and reads each condition's type. It
 * then gets a matching verifier from ConditionVerifyFactory. WMI query conditions need query and
 * operator children, while Command, Registry value and System environment conditions need key,
 * operator and value. Conditions are checked in document order, and the first failing one ends the
 * check with false. When nothing fails, or no conditions are found, the action passes.
 */
using GarsaNex.Common;
using System;
using System.Management;
using System.Xml;

namespace GarsaNex.ConditionVerify
{
    public static class ConditionHelper
    {
        /// <summary>
        /// Determine if the action meets the conditions, if not, the action will be filtered.
        /// </summary>
        /// <param name="actionNode">actionNode</param>
        /// <returns></returns>
        public static bool MeetCondition(XmlNode actionNode)
        {
            // Starts true, so an action with no parent, no conditions element or no condition
            // entries is allowed.
            bool meet = true;
            XmlNode parNode = actionNode.ParentNode;
            if (parNode != null)
            {
                // The .// path searches every descendant of the parent, so the first conditions
                // element anywhere beneath it is used, not only a direct child.
                XmlNode conditionsNode = parNode.SelectSingleNode(".//conditions");
                if (conditionsNode != null)
                {
                    XmlNodeList conditionNodes = conditionsNode.SelectNodes(".//condition");
                    if (conditionNodes != null)
                    {
                        foreach (XmlNode conditionNode in conditionNodes)
                        {
                            // A condition with no type child is skipped and does not count against
                            // the action.
                            XmlNode typeNode = conditionNode.SelectSingleNode("./type");
                            if (typeNode != null)
                            {
                                string strType = typeNode.InnerText;
                                // Type names are matched exactly and case-sensitively against the
                                // node's text.
                                if (strType.Equals("WMI query"))
                                {
                                    XmlNode queryNode = conditionNode.SelectSingleNode("./query");
                                    if (queryNode == null)
                                    {
                                        // An incomplete WMI condition is ignored rather than
                                        // treated as failed.
                                        continue;
                                    }

                                    string wql = queryNode.InnerText;
                                    XmlNode operatorNode = conditionNode.SelectSingleNode("./operator");
                                    if (operatorNode == null)
                                    {
                                        continue;
                                    }
                                    string strOperator = operatorNode.InnerText;
                                    AbstractConditionVerify verify = ConditionVerifyFactory.CreateWMIQueryVerify();
                                    // The value argument is empty for WMI conditions; the operator
                                    // alone chooses between an empty and a non-empty result.
                                    var wqlRet = verify.Verify(wql, strOperator, string.Empty);
                                    if (wqlRet == false)
                                    {
                                        // Returns at once, so later conditions, which may run
                                        // commands or queries, are never evaluated.
                                        return false;
                                    }

                                    continue;
                                }

                                XmlNode nodeKey = conditionNode.SelectSingleNode("./key");
                                if (nodeKey != null)
                                {
                                    string strKey = nodeKey.InnerText;
                                    XmlNode nodeOpator = conditionNode.SelectSingleNode("./operator");
                                    if (nodeOpator != null)
                                    {
                                        string strOperator = nodeOpator.InnerText;
                                        XmlNode nodeValue = conditionNode.SelectSingleNode("./value");
                                        if (nodeValue != null)
                                        {
                                            string strValue = nodeValue.InnerText;

                                            AbstractConditionVerify verify = null;

                                            // Any other type text leaves verify null, so that
                                            // condition is ignored.
                                            switch (strType)
                                            {
                                                case "Command":
                                                    verify = ConditionVerifyFactory.CreateCommandVerify();
                                                    break;
                                                case "Registry value":
                                                    verify = ConditionVerifyFactory.CreateRegistryVerify();
                                                    break;
                                                case "System environment":
                                                    verify = ConditionVerifyFactory.CreateSystemEnvVerify();
                                                    break;
                                            }

                                            if (verify != null)
                                            {
                                                bool bRet = verify.Verify(strKey, strOperator, strValue);
                                                if (bRet == false)
                                                {
                                                    meet = false;
                                                    // Leaves the loop with meet set to false, which
                                                    // gives the same outcome as the early return used
                                                    // for WMI conditions.
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }//end foreach (XmlNode conditionNode in conditionNodes)
                    }
                }

            }
            return meet;
        }
    }

}
