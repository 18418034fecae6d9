/*
 * Stores XmlDocuments as files in one folder and keeps a list of the full paths found there. The
 * abstract base holds the folder and the list and enumerates them, while FileArchiver implements
 * saving, loading and scanning on the file system. Setting FolderPath, starting an enumeration and
 * each successful save all rescan the folder, so the list matches the disk at those moments. A
 * failed save shows a message box and returns false, and a failed load returns null.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace GarsaNex
{
    abstract class XMLArchiver
    {
        protected string _folderPath;
        /// <summary>
        /// Holds full paths as returned by Directory.GetFiles; each LoadFiles rebuilds it from
        /// scratch.
        /// </summary>
        protected List<string> _fileList;

        public string FolderPath
        {
            get { return _folderPath; }
            set
            {
                _folderPath = value;
                LoadFiles();
            }
        }

        public abstract bool AddFile(XmlDocument xmlDoc, string fileName);

        public abstract XmlDocument GetFile(string fileName);

        protected abstract void LoadFiles();

        /// <summary>
        /// Rescans before yielding, so a foreach also sees files added to the folder by other
        /// means.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            LoadFiles();
            foreach (string item in _fileList)
            {
                yield return item;
            }
        }
    }

    class FileArchiver : XMLArchiver
    {
        public FileArchiver(string folderPath)
        {
            _fileList = new List<string>();
            _folderPath = folderPath;
            LoadFiles();
        }

        /// <summary>
        /// Leaves _folderPath null until FolderPath is set; until then LoadFiles finds no directory
        /// and the list stays empty.
        /// </summary>
        public FileArchiver()
        {
            _fileList = new List<string>();
        }

        protected override void LoadFiles()
        {

            // clear the current list of files 
            _fileList.Clear();

            // load all the files in our folder
            if (Directory.Exists(_folderPath))
            {
                var files = Directory.GetFiles(_folderPath);
                foreach (string fileName in files)
                {
                    _fileList.Add(fileName);
                }
            }

        }

        public override bool AddFile(XmlDocument xmlDoc, string strFileName)
        {
            try
            {
                // Only the first matching branch applies: "VMware\web.xml" becomes "VMware
                // web.xml", so the file lands directly in the folder instead of a subfolder.
                if (strFileName.Contains(@"VMware\"))
                {
                    strFileName = strFileName.Replace(@"VMware\", "VMware ");
                }
                else if (strFileName.Contains(@"MyTemplates\"))
                {
                    strFileName = strFileName.Replace(@"MyTemplates\", "MyTemplates ");
                }
                else if (strFileName.Contains(@"Downloaded\"))
                {
                    strFileName = strFileName.Replace(@"Downloaded\", "Downloaded ");
                }
                // ensure our folder exists
                if (!Directory.Exists(_folderPath))
                {
                    Directory.CreateDirectory(_folderPath);
                }

                // create a filename
                string fileName = _folderPath;
                // With folder "C:\Arch" and name "a.xml", the result is "C:\Arch\a.xml".
                if (!_folderPath.EndsWith("\\"))
                {
                    fileName += "\\";
                }
                fileName += strFileName;
                xmlDoc.Save(fileName);
                LoadFiles();
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error saving XML result to archive. System Error: " + e.Message);
                return false;
            }

            return true;
        }

        public override XmlDocument GetFile(string fileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // The name is used as given, so callers pass full paths such as those yielded by
                // enumeration.
                xmlDoc.Load(fileName);
            }
            catch (System.Exception)
            {
                return null;
            }

            return xmlDoc;
        }
    }
}
