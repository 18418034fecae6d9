/*
 * Tests the generalize, finalize and Windows Update settings code against real registry values and
 * the program's templates. The generalize test loads the default answer file, applies the
 * architecture and JSON settings, and reloads the file from disk. It then switches the audit-mode
 * state in the registry and checks the sysprep step it generates. The finalize test parses -f
 * options and reads which steps end up selected. The update test backs up policy values and reads
 * back the recovery steps. Machine-wide values that change are held by KeptRegistryValue blocks
 * for the length of each test.
 */
using System.IO;
using System.Linq;
using System.Xml;
using GarsaNex.CLI;
using GarsaNex.DAL;
using GarsaNex.ViewModel.GeneralizeModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using OSOT.Common;
using Xunit;

namespace GarsaNex.Tests
{
    [Collection("Program")]
    public class GeneralizeFinalizeUpdateTests
    {
        /// <summary>
        /// Turns a slash path into a namespaced XPath by putting u: before every segment. For
        /// example, AutoLogon/Password/Value becomes u:AutoLogon/u:Password/u:Value under the given
        /// pass and component. It returns null when the node is absent.
        /// </summary>
        private static string Value(GeneralizeControl control, XmlDocument doc, string pass, string component, string path)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("u", GeneralizeControl.UNATTEND_NAMESPACE);
            return doc.SelectSingleNode("//u:settings[@pass='" + pass + "']/u:component[@name='" + component + "']/u:" + path.Replace("/", "/u:"), ns)?.InnerText;
        }

        [Fact]
        public void Generalize_AnswerFileSettingsAuditModeAndSteps()
        {
            const string setupState = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
            const string environment = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            // The architecture and image-state values are overwritten below, so a
            // KeptRegistryValue holds each of them for the whole block.
            using (new KeptRegistryValue(environment, "PROCESSOR_ARCHITECTURE"))
            using (new KeptRegistryValue(setupState, "ImageState"))
            {
                // With the machine architecture set to x86, UpdateSysprepByConditions writes x86
                // on every component, as the next assertion checks.
                Registry.SetValue(environment, "PROCESSOR_ARCHITECTURE", "x86");
                var control = new GeneralizeControl();
                control.LoadDefaultSysprepToXmlDoc("GarsaNex.Tools.default_unattend.xml", out XmlDocument doc, "source");
                control.UpdateSysprepByConditions(doc);
                Assert.All(doc.GetElementsByTagName("component").Cast<XmlElement>(), c => Assert.Equal("x86", c.GetAttribute("processorArchitecture")));

                // -mdtg hands the settings over as JSON.
                var setting = JsonConvert.DeserializeObject<SimpleAnswerFileSetting>(
                    "{\"TimeZone\":\"Pacific Standard Time\",\"InputLocale\":\"de-DE\",\"SystemLocale\":\"fr-FR\",\"AdminUsername\":\"admin\",\"AdminPassword\":\"Secret123\",\"Autologon\":false,\"CopyProfile\":false}");
                control.UpdateSysprepBySimpleAnswerFileSetting(doc, setting);
                Assert.Equal("Pacific Standard Time", Value(control, doc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "TimeZone"));
                Assert.Equal("de-DE", Value(control, doc, "oobeSystem", "Microsoft-Windows-International-Core", "InputLocale"));
                // SystemLocale from the JSON lands in the UserLocale element.
                Assert.Equal("fr-FR", Value(control, doc, "oobeSystem", "Microsoft-Windows-International-Core", "UserLocale"));
                Assert.Equal("admin", Value(control, doc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "UserAccounts/LocalAccounts/LocalAccount/Name"));
                Assert.Equal("Secret123", Value(control, doc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "AutoLogon/Password/Value"));
                // Autologon false is written as the text false under AutoLogon/Enabled, and
                // CopyProfile false goes to the specialize pass.
                Assert.Equal("false", Value(control, doc, "oobeSystem", "Microsoft-Windows-Shell-Setup", "AutoLogon/Enabled"));
                Assert.Equal("false", Value(control, doc, "specialize", "Microsoft-Windows-Shell-Setup", "CopyProfile"));

                // An external answer file is read as the program reads it.
                string external = Path.Combine(TestEnvironment.NewFolder("Answer"), "unattend.xml");
                doc.Save(external);
                control.LoadExternalSysprepToXmlDoc(external, out XmlDocument reloaded, "source");
                // After the save and reload, AutoLogon/Username holds the name given as
                // AdminUsername.
                Assert.Equal("admin", Value(control, reloaded, "oobeSystem", "Microsoft-Windows-Shell-Setup", "AutoLogon/Username"));

                // IMAGE_STATE_UNDEPLOYABLE counts as audit mode, and IMAGE_STATE_COMPLETE does
                // not.
                Registry.SetValue(setupState, "ImageState", "IMAGE_STATE_UNDEPLOYABLE");
                Assert.True(control.IsAuditMode());
                Registry.SetValue(setupState, "ImageState", "IMAGE_STATE_COMPLETE");
                Assert.False(control.IsAuditMode());

                // The selected ShellExecute step runs sysprep with generalize and oobe, and its
                // /unattend argument names the file in SYSPREP_ANSWER_FILE.
                XmlDocument steps = control.ConfigExecutionStep(null, doc);
                XmlNode command = steps.SelectSingleNode("/sequence/group/step[@defaultSelected='true']/action[type='ShellExecute']/command");
                Assert.Contains("sysprep.exe /generalize /oobe", command.InnerText);
                Assert.Contains("/unattend:" + GeneralizeControl.SYSPREP_ANSWER_FILE, command.InnerText);
            }
        }

