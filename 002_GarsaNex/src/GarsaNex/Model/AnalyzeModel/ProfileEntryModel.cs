using System;
using System.IO;

namespace GarsaNex.Model.AnalyzeModel
{
    public class ProfileEntryModel
    {
        public ProfileEntryModel(string profilePath)
        {
            string filename = ExtractFilename(profilePath);
            if (filename != "")
            {
                int index = filename.IndexOf('@');
                if (index != -1)
                {
                    ServerName = filename.Substring(0, index);
                    UserName = filename.Substring(index + 1);

                    index = UserName.IndexOf(".osl");
                    if (index != -1)
                    {
                        UserName = UserName.Substring(0, UserName.Length - 4);
                    }
                }
            }
        }

        public string ServerName { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Returns the text after the last backslash when the full path exists, and returns a bare
        /// name unchanged when that file exists in the current directory. A trailing backslash or a
        /// missing file gives an empty string, and a null path throws.
        /// </summary>
        public string ExtractFilename(string filepath)
        {
            if (filepath.Trim().EndsWith("\\"))
            {
                return string.Empty;
            }

            int i = filepath.LastIndexOf('\\');
            if (i == -1)
            {
                string currentDir = Environment.CurrentDirectory;
                char seperator = Path.DirectorySeparatorChar;
                if (File.Exists(currentDir + seperator + filepath))
                {
                    return filepath;
                }

                return string.Empty;
            }
            else
            {
                if (File.Exists(filepath))
                {
                    return filepath.Substring(i + 1);
                }

                return string.Empty;
            }
        }
    }
}
