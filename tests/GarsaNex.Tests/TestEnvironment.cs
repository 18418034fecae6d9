using System;
using System.IO;
using System.Xml;
using GarsaNex.LocalTemplate;
using Microsoft.Win32;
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

    /// <summary>
    /// Puts a registry value back as it was found when disposed: the old value, or no value, or
    /// none of the keys on its path that did not exist.
    /// </summary>
    public sealed class KeptRegistryValue : IDisposable
    {
        private readonly RegistryKey hive;
        private readonly string subKey;
        private readonly string name;
        private readonly string createdKey;
        private readonly object value;
        private readonly RegistryValueKind kind;

        public KeptRegistryValue(string key, string name)
        {
            hive = key.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
            subKey = key.Substring(key.IndexOf('\\') + 1);
            this.name = name;
            string[] parts = subKey.Split('\\');
            for (int i = 1; i <= parts.Length && createdKey == null; i++)
            {
                string path = string.Join("\\", parts, 0, i);
                using (RegistryKey existing = hive.OpenSubKey(path))
                {
                    if (existing == null)
                        createdKey = path;
                }
            }
            if (createdKey == null)
            {
                using (RegistryKey existing = hive.OpenSubKey(subKey))
                {
                    value = existing.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    if (value != null)
                        kind = existing.GetValueKind(name);
                }
            }
        }

        public void Dispose()
        {
            if (createdKey != null)
            {
                hive.DeleteSubKeyTree(createdKey, false);
                return;
            }
            using (RegistryKey key = hive.OpenSubKey(subKey, true))
            {
                if (value != null)
                    key.SetValue(name, value, kind);
                else
                    key.DeleteValue(name, false);
            }
        }
    }

    /// <summary>
    /// Puts a file back as it was found when disposed: its old content, or no file.
    /// </summary>
    public sealed class KeptFile : IDisposable
    {
        private readonly string path;
        private readonly byte[] content;

        public KeptFile(string path)
        {
            this.path = path;
            content = File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Dispose()
        {
            if (content != null)
                File.WriteAllBytes(path, content);
            else
                File.Delete(path);
        }
    }

    /// <summary>
    /// The internal optimizer that the tests' steps name, so that they act on nothing but this
    /// count.
    /// </summary>
    public class CountedStep
    {
        public static int Runs;

        public bool Execute()
        {
            Runs++;
            return true;
        }
    }

    /// <summary>
    /// An internal optimizer that reports failure without throwing.
    /// </summary>
    public class FailingStep
    {
        public bool Execute()
        {
            return false;
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<TestEnvironment>
    {
    }
}