        private static string[] SelectedTypes(XmlDocument doc)
        {
            // Returns the finalizeType of every step marked defaultSelected, in document order.
            return doc.SelectNodes("//step[@defaultSelected='true']").Cast<XmlElement>().Select(s => s.GetAttribute("finalizeType")).ToArray();
        }

        [Fact]
        public void Finalize_ParsedJobsSelectTheirSteps()
        {
            var finalize = new FinalizeDAL();
            // Parse accepts -f with job numbers 1 and 3 and keeps the choice in
            // CmdOptions.FinalizeConfig until RetriveCurrentValue reads it after the template
            // loads.
            Assert.True(CmdOptions.Parse(new[] { "-f", "1", "3" }));
            // ConsoleModel.FinalizeStep: load the template, then apply the parsed choice.
            finalize.LoadFinalizeXmlDoc();
            CmdOptions.FinalizeConfig.RetriveCurrentValue();
            // The other jobs go with any chosen one.
            Assert.Equal(new[] { "SideBySideComponentCleanup", "DiskCleanUp", "Others" }, SelectedTypes(finalize.getStepXml()));

            Assert.True(CmdOptions.Parse(new[] { "-f", "all" }));
            finalize.LoadFinalizeXmlDoc();
            CmdOptions.FinalizeConfig.RetriveCurrentValue();
            // Zeroing free space and the policy tool stay off where their programs are missing.
            Assert.Equal(finalize.getStepXml().SelectNodes("//step").Count - 2, SelectedTypes(finalize.getStepXml()).Length);
            Assert.DoesNotContain("Sdelete", SelectedTypes(finalize.getStepXml()));

            // Clearing DiskCleanUp on the config deselects its step straight away, without another
            // RetriveCurrentValue call. RemoveUnselectedStep then takes the unselected step out of
            // the XML.
            CmdOptions.FinalizeConfig.DiskCleanUp = false;
            Assert.DoesNotContain("DiskCleanUp", SelectedTypes(finalize.getStepXml()));
            finalize.RemoveUnselectedStep();
            Assert.Null(finalize.getStepXml().SelectSingleNode("//step[@finalizeType='DiskCleanUp']"));
        }

        [Fact]
        public void Update_TemplateStepsBackedUpAndReadBack()
        {
            const string policies = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
            // The try block is the body of the using, so the backup file is deleted before the
            // policy value is put back.
            using (new KeptRegistryValue(policies, "DeferQualityUpdates"))
            try
            {
                // DeferQualityUpdates is set to DWord 0 so the backup has a value to record.
                // DeferFeatureUpdates is not set here, and the checks below expect it to be
                // absent.
                Registry.SetValue(policies, "DeferQualityUpdates", 0, RegistryValueKind.DWord);
                var control = new WindowsUpdateSettingTemplateControl();
                control.LoadEnableWUStep();
                XmlDocument template = control.GetWindowsUpdateStepTemplate();
                // The plan's own values need the system information (WMI); the steps are the template's.
                Assert.Equal(8, template.SelectNodes("/sequence/group[@name='Enable Windows Update']/step").Count);

                // The backup keeps the values in place before the change, as steps that put them back.
                control.GenerateWuRecoverFile();
                // After the backup is written and RecoverWindowsUpdate runs, the same getter
                // returns steps that hold the backed-up values.
                new WindowsUpdateDal().RecoverWindowsUpdate();
                XmlDocument recover = control.GetWindowsUpdateStepTemplate();
                XmlNode kept = recover.SelectSingleNode("//step[.//valueName='DeferQualityUpdates']");
                // A value that was present is kept as an ADD step with its data, 0. An absent
                // value becomes a DELETEVALUE step whose name starts with Configure.
                Assert.Equal("ADD", kept.SelectSingleNode("action/command").InnerText);
                Assert.Equal("0", kept.SelectSingleNode(".//data").InnerText);
                XmlNode absent = recover.SelectSingleNode("//step[.//valueName='DeferFeatureUpdates']");
                Assert.Equal("DELETEVALUE", absent.SelectSingleNode("action/command").InnerText);
                Assert.StartsWith("Configure", absent.Attributes["name"].Value);
            }
            finally
            {
                // The backup file is removed so that no later run finds it.
                if (File.Exists(CAction.RecoverWindowsUpdateConfig)) File.Delete(CAction.RecoverWindowsUpdateConfig);
            }
        }
    }
}
