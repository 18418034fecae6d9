/*
 * Finds, names and loads the application's XML step-sequence templates, which come from two
 * sources: XML resources built into the executing assembly and .xml files on disk. The listing
 * methods scan the VMware template path, the My Templates path and the working directory, and wrap
 * each template in a TemplateFile whose prefixed name ("VMware\..." or "MyTemplates\...") marks
 * its group. A built-in template is listed only when no file on disk has the same template name.
 * LoadTemplate turns a name or path from these listings into an XmlDocument, and
 * TemplateContentByCopy uses it to start a new template from an existing one. All state is static:
 * the repository folder, which is saved to user settings, and a cache of built-in template names
 * filled on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using OSOT.Common;
using GarsaNex.Common;
using GarsaNex.LocalTemplate;
using _Logger;
using System.Linq;

namespace GarsaNex.DataAccess
{
    public class TemplateCollectionManager
    {
        /// <summary>
        /// Set by the static constructor to the application's base directory; used as the
        /// repository folder when no other folder is configured.
        /// </summary>
        public static string DEFAULT_REPOSITORY_PATH;

        public const string MASTER_TEMPLATE = "Windows 7";

        /// <summary>
        /// Suffix added to every built-in template name so that LoadTemplate can tell it apart from
        /// a file name, e.g. "Windows 7 (built-in)".
        /// </summary>
        public static string VMWARE_TEMPLATE_NAME_POSTFIX = " (built-in)";

        /// <summary>
        /// Repository folder, normally ending in a backslash (see fixReposPath). It stays null
        /// until a saved setting or the AppTemplateFolder setter supplies a value.
        /// </summary>
        private static string _templateFolderPath;

        private static string VMWARE_TEMPLATE_NAME_PREFIX = "VMware\\";

        private static string MYTEMPLATES_TEMPLATE_PREFIX = "MyTemplates\\";

        /// <summary>
        /// Cache of built-in names with the suffix, filled by the first call to
        /// LoadEmbeddedTemplateNames and returned by reference after that.
        /// </summary>
        private static List<string> embeddedTemplateNames = null;

        public static string AppTemplateFolder
        {
            get
            {
                return _templateFolderPath;
            }
            set
            {
                // Trims the input, and does nothing when it matches the current folder, so the
                // settings are not saved again. An empty input falls back to the saved setting,
                // and then, through fixReposPath, to DEFAULT_REPOSITORY_PATH. The trimmed input
                // itself is what gets saved.
                var _value = value.Trim();
                if (_value.Equals(_templateFolderPath))
                    return;
                _templateFolderPath = _value;
                if (_templateFolderPath.Length == 0)
                    _templateFolderPath = Properties.Settings.Default.template_repos.Trim();
                fixReposPath();
                Properties.Settings.Default.template_repos = _value;
                Properties.Settings.Default.Save();
            }
        }

        static TemplateCollectionManager()
        {
            DEFAULT_REPOSITORY_PATH = System.AppDomain.CurrentDomain.BaseDirectory;
            // With no saved folder, _templateFolderPath is left unset here.
            if (Properties.Settings.Default.template_repos != string.Empty)
            {
                _templateFolderPath = Properties.Settings.Default.template_repos.Trim();
                fixReposPath();
            }
        }

        /// <summary>
        /// Normalises the folder so that GetTemplateFilePath can join a file name straight on.
        /// Empty becomes the default folder; "C:\Repo" becomes "C:\Repo\". The default folder is
        /// never changed, so IsDefaultRepos can compare it by plain string equality.
        /// </summary>
        private static void fixReposPath()
        {
            _templateFolderPath = _templateFolderPath.Trim();
            if (_templateFolderPath.Length == 0)
                _templateFolderPath = DEFAULT_REPOSITORY_PATH;
            else if (!_templateFolderPath.EndsWith(@"\") && !_templateFolderPath.Equals(DEFAULT_REPOSITORY_PATH))
                _templateFolderPath += @"\";
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the shared cache.
        /// </summary>
        public static string[] GetEmbeddedTemplateNames()
        {
            var names = new List<string>();
            names.AddRange(LoadEmbeddedTemplateNames());
            return names.ToArray();
        }

        /// <summary>
        /// Scans the manifest resources once. With the assembly's simple name "X", the prefix is
        /// "X.Templates.", and the resource "X.Templates.Windows 7.xml" becomes "Windows 7
        /// (built-in)". Resources whose names contain ".CommonOptions." are skipped, as is anything
        /// outside the prefix or not ending in ".xml". The list is sorted alphabetically.
        /// </summary>
        private static List<string> LoadEmbeddedTemplateNames()
        {
            if (embeddedTemplateNames == null)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var names = assembly.GetManifestResourceNames();
                var prefix = assembly.FullName.Split(',')[0] + ".Templates.";
                embeddedTemplateNames = new List<string>();
                foreach (var name in names)
                {
                    if (name.Contains(".CommonOptions."))
                        continue;
                    if (name.StartsWith(prefix) && name.EndsWith(".xml"))
                    {
                        var local_name = name.Substring(prefix.Length, name.Length - prefix.Length - ".xml".Length);
                        local_name += VMWARE_TEMPLATE_NAME_POSTFIX;
                        embeddedTemplateNames.Add(local_name);
                    }
                }
                embeddedTemplateNames.Sort();
            }
            return embeddedTemplateNames;
        }

        /// <summary>
        /// Gives the VMware entries first, then the My Templates entries. The TemplateDirectory
        /// objects the two calls fill are thrown away here.
        /// </summary>
        public static List<TemplateFile> GetAllTemplateFiles()
        {
            var templateFiles = new List<TemplateFile>();
            TemplateDirectory templateDirectory;
            var vmwareTemplates = GetVMwareTemplate(out templateDirectory);
            TemplateDirectory myTemplateDirectory;
            var myTemplates = GetMyTemplatesTemplate(out myTemplateDirectory);

            templateFiles.AddRange(vmwareTemplates);
            templateFiles.AddRange(myTemplates);
            return templateFiles;
        }

        /// <summary>
        /// Lists the read-only VMware group in two passes. The first reads each .xml file in the
        /// VMware template path while holding LocalTemplateManager.fileLock. The second adds each
        /// built-in template whose name was not matched by a file. A file that fails to load or
        /// parse is logged at Debug level and skipped, so one bad file does not stop the listing.
        /// </summary>
        public static List<TemplateFile> GetVMwareTemplate(out TemplateDirectory templateDirectory)
        {
            templateDirectory = new TemplateDirectory();
            templateDirectory.Type = TemplateType.VMware;
            templateDirectory.Name = "VMware Fling Templates (Read Only)";
            var templateFiles = new List<TemplateFile>();
            var templateNames = LoadEmbeddedTemplateNames();
            var dir = new DirectoryInfo(LocalTemplateManager.GetVMwareTemplatePath());
            lock (LocalTemplateManager.fileLock)
            {
                foreach (var file in dir.GetFiles())
                {
                    var ext = file.Extension;
                    if (ext.Equals(".xml"))
                    {
                        try
                        {
                            var doc = new XmlDocument();
                            doc.Load(file.FullName);
                            var templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(doc);
                            var name = templateInfo.Name;
                            // Drops the built-in name whose text without the suffix equals this
                            // file's template name, so the same template is not listed twice. It
                            // works on the list LoadEmbeddedTemplateNames returns.
                            templateNames.RemoveAll(item => name.Equals(GetBuiltInTemplateOriginalName(item)));
                            var templateItem = new TemplateFile();
                            templateItem.Name = name;
                            templateItem.Path = file.FullName;
                            templateItem.NameWithPreFix = VMWARE_TEMPLATE_NAME_PREFIX + name;
                            templateItem.ParentNode = templateDirectory;
                            templateItem.TemplateInfo = templateInfo;
                            templateDirectory.TemplateFiles.Add(templateItem);
                            templateFiles.Add(templateItem);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(LogLevel.Debug, file.FullName + " " + ex.Message);
                        }
                    }
                }
            }
            // Only built-ins with no matching file are left at this point.
            foreach (var name in templateNames)
            {
                var originalName = GetBuiltInTemplateOriginalName(name);
                var doc = LoadTemplate(name);
                var templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(doc);
                var templateItem = new TemplateFile();
                templateItem.Name = originalName;
                // For a built-in template, Path keeps the suffixed name instead of a file path;
                // LoadTemplate sees the suffix and loads the resource.
                templateItem.Path = name;
                templateItem.NameWithPreFix = VMWARE_TEMPLATE_NAME_PREFIX + originalName;
                templateItem.ParentNode = templateDirectory;
                templateItem.TemplateInfo = templateInfo;
                templateDirectory.TemplateFiles.Add(templateItem);
                templateFiles.Add(templateItem);
            }
            return templateFiles;
        }

        /// <summary>
        /// Scans the working directory and then the My Templates path, adding entries to
        /// templateDirectory in that order. The list it returns has the My Templates files first
        /// and the working-directory files after them.
        /// </summary>
        public static List<TemplateFile> GetMyTemplatesTemplate(out TemplateDirectory templateDirectory)
        {
            templateDirectory = new TemplateDirectory();
            templateDirectory.Type = TemplateType.MyTemplates;
            templateDirectory.Name = "My Templates";
            var templateFiles = GetTemplates(System.Environment.CurrentDirectory, ref templateDirectory);
            var myTemplateFiles = GetTemplates(LocalTemplateManager.GetMyTemplatesPath(), ref templateDirectory);
            myTemplateFiles.AddRange(templateFiles);
            return myTemplateFiles;
        }

        /// <summary>
        /// Reads each top-level .xml file in the folder and skips templates with a null or empty
        /// name. A file that fails to load is logged at Debug level and skipped. Each entry is
        /// added both to templateDirectory.TemplateFiles and to the returned list.
        /// </summary>
        private static List<TemplateFile> GetTemplates(string templateDirectoryPath, ref TemplateDirectory templateDirectory)
        {
            var templateFiles = new List<TemplateFile>();
            DirectoryInfo dir = new DirectoryInfo(templateDirectoryPath);
            foreach (var file in dir.GetFiles())
            {
                var ext = file.Extension;
                if (ext.Equals(".xml"))
                {
                    try
                    {
                        var doc = new XmlDocument();
                        doc.Load(file.FullName);
                        var templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(doc);
                        if (string.IsNullOrEmpty(templateInfo.Name))
                            continue;
                        var templateItem = new TemplateFile();
                        templateItem.Name = templateInfo.Name;
                        templateItem.Path = file.FullName;
                        templateItem.ParentNode = templateDirectory;
                        templateItem.TemplateInfo = templateInfo;
                        templateDirectory.TemplateFiles.Add(templateItem);
                        templateItem.NameWithPreFix = MYTEMPLATES_TEMPLATE_PREFIX + templateItem.Name;
                        templateFiles.Add(templateItem);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(LogLevel.Debug, file.FullName + " " + ex.Message);
                    }
                }
            }
            return templateFiles;
        }

        /// <summary>
        /// Returns the sorted names, without ".xml", of the top-level .xml files in the repository
        /// folder, or an empty array when that folder does not exist.
        /// </summary>
        private static string[] LoadDirectoryTemplateNames()
        {
            var names = new List<string>();
            if (Directory.Exists(AppTemplateFolder))
            {
                var files = Directory.GetFiles(AppTemplateFolder, "*" + ".xml", SearchOption.TopDirectoryOnly);
                foreach (string path in files)
                {
                    string name = Path.GetFileName(path);
                    name = name.Substring(0, name.Length - (".xml".Length));
                    names.Add(name);
                }
                names.Sort();
            }
            return names.ToArray();
        }

        /// <summary>
        /// Joins the name straight onto the folder, relying on fixReposPath's trailing backslash:
        /// "C:\Repo\" + "Win" gives "C:\Repo\Win.xml".
        /// </summary>
        private static string GetTemplateFilePath(string templateName)
        {
            return _templateFolderPath + templateName + ".xml";
        }

        /// <summary>
        /// Maps the running OS version to the path of a VMware-group template, found by its
        /// prefixed name. The Path is a file path when a disk file supplied the template, or the
        /// suffixed built-in name otherwise; either one can be passed to LoadTemplate. Any version
        /// not listed falls back to the Windows 7 template. The release id read here does not
        /// affect the choice.
        /// </summary>
        public static string GetDefautTemplateByOS()
        {
            TemplateDirectory templateDirectory = new TemplateDirectory();
            var templates = GetVMwareTemplate(out templateDirectory);
            var template = string.Empty;
            OSVERSION osVersion = CommonHelper.GetCurrentOSVersion();
            int majorVersionReleaseId = CommonHelper.GetCurrentOSReleaseVersion();
            switch (osVersion)
            {
                case OSVERSION.WINDOWS_7:
                    var file = templates.Where((item) => item.NameWithPreFix.Equals(@"VMware\Windows 7")).FirstOrDefault();
                    template = file.Path;
                    break;
                case OSVERSION.WINDOWS_8:
                    file = templates.Where((item) => item.NameWithPreFix.Equals(@"VMware\Windows 8")).FirstOrDefault();
                    template = file.Path;
                    break;
                case OSVERSION.WINDOWS_8_1:
                    file = templates.Where((item) => item.NameWithPreFix.Equals(@"VMware\Windows 8.1")).FirstOrDefault();
                    template = file.Path;
                    break;
                case OSVERSION.WINDOWS_SERVER_2008:
                case OSVERSION.WINDOWS_SERVER_2008_R2:
                case OSVERSION.WINDOWS_SERVER_2012:
                case OSVERSION.WINDOWS_SERVER_2012_R2:
                    file = templates.Where((item) => item.NameWithPreFix.Equals(@"VMware\WindowsServer 2008-2012")).FirstOrDefault();
                    template = file.Path;
                    break;
                case OSVERSION.WINDOWS_10:
                case OSVERSION.WINDOWS_SERVER_2016:
                case OSVERSION.WINDOWS_SERVER_2019:
                    var template_name = @"VMware\Windows 10 and Server 2016 or later";
                    file = templates.Where(item => item.NameWithPreFix.Equals(template_name)).FirstOrDefault();
                    template = file.Path;
                    break;
                default:
                    file = templates.Where((item) => item.NameWithPreFix.Equals(@"VMware\Windows 7")).FirstOrDefault();
                    template = file.Path;
                    break;
            }
            return template;
        }

        /// <summary>
        /// Resolves a template in a set order. Null gives the built-in MASTER_TEMPLATE. A name with
        /// the built-in suffix gives that resource. Anything ending in ".xml" (any letter case) is
        /// loaded as a file path. Otherwise a same-named file in the repository folder is used if
        /// one exists, and the last choice is a built-in resource of that name. For example,
        /// "Windows 8 (built-in)" loads the resource "Windows 8", while "Foo" loads
        /// "&lt;repo&gt;\Foo.xml" if that file exists.
        /// </summary>
        public static XmlDocument LoadTemplate(string template)
        {
            if (template == null)
            {
                return LoadEmbeddedTemplate(MASTER_TEMPLATE);
            }
            if (template.EndsWith(VMWARE_TEMPLATE_NAME_POSTFIX))
            {
                template = template.Substring(0, template.Length - VMWARE_TEMPLATE_NAME_POSTFIX.Length);
                return LoadEmbeddedTemplate(template);
            }
            if (template.ToLower().EndsWith(".xml"))
            {
                return LoadFileTemplate(template);
            }
            var filePath = GetTemplateFilePath(template);
            if (System.IO.File.Exists(filePath))
            {
                return LoadFileTemplate(filePath);
            }
            return LoadEmbeddedTemplate(template);
        }

        /// <summary>
        /// Starts a new template from an existing one. The root element must be &lt;sequence&gt;.
        /// Each attribute is set when present and created when absent: name becomes the given name;
        /// author, authorEmail and website are cleared; version is reset to "1.0"; uid gets a
        /// freshly generated value, which is also returned through the out parameter.
        /// </summary>
        public static XmlDocument TemplateContentByCopy(string templatePath, string name, out string uid)
        {
            var xmlDoc = LoadTemplate(templatePath);
            XmlNode sequenceNode = xmlDoc.SelectSingleNode("sequence");
            if (sequenceNode.Attributes["name"] != null)
            {
                sequenceNode.Attributes["name"].Value =name;
            }
            else
            {
                var attribute = xmlDoc.CreateAttribute("name");
                attribute.Value = name;
                sequenceNode.Attributes.Append(attribute);
            }

            if (sequenceNode.Attributes["author"] != null)
            {
                sequenceNode.Attributes["author"].Value = "";
            }
            else
            {
                var attribute = xmlDoc.CreateAttribute("author");
                attribute.Value = "";
                sequenceNode.Attributes.Append(attribute);
            }

            if (sequenceNode.Attributes["authorEmail"] != null)
            {
                sequenceNode.Attributes["authorEmail"].Value = "";
            }
            else
            {
                var attribute = xmlDoc.CreateAttribute("authorEmail");
                attribute.Value = "";
                sequenceNode.Attributes.Append(attribute);
            }

            if (sequenceNode.Attributes["version"] != null)
            {
                sequenceNode.Attributes["version"].Value = "1.0";
            }
            else
            {
                var attribute = xmlDoc.CreateAttribute("version");
                attribute.Value = "1.0";
                sequenceNode.Attributes.Append(attribute);
            }

            uid = LocalTemplateManager.GenerateUID();
            if (sequenceNode.Attributes["uid"] != null)
            {
                sequenceNode.Attributes["uid"].Value = uid;
            }
            else
            {
                var attribute = xmlDoc.CreateAttribute("uid");
                attribute.Value = uid;
                sequenceNode.Attributes.Append(attribute);
            }
            if (sequenceNode.Attributes["website"] != null)
            {
                sequenceNode.Attributes["website"].Value = "";
            }
            else
            {
                var attribute = xmlDoc.CreateAttribute("website");
                attribute.Value = "";
                sequenceNode.Attributes.Append(attribute);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Builds the resource name the same way LoadEmbeddedTemplateNames parses it, e.g. "Windows
        /// 7" becomes "X.Templates.Windows 7.xml". A missing resource throws instead of returning
        /// null.
        /// </summary>
        private static XmlDocument LoadEmbeddedTemplate(string name)
        {
            var doc = new XmlDocument();
            var assembly = Assembly.GetExecutingAssembly();
            var path = assembly.GetName().Name + ".Templates." + name + ".xml";
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new Exception("Embedded Resource not found: " + path);
                doc.Load(stream);
            }
            return doc;
        }

        /// <summary>
        /// A missing file only writes a message to the console and returns null, so callers must
        /// check the result. Malformed XML still throws from Load.
        /// </summary>
        private static XmlDocument LoadFileTemplate(string fileName)
        {
            if (!File.Exists(fileName))
            {
                var message = "File not found: " + fileName;
                Console.WriteLine(message);
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(fileName);
            return doc;
        }

        /// <summary>
        /// Writes a minimal one-group, one-step sequence to the repository folder under
        /// MASTER_TEMPLATE's name and then shows a WPF warning box. An existing file of that name
        /// is overwritten.
        /// </summary>
        private static void CreateSampleTemplate()
        {
            string TemplateText = "<sequence name=\"Sample Template\"><group name=\"Sample Group\" description=\"\"><step name=\"Sample Step\" description=\"\" /></group></sequence>";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(TemplateText);
            doc.Save(GetTemplateFilePath(MASTER_TEMPLATE));
            System.Windows.MessageBox.Show("The Templates folder is either empty or it doesn't contain a MasterTemplate.xml file." + "A sample MasterTemplate.xml will be added and will be set as default template.", "Template Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
        }

        public static bool IsDefaultRepos()
        {
            return DEFAULT_REPOSITORY_PATH.Equals(AppTemplateFolder);
        }

        /// <summary>
        /// Cuts off the suffix's length (11 characters) without checking that the suffix is there.
        /// "Windows 7 (built-in)" gives "Windows 7", but a name shorter than the suffix makes
        /// Substring throw.
        /// </summary>
        public static string GetBuiltInTemplateOriginalName(string embeddedTemplateName)
        {
            return embeddedTemplateName.Substring(0, embeddedTemplateName.Length - VMWARE_TEMPLATE_NAME_POSTFIX.Length);
        }

        /// <summary>
        /// Replaces the text of the first &lt;data&gt; element under action/params of the first
        /// step with the given name. Nothing happens for a null document or when no node matches.
        /// </summary>
        public static void UpdateDataNodeByStepName(XmlDocument xmlDoc, string stepName,string dataContent)
        {
            if (xmlDoc != null)
            {
               var currentNode= xmlDoc.SelectSingleNode("//step[@name="+ ToXPathLiteral(stepName) + "]//action//params//data");
                if (currentNode != null)
                {
                    currentNode.InnerText = dataContent;
                }
            }
        }

        /// <summary>
        /// Quotes a value for use as an XPath string literal, which has no escape sequences. Single
        /// quotes are used when the value has none, double quotes when it has no double quote, and
        /// concat() when it has both: It's "x" becomes concat('It', "'", 's "x"'). A null value
        /// becomes ''.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            value = value ?? string.Empty;
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
