using OSOT.CloudTemplate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;

namespace GarsaNex.CloudTemplate
{
    /// <summary>
    /// Calls cloud template repositories in failover order and keeps repositoryList in step with
    /// the config file.
    /// </summary>
    public static class PublicTemplateManager
    {
        public static List<string> repositoryList;

        /// <summary>
        /// store template downloaded status
        /// </summary>
        public enum Status
        {
            DownLoad = 0,
            Update = 1,
            UpToDate = 2
        };

        /// <summary>
        /// Blocks until RepositoryManager's background init signals resetEvent, so the first use of
        /// this class waits for the merged config file. Because the event auto-resets, this wait
        /// consumes the signal.
        /// </summary>
        static PublicTemplateManager()
        {
            repositoryList = new List<string>();
            RepositoryManager.resetEvent.WaitOne();
            repositoryList = RepositoryManager.GetConfigRepositories();
        }

        private delegate T SvcFunc<T>(ICloudTemplateRepository svc);

        /// <summary>
        /// List all public templates
        /// </summary>
        /// <param name="listFilter">filter</param>
        /// <returns>all templates</returns>
        public static List<TemplateInfo> ListAllPublicTemplates(ListFilter listFilter)
        {
            return DoRepositoryCall(
                svc =>
                {
                    List<TemplateInfo> templateInfoList = svc.List(listFilter);
                    // The fallback only covers a repository that answers null. If every repository
                    // fails, DoRepositoryCall still returns null.
                    return templateInfoList ?? new List<TemplateInfo>();
                }
            );
        }

        /// <summary>
        /// Get IDs of all liked templates
        /// </summary>
        /// <returns>IDs of all liked templates</returns>
        public static List<string> GetLikedIds()
        {
            return DoRepositoryCall(
                svc =>
                {
                    List<string> likedIds = svc.GetLikedIds();
                    return likedIds ?? new List<string>();
                }
            );
        }

        /// <summary>
        /// Download one template
        /// </summary>
        /// <param name="id">template id</param>
        /// <returns>localPath of the template</returns>
        public static string Download(string id)
        {
            return DoRepositoryCall(
                svc => svc.Download(id)
            );
        }

        /// <summary>
        /// Like a template
        /// </summary>
        /// <param name="id">id of the template</param>
        /// <returns>like success or not</returns>
        public static bool Like(string id)
        {
            return DoRepositoryCall(
                svc => svc.Like(id)
            );
        }

        /// <summary>
        /// Unlike a template
        /// </summary>
        /// <param name="id">id of the template</param>
        /// <returns>unlike success or not</returns>
        public static bool Unlike(string id)
        {
            return DoRepositoryCall(
                svc => svc.Unlike(id)
            );
        }

        /// <summary>
        /// Update template
        /// </summary>
        /// <param name="templateInfo">info of the template</param>
        /// <returns>update success or not</returns>
        public static int Update(TemplateInfo templateInfo)
        {
            return DoRepositoryCall(
                svc => svc.Update(templateInfo)
            );
        }

        /// <summary>
        /// Get change log of a public template
        /// </summary>
        /// <param name="id">string</param>
        /// <returns>string</returns>
        public static string GetChangeLog(string id)
        {
            return DoRepositoryCall(
                svc => svc.GetChangeLog(id)
            );
        }

