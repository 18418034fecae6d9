/*
 * Flattens an optimization-results XML tree into a list of OptimizeModel rows, one per action
 * element. It also keeps running recommended and mandatory totals and pushes them into CAction.
 * GetOptimization walks the node list recursively: group and step elements set shared fields, any
 * non-action element recurses into its children, and an action element's collection and
 * optimization children are read into a row. The group, step, description, category and error text
 * live in instance fields, so each action takes its context from the most recent step seen. The
 * totals keep growing across every call on the same instance.
 */
using System.Xml;
using OSOT.Common;
using System.Collections.Generic;
using GarsaNex.Model;

namespace GarsaNex.DAL
{
    public class OptimizeDAL
    {
        #region --Members

        OptimizeModel collectionpmodel = new OptimizeModel();
        string groupName = string.Empty;
        /// <summary>
        /// Context shared across recursive calls: each STEP sets these, and every later action
        /// reads them when it is turned into a row.
        /// </summary>
        string step = string.Empty;
        string desc = string.Empty;
        string category = string.Empty;
        /// <summary>
        /// Reset at each STEP to the category line and appended to by collection error codes and
        /// strings, so several actions under one step share and extend the same text.
        /// </summary>
        string errorString = string.Empty;
        /// <summary>
        /// Running totals for this instance's lifetime; nothing resets them, so calling
        /// GetOptimization twice on one instance counts every step twice.
        /// </summary>
        int recommedValueTotal = 0;
        int recommedErrorTotal = 0;
        int mandatoryValueTotal = 0;
        int mandatoryErrorTotal = 0;
        #endregion

