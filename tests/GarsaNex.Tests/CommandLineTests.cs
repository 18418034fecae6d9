/*
 * Drives the command-line parser through accepted and rejected argument lists and checks the
 * statics it fills. It then calls ConsoleModel's private steps through reflection on a template
 * written to a test folder. Each parse first resets those statics and swallows console output, so
 * a test sees only its own arguments. The last test follows a run in order: common options change
 * which steps are selected, a saved selection file changes them again, and filtering drops
 * unselected steps and steps already in place. The remaining steps then run a test class that
 * counts its runs, and the run is archived.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using GarsaNex.CLI;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.AnalyzeViewModel;
using Newtonsoft.Json;
using OSOT.Common;
using Xunit;

namespace GarsaNex.Tests
{
    /// <summary>
    /// Shares the xUnit collection with AnalysisTests, so the two classes never run at the same
    /// time while these tests swap Console.Out and reset parser statics.
    /// </summary>
    [Collection("Program")]
    public class CommandLineTests
    {
        // CmdOptions keeps what it parsed in statics, as one process parses once.
        private static bool Parse(params string[] args)
        {
            // Resets the parser's statics so that a value left by an earlier parse can't make a
            // later assertion pass. SyncToDefaultUser goes back to true so the -SyncHkcuToHku
            // Disable check can see it turn false.
            CmdOptions.Level = CmdOptions.Template = CmdOptions.ReportFile = CmdOptions.SysprepPath = null;
            CmdOptions.OptimizationSelectionFilePath = CmdOptions.AnswerFileContent = null;
            CmdOptions.Verbose = CmdOptions.LaunchGui = CmdOptions.RestoreOptimizeAfterReboot = false;
            CmdOptions.CommonOptions = null;
            CmdOptions.FinalizeConfig = null;
            CommonOptionsModel.SyncToDefaultUser = true;
            CommonOptionsUtil.LockCommonOptionTemplateDictionary = false;
            // Parse_CommonOptions reads the entries that a single parse adds to this dictionary,
            // so it has to start empty.
            CommonOptionsUtil.GetCommonOptionTemplateDictionary().Clear();
            using (var output = new StringWriter())
            {
                TextWriter console = Console.Out;
                // Parse output is captured and thrown away, and the finally restores the console
                // even when Parse throws.
                Console.SetOut(output);
                try { return CmdOptions.Parse(args); }
                finally { Console.SetOut(console); }
            }
        }

        [Fact]
        public void Parse_OptimizeTemplateVerboseReport()
        {
            Assert.True(Parse("-o", "-t", "Windows 7", "-v", "-r", @"C:\reports"));
            // -o with no level after it sets the level to default.
            Assert.Equal("default", CmdOptions.Level);
            Assert.Equal("Windows 7", CmdOptions.Template);
            Assert.True(CmdOptions.Verbose);
            Assert.Equal(@"C:\reports", CmdOptions.ReportFile);
            // The template name is URL-decoded (%20 gives a space), and the quotes around the
            // report path are removed.
            Assert.True(Parse("-t", "My%20Template", "-r", "'C:\\r'"));
            Assert.Equal("My Template", CmdOptions.Template);
            Assert.Equal(@"C:\r", CmdOptions.ReportFile);

            // Rejected lists: -o followed by high, -t with no value, an option given where a value
            // belongs, -o twice, and an unknown switch.
            Assert.False(Parse("-o", "high"));
            Assert.False(Parse("-t"));
            Assert.False(Parse("-t", "-v"));
            Assert.False(Parse("-r", "-v"));
            Assert.False(Parse("-o", "-o"));
            Assert.False(Parse("-x"));
            // The bare word restoreOptimizeAfterReboot is accepted and also sets LaunchGui.
            Assert.True(Parse("restoreOptimizeAfterReboot"));
            Assert.True(CmdOptions.LaunchGui && CmdOptions.RestoreOptimizeAfterReboot);
        }

        [Fact]
        public void Parse_CommonOptions()
        {
            Assert.True(Parse("-o", "-VisualEffect", "Performance", "DisableHardwareAcceleration", "-Notification", "Enable",
                "-WindowsUpdate", "Disable", "-OfficeUpdate", "Enable", "-WindowsSearch", "EnableCortana", "SearchBoxAsIcon",
                "-StoreApp", "remove-all", "--exclude", "Calculator", "Photos", "-Background", "#112233", "DisableCustomization",
                "-Firewall", "Disable", "-Antivirus", "Enable", "-SecurityCenter", "Disable", "-Smartscreen", "Enable", "-HVCI", "Enable",
                "-SyncHkcuToHku", "Disable"));
            CommonOptionsModel options = CmdOptions.CommonOptions;
            // Performance sets BestPerformance. Enable for Notification leaves Disable false.
            // remove-all with --exclude Calculator Photos sets RemoveAllBuildInApps and the two
            // named apps but not Camera. DisableCustomization clears AllowUserChangeBackground.
            Assert.True(options.VisualEffect.BestPerformance, "options.VisualEffect.BestPerformance");
            Assert.False(options.VisualEffect.Balanced, "options.VisualEffect.Balanced");
            Assert.True(options.VisualEffect.DisableHardwareAcceleration, "options.VisualEffect.DisableHardwareAcceleration");
            Assert.False(options.Notification.Disable, "options.Notification.Disable");
            Assert.True(options.WindowsUpdate.DisableWindowsUpdate, "options.WindowsUpdate.DisableWindowsUpdate");
            Assert.False(options.OfficeUpdate.DisableOffice2016Update);
            Assert.True(options.WindowsSearch.KeepCortanaSearch, "options.WindowsSearch.KeepCortanaSearch");
            Assert.True(options.WindowsSearch.SearchBoxAsIcon, "options.WindowsSearch.SearchBoxAsIcon");
            Assert.True(options.BuildInApp.Cortana, "options.BuildInApp.Cortana");
            Assert.True(options.BuildInApp.RemoveAllBuildInApps, "options.BuildInApp.RemoveAllBuildInApps");
            Assert.True(options.BuildInApp.Calculator, "options.BuildInApp.Calculator");
            Assert.True(options.BuildInApp.Photos, "options.BuildInApp.Photos");
            Assert.False(options.BuildInApp.Camera, "options.BuildInApp.Camera");
            Assert.Equal("#112233", options.Background.ColorValue);
            Assert.True(options.Background.AllowSolidBackground, "options.Background.AllowSolidBackground");
            Assert.False(options.Background.AllowUserChangeBackground, "options.Background.AllowUserChangeBackground");
            // Enable reads as true: Firewall Disable gives false, Antivirus Enable true,
            // SecurityCenter Disable false, and Smartscreen and HVCI Enable true.
            Assert.Equal(new[] { false, true, false, true, true }, new[] { options.Security.Firewall, options.Security.Antivirus,
                options.Security.SecurityCenter, options.Security.Smartscreen, options.Security.Hvci });
            // -SyncHkcuToHku Disable turns off the static SyncToDefaultUser, which Parse had set
            // back to true.
            Assert.False(CommonOptionsModel.SyncToDefaultUser);
            // Each setting recorded the common-options template that applies it.
            var templates = CommonOptionsUtil.GetCommonOptionTemplateDictionary();
            Assert.Equal("VisualEffect.BestPerformance", templates["VisualEffect"]);
            Assert.Equal("Security.DisableFirewall", templates["Security_Firewall"]);
            Assert.Equal("Background.NotAllowUserChangeBackground", templates["Background_NotAllowUserChangeBackground"]);
            // Every recorded name must load as a built-in common-options template with at least
            // one step action.
            foreach (string resource in templates.Values)
                Assert.NotNull(CommonOptionsUtil.GetBuildInCommonOptionsTemplate(resource).SelectSingleNode("//step/action"));

            Assert.True(Parse("-StoreApp", "keep-all"));
            Assert.True(CmdOptions.CommonOptions.BuildInApp.KeepAllBuildInApps);

            // Each list must be refused: two visual-effect choices, a missing value, a word the
            // option doesn't take, an option where a value belongs, two search-box modes,
            // --exclude after keep-all, the app name Chess, Blue for the background, and -HVCI
            // alone.
            foreach (var bad in new[] {
                new[] { "-VisualEffect", "Balanced", "Quality" }, new[] { "-VisualEffect" }, new[] { "-Notification", "Off" },
                new[] { "-WindowsUpdate", "-o" }, new[] { "-OfficeUpdate", "Maybe" }, new[] { "-WindowsSearch", "SearchBoxAsIcon", "SearchBoxAsInputBox" },
                new[] { "-StoreApp", "keep-all", "--exclude", "Photos" }, new[] { "-StoreApp", "remove-all", "--exclude", "Chess" },
                new[] { "-Background", "Blue" }, new[] { "-Firewall", "On" }, new[] { "-HVCI" }, new[] { "-SyncHkcuToHku", "Yes" } })
            {
                Assert.False(Parse(bad), string.Join(" ", bad));
            }
        }

        [Fact]
        public void Parse_FilesGeneralizeAndFinalize()
        {
            string dir = TestEnvironment.NewFolder("Cli");
            string json = Path.Combine(dir, "selection.json");
            // Three files for the selection checks: JSON text, an empty file and an XML answer
            // file.
            File.WriteAllText(json, "{}");
            string empty = Path.Combine(dir, "empty.json");
            File.WriteAllText(empty, "");
            string answer = Path.Combine(dir, "unattend.xml");
            File.WriteAllText(answer, "<unattend/>");

            Assert.True(Parse("-o", "-ApplyOptimization", json));
            Assert.Equal(json, CmdOptions.OptimizationSelectionFilePath);
            // Only the existing non-empty JSON file is accepted; the empty file, the XML file, a
            // missing path and no path are refused.
            Assert.False(Parse("-ApplyOptimization", empty));
            Assert.False(Parse("-ApplyOptimization", answer));
            Assert.False(Parse("-ApplyOptimization", Path.Combine(dir, "missing.json")));
            Assert.False(Parse("-ApplyOptimization"));

            // -g takes an existing XML answer file and may be followed by -reboot. -generalize
            // works without a file, and -mdtg takes URL-encoded content, so %7B%7D decodes to {}.
            Assert.True(Parse("-g", answer, "-reboot"));
            Assert.Equal(answer, CmdOptions.SysprepPath);
            Assert.True(Parse("-generalize"));
            Assert.True(Parse("-mdtg", "%7B%7D", "-v"));
            Assert.Equal("{}", CmdOptions.AnswerFileContent);
            Assert.True(CmdOptions.Verbose);
            // A JSON file or a missing file after -g is refused.
            Assert.False(Parse("-g", json));
            Assert.False(Parse("-g", Path.Combine(dir, "missing.xml")));

            // -f 1 3 sets SideBySideComponentCleanup and DiskCleanUp but not NGEN, while all also
            // sets NGEN and ReleaseIPAddress.
            Assert.True(Parse("-f", "1", "3", "-shutdown"));
            Assert.True(CmdOptions.FinalizeConfig.SideBySideComponentCleanup && CmdOptions.FinalizeConfig.DiskCleanUp);
            Assert.False(CmdOptions.FinalizeConfig.NGEN);
            Assert.True(Parse("-finalize", "all"));
            Assert.True(CmdOptions.FinalizeConfig.NGEN && CmdOptions.FinalizeConfig.ReleaseIPAddress);
            // Refused: the value 12, -f with no value, -f together with -g, and -f given twice.
            Assert.False(Parse("-f", "12"));
            Assert.False(Parse("-f"));
            Assert.False(Parse("-g", "-f", "all"));
            Assert.False(Parse("-f", "1", "-f", "2"));
        }

        [Fact]
        public void Help_ListsTheTemplates()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // -h makes Parse return false after it prints the help, which lists -ApplyOptimization
            // and the built-in template names.
            try { Assert.False(CmdOptions.Parse(new[] { "-h" })); }
            finally { Console.SetOut(console); }
            string help = output.ToString();
            Assert.Contains("-ApplyOptimization", help);
            Assert.Contains(@"VMware Templates\Windows 7", help);
            Assert.Contains(@"VMware Templates\Windows 10 and Server 2016 or later", help);
            // -t takes a built-in template as the help lists it.
            Assert.Equal("Windows 7", new ConsoleModel(@"VMware Templates\Windows 7", "default", false, null, null, null).TemplateInfo.Name);
        }

        private static object Call(object target, string method, params object[] args)
        {
            // Finds a non-public instance method by name and argument count. Single throws when
            // none or more than one matches, so a renamed or overloaded private method fails the
            // test here.
            return target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        private static XmlDocument Template(ConsoleModel model)
        {
            // The model's private _xmlDoc is the document its steps edit, so changes made through
            // Call show up in the document this returns.
            return (XmlDocument)typeof(ConsoleModel).GetField("_xmlDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model);
        }

        private static string Selected(XmlDocument doc, string step)
        {
            // Reads a step's defaultSelected attribute as text; a missing step or attribute
            // throws.
            return doc.SelectSingleNode("//step[@name='" + step + "']").Attributes["defaultSelected"].Value;
        }

        /// <summary>
        /// The command names a test type by its assembly-qualified name, and CountedStep.Runs
        /// counts how many such steps ran.
        /// </summary>
        private const string InternalStep = "<action><type>VMwareInternalClass</type><command>GarsaNex.Tests.CountedStep, GarsaNex.Tests</command></action>";

        /// <summary>
        /// Its collection already has the actual value equal to the expected one, so
        /// FilterItemsByCondition is expected to drop this step.
        /// </summary>
        private const string ServiceStep = "<step name='Service in place' defaultSelected='true'><action><type>Service</type><serviceName>VSS</serviceName><startMode>Disabled</startMode>"
            + "<collection><actualValue>Disabled</actualValue><expectedValue>Disabled</expectedValue><meetCondition/></collection></action></step>";

        // Steps of the internal-class type run under Mono; the service step is already in place.
        private const string CliTemplate = "<sequence name='Cli test' version='1.0' supportCommonOptions='true'><group name='Root'><group name='Jobs'>"
            + "<step name='Toasts' useCaseCategory='Notification' defaultSelected='true'>" + InternalStep + "</step>"
            + "<step name='Updates' useCaseCategory='WindowsUpdate' defaultSelected='false'>" + InternalStep + "</step>"
            + "<step name='Effects' useCaseCategory='VisualEffect' defaultSelected='true'>" + InternalStep + "</step>"
            + "<step name='Tips' defaultSelected='true'>" + InternalStep + "</step>"
            + ServiceStep + "</group></group></sequence>";

        // ConsoleModel's run starts with the OS filter and the system information, which read WMI
        // and fail under Mono; its other steps are called here in the order it calls them.
        [Fact]
        public void ConsoleModel_CommonOptionsSelectionFileAndOptimization()
        {
            string dir = TestEnvironment.NewFolder("Console");
            string templatePath = Path.Combine(dir, "cli.xml");
            File.WriteAllText(templatePath, CliTemplate);

            Assert.True(Parse("-o", "-t", templatePath, "-Notification", "Enable", "-WindowsUpdate", "Disable", "-VisualEffect", "Quality"));
            var model = new ConsoleModel(CmdOptions.Template, CmdOptions.Level, false, null, CmdOptions.CommonOptions, null);
            Assert.Equal("Cli test", model.TemplateInfo.Name);
            Assert.Equal("true", model.TemplateInfo.SupportCommonOptions);
            XmlDocument doc = Template(model);
            // Selection follows useCaseCategory. Notification Enable deselects Toasts,
            // WindowsUpdate Disable selects Updates although the template had false, and
            // VisualEffect Quality deselects Effects. Tips has no category and stays true.
            Call(model, "UpdateTemplateByCommonOptions", CmdOptions.CommonOptions);
            Assert.Equal("false", Selected(doc, "Toasts"));
            Assert.Equal("true", Selected(doc, "Updates"));
            Assert.Equal("false", Selected(doc, "Effects"));
            Assert.Equal("true", Selected(doc, "Tips"));

            // A later run with -SyncHkcuToHku Disable reads the record this run saved, which keeps
            // the copy to the default user on; the command line's choice holds and is saved.
            Call(model, "SaveOptimizationRecord", doc);
            string syncTemplate = Path.Combine(dir, "sync.xml");
            File.WriteAllText(syncTemplate, CliTemplate.Replace(ServiceStep, ""));
            Assert.True(Parse("-o", "-t", syncTemplate, "-SyncHkcuToHku", "Disable"));
            var sync = new ConsoleModel(CmdOptions.Template, CmdOptions.Level, false, null, CmdOptions.CommonOptions, null);
            // History from this run goes to a fresh archive folder.
            HistoryManager.Instance.ArchiveFolder = TestEnvironment.NewFolder("Archive");
            sync.AnalysisAndOptimize();
            Assert.False(CommonOptionsModel.SyncToDefaultUser);
            Call(sync, "SaveOptimizationRecord", Template(sync));
            Assert.Contains("\"SyncToDefaultUser\":false", File.ReadAllText(CAction.OptimizedTemplateDataFilePath));
            // The record is deleted so that the next part doesn't start from it.
            File.Delete(CAction.OptimizedTemplateDataFilePath);

            // A saved selection: its items set the steps' selection.
            var record = new OptimizationRecord();
            // One saved item, group Jobs and step Tips with false, which is expected to deselect
            // Tips once validated and applied.
            record.TemplateItemList.Add(new TemplateItem("Jobs", "Tips", false));
            string selection = Path.Combine(dir, "selection.json");
            File.WriteAllText(selection, JsonConvert.SerializeObject(record));
            Assert.True(Parse("-o", "-t", templatePath, "-ApplyOptimization", selection));
            model = new ConsoleModel(CmdOptions.Template, CmdOptions.Level, false, null, CmdOptions.CommonOptions, CmdOptions.OptimizationSelectionFilePath);
            doc = Template(model);
            Assert.True((bool)Call(model, "ValidateImportedSelection", selection));
            Call(model, "UpdateTemplateByOptimizationRecord", record.TemplateItemList);
            Assert.Equal("false", Selected(doc, "Tips"));

            // A TemplateItemList that is a number instead of a list fails validation. With verbose
            // on, the model prints the format message, which is captured here.
            string malformed = Path.Combine(dir, "malformed.json");
            File.WriteAllText(malformed, "{ \"TemplateItemList\": 5 }");
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                var verbose = new ConsoleModel(templatePath, "default", true, null, null, malformed);
                Assert.False((bool)Call(verbose, "ValidateImportedSelection", malformed));
            }
            finally { Console.SetOut(console); }
            Assert.Contains("doesn't support content format", output.ToString());

            // After analysis: unselected steps and steps already in place are left out, the rest
            // is optimized and the run saved to history.
            Call(model, "FilterItems");
            Call(model, "FilterItemsByCondition", doc);
            Assert.Equal(new[] { "Toasts", "Effects" }, doc.SelectNodes("//step").Cast<XmlNode>().Select(n => n.Attributes["name"].Value));

            HistoryManager.Instance.ArchiveFolder = TestEnvironment.NewFolder("Archive");
            // Runs is static and counts across tests, so it is reset before the run.
            CountedStep.Runs = 0;
            Call(model, "DoOptimization", OperationType.Optimization);
            Assert.Equal(new[] { "SUCCESS", "SUCCESS" }, doc.SelectNodes("//step/action/optimization/result").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal(2, CountedStep.Runs);
            // The run is archived as one file whose name begins with the template name and a
            // bracket.
            Assert.Single(Directory.GetFiles(HistoryManager.Instance.ArchiveFolder), f => Path.GetFileName(f).StartsWith("Cli test["));
        }
    }
}
