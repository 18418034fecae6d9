/*
 * Checks the analysis path on two small templates. The parts covered are the collection pass that
 * writes each step's values into the XML, the business layer that turns a collected document into
 * rows, chart counts and a group tree, and the HTML reports written from those documents or rows.
 * The second template is written as the collection pass leaves it, so the later tests don't depend
 * on the machine. The failed registry read in the first test is checked only under Mono.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.DAL;
using GarsaNex.Model;
using GarsaNex.Report;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using OSOT.Common;
using Xunit;

namespace GarsaNex.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, which these tests need because
    /// they set and read statics such as CAction.AnalysisGraphData and Console.Out.
    /// </summary>
    [Collection("Program")]
    public class AnalysisTests
    {
        /// <summary>
        /// Three steps for the collection pass: a plain registry value, one behind a condition on
        /// an environment variable that the test expects not to match, and one whose action type
        /// the test expects to be reported as N.A.
        /// </summary>
        private const string Template = @"<sequence name='Analysis test'><group name='Root'><group name='Registry'>
  <step name='Tips' category='registry'>
    <action><type>Registry</type><command>ADD</command>
      <params><keyName>HKCU\Software\GarsaNexTests</keyName><valueName>Tips</valueName><type>REG_DWORD</type><data>1</data></params></action>
  </step>
  <step name='Gated' category='registry'>
    <conditions><condition><type>System environment</type><key>GARSANEX_TESTS_UNSET</key><operator>Equals</operator><value>x</value></condition></conditions>
    <action><type>Registry</type><command>ADD</command>
      <params><keyName>HKLM\Software\GarsaNexTests</keyName><valueName>Gated</valueName><type>REG_SZ</type><data>on</data></params></action>
  </step>
  <step name='Unknown' category='other'><action><type>Nothing</type></action></step>
</group></group></sequence>";

        private static string Collected(XmlDocument doc, string step, string field)
        {
            // Returns the text of one field under the step's collection element, or null when the
            // step or the field is missing.
            return doc.SelectSingleNode("//step[@name='" + step + "']/action/collection/" + field)?.InnerText;
        }

        [Fact]
        public void CollectionPass_WritesEachActionsValues_AndGoesOnWhenARegistryReadFails()
        {
            XmlDocument doc = TestEnvironment.Xml(Template);
            // SetCollectionValues fills the document in place and returns that same document, as
            // the next assertion checks.
            XmlDocument collected = new CollectorXMLParser(doc, new WMICollectorFactory()).SetCollectionValues();

            Assert.Same(doc, collected);
            Assert.Equal("1", Collected(doc, "Tips", "expectedValue"));
            // A step without conditions gets an empty meetCondition, while the gated step records
            // the failed condition and still gets its expected value.
            Assert.Equal("", Collected(doc, "Tips", "meetCondition"));
            Assert.Equal("condition not met", Collected(doc, "Gated", "meetCondition"));
            Assert.Equal("on", Collected(doc, "Gated", "expectedValue"));
            Assert.Equal("N.A", Collected(doc, "Unknown", "expectedValue"));
            // The Mono.Runtime type exists only on Mono, so the checks below run there alone.
            if (System.Type.GetType("Mono.Runtime") != null)
            {
                // Without WMI the registry value is not available: it is reported with the
                // collection error code, and the pass goes on.
                Assert.Equal("N.A", Collected(doc, "Tips", "actualValue"));
                Assert.Equal("1", Collected(doc, "Tips", "error/errorCode"));
            }
        }
            // A document as the collection pass leaves it.
        private const string CollectedTemplate = @"<sequence name='Collected'><group name='Root'><group name='Registry'>
  <step name='Done' category='registry' defaultSelected='true'><action><type>Registry</type><command>ADD</command>
    <collection><actualValue>1</actualValue><expectedValue>1</expectedValue><meetCondition></meetCondition></collection></action></step>
  <step name='Todo' category='registry' defaultSelected='false'><action><type>Registry</type><command>ADD</command>
    <collection><actualValue>0</actualValue><expectedValue>1</expectedValue><meetCondition></meetCondition></collection></action></step>
  <step name='Gated' category='registry'><action><type>Registry</type><command>ADD</command>
    <collection><actualValue>0</actualValue><expectedValue>1</expectedValue><meetCondition>condition not met</meetCondition></collection></action></step>
  <step name='Deleted' category='registry'><action><type>Registry</type><command>DELETEVALUE</command>
    <collection><actualValue>N.A</actualValue><expectedValue></expectedValue><meetCondition></meetCondition></collection></action></step>
</group><group name='Services'>
  <step name='Unreadable' category='services'><action><type>Service</type>
    <collection><actualValue>N.A</actualValue><expectedValue>N.A</expectedValue><meetCondition></meetCondition><error><errorCode>1</errorCode><errorString>no WMI</errorString></error></collection></action></step>
  <step name='Check' category='checks'><action><type>Custom Check</type>
    <collection><pass>True</pass><actualValue>ok</actualValue><expectedValue></expectedValue><meetCondition></meetCondition></collection></action></step>
</group></group></sequence>";

        [Fact]
        public void CollectedDocument_GivesRowsSelectionChartAndGroupTree()
        {
            XmlDocument doc = TestEnvironment.Xml(CollectedTemplate);
            var bal = new AnalyzeCollectionBAL();
            ObservableCollection<AnalyzeCollectionModel> rows = bal.getAnalyzeCollection(doc);

            Assert.Equal(new[] { "Done", "Todo", "Gated", "Deleted", "Unreadable", "Check" }, rows.Select(r => r.Step));
            Assert.Equal(new[] { false, true, false, false, true, false }, rows.Select(r => r.IsShouldOptimize));
            Assert.False(rows[1].ValueChildIsChecked);
            Assert.True(rows[3].Status);
            Assert.False(rows[4].IsCollected);
            Assert.Contains("no WMI", rows[4].Errorstring);
            // Entity is the name of the step's own group, and the category 'checks' is expected to
            // come back as 'default'.
            Assert.Equal(new[] { "Registry", "Registry", "Registry", "Registry", "Services", "Services" }, rows.Select(r => r.Entity));
            Assert.Equal("default", rows[5].Category);

            // The chart is a static that getAnalyzeCollection fills, so it is read right after
            // that call. Registry's Second of 2 and services' Second of 1 match Total's Second of
            // 3.
            var chart = CAction.AnalysisGraphData;
            Assert.Equal(2, chart["registry"].First);
            Assert.Equal(2, chart["registry"].Second);
            Assert.Equal(1, chart["services"].Second);
            Assert.Equal(3, chart["Total"].First);
            Assert.Equal(3, chart["Total"].Second);

            // GetOptimizationCollection gives a single root, its two groups in document order, and
            // the four registry steps under the first group.
            var tree = bal.GetOptimizationCollection(doc).Single();
            Assert.Equal("Root", tree.Name);
            Assert.Equal(new[] { "Registry", "Services" }, tree.SubGroups.Select(g => g.Name));
            Assert.Equal(4, tree.SubGroups[0].Steps.Count);
        }

        private static string Write(ReportWriter writer)
        {
            // Each report is written to a new folder and read back as text.
            string path = Path.Combine(TestEnvironment.NewFolder("Report"), "report.html");
            writer.WriteTo(path, false);
            return File.ReadAllText(path);
        }

        private static int Rows(string html)
        {
            // Counts occurrences of "<tr><td>", which opens each data row here. With n occurrences
            // the split gives n + 1 pieces, so "a<tr><td>b<tr><td>c" gives 3 pieces and 2 rows.
            return html.Split(new[] { "<tr><td>" }, System.StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void Reports_HoldTheValuesSetAndOneRowPerStep()
        {
            var analysis = new ReportWriter(ReportType.REPORTANALYSIS);
            // The angle brackets check that values set on the writer are HTML-escaped, as the next
            // assertion expects.
            analysis.Set("sys.name", "MACHINE<1>");
            analysis.Set("template", "Collected");
            analysis.SetAnalysisDetails(TestEnvironment.Xml(CollectedTemplate));
            string html = Write(analysis);
            Assert.Contains("MACHINE&lt;1&gt;", html);
            Assert.Contains("<td>Collected</td>", html);
            Assert.Equal(6, Rows(html));
            // Cells run group, step, expected value, actual value and status. Gated has expected 1
            // and actual 0, and its status is the failed condition rather than Failed.
            Assert.Contains("<tr><td>Registry</td><td>Gated</td><td>1</td><td>0</td><td>condition not met</td></tr>", html);
            Assert.Contains("<tr><td>Registry</td><td>Done</td><td>1</td><td>1</td><td>Passed</td></tr>", html);
            Assert.Contains("<tr><td>Registry</td><td>Todo</td><td>1</td><td>0</td><td>Failed</td></tr>", html);
            Assert.Contains("<tr><td>Services</td><td>Unreadable</td><td>N.A</td><td>N.A</td><td>Failed</td></tr>", html);

            var fromPage = new ReportWriter(ReportType.REPORTANALYSIS);
            // The same report built from the BAL's rows instead of the XML is expected to give the
            // same six rows.
            fromPage.SetAnalysisDetails(new AnalyzeCollectionBAL().getAnalyzeCollection(TestEnvironment.Xml(CollectedTemplate)));
            html = Write(fromPage);
            Assert.Equal(6, Rows(html));
            Assert.Contains("<tr><td>Registry</td><td>Done</td><td>1</td><td>1</td><td>Passed</td></tr>", html);
            Assert.Contains("<tr><td>Registry</td><td>Todo</td><td>1</td><td>0</td><td>Failed</td></tr>", html);

            var result = new ReportWriter(ReportType.OPTIMIZATION_RESULT);
            result.Set("template", "Optimized");
            // Result rows come from each step's optimization element: group, step, result, error
            // code and error string.
            result.SetOptimizationResultDetails(TestEnvironment.Xml(
                "<sequence><group name='G'><step name='A'><action><optimization><result>SUCCESS</result><errorCode>0</errorCode><errorString/></optimization></action></step>" +
                "<step name='B'><action><optimization><result>FAILED</result><errorCode>5</errorCode><errorString>denied</errorString></optimization></action></step></group></sequence>"));
            html = Write(result);
            Assert.Contains("<td>Optimized</td>", html);
            Assert.Equal(2, Rows(html));
            Assert.Contains("<tr><td>G</td><td>B</td><td>FAILED</td><td>5</td><td>denied</td></tr>", html);

            var template = new ReportWriter(ReportType.REPORTTEMPLATE);
            template.Set("template", "Windows 7");
            template.Set("author", "me");
            template.Set("version", "1.0");
            template.Set("description", "built-in");
            // The test expects two step rows for the template that LoadTemplate(null) returns, and
            // no ${ placeholder left unfilled in the page.
            template.SetTemplateDetails(DataAccess.TemplateCollectionManager.LoadTemplate(null));
            html = Write(template);
            Assert.Contains("<td>me</td>", html);
            Assert.Equal(2, Rows(html));
            Assert.DoesNotContain("${", html);
        }
    }
}
