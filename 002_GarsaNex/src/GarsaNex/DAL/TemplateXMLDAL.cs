/*
 * Tracks the folder that holds template XML files and lists the templates in it. The folder is
 * cached in a static field and loaded lazily from the template_repos setting. If that setting is
 * empty, a Templates folder under the working directory is used. A changed folder is written back
 * to settings.
 */
using System.IO;
using System.Collections.Generic;
using GarsaNex.Properties;

namespace GarsaNex.DAL
{
    public class TemplateXMLDAL
    {
        public static string DEFAULT_REPOSITORY_PATH;
        private static string repository;

        static TemplateXMLDAL()
        {
            repository = string.Empty;
            // Captured once, when the class is first used, so a later change of working directory
            // does not move the default.
            DEFAULT_REPOSITORY_PATH = System.Environment.CurrentDirectory + "\\Templates";
        }

        public static List<string> GetTemplateNames()
        {
            List<string> names = new List<string>();
            try
            {
                string repositoryPath = GetRepositoryPath();
                string[] pathArray = Directory.GetFiles(repositoryPath, "*.xml", SearchOption.TopDirectoryOnly);
                foreach (string path in pathArray)
                {
                    // The name stops at the first dot, so "base.v2.xml" is listed as "base";
                    // errors such as a missing folder are swallowed and give an empty list.
                    string name = Path.GetFileName(path).Split('.')[0];
                    names.Add(name);
                }
            }
            catch (System.Exception)
            {
            }
            return names;
        }

        public static void SetRepositoryPath(string path)
        {
            path = path.Trim();
            // Nothing happens when the trimmed path equals the cached value; otherwise both the
            // cache and the saved setting are updated.
            if (repository.Equals(path))
            {
                return;
            }
            repository = path;
            Settings.Default.template_repos = path;
            Settings.Default.Save();
        }

        public static string GetRepositoryPath()
        {
            // An empty setting falls back to the default without saving it, so after
            // SetRepositoryPath("") the next lookup resolves to the default again.
            if (repository == string.Empty)
            {
                repository = Settings.Default.template_repos;
                if (repository.Length == 0)
                {
                    repository = DEFAULT_REPOSITORY_PATH;
                }
            }
            return repository;
        }
    }
}
