/*
 * Walks every action element in an XML template document, builds one AnalyzeCollectionModel per
 * action from its parent step and grandparent entity, and appends it to the caller's collection.
 * At the same time it rebuilds the shared static CAction.AnalysisGraphData dictionary. That
 * dictionary holds one pair per step category plus a "Total" pair. First counts actions whose
 * current value matches the expected value and are not marked as a collection failure, and Second
 * counts the rest. The dictionary is replaced on every call, so the counts only describe the
 * latest document.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using GarsaNex.Model;
using OSOT.CollectorMechanism;
using OSOT.Common;
using GarsaNex.DataAccess;
using static OSOT.Common.CAction;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    class AnalysisSummary
    {
        /// <summary>
        /// Get the analyze Collection values.
        /// </summary>
        public static void getAnalyzeCollection(System.Xml.XmlDocument templateXMLDoc, Collection<AnalyzeCollectionModel> coll)
        {
            string entityName = string.Empty;
            string stepName = string.Empty;
            string description = string.Empty;
            string category = string.Empty;
            string errorstring = string.Empty;
            XmlNodeList analyzeXMLList = templateXMLDoc.SelectNodes("//action");
            // Dropping the previous dictionary means repeated analyses never add to earlier
            // counts.
            if (OSOT.Common.CAction.AnalysisGraphData != null)
            {
                OSOT.Common.CAction.AnalysisGraphData.Clear();
                OSOT.Common.CAction.AnalysisGraphData = null;
            }

            OSOT.Common.CAction.AnalysisGraphData = new Dictionary<string, Pair<int, int>>();
            // "Total" is seeded up front so the increments below can index it without a
            // ContainsKey check.
            OSOT.Common.CAction.AnalysisGraphData.Add("Total", new OSOT.Common.CAction.Pair<int, int>(0, 0));
            foreach (XmlNode node in analyzeXMLList)
            {
                AnalyzeCollectionModel analyzeCollectionModel = new AnalyzeCollectionModel();
                XmlNode stepNode = node.ParentNode;
                XmlNode entityNode = stepNode.ParentNode;

                // An action without a step and entity ancestor cannot be labelled, so it gets no
                // model and no count.
                if (stepNode == null || entityNode == null)
                {
                    continue;
                }
                
                // Missing attributes become empty strings rather than nulls, so the model fields
                // and the category test below never see null.
                entityName = entityNode.Attributes["name"] != null ? entityNode.Attributes["name"].Value : "";
                stepName = stepNode.Attributes["name"] != null ? stepNode.Attributes["name"].Value : "";
                description = stepNode.Attributes["description"] != null ? stepNode.Attributes["description"].Value : "";
                category = stepNode.Attributes["category"] != null ? stepNode.Attributes["category"].Value : "";
                // The setting type always heads the error text, and any collected error string is
                // appended on a new line.
                errorstring = "Setting Type : " + category;
                XmlNode collectionNode = node.SelectSingleNode("./collection");
                if (collectionNode != null)
                {
                    analyzeCollectionModel.RecommendedState = collectionNode.SelectSingleNode(".//expectedValue").InnerText;
                    analyzeCollectionModel.CurrentState = collectionNode.SelectSingleNode(".//actualValue").InnerText;
                    XmlNode errorCodeNode = collectionNode.SelectSingleNode(".//error");
                    if (errorCodeNode != null)
                    {
                        // The error code is parsed as an integer, so non-numeric text in errorCode
                        // throws here.
                        analyzeCollectionModel.Errorcode = Convert.ToInt32(errorCodeNode.SelectSingleNode(".//errorCode").InnerText);
                        XmlNode errorStringNode = errorCodeNode.SelectSingleNode(".//errorString");
                        if (errorStringNode != null)
                            errorstring = errorstring + "\n" + errorStringNode.InnerText;
                    }

                    //To generate analysis graph data itreating on all anlyze nodes
                    if (category == "")
                    {
                        continue;
                    }
                    Pair<int, int> pairvalue = null;
                    // Categories are created lazily, so only categories that actually occur in the
                    // document appear in the graph data.
                    if (!OSOT.Common.CAction.AnalysisGraphData.ContainsKey(category))
                    {
                        pairvalue = new Pair<int, int>();
                        pairvalue.First = 0;
                        pairvalue.Second = 0;
                        OSOT.Common.CAction.AnalysisGraphData.Add(category, pairvalue);
                    }

                    pairvalue = OSOT.Common.CAction.AnalysisGraphData[category];

                    // The comparison ignores case, so expected "Enabled" and actual "enabled" with
                    // a non-failure code add one to First for both the category and "Total". A
                    // mismatch or the COLLECTION_FAIL code adds one to Second instead.
                    if (analyzeCollectionModel.RecommendedState.ToLower().Equals(analyzeCollectionModel.CurrentState.ToLower()) && analyzeCollectionModel.Errorcode != Convert.ToInt32(CollectionErrorCodes.COLLECTION_FAIL))
                    {
                        pairvalue.First = pairvalue.First + 1;
                        OSOT.Common.CAction.AnalysisGraphData["Total"].First = OSOT.Common.CAction.AnalysisGraphData["Total"].First + 1;
                    }
                    else
                    {
                        pairvalue.Second = pairvalue.Second + 1;
                        OSOT.Common.CAction.AnalysisGraphData["Total"].Second = OSOT.Common.CAction.AnalysisGraphData["Total"].Second + 1;
                    }
                }
                else
                {
                    // An action with no collection node is shown as "N.A" for both states and
                    // flagged as not collected. It is still added to coll, but it is never counted
                    // in the graph data.
                    analyzeCollectionModel.RecommendedState = "N.A";
                    analyzeCollectionModel.CurrentState = "N.A";
                    analyzeCollectionModel.IsCollected = false;
                }
                analyzeCollectionModel.Errorstring = errorstring;
                analyzeCollectionModel.Entity = entityName;
                analyzeCollectionModel.Step = stepName;
                analyzeCollectionModel.Description = description;
                analyzeCollectionModel.Category = category;

                // A null collection still lets the graph data be rebuilt without producing models.
                if (coll != null)
                {
                    coll.Add(analyzeCollectionModel);
                }
            }
        }
    }
}
