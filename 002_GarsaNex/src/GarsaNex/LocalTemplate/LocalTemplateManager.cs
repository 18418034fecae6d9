/*
 * Manages template files stored on disk under a shared program-data folder. Static helpers read
 * template XML, whose root element is sequence, into marks, LocalTemplateInfo objects, OS
 * selections and change logs. They also write downloaded template content into the publisher
 * folder and copy a template into the My Templates folder under a non-clashing name. Folder and
 * config paths are all built from one root. Downloads are serialized through the shared fileLock,
 * and a path check keeps each written file inside its target folder. TemplateDirectory groups
 * template files under a type and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows;
using OSOT.Common;
using GarsaNex.Common;
using GarsaNex.DataAccess;
using System.Windows.Forms;
using OSOT.CloudTemplate;
using GarsaNex.Model;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace GarsaNex.LocalTemplate
{
    public class TemplateDirectory
    {
        public TemplateType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ObservableCollection raises change notifications, so bound views update when files are
        /// added or removed.
        /// </summary>
        private ObservableCollection<TemplateFile> templateFiles = new ObservableCollection<TemplateFile>();
        public ObservableCollection<TemplateFile> TemplateFiles
        {
            get { return templateFiles; }
            set { templateFiles = value; }
        }
    }

    public class LocalTemplateManager
    {
        /// <summary>
        /// Shared by every caller in the process; DownloadPublicTemplate holds it while writing, so
        /// two downloads never write at the same moment.
        /// </summary>
        public static object fileLock = new object();
        /// <summary>
        /// Computed once when the type is first used, so the My Templates path is fixed for the
        /// rest of the process.
        /// </summary>
        private static string myTemplatePath = GetMyTemplatesPath();

        /// <summary>
        /// Query the oses which are supported by the local template file
        /// </summary>
        /// <param name="templateFile">local template file</param>
        /// <returns></returns>
        public static string GetTemplateSupportedOS(TemplateFile templateFile)
        {
            string retStr = string.Empty;
            string localTemplatePath = templateFile.Path;
            // Returns the runOnOs attribute of the root sequence element through CommonHelper,
            // without building an OSSelectionModel as GetOSSeclection does.
            XmlDocument xmlDoc = TemplateCollectionManager.LoadTemplate(localTemplatePath);
            XmlNode xnSequence = xmlDoc.SelectSingleNode("sequence");
            retStr = CommonHelper.GetXmlNodeAttr(xnSequence, "runOnOs");
            return retStr;
        }

        /// <summary>
        /// Query the marks of all the local templates
        /// </summary>
        /// <returns></returns>
        public static List<TemplateMark> GetAllLocalTemplateMark()
        {
            // Builds one mark per template file found, holding only its uid and version
            // attributes, in the order TemplateCollectionManager returns the files.
            List<TemplateMark> marks = new List<TemplateMark>();
            List<TemplateFile> templateFiles = TemplateCollectionManager.GetAllTemplateFiles();
            foreach (TemplateFile templateFile in templateFiles)
            {
                string localTemplatePath = templateFile.Path;
                XmlDocument xmlDoc = TemplateCollectionManager.LoadTemplate(localTemplatePath);
                XmlNode xnSequence = xmlDoc.SelectSingleNode("sequence");
                TemplateMark mark = new TemplateMark();
                mark.Id = CommonHelper.GetXmlNodeAttr(xnSequence, "uid");
                mark.Version = CommonHelper.GetXmlNodeAttr(xnSequence, "version");
                marks.Add(mark);
            }
            return marks;
        }

        /// <summary>
        /// Download a template file then save it to the local PC.
        /// If the publisher is VMware, save it to the directory:"C:\ProgramData\VMware\VMware Horizon OS Optimization Tool\VMware Templates";
        /// </summary>
        /// <param name="templateInfo">Contains the template info to be downloaded</param>
        /// <param name="templateContent">Template content</param>
        public static void DownloadPublicTemplate(TemplateInfo templateInfo, string templateContent)
        {
            // The file name is the template id plus .xml, so an id holding separators or ..
            // segments could point outside the folder; IsPathInsideFolder below rejects such ids.
            string templName = templateInfo.Id + ".xml";
            PublisherType publisherType = templateInfo.Publisher;
            string rootPath = string.Empty;
            // Only the one publisher type tested here sets a folder. For any other publisher
            // rootPath stays empty, Path.Combine yields just the file name, and the file lands in
            // the current working directory.
            if (publisherType == PublisherType.VMware)
            {
                rootPath = GetVMwareTemplatePath();
            }
            string templateFolder = rootPath;
            rootPath = Path.Combine(rootPath, templName);
            // Checked before taking the lock or creating the file, so a rejected id leaves nothing
            // on disk.
            if (!IsPathInsideFolder(templateFolder, rootPath))
            {
                throw new ArgumentException("Invalid template id: " + templateInfo.Id);
            }

            lock (fileLock)
            {
                // FileMode.Create truncates an existing file with the same name, so a new download
                // replaces the old template.
                using (FileStream fs = new FileStream(rootPath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        writer.Write(templateContent);
                    }
                }
            }
        }

        private static bool IsPathInsideFolder(string folder, string filePath)
        {
            // Both paths are resolved to absolute form, so .. segments collapse before comparing;
            // an empty folder means the current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator keeps a sibling folder that shares the prefix from
                // passing, e.g. base C:\T becomes C:\T\, so C:\T2\a.xml fails while C:\T\a.xml
                // passes.
                baseFull += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            // The comparison ignores case, matching how Windows compares paths.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Query the template info from XML
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static LocalTemplateInfo GetTemplateInfoFromXML(XmlDocument xmlDoc)
        {
            XmlNode xnSequence = xmlDoc.SelectSingleNode("sequence");
            LocalTemplateInfo templInfo = new LocalTemplateInfo();
            // When the document has no sequence root, an empty LocalTemplateInfo with only an
            // empty OS list is returned.
            if (xnSequence != null)
            {
                templInfo.Name = CommonHelper.GetXmlNodeAttr(xnSequence, "name");
                templInfo.Description = CommonHelper.GetXmlNodeAttr(xnSequence, "description");
                templInfo.Author = CommonHelper.GetXmlNodeAttr(xnSequence, "author");
                templInfo.ContactInfo = CommonHelper.GetXmlNodeAttr(xnSequence, "authorEmail");
                templInfo.Version = CommonHelper.GetXmlNodeAttr(xnSequence, "version");
                templInfo.Id = CommonHelper.GetXmlNodeAttr(xnSequence, "uid");
                templInfo.Website = CommonHelper.GetXmlNodeAttr(xnSequence, "website");
                // Content keeps the whole document as XML text, not just the sequence element.
                templInfo.Content = xmlDoc.InnerXml;
                templInfo.ChangeLogs = GetChangeLogs(xmlDoc);
                templInfo.SupportCommonOptions = CommonHelper.GetXmlNodeAttr(xnSequence, "supportCommonOptions");

                // Picks the change log whose version equals the template version. If none matches,
                // FirstOrDefault gives null and the property getter later replaces it with an
                // empty ChangeLog.
                templInfo.CurrentVerisonChangeLog = templInfo.ChangeLogs.Where(changeLog => changeLog.Version.Equals(templInfo.Version)).FirstOrDefault();

                // Only the included OSes of the runOnOs selection are copied into SupportedOSList.
                OSSelectionModel selctedOs = new OSSelectionModel(xnSequence.Attributes["runOnOs"]);
                foreach (OSInfo osInfo in selctedOs.IncludeOSCollection)
                {
                    templInfo.SupportedOSList.Add(osInfo);
                }
            }

            return templInfo;
        }

        /// <summary>
        /// Query the change logs from XML
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private static List<ChangeLog> GetChangeLogs(XmlDocument xmlDoc)
        {
            List<ChangeLog> logs = new List<ChangeLog>();

            // Uses the first changeLog element anywhere under sequence; its direct log children
            // become entries in document order.
            XmlNode changLogs = xmlDoc.SelectSingleNode("sequence//changeLog");
            if (changLogs != null)
            {
                XmlNodeList logNodes = changLogs.SelectNodes("log");
                if (logNodes != null)
                {
                    foreach (XmlNode log in logNodes)
                    {
                        // Each log element needs a version attribute; without one,
                        // Attributes["version"] is null and reading Value throws.
                        string version = log.Attributes["version"].Value;
                        string strLog = log.InnerText;

                        ChangeLog logObj = new ChangeLog(version, strLog);
                        logs.Add(logObj);
                    }
                }
            }
            return logs;
        }

        /// <summary>
        /// Query the selected OS list from XML.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static OSSelectionModel GetOSSeclection(XmlDocument xmlDoc)
        {
            XmlNode xnSequence = xmlDoc.SelectSingleNode("sequence");
            // Expects a sequence root. The runOnOs attribute, which is null when absent, is passed
            // as is to OSSelectionModel.
            OSSelectionModel selctedOs = new OSSelectionModel(xnSequence.Attributes["runOnOs"]);
            return selctedOs;
        }

        /// <summary>
        /// Query the selected OS verision list from XML.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static ReleaseVersionSelectionModel GetOSReleaseVersionSeclection(XmlDocument xmlDoc)
        {
            XmlNode xnSequence = xmlDoc.SelectSingleNode("sequence");
            // Follows the same pattern as GetOSSeclection, but builds the release-version
            // selection from the osReleaseId attribute.
            ReleaseVersionSelectionModel selctedOs = new ReleaseVersionSelectionModel(xnSequence.Attributes["osReleaseId"]);
            return selctedOs;
        }

        /// <summary>
        /// Generate a new template name which is consitent with
        /// our expectation since there is some file with the same name in the specified folder.
        /// </summary>
        /// <param name="templateFile">Orignal file</param>
        /// <param name="templNameList">Local template list</param>
        /// <returns></returns>
        public static string GenerateCopyedTemplateName(TemplateFile templateFile, List<string> templNameList)
        {
            string newTemplName = string.Empty;
            string copyedPath = myTemplatePath;
            string templName = templateFile.Name;
            ulong num = 1;
            // A name that already contains My_ anywhere is kept as is; other names get My_
            // prepended, e.g. Base becomes My_Base.
            if (templName.Contains("My_"))
            {
                newTemplName = templName;
            }
            else
            {
                newTemplName = "My_" + templName;
            }

            // Loops until the name is absent from templNameList; the list lookup is exact and
            // case-sensitive.
            while(templNameList.Contains(newTemplName))
            {
                // A name ending in (digits) has that number raised by one; otherwise " (1)" is
                // appended. For example, if My_Base is taken it becomes My_Base (1). If that is
                // taken too, 1 is parsed and raised to 2, and the text before ( is kept, giving
                // My_Base (2).
                if (Regex.IsMatch(newTemplName, @"^.*\(\d+\)$"))
                {
                    int iStart = newTemplName.LastIndexOf('(') + 1;
                    int iEnd = newTemplName.LastIndexOf(')');
                    string strIdx = newTemplName.Substring(iStart, iEnd - iStart);
                    // Parses the text between the last ( and the final ); the regex ensures only
                    // digits sit there.
                    num = ulong.Parse(strIdx);
                    string tempName = newTemplName.Substring(0, newTemplName.LastIndexOf('('));

                    num++;

                    newTemplName = tempName + "(" + num.ToString() + ")";
                }
                else
                {
                    newTemplName = string.Format("{0} ({1})", newTemplName, num);
                }
            }
            return newTemplName;
        }

        /// <summary>
        /// Generate a random UID with 6 numbers
        /// </summary>
        /// <returns></returns>
        public static string GenerateUID()
        {
            string uid = string.Empty;
            // Seeded from the tick count. Next excludes its upper bound, so the result ranges from
            // 100000 to 999998 and always has six digits.
            Random rd = new Random(Environment.TickCount);
            uid = rd.Next(100000, 999999).ToString();

            return uid;
        }

        /// <summary>
        /// Generate an key with 18 numbers
        /// </summary>
        /// <returns></returns>
        public static string GenerateKey()
        {
            string key = string.Empty;
            Random rd = new Random(Environment.TickCount);
            // Each Next call gives a nine-digit number from 100000000 to 999999998, so joining two
            // gives an 18-digit string.
            key = rd.Next(100000000, 999999999).ToString();
            key += rd.Next(100000000, 999999999).ToString();

            return key;
        }


        /// <summary>
        /// Copy template from source to myTemplate directory
        /// </summary>
        /// <param name="srcTemplatePath">Source template path</param>
        /// <param name="copyedName">The new name which is copyed to</param>
        /// <returns></returns>
        public static string Copy2MyTemplate(string srcTemplatePath, string copyedName)
        {
            string copyedFilePath = srcTemplatePath;

            string newTemplName = string.Empty;
            // TemplateCollectionManager builds the copied document and reports the new template
            // name, which becomes the file name once .xml is added.
            XmlDocument newXmlDoc = TemplateCollectionManager.TemplateContentByCopy(srcTemplatePath, copyedName, out newTemplName);

            string strExtension = ".xml";
            string newTemplFileFullName = newTemplName + strExtension;
            string strDestPath = Path.Combine(myTemplatePath, newTemplFileFullName);
            // If the destination exists, a message box asks the user. Answering No leaves the
            // existing file untouched, yet the destination path is still returned.
            if (File.Exists(strDestPath))
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show("The file already exists. Do you want to replace it?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (DialogResult.Yes == result)
                {
                    newXmlDoc.Save(strDestPath);
                }
            }
            else
            {
                newXmlDoc.Save(strDestPath);
            }
            return strDestPath;
        }

        /// <summary>
        /// Querry the path of the local template collection root directory
        /// </summary>
        /// <returns></returns>
        public static string GetPublicTemplateRootPath()
        {
            // Every path helper below builds on this root by appending a fixed subfolder or file
            // name.
            return CommonHelper.GetProgramDataPath() + "\\VMware\\VMware Horizon OS Optimization Tool";
        }

        /// <summary>
        /// Querry the path of the VMware's template directory
        /// </summary>
        /// <returns></returns>
        public static string GetVMwareTemplatePath()
        {
            return GetPublicTemplateRootPath() + "\\VMware Templates";
        }

        /// <summary>
        /// Querry the path of My templates directory
        /// </summary>
        /// <returns></returns>
        public static string GetMyTemplatesPath()
        {
            return GetPublicTemplateRootPath() + "\\My Templates";
        }

        /// <summary>
        /// Querry the path of the config file
        /// </summary>
        /// <returns></returns>
        public static string GetConfigFilePath()
        {
            // config.txt sits directly in the root folder, beside the template subfolders.
            return GetPublicTemplateRootPath() + "\\config.txt";
        }
    }
}
