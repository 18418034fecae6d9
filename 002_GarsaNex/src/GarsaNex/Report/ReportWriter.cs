/*
 * Builds an HTML report from a template chosen by report type. Set stores placeholder values, and
 * each Set...Details method appends table rows built from XML results, a template, or an analysis
 * collection. WriteTo then puts the rows and the values into the template and writes the file.
 * Rows accumulate across calls, so every detail method that is called adds to the same table.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using GarsaNex.Model;
using GarsaNex.Properties;
using OSOT.CollectorMechanism;

namespace GarsaNex.Report
{
    /// <summary>
    /// Fills one of the HTML report templates: each ${key} takes the value set for it, and ${rows}
    /// takes one table row per step.
    /// </summary>
    public class ReportWriter
    {
        private readonly string _template;
        /// <summary>
        /// A later Set for the same key replaces the earlier value.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly StringBuilder _rows = new StringBuilder();

        public ReportWriter(ReportType type)
        {
            // Any type other than the two named ones uses the general report template.
            switch (type)
            {
                case ReportType.REPORTTEMPLATE:
                    _template = Resources.reportTemplate_tmpl;
                    break;
                case ReportType.OPTIMIZATION_RESULT:
                    _template = Resources.reportOptimizationResult_tmpl;
                    break;
                default:
                    _template = Resources.report_tmpl;
                    break;
            }
        }

        public void Set(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// One row per analyzed action: group, step, expected and actual value, and whether it
        /// already matches.
        /// </summary>
        public void SetAnalysisDetails(XmlDocument analysisResult)
        {
            // Each action under a step becomes one row; the step is the action's parent and the
            // group is the step's parent.
            foreach (XmlNode action in analysisResult.SelectNodes("//step/action"))
            {
                XmlNode step = action.ParentNode;
                string expected = Text(action, "collection/expectedValue");
                string actual = Text(action, "collection/actualValue");
                // A custom check writes its own pass; any other step passes when its value is
                // already in place and was read, as the analysis chart counts it.
                string pass = action.SelectSingleNode("collection/pass") != null ? Text(action, "collection/pass")
                    : (actual.ToLower().Contains(expected.ToLower())
                        && Text(action, "collection/error/errorCode") != ((int)CollectionErrorCodes.COLLECTION_FAIL).ToString()).ToString();
                // Example: expected "disabled" and actual "Disabled (4)" pass, because the test is
                // a case-insensitive substring match, unless the error code equals
                // COLLECTION_FAIL. An empty expected value is contained in any actual value and
                // passes. A non-empty meetCondition replaces Passed or Failed in the last cell.
                AddRow(GroupName(step), Attr(step, "name"), expected, actual,
                    PassText(pass, Text(action, "collection/meetCondition")));
            }
        }

        public void SetAnalysisDetails(ObservableCollection<AnalyzeCollectionModel> analysisCollection)
        {
            foreach (AnalyzeCollectionModel item in analysisCollection)
            {
                // Items that need no optimizing count as passed.
                AddRow(item.Entity, item.Step, item.RecommendedState, item.CurrentState,
                    PassText((!item.IsShouldOptimize).ToString(), item.MeetCondition));
            }
        }

        public void SetTemplateDetails(XmlDocument template)
        {
            foreach (XmlNode step in template.SelectNodes("//step"))
            {
                // The columns are group, step name, description, action type and defaultSelected.
                AddRow(GroupName(step), Attr(step, "name"), Attr(step, "description"),
                    Text(step, "action/type"), Attr(step, "defaultSelected"));
            }
        }

        public void SetOptimizationResultDetails(XmlDocument optimizationResult)
        {
            foreach (XmlNode action in optimizationResult.SelectNodes("//step/action"))
            {
                XmlNode step = action.ParentNode;
                // Missing elements give empty cells rather than errors.
                AddRow(GroupName(step), Attr(step, "name"), Text(action, "optimization/result"),
                    Text(action, "optimization/errorCode"), Text(action, "optimization/errorString"));
            }
        }

        /// <summary>
        /// Writes the report and, when asked, opens it with the program that shows HTML files.
        /// </summary>
        public void WriteTo(string path, bool open)
        {
            // Rows go in first, then each key's placeholder is replaced everywhere in the result.
            // A key that was never set keeps its ${key} text, and null values become empty.
            string html = _template.Replace("${rows}", _rows.ToString());
            foreach (KeyValuePair<string, string> value in _values)
            {
                html = html.Replace("${" + value.Key + "}", WebUtility.HtmlEncode(value.Value ?? string.Empty));
            }
            File.WriteAllText(path, html, Encoding.UTF8);
            if (open)
            {
                Process.Start(path);
            }
        }

        private void AddRow(params string[] cells)
        {
            _rows.Append("<tr>");
            foreach (string cell in cells)
            {
                // Null cells become empty, and encoding stops markup inside a value from breaking
                // the table.
                _rows.Append("<td>").Append(WebUtility.HtmlEncode(cell ?? string.Empty)).Append("</td>");
            }
            _rows.Append("</tr>\r\n");
        }

        private static string PassText(string pass, string meetCondition)
        {
            if (!string.IsNullOrEmpty(meetCondition))
            {
                return meetCondition;
            }
            // The comparison ignores case because bool.ToString gives "True".
            return "true".Equals(pass, System.StringComparison.OrdinalIgnoreCase) ? "Passed" : "Failed";
        }

        private static string GroupName(XmlNode step)
        {
            // A parent without a name attribute, or no parent at all, gives an empty group name.
            return step.ParentNode == null ? string.Empty : Attr(step.ParentNode, "name");
        }

        private static string Attr(XmlNode node, string name)
        {
            return node.Attributes?[name]?.Value ?? string.Empty;
        }

        private static string Text(XmlNode node, string path)
        {
            // Only the first match of the path is read, and no match gives an empty string.
            return node.SelectSingleNode(path)?.InnerText ?? string.Empty;
        }
    }
}
