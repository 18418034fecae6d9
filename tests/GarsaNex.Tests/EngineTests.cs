/*
 * Runs the optimization engine end to end and tests its helpers. An XML sequence of four
 * internal-class steps is optimized and each step's result is checked. The run is archived through
 * HistoryBAL, read back by enumerating HistoryManager.Instance, rolled back and archived again.
 * Other tests put the registry and environment condition verifiers through every operator and
 * check that saved after-reboot state reaches a registered receiver. The rest check hive-name
 * parsing and hive load and unload failures. Tests that write the scratch HKCU key delete it in
 * finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.Common;
using GarsaNex.Model;
using GarsaNex.ConditionVerify;
using GarsaNex.OptimizerMechanism;
using GarsaNex.RestoreMechanism;
using Microsoft.Win32;
using Xunit;

namespace GarsaNex.Tests
{
    /// <summary>
    /// Both test classes here are in the Program collection, so xUnit does not run them in parallel
    /// with each other while they change the shared singletons, the registry and the environment.
    /// </summary>
    [Collection("Program")]
    public class EngineTests
    {
        /// <summary>
        /// A scratch key under HKEY_CURRENT_USER that the Registry gated step and the condition
        /// tests read. Each test that writes it deletes Software\GarsaNexTests afterwards, so no
        /// value carries over from one test to the next.
        /// </summary>
        private const string FlagKey = @"HKEY_CURRENT_USER\Software\GarsaNexTests";

        // Under Mono the user profile lies in the scratch folder that the .runsettings names, so
        // the profile step cleans a Default profile that the test made; elsewhere that would be
        // the machine's own, and the step names the test's counting optimizer instead.
        private static readonly bool OwnProfiles = Type.GetType("Mono.Runtime") != null;
        private static readonly string ProfileStep = OwnProfiles ? "GarsaNex.OptimizerMechanism.CleanDefaultUserProfile" : "GarsaNex.Tests.CountedStep, GarsaNex.Tests";

        // Four steps of the internal-class type: one that runs, one whose environment condition
        // fails, one gated by a registry value whose class does not exist, and one that reports
        // failure.
        private static readonly string Template = @"<sequence name='Engine test' description='Engine test'>
  <group name='Jobs'>
    <step name='Clean default profile'>
      <action><type>VMwareInternalClass</type><command>" + ProfileStep + @"</command></action>
    </step>
    <step name='Environment gated'>
      <conditions><condition><type>System environment</type><key>GARSANEX_TESTS_UNSET</key><operator>Equals</operator><value>x</value></condition></conditions>
      <action><type>VMwareInternalClass</type><command>GarsaNex.Tests.CountedStep, GarsaNex.Tests</command></action>
    </step>
    <step name='Registry gated'>
      <conditions><condition><type>Registry value</type><key>" + FlagKey + @"\Flag</key><operator>Equals</operator><value>on</value></condition></conditions>
      <action><type>VMwareInternalClass</type><command>GarsaNex.NoSuchOptimizer</command></action>
    </step>
    <step name='Reports failure'>
      <action><type>VMwareInternalClass</type><command>GarsaNex.Tests.FailingStep, GarsaNex.Tests</command></action>
    </step>
  </group>
</sequence>";

        /// <summary>
        /// Gets the result text of one step's action for the given kind, such as optimization or
        /// rollback. It returns null when the step has no such element, and the rollback check on
        /// Registry gated relies on that. The step name goes into the XPath unescaped, so it must
        /// not contain a single quote.
        /// </summary>
        private static string Result(XmlDocument doc, string step, string kind)
        {
            return doc.SelectSingleNode("//step[@name='" + step + "']/action/" + kind + "/result")?.InnerText;
        }

        // The History page lists the archive with foreach.
        private static System.Collections.Generic.List<HistoryDetails> Listed()
        {
            var list = new System.Collections.Generic.List<HistoryDetails>();
            // Builds a new list on each call, so a second call after another save sees the archive
            // as it is now.
            foreach (HistoryDetails entry in HistoryManager.Instance)
                list.Add(entry);
            return list;
        }

        [Fact]
        public void Optimize_ThenHistory_ThenRollback()
        {
            // Flag is set to on so the Registry gated condition passes. The step then runs and
            // fails on the class that does not exist, instead of being skipped.
            Registry.SetValue(FlagKey, "Flag", "on");
            // The parent of the current user's profile folder is the profiles root. For example,
            // C:\Users\me gives C:\Users, which holds the Default profile.
            string profiles = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            string stale = Path.Combine(profiles, "Default", "AppData", "LocalLow", "stale.txt");
            // The stale file is planted only under Mono, where Default lies in the scratch folder
            // and is not the machine's real profile.
            if (OwnProfiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(stale));
                File.WriteAllText(stale, "x");
            }
            try
            {
                XmlDocument doc = TestEnvironment.Xml(Template);
                var manager = new OptimizationManager(doc);
                // Optimize with false runs the optimization pass. The result elements are written
                // into doc itself, which is what the assertions below read.
                manager.Optimize(false, out _, out _);

                Assert.Equal("SUCCESS", Result(doc, "Clean default profile", "optimization"));
                if (OwnProfiles)
                {
                    // A successful clean leaves Local\Temp in place and removes the stale file
                    // under LocalLow.
                    Assert.True(Directory.Exists(Path.Combine(profiles, "Default", "AppData", "Local", "Temp")));
                    Assert.False(File.Exists(stale));
                }
                // One pass gives three outcomes. A failed condition gives SKIPPED. A passed
                // condition whose class cannot be loaded gives FAILED, with the class name in
                // errorString. A step that reports failure also gives FAILED.
                Assert.Equal("SKIPPED", Result(doc, "Environment gated", "optimization"));
                Assert.Equal("FAILED", Result(doc, "Registry gated", "optimization"));
                Assert.Contains("GarsaNex.NoSuchOptimizer", doc.SelectSingleNode("//step[@name='Registry gated']/action/optimization/errorString").InnerText);
                Assert.Equal("FAILED", Result(doc, "Reports failure", "optimization"));

                // A fresh archive folder means Listed sees only what this test saves, and
                // Assert.Single depends on that.
                HistoryManager.Instance.ArchiveFolder = TestEnvironment.NewFolder("Archive");
                // The same file name is passed to SaveRollbackResult later, and entries[0] is then
                // reported as rolled back.
                Assert.True(HistoryBAL.SaveOptimizeResult("Engine test[2026_01_02_03_04_05].xml", doc));
                var saved = Listed();
                Assert.Single(saved);
                Assert.Equal("Optimization", saved[0].OperationType);
                Assert.Equal(Environment.MachineName, saved[0].MachineName);

                // The History page rolls back the archived document and saves it again.
                XmlDocument archived = new XmlDocument();
                // TemplateName holds the path of the archived file, which is loaded into a new
                // document.
                archived.Load(saved[0].TemplateName);
                // Optimize with true runs the rollback pass over the archived results.
                new OptimizationManager(archived).Optimize(true, out _, out _);
                // On rollback the profile clean gives SKIPPED, and the failed Registry gated step
                // gets no rollback result element at all.
                Assert.Equal("SKIPPED", Result(archived, "Clean default profile", "rollback"));
                Assert.Null(Result(archived, "Registry gated", "rollback"));
                Assert.True(HistoryBAL.SaveRollbackResult("Engine test[2026_01_02_03_04_05].xml", archived));

                var entries = Listed();
                // The entries come back in the order Optimization then Rollback, and after the
                // rollback save the first is marked IsTemplateRollback.
                Assert.Equal(new[] { "Optimization", "Rollback" }, entries.Select(e => e.OperationType));
                Assert.True(entries[0].IsTemplateRollback);
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw if the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\GarsaNexTests", false);
            }
        }

        [Fact]
        public void Conditions_EachOperator_ForRegistryAndEnvironment()
        {
            // The same value, Enterprise, goes into the registry and the environment, so one list
            // of expectations checks both verifiers.
            Registry.SetValue(FlagKey, "Edition", "Enterprise");
            Environment.SetEnvironmentVariable("GARSANEX_TESTS_EDITION", "Enterprise");
            try
            {
                foreach (var verify in new[] {
                    Tuple.Create(ConditionVerifyFactory.CreateRegistryVerify(), FlagKey + @"\Edition"),
                    Tuple.Create(ConditionVerifyFactory.CreateSystemEnvVerify(), "GARSANEX_TESTS_EDITION") })
                {
                    Assert.True(verify.Item1.Verify(verify.Item2, "Equals", "Enterprise"));
                    Assert.False(verify.Item1.Verify(verify.Item2, "Equals", "Pro"));
                    Assert.True(verify.Item1.Verify(verify.Item2, "Not equal", "Pro"));
                    Assert.True(verify.Item1.Verify(verify.Item2, "Contains", "prise"));
                    Assert.False(verify.Item1.Verify(verify.Item2, "Not contain", "prise"));
                    // In and Not in take a comma-separated list, and Pro,Enterprise includes the
                    // value.
                    Assert.True(verify.Item1.Verify(verify.Item2, "In", "Pro,Enterprise"));
                    Assert.False(verify.Item1.Verify(verify.Item2, "Not in", "Pro,Enterprise"));
                    // Greater against A gives false for this text value, even though Enterprise
                    // sorts after A.
                    Assert.False(verify.Item1.Verify(verify.Item2, "Greater", "A"));
                }

                // A registry value that does not exist reads as empty; an unset variable never matches.
                var registry = ConditionVerifyFactory.CreateRegistryVerify();
                Assert.True(registry.Verify(FlagKey + @"\Missing", "Equals", ""));
                Assert.False(registry.Verify(@"HKEY_CURRENT_USER\Software\GarsaNexNoKey\Value", "Equals", "Enterprise"));
                // Even Not equal is false for a variable that is not set.
                Assert.False(ConditionVerifyFactory.CreateSystemEnvVerify().Verify("GARSANEX_TESTS_UNSET", "Not equal", "x"));
            }
            finally
            {
                // Setting the variable to null removes it from the process environment.
                Environment.SetEnvironmentVariable("GARSANEX_TESTS_EDITION", null);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\GarsaNexTests", false);
            }
        }

        /// <summary>
        /// Records the document that the after-reboot restore hands to the CONFIGURATION receiver,
        /// and whether restore mode was on during that call.
        /// </summary>
        private class Receiver : IActionReceiver
        {
            public XmlDocument Restored;
            public bool WasRestoreMode;

            public bool RestoreState(IActions actionObj)
            {
                // The cast holds because the only action this test saves is a RestoreOptimization.
                Restored = ((RestoreOptimization)actionObj).OptimizationResult;
                // IsRestoreMode is read inside the callback because the test finds it false once
                // RestoreState has returned.
                WasRestoreMode = OptimizeAfterReboot.IsRestoreMode;
                return true;
            }
        }

        [Fact]
        public void AfterReboot_SavedStateReachesTheConfigurationReceiver()
        {
            var receiver = new Receiver();
            // The receiver is registered before the restore so the saved CONFIGURATION action has
            // somewhere to go.
            OptimizeAfterReboot.UpdateReceivers(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, receiver);
            OptimizeAfterReboot.Instance.SaveState(new RestoreOptimization(
                OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, "restoreOptimization", TestEnvironment.Xml("<sequence name='after reboot'/>")));
            OptimizeAfterReboot.SaveInstance();

            // LoadInstance returns true here because SaveInstance has just stored a pending step.
            Assert.True(OptimizeAfterReboot.LoadInstance());
            OptimizeAfterReboot.Instance.RestoreState();

            Assert.Equal("after reboot", receiver.Restored.DocumentElement.GetAttribute("name"));
            Assert.True(receiver.WasRestoreMode);
            Assert.False(OptimizeAfterReboot.IsRestoreMode);
            // Restored steps are forgotten, so the next start has nothing to restore.
            OptimizeAfterReboot.SaveInstance();
            Assert.False(OptimizeAfterReboot.LoadInstance());
        }

        [Fact]
        public void SplitRegKey_AcceptsEachHiveName()
        {
            foreach (var hive in new[] {
                Tuple.Create("HKLM", RegistryHive.LocalMachine), Tuple.Create("HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine),
                Tuple.Create("hkcu", RegistryHive.CurrentUser), Tuple.Create("HKEY_CURRENT_USER", RegistryHive.CurrentUser),
                Tuple.Create("HKU", RegistryHive.Users), Tuple.Create("HKEY_USERS", RegistryHive.Users),
                Tuple.Create("HKCR", RegistryHive.ClassesRoot), Tuple.Create("HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot),
                Tuple.Create("HKCC", RegistryHive.CurrentConfig), Tuple.Create("HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig) })
            {
                // Short and long hive names, in any letter case, map to the matching RegistryHive.
                // The unchecked cast to uint matches the out parameter, because these hive values
                // have the high bit set.
                Assert.True(RegistryHelper.Instance.SplitRegKey(hive.Item1 + @"\Software\X", out uint root, out string key));
                Assert.Equal(unchecked((uint)hive.Item2), root);
                Assert.Equal(@"Software\X", key);
            }
            // An unknown hive is rejected, and so are a hive with no subkey and a hive followed by
            // an empty subkey.
            Assert.False(RegistryHelper.Instance.SplitRegKey(@"HKXX\Software", out _, out _));
            Assert.False(RegistryHelper.Instance.SplitRegKey("HKLM", out _, out _));
            Assert.False(RegistryHelper.Instance.SplitRegKey(@"HKLM\", out _, out _));
        }

        [Fact]
        public void HiveLoad_FailureComesBackThroughOutValues()
        {
            // A hive file that does not exist: the native call fails (or, under Mono, is missing).
            string hive = Path.Combine(TestEnvironment.NewFolder("Hive"), "NTUSER.DAT");
            // When Load fails it returns false, a non-zero code and a message that starts with the
            // tag passed in.
            Assert.False(RegistryHelper.Instance.Load(".", "[test]", @"HKEY_USERS\GarsaNexTests", hive, out int code, out string message));
            Assert.NotEqual(0, code);
            Assert.StartsWith("[test]", message);
            // Unload rejects NOHIVE as a hive and reports Invalid registry Key in the message.
            Assert.False(RegistryHelper.Instance.Unload(".", "[test]", @"NOHIVE\temp", out code, out message));
            Assert.Contains("Invalid registry Key", message);
        }
    }
}