        #region GetOptimization
        /// <summary>
        /// Rows are added to the caller's list in document order; any node that is not an element,
        /// such as text or a comment, adds nothing.
        /// </summary>
        public void GetOptimization(XmlNodeList objNodeListOptimize, ref List<OptimizeModel> OptimizeCollectionModel)
        {
            foreach (XmlNode objNodeOptimize in objNodeListOptimize)
            {
                // Set when the action has a COLLECTION child; without one, the row is marked as
                // not collected further down.
                bool collectionValue = false;
                 // A fresh row per node, but it is only filled and added when the node is an
                 // action element.
                 OptimizeModel Collectionpmodel = new OptimizeModel();
                switch (objNodeOptimize.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (objNodeOptimize.Name.ToUpper())
                            {
                                case "GROUP":
                                    // A group only records its name here; its steps are reached
                                    // through the recursion in the else branch below.
                                    groupName = objNodeOptimize.Attributes["name"] != null ? objNodeOptimize.Attributes["name"].Value : "";
                                    break;
                                case "STEP":
                                    // Taken from the step's direct parent, whatever element that
                                    // is, so the name reflects the enclosing node rather than the
                                    // last GROUP visited.
                                    groupName = objNodeOptimize.ParentNode.Attributes["name"] != null ? objNodeOptimize.ParentNode.Attributes["name"].Value : "";
                                    step = objNodeOptimize.Attributes["name"] != null ? objNodeOptimize.Attributes["name"].Value : "";
                                    desc = objNodeOptimize.Attributes["description"] != null ? objNodeOptimize.Attributes["description"].Value : "";
                                    // Missing attributes become empty strings, so later Equals and
                                    // ToUpper calls on these fields do not meet null.
                                    category = objNodeOptimize.Attributes["category"] != null ? objNodeOptimize.Attributes["category"].Value : "";
                                    errorString = "Setting Type : " + category;
                                    // The match ignores case, and any other category, including an
                                    // empty one, counts as mandatory; three Recommended steps and
                                    // two uncategorised ones set RecommendedValue to 3 and
                                    // MandatoryValue to 2.
                                    if (category.ToUpper() == ("recommended").ToUpper())
                                    {
                                        recommedValueTotal++;
                                        // Only the value counts are pushed into CAction here. The
                                        // error counts are pushed from the ERRORSTRING branches.
                                        CAction.RecommendedValue = recommedValueTotal;
                                    }
                                    else
                                    {
                                        mandatoryValueTotal++;
                                        CAction.MandatoryValue = mandatoryValueTotal;
                                    }
                                    break;
                            }

                            // Only action elements become rows; GROUP and STEP, after their own
                            // case above, fall into the else branch and recurse into their
                            // children.
                            if (objNodeOptimize.Name.ToUpper() == ("action").ToUpper())
                            {
                                foreach (XmlNode actionNode in objNodeOptimize.ChildNodes)
                                {
                                    switch (actionNode.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (actionNode.Name.ToUpper())
                                            {
                                                case "COLLECTION":
                                                    // Marks this action as collected so the N.A defaults
                                                    // below are not applied.
                                                    collectionValue = true;
                                                    foreach (XmlNode collectionNode in actionNode.ChildNodes)
                                                    {
                                                        switch (collectionNode.NodeType)
                                                        {
                                                            case XmlNodeType.Element:
                                                                switch (collectionNode.Name.ToUpper())
                                                                {
                                                                    case "EXPECTEDVALUE":
                                                                        Collectionpmodel.RecommendedState = collectionNode.InnerText;
                                                                        break;

                                                                    case "ACTUALVALUE":
                                                                        Collectionpmodel.CurrentState = collectionNode.InnerText;
                                                                        break;

                                                                    case "ERROR":
                                                                        foreach (XmlNode errorNode in collectionNode.ChildNodes)
                                                                        {
                                                                            switch (errorNode.Name.ToUpper())
                                                                            {
                                                                                case "ERRORCODE":
                                                                                    // Empty codes are skipped; a non-numeric code makes
                                                                                    // Convert.ToInt32 throw FormatException, which this
                                                                                    // method does not catch.
                                                                                    if (errorNode.InnerText != "")
                                                                                    {
                                                                                        Collectionpmodel.Errorcode = System.Convert.ToInt32(errorNode.InnerText);
                                                                                        // With category Recommended, code 5 and string
                                                                                        // Access denied, the text becomes "Setting Type :
                                                                                        // Recommended", then "Error Code : 5", then "Error
                                                                                        // String : Access denied" on separate lines.
                                                                                        errorString += "\nError Code : " + errorNode.InnerText;
                                                                                    }
                                                                                    break;

                                                                                case "ERRORSTRING":
                                                                                    if (errorNode.InnerText != "")
                                                                                    {
                                                                                        errorString += "\nError String : " + errorNode.InnerText;
                                                                                    }

                                                                                    // An error is counted only when an ERRORSTRING
                                                                                    // element exists and the expected and actual values
                                                                                    // read so far differ. EXPECTEDVALUE and ACTUALVALUE
                                                                                    // must therefore come before ERROR, and an empty
                                                                                    // ERRORSTRING still counts.
                                                                                    if (!Collectionpmodel.RecommendedState.Equals(Collectionpmodel.CurrentState))
                                                                                    {
                                                                                        if (category.ToUpper() == ("recommended").ToUpper())
                                                                                        {
                                                                                            recommedErrorTotal++;
                                                                                            CAction.RecommendedError = recommedErrorTotal;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            mandatoryErrorTotal++;
                                                                                            CAction.MandatoryError = mandatoryErrorTotal;
                                                                                        }
                                                                                    }

                                                                                    break;
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    break;

                                                case "OPTIMIZATION":
                                                    foreach (XmlNode optimizeNode in actionNode.ChildNodes)
                                                    {
                                                        switch (optimizeNode.NodeType)
                                                        {
                                                            case XmlNodeType.Element:
                                                                switch (optimizeNode.Name.ToUpper())
                                                                {
                                                                    case "RESULT":
                                                                        // Result text is copied as is; an empty RESULT
                                                                        // element stores an empty string.
                                                                        Collectionpmodel.Result = optimizeNode.InnerText;
                                                                        break;

                                                                    case "ERRORCODE":
                                                                        if (optimizeNode.InnerText != "")
                                                                        {
                                                                            // A later ERRORSTRING appends to this, so code 5
                                                                            // with string Access denied gives "5|Access denied".
                                                                            Collectionpmodel.Opterrorcode = optimizeNode.InnerText;
                                                                        }
                                                                        break;

                                                                    case "ERRORSTRING":
                                                                        if (optimizeNode.InnerText != "")
                                                                        {
                                                                            Collectionpmodel.Opterrorcode += "|";
                                                                            Collectionpmodel.Opterrorcode += optimizeNode.InnerText;
                                                                        }
                                                                        // Like the collection branch, this increments the
                                                                        // totals and updates CAction.
                                                                        if (!Collectionpmodel.RecommendedState.Equals(Collectionpmodel.CurrentState))
                                                                        {
                                                                            // The states compared are the ones read in the
                                                                            // COLLECTION branch. An action with an ERRORSTRING
                                                                            // in both branches and differing states therefore
                                                                            // adds two to the same error total.
                                                                            if (category.ToUpper() == ("recommended").ToUpper())
                                                                            {
                                                                                recommedErrorTotal++;
                                                                                CAction.RecommendedError = recommedErrorTotal;
                                                                            }
                                                                            else
                                                                            {
                                                                                mandatoryErrorTotal++;
                                                                                CAction.MandatoryError = mandatoryErrorTotal;
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    break;
                                            }
                                            break;
                                    }
                                }

                                // Actions without a COLLECTION get N.A for both states and
                                // IsCollected false; otherwise IsCollected keeps whatever value
                                // the model starts with.
                                if (collectionValue == false)
                                {
                                    Collectionpmodel.RecommendedState = "N.A";
                                    Collectionpmodel.CurrentState = "N.A";
                                    Collectionpmodel.IsCollected = false;
                                }

                                // Context comes from the shared fields, which means the last STEP
                                // processed, plus all error text accumulated since that step
                                // began.
                                Collectionpmodel.Errorstring = errorString;
                                Collectionpmodel.Entity = groupName;
                                Collectionpmodel.Step = step;
                                Collectionpmodel.Description = desc;
                                Collectionpmodel.Category = category;

                                // Rows for the HKCU load and unload steps are left out by exact,
                                // case-sensitive name, although those steps were already counted
                                // in the value totals at their STEP element.
                                if (!(step.Equals("Load HKCU for editing") || step.Equals("Unload HKCU for editing")))
                                {
                                    OptimizeCollectionModel.Add(Collectionpmodel);
                                }
                            }
                            else
                            {
                                // The recursion shares the same list and the same instance fields,
                                // so counts and step context carry through every nested level.
                                GetOptimization(objNodeOptimize.ChildNodes, ref OptimizeCollectionModel);
                            }
                            break;
                        }
                    case XmlNodeType.Text:
                        // Whitespace and text between elements carry no data and are ignored.
                        break;
                }
            }
        }

        #endregion

    }
}
