using System;
using System.IO;
using System.Xml;
using GarsaNex.LocalTemplate;
using OSOT.Common;
using Xunit;

namespace GarsaNex.Tests
{
    /// <summary>
    /// The program keeps its state in statics and fixed folders, so every test class shares one
    /// collection and runs one at a time. The .runsettings points ProgramData, ALLUSERSPROFILE and
    /// HOME at /tmp/GarsaNex.Tests; the template root lies under CommonApplicationData, which is
    /// /usr/share under Mono. What the run creates is removed at its end.
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        public static readonly string Scratch = Path.Combine(Path.GetTempPath(), "GarsaNex.Tests");
        // The template root is "<CommonApplicationData>\VMware\...": its first folder is removed
        // at the end when the run made it.
        private static readonly string templateTop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VMware");
        private readonly bool templateTopExisted = Directory.Exists(templateTop);
        private readonly string startDirectory = Environment.CurrentDirectory;

        public TestEnvironment()
        {
            Directory.CreateDirectory(CAction.OsotWorkDir);
            Directory.CreateDirectory(LocalTemplateManager.GetVMwareTemplatePath());
            Directory.CreateDirectory(LocalTemplateManager.GetMyTemplatesPath());
            // My Templates also lists the current directory.
            string cwd = Path.Combine(Scratch, "cwd");
            Directory.CreateDirectory(cwd);
            Environment.CurrentDirectory = cwd;
        }

        public static string NewFolder(string name)
        {
            string path = Path.Combine(Scratch, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static XmlDocument Xml(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = startDirectory;
            if (!templateTopExisted && Directory.Exists(templateTop))
            {
                Directory.Delete(templateTop, true);
            }
            if (Directory.Exists(Scratch))
            {
                Directory.Delete(Scratch, true);
            }
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<TestEnvironment>
    {
    }
}
