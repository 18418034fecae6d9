/*
 * Checks the local template code: listing built-in and My Templates files with the info parsed
 * from them, copying a template into My Templates under a new name and uid, editing a step's XML
 * through StepXMLBAL, building OS filter lists, tweaking the built-in template and moving OSes
 * between selection lists. Files written into the shared My Templates folder are deleted in
 * finally blocks so other tests' listings stay unchanged. Same compares paths with both separators
 * treated alike, and Attr reads one attribute of the root sequence element.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using OSOT.Common;
using Xunit;

namespace GarsaNex.Tests
{
    [Collection("Program")]
    public class TemplateTests
    {
        // Paths the program builds with backslashes name the same file as the listed ones.
        private static bool Same(string a, string b)
        {
            return a.Replace('\\', '/') == b.Replace('\\', '/');
        }

        private static string Attr(XmlDocument doc, string name)
        {
            // The null-conditional operator makes a missing attribute come back as null instead of
            // throwing.
            return doc.SelectSingleNode("sequence").Attributes[name]?.Value;
        }

        [Fact]
        public void Listing_ShowsBuiltInAndMyTemplates_WithTheirInfo()
        {
            string mine = Path.Combine(LocalTemplateManager.GetMyTemplatesPath(), "mine.xml");
            // In runOnOs a minus sign marks an excluded OS, so '16,-17' yields only 16 as
            // supported below.
            File.WriteAllText(mine, "<sequence name='Mine' version='2.1' uid='42' runOnOs='16,-17'><changeLog><log version='2.0'>old</log><log version='2.1'>new</log></changeLog><group name='G'/></sequence>");
            try
            {
                List<TemplateFile> files = TemplateCollectionManager.GetAllTemplateFiles();

                TemplateFile master = files.Single(f => f.NameWithPreFix == @"VMware\" + TemplateCollectionManager.MASTER_TEMPLATE);
                // The built-in template's Path is a display label rather than a file path.
                Assert.Equal("Windows 7 (built-in)", master.Path);
                Assert.Equal("1.0", master.TemplateInfo.Version);
                Assert.Equal(new[] { "1", "2", "3" }, master.TemplateInfo.SupportedOSList.Select(os => os.OSId));
                // LoadTemplate(null) loads the built-in template, so its uid is expected to be the
                // listed template's Id.
                Assert.Equal(Attr(TemplateCollectionManager.LoadTemplate(null), "uid"), master.TemplateInfo.Id);

                TemplateFile my = files.Single(f => Same(f.Path, mine));
                // The prefix comes from the folder the file lies in and the name from its name
                // attribute, not from the file name.
                Assert.Equal(@"MyTemplates\Mine", my.NameWithPreFix);
                Assert.Equal(TemplateType.MyTemplates, my.ParentNode.Type);
                Assert.Equal(new[] { "16" }, my.TemplateInfo.SupportedOSList.Select(os => os.OSId));
                Assert.Equal(2, my.TemplateInfo.ChangeLogs.Count);
                // The current version's log is the entry whose version matches the template's 2.1.
                Assert.Equal("new", my.TemplateInfo.CurrentVerisonChangeLog.Log);
            }
            finally
            {
                File.Delete(mine);
            }
        }

        [Fact]
        public void CopyToMyTemplates_NewIdVersionAndName_NameCountsUp()
        {
            TemplateFile master = TemplateCollectionManager.GetAllTemplateFiles().First(f => f.Name == TemplateCollectionManager.MASTER_TEMPLATE);
            var names = new List<string> { master.Name };
            // The copy name is "My_" plus the source name; each time that name is taken, the next
            // free " (n)" suffix is added: (1), then (2).
            Assert.Equal("My_Windows 7", LocalTemplateManager.GenerateCopyedTemplateName(master, names));
            names.Add("My_Windows 7");
            Assert.Equal("My_Windows 7 (1)", LocalTemplateManager.GenerateCopyedTemplateName(master, names));
            names.Add("My_Windows 7 (1)");
            Assert.Equal("My_Windows 7 (2)", LocalTemplateManager.GenerateCopyedTemplateName(master, names));

            // The copy gets version 1.0, empty author fields and a new uid, and the uid is also
            // used as the file name.
            string copy = LocalTemplateManager.Copy2MyTemplate(master.Path, "My_Windows 7");
            try
            {
                var doc = new XmlDocument();
                doc.Load(copy);
                Assert.Equal("My_Windows 7", Attr(doc, "name"));
                Assert.Equal("1.0", Attr(doc, "version"));
                Assert.Equal("", Attr(doc, "author"));
                Assert.Equal("", Attr(doc, "authorEmail"));
                Assert.NotEqual(master.TemplateInfo.Id, Attr(doc, "uid"));
                Assert.Equal(Attr(doc, "uid") + ".xml", Path.GetFileName(copy));
                Assert.Contains(TemplateCollectionManager.GetAllTemplateFiles(), f => Same(f.Path, copy) && f.Name == "My_Windows 7");
            }
            finally
            {
                File.Delete(copy);
            }
        }

        [Fact]
        public void StepEditing_ParamsConditionsRemovalAndOsFilter()
        {
            var bal = new StepXMLBAL();
            // An empty params entry still causes a params element with the value fields to be
            // written.
            var registry = new Dictionary<string, string> {
                { "Registrytype", "Registry" }, { "command", "ADD" }, { "keyName", @"HKLM\Software\X" },
                { "params", "" }, { "valueName", "V" }, { "type", "REG_DWORD" }, { "data", "1" } };
            XmlDocument step = TestEnvironment.Xml("<step name='s'/>");

            // For a plain Registry action, type, command and keyName go directly under action and
            // the value fields under action/params.
            bal.FillStepParams(step, registry, "Registry", "ADD");
            Assert.Equal("Registry", step.SelectSingleNode("/step/action/type").InnerText);
            Assert.Equal(@"HKLM\Software\X", step.SelectSingleNode("/step/action/keyName").InnerText);
            Assert.Equal("REG_DWORD", step.SelectSingleNode("/step/action/params/type").InnerText);

            // The custom sections are written under their own child elements of action, so they
            // sit beside the plain action.
            bal.FillStepParams(step, registry, "Custom Optimization", "ADD");
            bal.FillStepParams(step, new Dictionary<string, string> { { "Registrytype", "Registry" }, { "command", "DELETEVALUE" } }, "Custom RollBack", "DELETEVALUE");
            Assert.Equal("1", step.SelectSingleNode("/step/action/customOptimization/params/data").InnerText);
            Assert.Equal("DELETEVALUE", step.SelectSingleNode("/step/action/customRollback/command").InnerText);
            // Refilling the plain action keeps the custom parts.
            bal.FillStepParams(step, registry, "Registry", "ADD");
            // Filling the plain action again replaces its own elements without touching the custom
            // sections or duplicating keyName.
            Assert.NotNull(step.SelectSingleNode("/step/action/customRollback"));
            Assert.Single(step.SelectNodes("/step/action/keyName"));

            bal.FillStepCondition(step, new Dictionary<string, string> { { "type", "Registry value" }, { "key", @"HKLM\Software\X\V" }, { "operator", "Equals" }, { "value", "1" } });
            Assert.Equal("Equals", step.SelectSingleNode("/step/conditions/condition/operator").InnerText);
            // The type "Never" removes the whole conditions element instead of writing a
            // condition.
            bal.FillStepCondition(step, new Dictionary<string, string> { { "type", "Never" } });
            Assert.Null(step.SelectSingleNode("//conditions"));

            // RemoveStep removes only the named section; the action element goes only once its
            // last section is removed.
            bal.RemoveStep(step, "Custom RollBack");
            Assert.Null(step.SelectSingleNode("//customRollback"));
            bal.RemoveStep(step, "Registry");
            Assert.NotNull(step.SelectSingleNode("/step/action/customOptimization"));
            Assert.Null(step.SelectSingleNode("/step/action/keyName"));
            bal.RemoveStep(step, "Custom Optimization");
            Assert.Null(step.SelectSingleNode("//action"));

            // The result maps display labels to ids: a leading "+" marks an included OS, "-" an
            // excluded one, and "*" means any operating system.
            Dictionary<string, string> filter = bal.GetOSFilterlist("16,-17,*");
            Assert.Equal("16", filter["+Windows 10"]);
            Assert.Equal("-17", filter["-Windows 10 32-bit"]);
            Assert.Equal("*", filter["+ Any Operating System"]);
        }

        [Fact]
        public void TweakAndOsSelection()
        {
            XmlDocument master = TemplateCollectionManager.LoadTemplate(null);
            // UpdateTemplate changes the loaded document in place, setting the shadow copy step's
            // start mode to AUTO.
            TweakTemplate.UpdateTemplate(master);
            Assert.Equal("AUTO", master.SelectSingleNode("//step[@name='Disable Volume Shadow Copy Service']//startMode").InnerText);

            OSSelectionModel selection = LocalTemplateManager.GetOSSeclection(TestEnvironment.Xml("<sequence runOnOs='16,-17'/>"));
            Assert.Equal("16", selection.IncludeOSCollection.Single().OSId);
            Assert.Equal("17", selection.ExcludeOSCollection.Single().OSId);
            OSInfo win8 = selection.OtherOsCollection.Single(os => os.OSId == "4");
            // Moved OSes are added at the end of the include list, giving the order 16 then 4.
            selection.MoveToIncludeList(win8);
            selection.MoveToOSListFromExclude(selection.ExcludeOSCollection.Single());
            Assert.DoesNotContain(win8, selection.OtherOsCollection);
            Assert.Equal(new[] { "16", "4" }, selection.IncludeOSCollection.Select(os => os.OSId));
            Assert.Empty(selection.ExcludeOSCollection);
            // The expected string joins each id and its "+"-prefixed name with one control
            // character and separates the entries with another, in include-list order.
            Assert.Equal("16\u0004+Windows 10\u00024\u0004+Windows 8", selection.GetSelectedOSList());
        }
    }
}
