/*
 * Turns the program's command-line arguments into static settings that the rest of the program
 * reads: optimization level, template, report path, sysprep and selection-file paths, answer-file
 * text, common-option choices and finalize steps. Parse walks the array with one index. Each
 * handler takes that index by ref, moves it across the values it uses, and leaves it on the last
 * value it used, or steps back one when it stops at the next dash-prefixed option, so the loop's
 * i++ lands on the next option. After the loop, Parse checks how the options combine and then
 * calls Validate. Parse also rewrites short flags in the caller's array to their long names, and
 * Validate depends on that. Nothing here resets the static state, so a second call starts from
 * whatever the first one left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.ViewModel.AnalyzeViewModel;
using _Logger;
using System.Linq;
using GarsaNex.Model;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GarsaNex.CLI
{
    public class CmdOptions
    {        
        /// <summary>
        /// Only ever set to "default" by ProcessOptimizationLevel; stays null when no optimize
        /// option was parsed, which Validate checks.
        /// </summary>
        public static string Level { get; set; }
        /// <summary>
        /// Holds the name as given, percent-decoded only when it contains "%20".
        /// </summary>
        public static string Template { get; set; }
        public static bool Verbose { get; set; }
        /// <summary>
        /// Report path with its surrounding quote characters removed by ProcessReport.
        /// </summary>
        public static string ReportFile { get; set; }
        /// <summary>
        /// Set by the bare word restoreOptimizeAfterReboot, which, unlike every other option, has
        /// no leading dash.
        /// </summary>
        public static bool RestoreOptimizeAfterReboot { get; set; }
        /// <summary>
        /// When true, Validate accepts the arguments without further checks.
        /// </summary>
        public static bool LaunchGui { get; set; }
        /// <summary>
        /// Path of an existing file ending in ".xml" given after -generalize; left unset when
        /// -generalize has no value.
        /// </summary>
        public static string SysprepPath { get; set; }
        /// <summary>
        /// Path of an existing, non-empty file with the exact extension ".json", given after
        /// -ApplyOptimization.
        /// </summary>
        public static string OptimizationSelectionFilePath { get; set; }

        /// <summary>
        /// Answer-file text after percent-decoding; stays null unless -mdtg was given.
        /// </summary>
        public static string AnswerFileContent { get; set; }

        /// <summary>
        /// Created lazily by the first common-option switch and shared by all later ones, so
        /// several switches add to one model; stays null when none are given.
        /// </summary>
        public static CommonOptionsModel CommonOptions { get; set; }
        /// <summary>
        /// Replaced with a fresh model each time a finalize option is seen, before ProcessFinalize
        /// writes to it.
        /// </summary>
        public static FinalizeModel FinalizeConfig { get; set; }
        

        /// <summary>
        /// Returns false at the first argument it cannot accept, usually after printing a message,
        /// and also after -h so that the caller does not go on to run anything. True means every
        /// argument was consumed and the combination checks and Validate passed.
        /// </summary>
        public static bool Parse(string[] args)
        {
            // Counted only when the handler succeeds, and checked after the loop so that
            // duplicates are caught whatever their position.
            int optimizeArgCount = 0;
            int finalizeArgCount = 0;
            int generalizeArgCount = 0;

            for (int i = 0; i < args.Length; i++)
            {
                string szArg = args[i];
                // The comparison ignores case, so any capitalization of the keyword sets both
                // flags.
                if (szArg.Equals("restoreOptimizeAfterReboot", StringComparison.InvariantCultureIgnoreCase))
                {
                    RestoreOptimizeAfterReboot = true;
                    // if the reason to restart OSOT is restoring optimization, 
                    // means OSOT has been running, CLI has been proceed, so no need to proceed CLI again.
                    LaunchGui = true;
                }
                else if (szArg.Equals("-o") || szArg.Equals("-optimize", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Normalizing -o and any casing of -optimize to one exact spelling lets
                    // Validate find it with a plain ordinal match.
                    args[i] = "-optimize";
                    // Unlike the other handlers, this one gets i still on the option itself and
                    // only looks at i+1, so when it succeeds the loop's i++ moves straight to the
                    // following argument.
                    if (!ProcessOptimizationLevel(args, ref i))
                    {
                        return false;
                    }
                    else
                    {
                        optimizeArgCount++;
                    }
                }
                else if (szArg.Equals("-t"))
                {
                    // Step onto the value first; the handler leaves i there, so the loop's i++
                    // moves past it.
                    i += 1;
                    if (!ProcessTemplate(args, ref i))
                    {
                        return false;
                    }
                }
                else if (szArg.Equals("-v"))
                {
                    Verbose = true;
                }
                else if (szArg.Equals("-r"))
                {
                    i += 1;
                    if (!ProcessReport(args, ref i))
                    {
                        return false;
                    }
                }
                else if (szArg.Equals("-h"))
                {
                    // Help ends parsing and reports failure, so any options after -h are ignored.
                    ShowUsage();
                    return false;
                }
                else if (szArg.Equals("-SyncHkcuToHku", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The choice goes into CommonOptions.Overview, whose setter also sets the
                    // static that the optimizer reads, so the saved record keeps it as well.
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessSyncHkcuToHku(args, ref i))
                    {
                        Console.WriteLine("Arguments for Sync Hku With Hkcu are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-VisualEffect", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same pattern for every common-option switch: make sure the shared model
                    // exists, step onto the first value, then delegate. The handler decides how
                    // many values it takes.
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessVisualEffect(args, ref i))
                    {
                        Console.WriteLine("Arguments for Visual Effect are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-Notification", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessNotification(args, ref i))
                    {
                        Console.WriteLine("Arguments for Notification are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-WindowsUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessWindowsUpdate(args, ref i))
                    {
                        Console.WriteLine("Arguments for WindowsUpdate are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-OfficeUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessOfficeUpdate(args, ref i))
                    {
                        Console.WriteLine("Arguments for Office Update are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-Firewall", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    // The last argument is a property name looked up by reflection on the security
                    // model. It must match the property exactly, which is why -HVCI passes "Hvci".
                    if (!CmdOptions.ProcessSecuritySetting(args, ref i, "Firewall"))
                    {
                        Console.WriteLine("Arguments for Firewall are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-Antivirus", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessSecuritySetting(args, ref i, "Antivirus"))
                    {
                        Console.WriteLine("Arguments for Antivirus are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-SecurityCenter", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessSecuritySetting(args, ref i, "SecurityCenter"))
                    {
                        Console.WriteLine("Arguments for SecurityCenter are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-Smartscreen", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessSecuritySetting(args, ref i, "Smartscreen"))
                    {
                        Console.WriteLine("Arguments for Smartscreen are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-HVCI", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessSecuritySetting(args, ref i, "Hvci"))
                    {
                        Console.WriteLine("Arguments for HVCI are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-WindowsSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessWindowsSearch(args, ref i))
                    {
                        Console.WriteLine("Arguments for Windows Search are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-StoreApp", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessStoreApp(args, ref i))
                    {
                        Console.WriteLine("Arguments for StoreApp are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-Background", StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateCommonOptionObject();
                    i += 1;
                    if (!CmdOptions.ProcessBackground(args, ref i))
                    {
                        Console.WriteLine("Arguments for Background are not right.");
                        return false;
                    }
                }
                else if (szArg.Equals("-g") || szArg.Equals("-generalize", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Normalized the same way as -optimize, so the duplicate count treats -g and
                    // -generalize as one option.
                    args[i] = "-generalize";
                    i += 1;
                    // The file path after generalize is optional; ProcessGeneralize steps back
                    // when the next argument is another option.
                    if (!ProcessGeneralize(args, ref i))
                    {
                        return false;
                    }
                    else
                    {
                        generalizeArgCount++;
                    }
                }
                else if (szArg.Equals("-mdtg"))
                {
                    i += 1;
                    // The value is read without checking for a leading dash, so the next argument
                    // is always taken as the answer-file setting.
                    if (!CmdOptions.GetAnswerFileSetting(args, ref i))
                    {
                        return false;
                    }
                }
                else if (szArg.Equals("-ApplyOptimization", StringComparison.InvariantCultureIgnoreCase))
                {
                    i += 1;
                    if (!CmdOptions.ProcessApplyOptimization(args, ref i))
                    {
                        return false;
                    }
                }
                else if (szArg.Equals("-f") || szArg.Equals("-finalize", StringComparison.InvariantCultureIgnoreCase))
                {
                    args[i] = "-finalize";
                    // Created before the handler because ProcessFinalize first calls
                    // DisableAllOptions on it.
                    FinalizeConfig = new FinalizeModel();
                    i += 1;
                    if (!ProcessFinalize(args, ref i))
                    {
                        Console.WriteLine("Arguments for Finalize are not right.");
                        return false;
                    }
                    else
                    {
                        finalizeArgCount++;
                    }
                }
                else if (szArg.Equals("-reboot", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The argument after -reboot is skipped without being read. With "-reboot x
                    // -v", i moves from -reboot to x here, and the loop's i++ lands on -v.
                    i += 1;
                }
                else if (szArg.Equals("-shutdown", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Skips one following argument exactly as -reboot does.
                    i += 1;
                }
                else
                {
                    // Any token not matched above, including a stray value left behind by a
                    // handler, ends parsing here.
                    Console.WriteLine("Invalid arguments. Please use -h to get more help info.");
                    return false;
                }
            }

            // Checked after the whole loop, so the order in which the two options appear does not
            // matter.
            if (generalizeArgCount >= 1 && finalizeArgCount >= 1)
            {
                Console.WriteLine("Generalize and Finalize are not allowed to run at the same time. Rebooting is required after generalize.");
                return false;
            }

            // The duplicate checks come after the generalize/finalize conflict check, so that
            // conflict's message is the one printed when both apply.
            if (optimizeArgCount > 1)
            {
                Console.WriteLine("Invalid arguments.  Multiple Optimize configuration is not allowed.");
                return false;
            }
            if (generalizeArgCount > 1)
            {
                Console.WriteLine("Invalid arguments.  Multiple Generalize configuration is not allowed.");
                return false;
            }
            if (finalizeArgCount > 1)
            {
                Console.WriteLine("Invalid arguments.  Multiple Finalize configuration is not allowed.");
                return false;
            }
            // Validate receives the normalized array, in which any optimize flag now reads exactly
            // "-optimize".
            return Validate(args);
        }

        /// <summary>
        /// The value arrives percent-escaped so that a whole answer-file setting fits in one
        /// argument. i is left on the value, so the loop's i++ lands on the next option.
        /// </summary>
        private static bool GetAnswerFileSetting(string[] args, ref int i)
        {
            Logger.Write("Escaped generalize cfg: " + args[i]);
            // Decodes %XX sequences, so an argument such as "a%20b" becomes "a b".
            AnswerFileContent = Uri.UnescapeDataString(args[i]);
            Logger.Write("Unescaped generalize cfg: " + AnswerFileContent);

            return true;
        }

        /// <summary>
        /// Idempotent, so a second switch reuses the model and keeps the values written by the
        /// earlier ones.
        /// </summary>
        private static void CreateCommonOptionObject()
        {
            if(CommonOptions == null)
            {
                CommonOptions = new CommonOptionsModel();
            }
        }

        /// <summary>
        /// Reads one or more values up to the next dash-prefixed argument or the end of the array.
        /// It allows at most one of the three presets (count) and at most one hardware-acceleration
        /// word (counter). For "Performance DisableHardwareAcceleration -v", both counters reach 1,
        /// the loop stops at -v, and i steps back to the last value. "Balanced Quality" makes count
        /// 2 and fails.
        /// </summary>
        private static bool ProcessVisualEffect(string[] args, ref int i)
        {
            
            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();

            // At least one value is required, so "-VisualEffect -v" fails.
            if (arg.StartsWith("-"))
                return false;
            var count = 0;
            var counter = 0;
            while (!arg.StartsWith("-"))
            {
                if (arg.Equals("Balanced", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.Balanced = true;
                    CommonOptions.VisualEffect.BestPerformance = false;
                    CommonOptions.VisualEffect.BestQuality = false;
                    count++;
                }
                else if (arg.Equals("Performance", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.Balanced = false;
                    CommonOptions.VisualEffect.BestPerformance = true;
                    CommonOptions.VisualEffect.BestQuality = false;
                    count++;
                }
                else if (arg.Equals("Quality", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.Balanced = false;
                    CommonOptions.VisualEffect.BestPerformance = false;
                    CommonOptions.VisualEffect.BestQuality = true;
                    count++;
                }
                else if (arg.Equals("EnableHardwareAcceleration", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.DisableHardwareAcceleration = false;
                    counter++;
                }
                else if (arg.Equals("DisableHardwareAcceleration", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.VisualEffect.DisableHardwareAcceleration = true;
                    counter++;
                }
                else 
                {
                    return false;
                }
                
                // Checked after each value, so a repeated preset fails even when the two entries
                // are the same word.
                if (count > 1)
                    return false;
                if (counter > 1)
                    return false;

                i = i + 1;
                // Running off the end leaves i equal to args.Length with arg still a value, so
                // there is no step back and the loop's i++ ends the main loop.
                if (i >= args.Length)
                    break;
                arg = args[i].Trim();
            }

            // Stopping on an option means i points at that option; stepping back lets the main
            // loop's i++ land on it.
            if (arg.StartsWith("-"))
                i = i - 1;
            return true;
        }

        /// <summary>
        /// Takes exactly one value, Enable or Disable, in any case, and leaves i on it. Any other
        /// word, or a missing value, fails.
        /// </summary>
        private static bool ProcessNotification(string[] args, ref int i)
        {
            
            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;
            
            if (arg.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.Notification.Disable = false;
            }
            else if (arg.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.Notification.Disable = true;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same single-value Enable/Disable shape as ProcessNotification. The choice is written to
        /// CommonOptions.Overview.
        /// </summary>
        private static bool ProcessSyncHkcuToHku(string[] args, ref int i)
        {
            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;

            if (arg.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.Overview.SyncToDefaultUser = true;
            }
            else if (arg.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.Overview.SyncToDefaultUser = false;
            }
            else
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Single Enable/Disable value. The model stores a "disable" flag, so Enable writes false.
        /// </summary>
        private static bool ProcessWindowsUpdate(string[] args, ref int i)
        {

            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;

            if (arg.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.WindowsUpdate.DisableWindowsUpdate = false;
            }
            else if (arg.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.WindowsUpdate.DisableWindowsUpdate = true;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same shape as ProcessWindowsUpdate; Enable clears the model's disable flag.
        /// </summary>
        private static bool ProcessOfficeUpdate(string[] args, ref int i)
        {

            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;

            if (arg.Equals("Enable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.OfficeUpdate.DisableOffice2016Update = false;
            }
            else if (arg.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.OfficeUpdate.DisableOffice2016Update = true;
            }
            else
            {
                return false;
            }
            return true;
        }

        private static bool ProcessSecuritySetting(string[] args, ref int i, string securityOption)
        {

            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;

            var security = CommonOptions.Security;
            // GetProperty without IgnoreCase matches the name case-sensitively, and only public
            // instance properties are considered.
            var prop = security.GetType().GetProperty(securityOption, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            // The value is checked before anything is written, so a bad word leaves the model
            // unchanged.
            if (!arg.Equals("Enable", StringComparison.InvariantCultureIgnoreCase)
                && !arg.Equals("Disable", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // Here true means enabled, the opposite of the update options, whose flags mean
            // disabled.
            var setting = arg.Equals("Enable", StringComparison.InvariantCultureIgnoreCase);
            // When no writable property matches the name, nothing is written but the method still
            // returns true.
            if (null != prop && prop.CanWrite)
            {
                // Reflection requires the property to accept a bool; a property of any other type
                // makes SetValue throw, and nothing here catches it.
                prop.SetValue(security, setting, null);
            }
            return true;
        }

        /// <summary>
        /// Reads values until the next option or the end of the array. EnableCortana is not
        /// counted, so it may repeat, but SearchBoxAsIcon and SearchBoxAsInputBox together may
        /// appear only once. For "EnableCortana SearchBoxAsIcon -v", Cortana is kept, the box
        /// becomes an icon, and i steps back from -v.
        /// </summary>
        private static bool ProcessWindowsSearch(string[] args, ref int i)
        {
            
            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;
            var count = 0;
            while (!arg.StartsWith("-"))
            {
                if (arg.Equals("EnableCortana", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Keeping Cortana search also marks Cortana in the built-in app model.
                    CommonOptions.WindowsSearch.KeepCortanaSearch = true;
                    CommonOptions.BuildInApp.Cortana = true;
                }
                else if (arg.Equals("SearchBoxAsIcon", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.WindowsSearch.SearchBoxAsIcon = true;
                    count++;
                }
                else if (arg.Equals("SearchBoxAsInputBox", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonOptions.WindowsSearch.SearchBoxAsIcon = false;
                    count++;
                }
                else 
                {
                    return false;
                }
                if (count > 1)
                    return false;

                i = i + 1;
                if (i >= args.Length)
                    break;
                arg = args[i].Trim();
            }

            if (arg.StartsWith("-"))
                i = i - 1;

            return true;
        }

        /// <summary>
        /// The value is optional. Reaching the end of the array, or meeting another option, counts
        /// as success with SysprepPath left unset.
        /// </summary>
        private static bool ProcessGeneralize(string[] args, ref int i)
        {
            // Leaving i equal to args.Length makes the loop's i++ end parsing.
            if (i >= args.Length)
                return true;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
            {
                // Parse has already advanced i, so stepping back lets its i++ return to this
                // option.
                i = i - 1;
                return true;
            }

            // Existence is checked before the extension, and EndsWith compares case-sensitively,
            // so a file named with ".XML" is rejected.
            if (File.Exists(arg))
            {
                if (!arg.EndsWith(".xml"))
                {
                    Console.WriteLine("The type of file is not correct.");
                    return false;
                }
                SysprepPath = arg;
            }
            else
            {
                Console.WriteLine("File does not exist.");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Requires a value, which is taken even when it starts with a dash, then checks in order
        /// that the file exists, has the exact extension ".json" and is not empty. i stays on the
        /// path.
        /// </summary>
        private static bool ProcessApplyOptimization(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                Console.WriteLine("Please set a file path after ApplyOptimization.");
                return false;
            }
            var arg = args[i].Trim();
            try
            {
                // FileInfo throws on malformed paths; the catch below turns any such exception
                // into the format message.
                FileInfo fileInfo = new FileInfo(arg);
                if (fileInfo.Exists)
                {
                    if (!fileInfo.Extension.Equals(".json"))
                    {
                        Console.WriteLine("The type of file is not correct.");
                        return false;
                    }
                    OptimizationSelectionFilePath = arg;
                }
                else
                {
                    Console.WriteLine("File does not exist.");
                    return false;
                }

                // Reached only for a file that exists, so reading Length here does not throw for a
                // missing file.
                if(fileInfo.Length == 0)
                {
                    Console.WriteLine("Empty file.");
                    return false;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("The format of applied optimization file is illegal.");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Clears every finalize step, then switches on each numbered step listed, until the next
        /// option or the end of the array. For "2 4 -v", Compact and ClearSystemEventLogs are set
        /// and i steps back from -v. "all" switches on every step and returns at once with i on
        /// "all", so any values after it reach Parse's main loop as options.
        /// </summary>
        private static bool ProcessFinalize(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                Console.WriteLine("Specific arguments for Finalize is mandatory.");
                return false;
            }

            var arg = args[i].Trim();
            // At least one step number, or "all", is required.
            if (arg.StartsWith("-"))
                return false;

            // The pattern finds a whole word from 0 to 11 anywhere in the token. It only screens
            // tokens; the exact comparisons below still decide.
            Regex finalizeRegex = new Regex(@"\b([0-9]|1[01])\b");
            // Resetting first means only the listed steps stay on.
            FinalizeConfig.DisableAllOptions();
            while (!arg.StartsWith("-"))
            {
                if (arg.Equals("all", StringComparison.InvariantCultureIgnoreCase))
                {
                    FinalizeConfig.EnableAllOptions();
                    return true;
                }
                else if (!finalizeRegex.IsMatch(arg))
                {
                    return false;
                }
                else
                {
                    if (arg.Equals("0"))
                    {
                        FinalizeConfig.NGEN = true;
                    }
                    else if (arg.Equals("1"))
                    {
                        FinalizeConfig.SideBySideComponentCleanup = true;
                    }
                    else if (arg.Equals("2"))
                    {
                        FinalizeConfig.Compact = true;
                    }
                    else if (arg.Equals("3"))
                    {
                        FinalizeConfig.DiskCleanUp = true;
                    }
                    else if (arg.Equals("4"))
                    {
                        FinalizeConfig.ClearSystemEventLogs = true;
                    }
                    else if (arg.Equals("5"))
                    {
                        FinalizeConfig.DisableSuperfetch = true;
                    }
                    else if (arg.Equals("6"))
                    {
                        FinalizeConfig.CleanDefaultUserProfile = true;
                    }
                    else if (arg.Equals("7"))
                    {
                        FinalizeConfig.Sdelete = true;
                    }
                    else if (arg.Equals("8"))
                    {
                        FinalizeConfig.LGPO = true;
                    }
                    else if (arg.Equals("9"))
                    {
                        FinalizeConfig.ClearKMSSetting = true;
                    }
                    else if (arg.Equals("10"))
                    {
                        FinalizeConfig.FlushDNSCache = true;
                    }
                    else if (arg.Equals("11"))
                    {
                        FinalizeConfig.ReleaseIPAddress = true;
                    }
                    else
                    {
                        // Reached by a token that contains a valid number but is not exactly one,
                        // such as "5,6", which the pattern matches on "5".
                        return false;
                    }
                    i = i + 1;
                    if (i >= args.Length)
                        break;
                    arg = args[i].Trim();
                }
            }
            if (arg.StartsWith("-"))
                i = i - 1;
            return true;
        }

        /// <summary>
        /// Reads values until the next option. A value starting with '#' turns on a solid
        /// background and stores that value as the color; later colors replace earlier ones.
        /// EnableCustomization and DisableCustomization set whether users may change the
        /// background. No other check is made on the color text.
        /// </summary>
        private static bool ProcessBackground(string[] args, ref int i)
        {
            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;

            try
            {
                // Solid background and color are cleared before reading, so a run that gives no
                // color leaves the solid background off.
                CommonOptions.Background.AllowSolidBackground = false;
                CommonOptions.Background.ColorValue = null;

                while (!arg.StartsWith("-"))
                {
                    if (arg.StartsWith("#"))
                    {
                        string color = arg;
                        CommonOptions.Background.AllowSolidBackground = true;
                        CommonOptions.Background.ColorValue = color;
                    }
                    else if (arg.Equals("EnableCustomization", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonOptions.Background.AllowUserChangeBackground = true;
                    }
                    else if (arg.Equals("DisableCustomization", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonOptions.Background.AllowUserChangeBackground = false;
                    }
                    else
                    {
                        return false;
                    }
                    i = i + 1;
                    if (i >= args.Length)
                        break;
                    arg = args[i].Trim();
                }
            }
            catch (Exception)
            {
                return false;
            }
            if (arg.StartsWith("-"))
                i = i - 1;

            return true;
        }

        /// <summary>
        /// Accepts keep-all, or remove-all optionally followed by "--exclude" and app names. Names
        /// after --exclude set their flags in the built-in app model, and some words map to
        /// differently named flags, for example Paint3D to MsPaint. For "remove-all --exclude
        /// Photos Camera -v", removal is enabled, Photos and Camera are flagged, and i ends on
        /// Camera.
        /// </summary>
        private static bool ProcessStoreApp(string[] args, ref int i)
        {
            if (i >= args.Length)
                return false;
            var arg = args[i].Trim();
            if (arg.StartsWith("-"))
                return false;
            // The conflict check scans the whole argument array, not only this option's values,
            // using exact case-sensitive matches.
            List<string> list = args.ToList();

            if ((list.Contains("keep-all") && list.Contains("remove-all")) || (list.Contains("keep-all") && list.Contains("--exclude")))
            {
                
                return false;
            }

            if (arg.Equals("keep-all", StringComparison.InvariantCultureIgnoreCase))
            {
                CommonOptions.BuildInApp.KeepAllBuildInApps = true;
                CommonOptions.BuildInApp.RemoveAllBuildInApps = false;
            }
            else if (arg.Equals("remove-all", StringComparison.InvariantCultureIgnoreCase))
            {
                i = i + 1;
                if (i >= args.Length)
                {
                    CommonOptions.BuildInApp.KeepAllBuildInApps = false;
                    CommonOptions.BuildInApp.RemoveAllBuildInApps = true;
                    return true;
                }
                
                var newArg = args[i].Trim();
                // "--exclude" itself starts with a dash, so it is excluded explicitly before
                // treating the argument as the next option.
                if (newArg.StartsWith("-") && !newArg.Equals("--exclude"))
                {
                    CommonOptions.BuildInApp.KeepAllBuildInApps = false;
                    CommonOptions.BuildInApp.RemoveAllBuildInApps = true;
                    i = i - 1;
                    return true;
                } 
                else if (newArg.Equals("--exclude"))
                {
                    CommonOptions.BuildInApp.KeepAllBuildInApps = false;
                    CommonOptions.BuildInApp.RemoveAllBuildInApps = true;
                    i = i + 1;
                    // --exclude with nothing after it fails.
                    if (i >= args.Length)
                        return false;
                    arg = args[i].Trim();
                    while (!arg.StartsWith("-"))
                    {
                        if (arg.Equals("Alarms", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.AlarmsClock = true;
                        }
                        else if (arg.Equals("ScreenSketch", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.ScreenSketch = true;
                        }
                        else if (arg.Equals("Camera", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Camera = true;
                        }
                        else if (arg.Equals("SoundRecorder", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.SoundRecorder = true;
                        }
                        else if (arg.Equals("Calculator", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Calculator = true;
                        }
                        else if (arg.Equals("StickyNotes", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.StickyNotes = true;
                        }
                        else if (arg.Equals("Paint3D", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.MsPaint = true;
                        }
                        else if (arg.Equals("WebExtension", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.WebExtensions = true;
                        }
                        else if (arg.Equals("Photos", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonOptions.BuildInApp.Photos = true;
                        }
                        else
                        {
                            return false;
                        }
                        i = i + 1;
                        if (i >= args.Length)
                            break;
                        arg = args[i].Trim();
                    }
                    // Whether the loop stopped at an option or ran off the end, i is one past the
                    // last app name, so stepping back leaves it on that name for the loop's i++.
                    i = i - 1;
                    return true;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks at i+1 without moving i. Level is set to "default" when optimize is the last
        /// argument or is followed by another option; any other following token fails. For "-o
        /// high", it prints "Invalid optimization level: high" and returns false.
        /// </summary>
        private static bool ProcessOptimizationLevel(string[] args, ref int i)
        {
            if (i + 1 >= args.Length)
            {
                // use default if optimization is only parameter
                Level = "default";
                return true;
            }

            var candidateLevel = args[i + 1];
            // Lower-casing affects only the text printed in the error message.
            candidateLevel = candidateLevel.Trim().ToLower();

            if (candidateLevel.StartsWith("-"))
            {
                // use default if next param is an option
                Level = "default";
                return true;
            }

            Console.WriteLine("Invalid optimization level: " + candidateLevel);            
            return false;
        }

        private static bool ProcessTemplate(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }
            var templateName = args[i];
            if (templateName.StartsWith("-"))
            {
                return false;
            }

            Logger.Write("Received template info: " + templateName);
            // Decoding happens only when "%20" appears, so "My%20Template" becomes "My Template",
            // while a name with other escapes but no %20 is kept as given.
            if (templateName.Contains("%20"))
            {
                Logger.Write("Template name is encoded");
                templateName = Uri.UnescapeDataString(templateName);
                Logger.Write("Decoded template name is " + templateName);
            }
            
            Template = templateName;
            return true;
        }

        private static bool ProcessReport(string[] args, ref int i)
        {
            if (i >= args.Length)
            {
                return false;
            }

            var reportFile = args[i];
            if (reportFile.StartsWith("-"))
            {
                return false;
            }

            // Only one kind of quote is removed: double quotes if any are present, otherwise
            // single quotes. "\"out.html\"" becomes out.html.
            if (reportFile.Contains("\""))
            {
                reportFile = reportFile.Replace("\"", "");
            }
            else if (reportFile.Contains("\'"))
            {
                reportFile = reportFile.Replace("\'", "");
            }

            ReportFile = reportFile;
            return true;
        }

        private static bool Validate(string[] args)
        {
            // The restore-after-reboot path skips validation entirely.
            if (LaunchGui)
            {
                return true;
            }

            // Array.Find returns null when no element matches, which IsNullOrEmpty treats as "not
            // present".
            var optParam = Array.Find(args, (ele) => ele.Equals("-optimize"));
            // Fails only when -optimize was given and neither a level nor a report path was set.
            if (!string.IsNullOrEmpty(optParam) && Level == null
                && ReportFile == null)
            {
                return false;
            }

            return true;
        }

        private static void ShowUsage()
        {
            var usage = String.Empty;
            var assembly = Assembly.GetExecutingAssembly();
            // The help text is an embedded resource named after the assembly; if it is not found,
            // usage stays empty.
            var resName = assembly.GetName().Name + ".CLI_HelpInfo.txt";

            using (Stream stream = assembly.GetManifestResourceStream(resName))
            {
                if (stream != null)
                {
                    StreamReader reader = new StreamReader(stream);
                    usage = reader.ReadToEnd();
                }
            }

            var templateInfo = new StringBuilder();
            // Lists every template under a display folder name, each on its own line with a tab
            // and a dot in front.
            List<TemplateFile> templateFiles = TemplateCollectionManager.GetAllTemplateFiles();
            foreach (TemplateFile file in templateFiles)
            {
                templateInfo.Append("\t. ");

                if (file.NameWithPreFix.StartsWith("VMware"))
                {
                    // Replace changes every occurrence of the folder text in the name, and it
                    // changes the TemplateFile objects that GetAllTemplateFiles returned.
                    file.NameWithPreFix = file.NameWithPreFix.Replace(@"VMware\", @"VMware Templates\");
                }
                else if (file.NameWithPreFix.StartsWith("MyTemplates"))
                {
                    file.NameWithPreFix = file.NameWithPreFix.Replace(@"MyTemplates\", @"My Templates\");
                }
                else if (file.NameWithPreFix.StartsWith("Downloaded"))
                {
                    file.NameWithPreFix = file.NameWithPreFix.Replace(@"Downloaded\", @"Downloaded Templates\");
                }
                
                templateInfo.Append(file.NameWithPreFix);
                templateInfo.Append("\r\n");
            }
            // The help text is used as a composite format string with the template list inserted
            // at {0}, so it must contain that placeholder, and any literal braces in it must be
            // doubled or formatting throws.
            Console.WriteLine(usage, templateInfo);
        }
    }
}
