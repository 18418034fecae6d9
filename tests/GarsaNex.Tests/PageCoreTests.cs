/*
 * Exercises the logic behind the window's pages that runs outside WPF, against the program's
 * shared static state. It round-trips selection records through Json.NET while the common-options
 * template dictionary is locked, then checks that unlocking and comparing two option sets records
 * templates only for sections that changed. It also runs an optimization on an in-memory sequence,
 * archives it and reads result rows back from the same document. The last two tests check that the
 * mediator dispatches only by message name and that release versions move between the selection
 * lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.Model;
using GarsaNex.OptimizerMechanism;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.AnalyzeViewModel;
using GarsaNex.VMCommunication;
using Newtonsoft.Json;
using Xunit;

namespace GarsaNex.Tests
{
    // What the window's pages call outside their WPF classes.
    [Collection("Program")]
    public class PageCoreTests
    {
        /// <summary>
        /// The record mixes a template item, a supported OS and three option sections, so one round
        /// trip covers nested objects, lists and plain strings.
        /// </summary>
        [Fact]
        public void Selections_ExportThenImport_GiveBackTheSelection()
        {
            // The Configuration page writes its selection and common options as JSON.
            var options = new CommonOptionsModel();
            options.VisualEffect.BestPerformance = true;
            options.Background.ColorValue = "#102030";
            options.Security.Firewall = true;
            var record = new OptimizationRecord { TemplateName = @"VMware\Windows 7", CommonOptions = options };
            record.TemplateItemList.Add(new TemplateItem("Services", "Disable VSS", false));
            record.SupportedOsList.Add(new OSInfo("1", "Windows 7"));
            string file = Path.Combine(TestEnvironment.NewFolder("Selections"), "selection.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(record));

            // Reading it back must not record common-options templates: the page locks them first.
            CommonOptionsUtil.GetCommonOptionTemplateDictionary().Clear();
            CommonOptionsUtil.LockCommonOptionTemplateDictionary = true;
            // The lock flag and the template dictionary are static and shared by every test class,
            // so the finally block resets both even when an assertion fails.
            try
            {
                var imported = JsonConvert.DeserializeObject<OptimizationRecord>(File.ReadAllText(file));
                Assert.Equal(@"VMware\Windows 7", imported.TemplateName);
                Assert.Equal("Disable VSS", imported.TemplateItemList.Single().Step);
                Assert.False(imported.TemplateItemList.Single().IsSelected);
                Assert.Equal("1", imported.SupportedOsList.Single().OSId);
                Assert.True(imported.CommonOptions.VisualEffect.BestPerformance);
                Assert.Equal("#102030", imported.CommonOptions.Background.ColorValue);
                Assert.True(imported.CommonOptions.Security.Firewall);
                // An empty dictionary shows that deserializing with the lock on recorded no
                // templates.
                Assert.Empty(CommonOptionsUtil.GetCommonOptionTemplateDictionary());

                // Only the parts that changed since the imported record keep their templates.
                var current = JsonConvert.DeserializeObject<OptimizationRecord>(File.ReadAllText(file)).CommonOptions;
                // Unlocking comes before GenerateCommonOptionTemplate so that it is allowed to
                // write into the dictionary.
                CommonOptionsUtil.LockCommonOptionTemplateDictionary = false;
                current.Notification.Disable = false;
                // Firewall is set to the value it already had, so the test expects only the
                // Notification section to differ and to be the single key recorded.
                current.Security.Firewall = true;
                var templates = CommonOptionsUtil.GetCommonOptionTemplateDictionary();
                CommonOptionsUtil.GenerateCommonOptionTemplate(current, imported.CommonOptions, templates);
                Assert.Equal(new[] { "Notification" }, templates.Keys);

                // The edited record reuses the same options object, so its round trip is checked
                // against values already known to be set.
                var edited = new EditedOptimizationRecord { TemplateName = "Mine", CommonOptions = options };
                File.WriteAllText(file, JsonConvert.SerializeObject(edited));
                var editedBack = JsonConvert.DeserializeObject<EditedOptimizationRecord>(File.ReadAllText(file));
                Assert.Equal("Mine", editedBack.TemplateName);
                Assert.True(editedBack.CommonOptions.VisualEffect.BestPerformance);
            }
            finally
            {
                // Restores the unlocked, empty state that the other tests expect.
                CommonOptionsUtil.LockCommonOptionTemplateDictionary = false;
                CommonOptionsUtil.GetCommonOptionTemplateDictionary().Clear();
            }
        }

        /// <summary>
        /// The sequence has one step naming a real internal optimizer class and one naming a class
        /// that does not exist, so the rows show one success and one failure.
        /// </summary>
        [Fact]
        public void OptimizePage_RowsOfAnOptimizedTemplate()
        {
            XmlDocument doc = TestEnvironment.Xml("<sequence description='Optimized'><group name='Jobs'>"
                + "<step name='Clean profile' category='Recommended'><action><type>VMwareInternalClass</type><command>GarsaNex.OptimizerMechanism.CleanDefaultUserProfile</command>"
                + "<collection><actualValue>dirty</actualValue><expectedValue>clean</expectedValue></collection></action></step>"
                + "<step name='Missing' category='Optional'><action><type>VMwareInternalClass</type><command>GarsaNex.NoSuch</command></action></step>"
                + "</group></sequence>");
            // The rows read below carry results, so Optimize is expected to write its outcome into
            // doc itself; the two out values are not needed here.
            new OptimizationManager(doc).Optimize(false, out _, out _);
            // A fresh archive folder keeps this save apart from any archive left by other tests.
            HistoryManager.Instance.ArchiveFolder = TestEnvironment.NewFolder("Archive");
            Assert.True(HistoryBAL.SaveOptimizeResult("Optimized[2026_02_03_04_05_06].xml", doc));

            var rows = new List<OptimizeModel>();
            // GetOptimization fills the list passed by ref, one row per step under the sequence's
            // groups.
            new OptimizeBAL().GetOptimization(doc.SelectNodes("sequence/*"), ref rows);
            Assert.Equal(new[] { "Clean profile", "Missing" }, rows.Select(r => r.Step));
            Assert.All(rows, r => Assert.Equal("Jobs", r.Entity));
            Assert.Equal(new[] { "SUCCESS", "FAILED" }, rows.Select(r => r.Result));
            // RecommendedState is expected to come from the step's expectedValue, not its
            // actualValue.
            Assert.Equal("clean", rows[0].RecommendedState);
            Assert.False(rows[1].IsCollected);
            // The failed row's error text names the command that could not be resolved.
            Assert.Contains("GarsaNex.NoSuch", rows[1].Opterrorcode);
        }

        [Fact]
        public void Mediator_CallsTheRegisteredColleaguesOnly()
        {
            object received = null;
            int calls = 0;
            // The delegate counts its calls, so a second delivery or a delivery for another
            // message would show up in calls.
            System.Action<object> colleague = payload => { received = payload; calls++; };
            Mediator.Instance.Register("AppTemplateFolderChanged", colleague);
            Mediator.Instance.NotifyColleagues("AppTemplateFolderChanged", "payload");
            Mediator.Instance.NotifyColleagues("SomethingElse", "other");
            Assert.Equal("payload", received);
            Assert.Equal(1, calls);
            // KeepAlive keeps the delegate reachable until after both notifications, so the
            // garbage collector cannot reclaim it while the mediator is still dispatching.
            System.GC.KeepAlive(colleague);
        }

        [Fact]
        public void ReleaseVersionSelection_MovesBetweenLists()
        {
            // The sequence names the first known release id, so exactly that release is expected
            // in the include list.
            ReleaseVersionSelectionModel selection = LocalTemplate.LocalTemplateManager.GetOSReleaseVersionSeclection(
                TestEnvironment.Xml("<sequence osReleaseId='" + Common.ReleaseVersion.DicReleaseVer.Keys.First() + "'/>"));
            ReleaseVersionInfo included = selection.IncludeOSCollection.Single();
            Assert.DoesNotContain(selection.OtherOsCollection, r => r.ReleaseVersionId == included.ReleaseVersionId);
            ReleaseVersionInfo other = selection.OtherOsCollection.First();
            // Moving a release from the other list into the exclude list also removes it from the
            // other list.
            selection.MoveToExcludeList(other);
            Assert.Contains(other, selection.ExcludeOSCollection);
            Assert.DoesNotContain(other, selection.OtherOsCollection);
            // Taking a release out of the include list returns it to the other list.
            selection.MoveToOSListFromInclude(included);
            Assert.Empty(selection.IncludeOSCollection);
            Assert.Contains(included, selection.OtherOsCollection);
        }
    }
}
