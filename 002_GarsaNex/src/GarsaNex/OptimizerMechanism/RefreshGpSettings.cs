/*
 * Re-applies the machine and current-user registry policy values through LGPO.exe. For each hive,
 * the Software\Policies and CurrentVersion\Policies trees are written into a .pol file in the temp
 * folder using the registry policy file format. Each file is then imported with /m or /u and
 * deleted. Any exception, including a nonzero LGPO exit code, makes Execute log and return false,
 * and the temp files are then left in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Text;


namespace GarsaNex.OptimizerMechanism
{
    class RefreshGpSettings : IInternalOptimizer
    {
        /// <summary>
        /// Fixed name shared by export, import and cleanup; each run overwrites the file.
        /// </summary>
        private static string MachinePol
        {
            get { return Path.Combine(Path.GetTempPath(), "machine.pol"); }
        }

        private static string UserPol
        {
            get { return Path.Combine(Path.GetTempPath(), "user.pol"); }
        }

        private static string LgpoPath => Path.Combine(Environment.SystemDirectory, "LGPO.exe");

        public bool Execute()
        {
            try
            {
                // Checked first so no policy files are written when the tool is absent.
                if (!File.Exists(LgpoPath))
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "LGPO.exe not found at " + LgpoPath + " location. Cannot refresh GP settings");
                    return false;
                }

                ExportGPolicy(Registry.LocalMachine, MachinePol);
                ExportGPolicy(Registry.CurrentUser, UserPol);
                // /m and /u tell LGPO which policy the file targets. A failed import throws,
                // so the method reports failure.
                ImportGPolicy(" /m ", MachinePol);
                ImportGPolicy(" /u ", UserPol);

                if (File.Exists(MachinePol))
                    File.Delete(MachinePol);
                if (File.Exists(UserPol))
                    File.Delete(UserPol);
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "GP settings refreshed successfully");
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Unexpected Exception " + ex.Message + " occurred in module GP Refresh module");
                return false;
            }
        }

        private void ImportGPolicy(string target, string polPath)
        {
            var p = new Process();

            if (!File.Exists(LgpoPath))
                return;

            p.StartInfo.FileName = LgpoPath;
            // Produces e.g. /m "C:\Temp\machine.pol"; the quotes keep a temp path containing
            // spaces as one argument.
            p.StartInfo.Arguments = target + "\"" + polPath + "\"";
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new InvalidOperationException("LGPO.exe exited with code " + p.ExitCode);
        }

        private void ExportGPolicy(RegistryKey topKey, string fileName)
        {
            using (var policyFile = new StreamWriter(fileName, false, Encoding.ASCII))
            {
                policyFile.Write("PReg");
                // Completes the 8-byte header with version 1. GetBytes(1L) yields 01 00 00 00 00
                // 00 00 00, which decodes to the UTF-16 chars 0x0001,0,0,0. The ASCII writer emits
                // each of these as one byte: 01 00 00 00.
                policyFile.Write(Encoding.Unicode.GetString(BitConverter.GetBytes(1L)));
            }

            // Because the file is reopened for appending at a nonzero position, StreamWriter
            // writes no byte-order mark, so the UTF-16 records follow the header directly.
            using (var policyFile = new StreamWriter(fileName, true, Encoding.Unicode))
            {
                ReadRegistry(topKey, @"Software\Policies", policyFile);
                ReadRegistry(topKey, @"Software\Microsoft\Windows\CurrentVersion\Policies", policyFile);
            }
        }

        private string ConvertToUnicode(string value)
        {
            // Encoding then decoding UTF-16 returns the same text for well-formed strings; the
            // actual UTF-16 encoding happens in the writer.
            return Encoding.Unicode.GetString(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// Writes this key's values, then recurses into its subkeys depth-first. An error on one
        /// key is logged, and the rest of that key and its subtree are skipped.
        /// </summary>
        private void ReadRegistry(RegistryKey folder, string subkey, StreamWriter policyFile)
        {
            try
            {
                using (var regPath = folder.OpenSubKey(subkey))
                {
                    if (regPath == null)
                        return;

                    foreach (var keyName in regPath.GetValueNames())
                    {

                        // Strips the hive name and its backslash:
                        // HKEY_CURRENT_USER\Software\Policies\X becomes Software\Policies\X.
                        var keyPath = regPath.Name.Substring(folder.ToString().Length + @"\".Length);
                        var keyValue = regPath.GetValue(keyName);
                        var keyKind = regPath.GetValueKind(keyName);
                        WritePolicytoString(policyFile, keyPath, keyName, keyValue, keyKind);
                        policyFile.Flush();
                    }

                    foreach (var sub in regPath.GetSubKeyNames())
                    {
                        this.ReadRegistry(folder, Path.Combine(subkey, sub), policyFile);
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "Unexpected Exception occurred in.");
                _Logger.Logger.Write(_Logger.LogLevel.Error, exception);
            }
        }

        /// <summary>
        /// Writes one record [key;name;type;size;data], with the key and name null-terminated in
        /// UTF-16. Integers pass through as raw bytes: type DWord (4) gives 04 00 00 00, which
        /// decodes to two chars that the Unicode writer re-encodes to the same four bytes.
        /// </summary>
        private void WritePolicytoString(StreamWriter policyFile, string keyName, string name, object value, RegistryValueKind type)
        {
            policyFile.Write(ConvertToUnicode("["));
            policyFile.Write(ConvertToUnicode(keyName + '\0'));
            policyFile.Write(ConvertToUnicode(";"));
            policyFile.Write(ConvertToUnicode(name + '\0'));
            policyFile.Write(ConvertToUnicode(";"));
            // The type is written as the enum's numeric value, which matches the registry type
            // code.
            policyFile.Write(Encoding.Unicode.GetString(BitConverter.GetBytes((int)type)));
            policyFile.Write(ConvertToUnicode(";"));

            int count;
            string data;

            switch (type)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    // E.g. "ab" becomes "ab\0", which is 6 bytes.
                    data = ConvertToUnicode(value.ToString() + "\0");
                    count = Encoding.Unicode.GetByteCount(data);
                    break;
                case RegistryValueKind.MultiString:
                    // E.g. {"a","b"} becomes "a\0b\0\0", which is 10 bytes.
                    data = ConvertToUnicode(string.Join("\0", (string[])value) + "\0\0");
                    count = Encoding.Unicode.GetByteCount(data);
                    break;
                // The size comes from the array length; the bytes themselves are written raw
                // below, outside the text writer.
                case RegistryValueKind.Binary:
                    data = ConvertToUnicode("");
                    count = ((byte[])value).Length;
                    break;
                case RegistryValueKind.DWord:
                    data = Encoding.Unicode.GetString(BitConverter.GetBytes(Convert.ToInt32(value)));
                    count = 4;
                    break;
                case RegistryValueKind.QWord:
                    data = Encoding.Unicode.GetString(BitConverter.GetBytes(Convert.ToInt64(value)));
                    count = 8;
                    break;
                // Other kinds get size 0 and no data.
                default:
                    data = ConvertToUnicode("");
                    count = 0;
                    break;
            }

            policyFile.Write(Encoding.Unicode.GetString(BitConverter.GetBytes(count)));
            policyFile.Write(";");
            policyFile.Write(data);
            if (type == RegistryValueKind.Binary)
            {
                // Flushes the buffered text first so the raw bytes land after it in the file.
                policyFile.Flush();
                policyFile.BaseStream.Write((byte[])value, 0, count);
            }
            policyFile.Write("]");
        }
    }
}