        /// <summary>
        /// Make repository call
        /// </summary>
        /// <param name="func">function calling repository service</param>
        /// <typeparam name="T">return type</typeparam>
        /// <returns>response of the service</returns>
        private static T DoRepositoryCall<T>(SvcFunc<T> func)
        {
            // Repositories are tried in list order, and the first call that does not throw wins.
            // Any exception moves on to the next one. If all fail, the result is default(T): null
            // for lists and strings, false or 0 otherwise.
            for (int i = 0; i < repositoryList.Count; i++)
            {
                try
                {
                    string repositoryUrl = repositoryList[i];
                    ICloudTemplateRepository svc = new CloudTemplateRepositoryImpl(repositoryUrl);
                    T response = func(svc);

                    // A repository that answered after earlier ones failed is moved to the front
                    // and the file is rewritten, so later calls try it first. Example: [A, B, C]
                    // with A failing and B answering becomes [B, A, C].
                    if (i != 0)
                    {
                        repositoryList.RemoveAt(i);
                        repositoryList.Insert(0, repositoryUrl);
                        UpdateConfigFile();
                    }

                    return response;
                }
                catch
                {
                    continue;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Get all remote template marks
        /// </summary>
        /// <returns>all remote template marks</returns>
        public static List<TemplateMark> GetAllPublicTemplateMark()
        {
            List<TemplateMark> templateMarkList = new List<TemplateMark>();
            // ListAllPublicTemplates returns null when every repository fails, hence the second
            // fallback.
            List<TemplateInfo> templateInfoList = ListAllPublicTemplates(null) ?? new List<TemplateInfo>();

            foreach (TemplateInfo templateInfo in templateInfoList)
            {
                TemplateMark templateMark = new TemplateMark
                {
                    Id = templateInfo.Id,
                    Version = templateInfo.Version
                };

                templateMarkList.Add(templateMark);
            }

            return templateMarkList;
        }

        private static void UpdateConfigFile()
        {
            string configPath = LocalTemplateManager.GetConfigFilePath();
            // Only an existing file is rewritten. A missing one stays missing.
            if (File.Exists(configPath))
            {
                using (FileStream fileStream = new FileStream(configPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                    // OpenOrCreate does not truncate. Without resetting the length, bytes from a
                    // longer old file would remain after the new lines.
                    fileStream.SetLength(0);
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        foreach (string reposUrl in repositoryList)
                        {
                            writer.WriteLine(reposUrl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get download status of a public template
        /// </summary>
        /// <param name="templateMark">template mark</param>
        /// <param name="localTemplateMarkList">local template mark list</param>
        /// <returns>download status of the template</returns>
        public static Status GetDownloadStatus(TemplateMark templateMark, List<TemplateMark> localTemplateMarkList)
        {
            // Used when no local template has the same id.
            Status status = Status.DownLoad;

            foreach (TemplateMark localTemplateMark in localTemplateMarkList)
            {
                if (templateMark.IdEquals(localTemplateMark))
                {
                    // Same id and equal marks means up to date, without comparing versions.
                    if (templateMark.Equals(localTemplateMark))
                    {
                        status = Status.UpToDate;
                        break;
                    }

                    // Versions must parse as invariant-culture numbers or this throws. A
                    // repository version above the local one gives Update (2.1 over 2.0, for
                    // example). Equal or lower gives UpToDate.
                    double repoVersion = double.Parse(templateMark.Version, CultureInfo.InvariantCulture);
                    double localVersion = double.Parse(localTemplateMark.Version, CultureInfo.InvariantCulture);
                    status = repoVersion > localVersion ? Status.Update : Status.UpToDate;
                    break;
                }
            }

            return status;
        }

        /// <summary>
        /// Parse cloud template change log
        /// </summary>
        /// <param name="changeLogXml">XmlDocument</param>
        /// <returns>List of ChangeLog</returns>
        public static List<ChangeLog> ParseChangeLog(XmlDocument changeLogXml)
        {
            List<ChangeLog> changelogList = new List<ChangeLog>();
            // Relative to the document, this selects a root element named changeLog. Any other
            // root yields an empty list.
            XmlNode changeLogNode = changeLogXml.SelectSingleNode("changeLog");
            if (changeLogNode != null)
            {
                XmlNodeList changeLogList = changeLogNode.SelectNodes("log");
                foreach (XmlNode logNode in changeLogList)
                {
                    string version =
                        Common.CommonHelper.GetXmlNodeAttr(logNode, "version");

                    // Each log element becomes one entry with its version attribute and inner
                    // text, in document order.
                    string content = logNode.InnerText;

                    ChangeLog singleChangeLog = new ChangeLog(version, content);
                    changelogList.Add(singleChangeLog);
                }
            }
            return changelogList;
        }
    }
}
