/*
 * Starts the program either as a window or as a command-line tool, and prepares the files both
 * modes rely on. Main first creates the template and disk-cleanup folders and copies embedded
 * resources into them. It then opens the window when there are no arguments and takes the console
 * path otherwise. The console path attaches to the parent console, parses the options, loads
 * embedded assemblies and runs the requested operations in a fixed order, reporting failure
 * through the process exit code. Further helpers write registry policy values into a binary PReg
 * file and run an external tool to import such a file.
 */
using Microsoft.Win32;
using GarsaNex.DAL;
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Text;
using GarsaNex.CLI;
using GarsaNex.LocalTemplate;

namespace GarsaNex
{
    public class Launcher
    {
        #region Parameters
        public static bool UnitTestMode = false;
        /// <summary>
        /// Read once when the class is initialised; every ProgramData-based path below is built
        /// from it.
        /// </summary>
        private static readonly string _programDataPath = Environment.GetEnvironmentVariable("ProgramData");

        #endregion Parameters

        #region Console Operations
        /// <summary>
        /// These kernel32 calls let a windowed executable join the console of the process that
        /// launched it and repoint its standard handles.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool AttachConsole(int dwProcessId);
        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int FreeConsole();
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(StandardHandle nStdHandle);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetStdHandle(StandardHandle nStdHandle, IntPtr handle);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern FileType GetFileType(IntPtr handle);

        [DllImport("user32.dll", SetLastError = false)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        public static void HideConsoleWindow()
        {
            // Hides the main window only when the process has one; 0 is SW_HIDE.
            var handle = Process.GetCurrentProcess().MainWindowHandle;
            if (handle != IntPtr.Zero)
                ShowWindow(handle, 0);
        }
        private enum StandardHandle : uint
        {
            /// <summary>
            /// The Win32 STD_OUTPUT_HANDLE (-11) and STD_ERROR_HANDLE (-12) constants, stored as
            /// their unsigned bit patterns through unchecked casts so they fit the uint enum.
            /// </summary>
            Output = unchecked((uint)-11),
            Error = unchecked((uint)-12)
        }

        private enum FileType : uint
        {
            Disk = 0x0001,
            Pipe = 0x0003,
        }

        private static bool IsRedirected(IntPtr handle)
        {
            FileType fileTypeValue = GetFileType(handle);
            // A handle counts as redirected only when it refers to a disk file or a pipe; console
            // handles and every other file type give false.
            if (fileTypeValue != FileType.Disk && fileTypeValue != FileType.Pipe)
                return false;
            return true;
        }

        public static void Redirect()
        {
            // Both handles are classified before AttachConsole runs, so the results reflect how
            // the launching process set them up; the error-handle result, stored in
            // outputRedirected, decides the step below.
            var inputRedirected = IsRedirected(GetStdHandle(StandardHandle.Output));
            var outputRedirected = IsRedirected(GetStdHandle(StandardHandle.Error));

            // Starting with Windows 10, Conhost.exe became default command line console host.
            // It automatically inherits from native Win32 parent (exe built with /SUBSYSTEM:WINDOWS),
            // but assigns redirected handles to console input and buffer. Calling AllocConsole or
            // AttachConsole gets this revisited parent console and starts collecting all input.
            AttachConsole(-1);

            // When the error stream is not redirected, point it at the output handle so that
            // error messages also reach the parent console.

            if (!outputRedirected)
                SetStdHandle(StandardHandle.Error, GetStdHandle(StandardHandle.Output));
        }
        #endregion

        /// <summary>
        /// The window path runs WPF, which requires a single-threaded apartment on the main thread.
        /// </summary>
        [STAThreadAttribute]
        public static int Main(string[] args)
        {
            // This runs before the try block, so an exception while preparing folders or resources
            // is not caught by the message box handler below.
            InitTemplateDirectory();

            try
            {
                // Any argument, even an unrecognised one, takes the console path.
                if (args.Length == 0)
                {                  
                    HideConsoleWindow();
                    LaunchGui();               
                }
                else
                    LaunchConsole(args);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return 1;
            }

            // Stays 0 unless the console path set it to 1 after a failure.
            return Environment.ExitCode;
        }

        private static void InitTemplateDirectory()
        {
            var vmWareTemplatePath = LocalTemplateManager.GetVMwareTemplatePath();
            if (!Directory.Exists(vmWareTemplatePath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(vmWareTemplatePath);
            }
            var myTemplatesPath = LocalTemplateManager.GetMyTemplatesPath();
            if (!Directory.Exists(myTemplatesPath))
            {
                Directory.CreateDirectory(myTemplatesPath);
            }
            var diskCleanFolder = Path.Combine(_programDataPath, @"VMware\VMware Horizon OS Optimization Tool\DiskCleanup");
            if (!Directory.Exists(diskCleanFolder))
            {
                Directory.CreateDirectory(diskCleanFolder);
            }
            // These copies overwrite an existing script and .reg file on every start, so edits to
            // those files do not last.
            CopyCleanmgrScript();
            CopyDelFileExt();

            // If the solid color theme file is missing, copy the customized one.
            if (!File.Exists(@"C:\Windows\resources\Themes\SolidColor.theme"))
            {
                System.Drawing.Color rgb = System.Drawing.ColorTranslator.FromHtml("#0064b1");
                // Example: FromHtml reads "#0064b1" as R=0, G=100, B=177, so the argument becomes
                // "0 100 177".
                CommonOptionsDAL.CopyCustomizedThemeToProfileLocation(rgb.R.ToString() + ' ' + rgb.G.ToString() + ' ' + rgb.B.ToString());
            }
        }

        static void ImportGPolicy(string target, string polPath)
        {
            Process proc = new Process();
            if (!File.Exists(@"c:\windows\system32\lgpo.exe"))
                return; // Not on an expected system.
            proc.StartInfo.FileName = @"c:\windows\system32\lgpo.exe";
            // The two strings are joined with no separator, so target must end with whatever
            // spacing the tool expects before the path.
            proc.StartInfo.Arguments = target + polPath;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();
            // Blocks until the tool exits; its exit code is not examined.
            proc.WaitForExit();
        }

        static void ExportGPolicy(RegistryKey topKey, string fileName)
        {
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.ASCII))
            {
                sw.Write("PReg");
                // GetBytes((long)1) gives 01 00 00 00 00 00 00 00, which UTF-16 reads as four
                // characters; the ASCII writer emits one byte per character, so the version field
                // is 01 00 00 00 and the header is 8 bytes.
                sw.Write(Encoding.Unicode.GetString(BitConverter.GetBytes((long)1)));
            }
            // The second writer appends, so its stream does not start at position zero and
            // StreamWriter writes no byte-order mark; from here on each character becomes two
            // little-endian bytes.
            using (StreamWriter sw = new StreamWriter(fileName, true, Encoding.Unicode))
            {
                // Only these two policy subtrees of topKey are exported, each walked recursively.
                ReadRegistry(topKey, @"Software\Policies", sw);
                ReadRegistry(topKey, @"Software\Microsoft\Windows\CurrentVersion\Policies", sw);
            }
        }

