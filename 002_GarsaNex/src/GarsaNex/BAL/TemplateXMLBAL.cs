using System;
using GarsaNex.DataAccess;
using GarsaNex.Model;

namespace GarsaNex.BAL
{
    /// <summary>
    /// Static pass-throughs to TemplateCollectionManager. No instance state is used, so every
    /// instance reads and changes the same repository path.
    /// </summary>
    public class TemplateXMLBAL : AnalyzeCollectionModel
    {
        /// <summary>
        /// Get the all existed template name
        /// </summary>
        /// <returns>All existed template name</returns>
        public String[] GetTemplateNames()
        {
            return TemplateCollectionManager.GetEmbeddedTemplateNames();
        }

        /// <summary>
        /// Get the current template repository path 
        /// </summary>
        /// <returns>Current template repository path</returns>
        public String GetRepositoryPath()
        {
            return TemplateCollectionManager.AppTemplateFolder;
        }

        /// <summary>
        /// whether is a default repository
        /// </summary>
        /// <returns>Default repository or not</returns>
        public bool IsDefaultRepository()
        {
            return TemplateCollectionManager.IsDefaultRepos();
        }

        /// <summary>
        /// Set the template path
        /// </summary>
        /// <param name="path">template path</param>
        public void SetRepositoryPath(String path)
        {
            // Changes the path for every caller of TemplateCollectionManager, not just this
            // instance.
            TemplateCollectionManager.AppTemplateFolder = path;
        }
    }
}
