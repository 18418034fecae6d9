/*
 * Resets parts of the Windows Default user profile found beside the current user's profile. Its
 * AppData Local and LocalLow trees are deleted, a few empty folders are recreated, the current
 * user's WinX folder is copied in, and registry transaction log files in its root are removed.
 * Each private helper catches and logs its own exceptions, so a failing step neither stops the
 * later steps nor changes the result.
 */
using System;
using System.IO;
using GarsaNex.Common;

namespace GarsaNex.OptimizerMechanism
{
    class CleanDefaultUserProfile : IInternalOptimizer
    {
        public bool Execute()
        {
            // Parent of the current user's profile, e.g. C:\Users for C:\Users\someone, which is
            // the folder that holds the Default profile; a null result becomes empty so the check
            // below catches it.
            var userProfilePath = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) ?? string.Empty;
            // Parent of the roaming ApplicationData folder, normally the AppData folder itself, so
            // appending Local reaches the current user's local application data.
            var appDataPath = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) ?? string.Empty;

            if ((userProfilePath == string.Empty) || (appDataPath == string.Empty))
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "user profile " + userProfilePath + " or AppData " + appDataPath + " path could be resolved.");
                return false;
            }

            RemoveDirectoryWithAttributes(Path.Combine(userProfilePath, @"Default\AppData\Local"));
            RemoveDirectoryWithAttributes(Path.Combine(userProfilePath, @"Default\AppData\LocalLow"));
            // CreateDirectory adds any missing parent folders and ignores folders that already
            // exist, so these calls also succeed when the deletion above failed.
            Directory.CreateDirectory(Path.Combine(userProfilePath, @"Default\AppData\Local\Temp"));
            Directory.CreateDirectory(Path.Combine(userProfilePath, @"Default\AppData\Local\Microsoft\Windows"));
            Directory.CreateDirectory(Path.Combine(userProfilePath, @"Default\AppData\Local\Microsoft\Windows\Shell"));
            CopyRecursively(Path.Combine(appDataPath, @"Local\Microsoft\Windows\WinX"), Path.Combine(userProfilePath, @"Default\AppData\Local\Microsoft\Windows\WinX"));
            RemoveFileByPattern(Path.Combine(userProfilePath, @"Default\"), @"*.regtrans-ms");
            RemoveFileByPattern(Path.Combine(userProfilePath, @"Default\"), @"ntuser.dat.log*");
            RemoveFileByPattern(Path.Combine(userProfilePath, @"Default\"), @"*.blf");

            // True even when a helper logged a failure; only unresolved paths yield false.
            return true;
        }

        private void RemoveDirectoryWithAttributes(string path)
        {
            try
            {
                var dir = new DirectoryInfo(path);
                if (!dir.Exists)
                    throw new DirectoryNotFoundException("The directory does not exist.");

                RemoveDirectoryRec(dir);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, $"Cannot remove directory {path}. Error {ex}.");
            }
        }

        /// <summary>
        /// Clears the attributes, deletes child directories depth-first, clears read-only on each
        /// file before deleting it, then deletes the directory. Each level has its own handler, so
        /// a locked subtree is logged and its parent still tries its remaining children.
        /// </summary>
        private void RemoveDirectoryRec(DirectoryInfo baseDir)
        {
            try
            {
                baseDir.Attributes = FileAttributes.Normal;
                foreach (var childDir in baseDir.GetDirectories())
                    RemoveDirectoryRec(childDir);
                foreach (var file in baseDir.GetFiles())
                {
                    file.IsReadOnly = false;
                    file.Delete();
                }
                baseDir.Delete(true);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, $"Cannot remove directory {baseDir}. Error {ex}.");
            }
        }

        /// <summary>
        /// Only the given folder is searched, not its subfolders; attributes are reset so
        /// read-only, hidden or system files can be deleted. The first failure ends the loop for
        /// the remaining matches.
        /// </summary>
        private void RemoveFileByPattern(string path, string filename)
        {
            try
            {
                var dir = new DirectoryInfo(path);
                foreach (var file in dir.EnumerateFiles(filename))
                {
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, $"Cannot remove directory {path} {filename}. Error {ex}.");
            }
        }

        /// <summary>
        /// Builds each target path by cutting the source prefix off: for source A\WinX,
        /// A\WinX\G\x.lnk becomes destination + \G\x.lnk, which relies on sourcePath having no
        /// trailing separator. Directories are created before files, and files already present at
        /// the target are skipped, not overwritten.
        /// </summary>
        private void CopyRecursively(string sourcePath, string destinationPath)
        {
            try
            {
                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(destinationPath + dirPath.Remove(0, sourcePath.Length));
                    Directory.CreateDirectory(destinationPath + dirPath.Remove(0, sourcePath.Length));
                }

                foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                    if (!File.Exists(destinationPath + newPath.Remove(0, sourcePath.Length)))
                        File.Copy(newPath, destinationPath + newPath.Remove(0, sourcePath.Length));
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, $"Cannot copy directory {sourcePath} to {destinationPath}. Error {ex}.");
            }
        }
    }
}