        static string ConvertToUnicode(string value)
        {
            // Encoding to UTF-16 and decoding back returns an equivalent string; the actual UTF-16
            // bytes come from the writer's encoding.
            return Encoding.Unicode.GetString(Encoding.Unicode.GetBytes(value));
        }

        static void ReadRegistry(RegistryKey folder, String subkey, StreamWriter policyFile)
        {
            try
            {
                // A missing subkey yields null and is skipped without output.
                using (RegistryKey readkey = folder.OpenSubKey(subkey))
                {
                    if (readkey != null)
                    {
                        String[] keyNames = readkey.GetValueNames();
                        foreach (String keyName in keyNames)
                        {
                            // Strips the root key's name plus one backslash, e.g.
                            // "HKEY_LOCAL_MACHINE\Software\Policies\X" under root
                            // "HKEY_LOCAL_MACHINE" becomes "Software\Policies\X".
                            string keyRegName = readkey.Name.Substring(folder.ToString().Length + @"\".Length);
                            object regValues = readkey.GetValue(keyName);
                            RegistryValueKind regType = readkey.GetValueKind(keyName);
#pragma warning disable CA1416 // Validate platform compatibility

                            WritePolicytoString(policyFile, keyRegName, keyName, regValues, regType);
#pragma warning restore CA1416 // Validate platform compatibility

                            // Each record is flushed to the file before the next value is read.
                            policyFile.Flush();
                        }
                        String[] subKeys = readkey.GetSubKeyNames();
                        foreach (String k in subKeys)
                        {
                            // Subkeys are visited depth-first after this key's own values, and
                            // Path.Combine joins the names with a backslash, the registry path
                            // separator.
                            ReadRegistry(folder, System.IO.Path.Combine(subkey, k), policyFile);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure shows a message box and abandons the rest of this subtree, while the
                // caller carries on with its next subkey.
                MessageBox.Show("Fail to load registry." + e.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes one record shaped [key\0;name\0;type;size;data]; type and size each come out as 4
        /// raw bytes because their little-endian bytes pass through a UTF-16 decode and the Unicode
        /// writer re-emits them unchanged.
        /// </summary>
        static void WritePolicytoString(StreamWriter policyFile, String keyName, String name, Object value, RegistryValueKind type)
        {
            policyFile.Write(ConvertToUnicode("["));
            policyFile.Write(ConvertToUnicode(keyName + "\0;"));
            policyFile.Write(ConvertToUnicode(name + "\0;"));
            // The type code written is the numeric RegistryValueKind value.
            policyFile.Write(Encoding.Unicode.GetString(BitConverter.GetBytes((int)type)));
            policyFile.Write(ConvertToUnicode(";"));
            string sData;
            Int32 cbData;
            byte[] bData = null;

            switch (type)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    {
                        // Example: "abc" becomes "abc\0" and the size field is 4, the character
                        // count including the terminator.
                        sData = value.ToString() + '\0';
                        cbData = sData.Length;
                        break;
                    }
                case RegistryValueKind.MultiString:
                    {
                        // Example: {"a","b"} becomes "a\0b\0\0" with size 5, since each item ends
                        // in a null and the list ends with one extra null.
                        sData = string.Join("\0", (string[])value) + "\0\0";
                        cbData = sData.Length;
                        break;
                    }
                case RegistryValueKind.Binary:
                    {
                        bData = (byte[])value;
                        sData = "";
                        cbData = bData.Length;
                        break;
                    }
                case RegistryValueKind.DWord:
                    {
                        bData = BitConverter.GetBytes(Convert.ToInt32(value));
                        sData = "";
                        // Numeric data is written as raw bytes, and the size field holds the
                        // binary width: 4 for DWord, 8 for QWord.
                        cbData = 4;
                        break;
                    }
                case RegistryValueKind.QWord:
                    {
                        bData = BitConverter.GetBytes(Convert.ToInt64(value));
                        sData = "";
                        cbData = 8;
                        break;
                    }
                default:
                    {
                        // Other kinds, such as None or Unknown, get an empty payload and size 0.
                        sData = "";
                        cbData = 0;
                        break;
                    }
            }
            policyFile.Write(Encoding.Unicode.GetString(BitConverter.GetBytes(cbData)));
            policyFile.Write(";");
            if (bData != null)
            {
                // Flushing first puts all buffered text ahead of the raw bytes; without it,
                // writing straight to BaseStream would place the data before the record header
                // still held in the buffer.
                policyFile.Flush();
                policyFile.BaseStream.Write(bData, 0, bData.Length);
            }
            else
                policyFile.Write(ConvertToUnicode(sData));
            policyFile.Write("]");
        }

        static bool CopyResourceToDestination(string resource, string destination)
        {
            try
            {
                // If the resource name is not found the stream is null, the loop copies nothing,
                // and an empty destination file is left while the method still returns true.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    if (File.Exists(destination))
                    {
                        // Clearing the attributes first lets a read-only existing copy be deleted.
                        File.SetAttributes(destination, FileAttributes.Normal);
                        File.Delete(destination);
                    }

                    using (FileStream fs = File.Create(destination))
                    {
                        // The copy runs in 100 KB chunks until Read returns 0.
                        byte[] buffer = new byte[102400];
                        int c;
                        while (stream != null && (c = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fs.Write(buffer, 0, c);
                        }
                        if (stream != null) stream.Close();
                        fs.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is shown to the user and returned as false; the callers in this
                // class ignore the result, so start-up continues.
                MessageBox.Show("Fail to load: " + resource + ". Part of OSOT may not work correctly. " + e.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        static void CopyCleanmgrScript()
        {
            CopyResourceToDestination("GarsaNex.Templates.cleanmgrscript",
                Path.Combine(_programDataPath, @"VMware\VMware Horizon OS Optimization Tool\DiskCleanup\script.bat"));
        }

        static void CopyDelFileExt()
        {
            CopyResourceToDestination("GarsaNex.Tool.del_file_ext.reg", Path.Combine(_programDataPath, @"VMware\VMware Horizon OS Optimization Tool\DiskCleanup\del_file_ext.reg"));
        }


        static void LaunchGui()
        {
            LoadDlls(false);
            // Assemblies are loaded before App.Main so that window code needing them can resolve
            // them.
            App.Main();
        }

        static void LaunchConsole(string[] args)
        {
            // Redirect runs before parsing, so anything printed while parsing reaches the parent
            // console.
            Redirect();
            bool result = CmdOptions.Parse(args);

            // A relaunch after reboot restores the interrupted run in the window.
            if (CmdOptions.LaunchGui)
            {
                // This check comes before result is examined, so the window opens whatever Parse
                // returned.
                LaunchGui();
                return;
            }

            try
            {
                // When Parse returns false, no operation below runs.
                if (result == true)
                {
                    LoadDlls(true);

                    // When several flags are given, the operations run in this fixed order: -mdtg,
                    // -optimize or -r, -generalize, -finalize, -reboot, -shutdown.
                    if (IsParameterExisted(args, "-mdtg"))
                    {
                        ConsoleModel cm = new ConsoleModel();
                        cm.MdtGeneralize();
                    }

                    if (IsParameterExisted(args, "-optimize") || IsParameterExisted(args, "-r"))
                    {
                        ConsoleModel cm = new ConsoleModel(CmdOptions.Template, CmdOptions.Level, CmdOptions.Verbose, CmdOptions.ReportFile, CmdOptions.CommonOptions, CmdOptions.OptimizationSelectionFilePath);


                        if (IsParameterExisted(args, "-r") && !IsParameterExisted(args, "-optimize"))
                        {
                            // -r without -optimize only writes the analysis report and then
                            // returns, so later flags such as -generalize or -reboot are not run.
                            bool analysisResult = cm.GenerateAnalysisReport();
                            if (analysisResult == false)
                                Console.WriteLine("Failed to export analysis report. Please enter correct template info.");
                            return;
                        }
                        else
                        {
                            bool supportCommonOptions;
                            // The template must give SupportCommonOptions as text that
                            // bool.TryParse accepts, such as "True" or "False" in any case;
                            // otherwise the run stops here and the later flags are skipped.
                            if (!bool.TryParse(cm.TemplateInfo.SupportCommonOptions, out supportCommonOptions))
                            {
                                Console.WriteLine("Template attribute named SupportCommonOptions is not set to right value.");
                                return;
                            }

                            if (supportCommonOptions == false)
                            {
                                // A template without common-option support still runs when no
                                // common options were given; the run stops only when both
                                // conditions hold.
                                if (CmdOptions.CommonOptions != null)
                                {
                                    Console.WriteLine("Only Windows 10 and Windows Server edition (after 2016) are compatible with Common Options CLI, please use '-t' to specify it.");
                                    return;
                                }
                            }

                            cm.AnalysisAndOptimize();
                        }
                    }
                    if (IsParameterExisted(args, "-generalize"))
                    {
                        ConsoleModel cm = new ConsoleModel();
                        cm.Generalize();
                    }
                    if (IsParameterExisted(args, "-finalize"))
                    {
                        ConsoleModel cm = new ConsoleModel(CmdOptions.FinalizeConfig);
                        cm.FinalizeStep();
                    }
                    if (IsParameterExisted(args, "-reboot"))
                    {
                        Console.WriteLine("After 5 seconds, computer will start rebooting");
                        // shutdown -f forces open programs to close, -r restarts, and -t 5 waits
                        // five seconds; Process.Start does not wait, and if both -reboot and
                        // -shutdown are given, both commands are started.
                        Process.Start("shutdown", "-f -r -t 5");
                    }
                    if (IsParameterExisted(args, "-shutdown"))
                    {
                        Console.WriteLine("After 5 seconds, computer will shutdown.");
                        Process.Start("shutdown", "-f -s -t 5");
                    }
                }
            }
            catch (Exception e)
            {
                // The message is printed and Main returns the exit code 1.
                Console.Write(e.Message);
                Environment.ExitCode = 1;
            }
        }

        private static bool IsParameterExisted(string[] args, string opt)
        {
            // Needs an exact, case-sensitive match on a whole argument, so "-Optimize" does not
            // match "-optimize"; Array.Find returns null when nothing matches.
            return !String.IsNullOrEmpty(Array.Find(args, ele => ele.Equals(opt)));
        }

        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Called when the runtime cannot locate an assembly; the lookup goes to
            // EmbeddedAssembly using the requested full name.
            return EmbeddedAssembly.Get(args.Name);
        }

        static void LoadDlls(bool consoleMode)
        {
            // Console compatible
            if (!consoleMode)
            {
                // The two window-only assemblies are skipped in console mode.
                EmbeddedAssembly.Load("System.Windows.Forms.DataVisualization.dll");
                EmbeddedAssembly.Load("ICSharpCode.AvalonEdit.dll");
            }
            EmbeddedAssembly.Load("Newtonsoft.Json.dll");
            EmbeddedAssembly.Load("Microsoft.Win32.TaskScheduler.dll");
            EmbeddedAssembly.Load("VMware.Vim.dll");
            // The resolver is registered after the explicit loads, and each call adds another
            // handler; each run through Main reaches LoadDlls once.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }
    }
}
