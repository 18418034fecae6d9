/*
 * Keeps a plain-text file of template repository addresses, one per line, and reorders it on a
 * background thread. InitRepository's worker first makes sure the two built-in addresses are in
 * the file, then asks the first configured repository that answers for its repository list, and
 * rewrites the file in merged order. When the worker finishes, resetEvent is set;
 * PublicTemplateManager's static constructor waits on that event before reading the file, so
 * InitRepository must run before that class is first used.
 */
using OSOT.CloudTemplate;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using GarsaNex.LocalTemplate;

namespace GarsaNex.CloudTemplate
{
    public static class RepositoryManager
    {
        /// <summary>
        /// Starts unset; an AutoResetEvent releases a single waiter per Set and then resets itself.
        /// </summary>
        public static AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Computed once when the class is first used, and shared by every read and write below.
        /// </summary>
        private static string configPath = LocalTemplateManager.GetConfigFilePath();

        /// <summary>
        /// Init repository
        /// </summary>
        public static void InitRepository()
        {
            // The work runs asynchronously; this method returns without waiting for it.
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += new DoWorkEventHandler(bw_Dowork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
        }

        private static void bw_Dowork(object sender, DoWorkEventArgs e)
        {
            // Order matters: the merge reads the file, so the built-in entries must be written
            // first.
            InitManualRepository();
            MergeConfigFile();
        }

        private static void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set whether the work succeeded or threw, so a waiting reader is never left blocked.
            resetEvent.Set();
        }

        private static void InitManualRepository()
        {
            // A missing file is created with the two built-in addresses in this order.
            if (!File.Exists(configPath))
            {
                using (FileStream fileStream = File.Create(configPath))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        writer.WriteLine("https://repo-primary.example/templates");
                        writer.WriteLine("http://repo-secondary.example");
                    }
                }
            }
            else
            {
                // Read fully, and the reader closed, before the file is opened for writing.
                List<string> repositoryList = GetConfigRepositories();
                using (FileStream fileStream = new FileStream(configPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        if (!repositoryList.Contains("https://repo-primary.example/templates"))
                        {
                            // Seeks to the end before each write, so missing built-in entries are
                            // appended without overwriting existing lines.
                            writer.BaseStream.Seek(0, SeekOrigin.End);
                            writer.WriteLine("https://repo-primary.example/templates");
                        }
                        if (!repositoryList.Contains("http://repo-secondary.example"))
                        {
                            writer.BaseStream.Seek(0, SeekOrigin.End);
                            writer.WriteLine("http://repo-secondary.example");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get repositories from config file
        /// </summary>
        /// <returns>repository list</returns>
        public static List<string> GetConfigRepositories()
        {
            List<string> repositoryList = new List<string>();
            if (File.Exists(configPath))
            {
                using (StreamReader reader = new StreamReader(configPath))
                {
                    string repository;

                    while ((repository = reader.ReadLine()) != null)
                    {
                        // Only exactly empty lines are skipped; a missing file yields an empty
                        // list.
                        if (!repository.Equals(""))
                        {
                            repositoryList.Add(repository);
                        }
                    }
                }
            }
            return repositoryList;
        }

        /// <summary>
        /// Merge repositories
        /// </summary>
        /// <returns>merged repository list</returns>
        private static List<string> MergeRepositories()
        {
            List<string> repositoryList = new List<string>();
            List<string> configRepositories = GetConfigRepositories();

            List<string> recvRepositories = new List<string>();
            int index = 0;
            // Stops at the first repository whose GetRepositories call does not throw; index
            // records its position.
            for (int i = 0; i < configRepositories.Count; i++)
            {
                try
                {
                    string configRepository = configRepositories[i];
                    CloudTemplateRepositoryImpl svc = new CloudTemplateRepositoryImpl(configRepository);
                    recvRepositories = svc.GetRepositories();
                    index = i;
                }
                catch
                {
                    continue;
                }
                break;
            }

            // When no repository answered, or the one that did returned nothing, the configured
            // order is kept as is.
            if(recvRepositories.Count > 0)
            {
                string targetRepository = configRepositories[index];

                bool hit = recvRepositories.Contains(targetRepository);
                // Builds the order: the answering repository first if it lists itself, then newly
                // received addresses not already configured, then the answering repository if
                // unlisted, then the configured entries after it, then earlier entries the server
                // did not list. With config [A, B, C], A failing and B returning [B, D], the
                // result is [B, D, C, A].
                if (hit)
                {
                    repositoryList.Add(targetRepository);
                    recvRepositories.Remove(targetRepository);
                }

                foreach(string receivedRepository in recvRepositories)
                {
                    if (!configRepositories.Contains(receivedRepository))
                    {
                        repositoryList.Add(receivedRepository);
                    }
                }

                if(!hit)
                {
                    repositoryList.Add(targetRepository);
                }

                for (int i = index + 1; i < configRepositories.Count; i++)
                {
                    string remainRepository = configRepositories[i];
                    repositoryList.Add(remainRepository);
                }

                for (int i = 0; i < index; i++)
                {
                    string remainRepository = configRepositories[i];
                    if (!recvRepositories.Contains(remainRepository))
                    {
                        repositoryList.Add(remainRepository);
                    }
                }
            }
            else
            {
                repositoryList = configRepositories;
            }

            return repositoryList;
        }

        /// <summary>
        /// Merge config file
        /// </summary>
        private static void MergeConfigFile()
        {
            List<string> repositoryList = MergeRepositories();
            // FileMode.Create truncates the file, so it holds exactly the merged list.
            using (FileStream fileStream = new FileStream(configPath, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    foreach (string repository in repositoryList)
                    {
                        writer.WriteLine(repository);
                    }
                }
            }
        }
    }
}
