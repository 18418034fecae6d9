/*
 * Serves as a static holder for values used across the tool: string constants for paths, file
 * names, XML names, WMI queries, UI names, result keys and message text, plus mutable static
 * fields for the current template's names and the analysis totals. Static fields with initializers
 * are set once, in textual order, when the class is first used, so the paths built from
 * OsotWorkDir get its value only because they come after it. The mutable statics are process-wide,
 * so every reader sees the last value written. The executable members are the ProgramFilesDir
 * getter, SuggestReportName and the nested Pair type.
 */
#region USING NAMESPACES

using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;

#endregion

namespace OSOT.Common
{
    public class CAction
    {
        /// <summary>
        /// Reads the environment variable on every access instead of caching it, so it returns null
        /// when the variable is not set.
        /// </summary>
        public static string ProgramFilesDir
        {
            get
            {
                return System.Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }

        //This value will be updated with the name of the template loaded/for operations
        public static string TemplateFullPath = String.Empty;
        /// <summary>
        /// Starts as an empty string rather than null, so readers can concatenate or compare it
        /// before any template is loaded.
        /// </summary>
        public static string TemplateName = String.Empty;
        /// <summary>
        /// Also starts empty; it is a separate field, so setting TemplateName does not change it.
        /// </summary>
        public static string TemplateNameWithPrefix = String.Empty;

        //OSOT flings web link
        public const string OSOTFlingHome =
            "https://labs.example/flings/os-optimization-tool";

        //Default
        public const string Default = "Default";

        //OSOT dev center web link
        public const string DevCenter =
            "https://developercenter.example/group/dp/osot";

        //OSOT Google app engine link
        public const string Google = "http://osot.example";

        //Template path name
        public const string TemplateRootPath = @"VMware\VMware Horizon OS Optimization Tool";
        public const string VMwareTemplatePathName = @"VMware Templates";
        public const string VMwareTemplatesDescription = @"VMware templates are published with VMware Flings." +
            "These templates are read only.\n\nYou can copy a template into My Templates and edit.";

        public const string MyTemplatesPathName = @"My Templates";
        /// <summary>
        /// Ends in two newlines, so any text appended after it starts a new paragraph.
        /// </summary>
        public const string MyTemplatesDescription = "My Templates groups your custom templates.\n\n";

        public const string ConfigFile = "config.txt";

        public const string DefaultUserRegistryLoadPath = @"HKEY_USERS\temp";

        //Web link to get latest version of this tool
        public const string WebSite =
            "http://labs.example/flings/os-optimization-tool";

        public const string TechZoneWebSite =
            "https://techzone.example/";

        /// <summary>
        /// The ?. makes a missing ALLUSERSPROFILE yield null, and null concatenates as an empty
        /// string, so the result is the suffix alone, starting with a backslash, instead of an
        /// exception.
        /// </summary>
        public static string OsotWorkDir = Environment.GetEnvironmentVariable("ALLUSERSPROFILE")?.ToString() +
            @"\VMware\VMware Horizon OS Optimization Tool";

        /// <summary>
        /// Computed once from OsotWorkDir during type initialization; static initializers run in
        /// textual order, so this and the next path must stay below OsotWorkDir or they would be
        /// built from null, and later changes to OsotWorkDir do not update them.
        /// </summary>
        public static string RecoverWindowsUpdateConfig = OsotWorkDir + @"\recover_wu.xml";

        /// <summary>
        /// Fixed when the class initializes, like the recovery path, and placed in the same work
        /// folder.
        /// </summary>
        public static string OptimizedTemplateDataFilePath = OsotWorkDir + @"\OptimizedTemplateData.json";

        //Path where template files are located in the build directory
        public const string TemplatePath = @"\Templates";

        //Location of WindowsUpdate config file
        public const string EnableWindowsUpdateConfig =
            "GarsaNex.Tools.WindowsUpdate.xml";

        //Location of diskCleanup files
        public const string DiskCleanupSourceLocation =
            "GarsaNex.Templates.cleanmgrscript";

        //Location where cleanmgr script will be copied
        public const string DiskCleanupTargetLocation =
            @"VMware\VMware Horizon OS Optimization Tool\DiskCleanup";

        //Batch file location
        public const string DiskCleanupScript =
            @"VMware\VMware Horizon OS Optimization Tool\DiskCleanup\script.bat";

        //Source and dest for cleanup script
        public const string SourceOfDelFileExtScript =
            "GarsaNex.Tool.del_file_ext.reg";

        /// <summary>
        /// Relative path with no drive, ending in the same DiskCleanup folder as
        /// DiskCleanupTargetLocation, so the reg file sits beside script.bat.
        /// </summary>
        public const string DestOfDelFileExtScript =
            @"VMware\VMware Horizon OS Optimization Tool\DiskCleanup\del_file_ext.reg";

        //path of SolideColorDesktop.png that will be created during apply desktop option when this tool run in base vm
        public const string SolideColorDesktopPng =
            @"C:\Windows\resources\Themes\SolidColor.png";

        /// <summary>
        /// Null until assigned, so readers must handle null; each value is a Pair whose First and
        /// Second hold two int counts.
        /// </summary>
        public static Dictionary<string, Pair<int, int>> AnalysisGraphData = null;
        /// <summary>
        /// Analysis totals start at zero and are not cleared automatically, so counts from an
        /// earlier analysis in the same process remain until code sets them back to zero.
        /// </summary>
        public static int RecommendedValue = 0;
        public static int RecommendedError = 0;
        public static int MandatoryValue = 0;
        public static int MandatoryError = 0;

        public const string Blank = "";
        public const string StrXML = ".xml";
        public const string KeyFileExtension = ".key";
        /// <summary>
        /// XPath that selects every child element of a sequence element directly under the context
        /// node.
        /// </summary>
        public const string Sequence = "sequence/*";
        public const string OptimizePagePath = @"\View\Configuration\Optimize.xaml";
        /// <summary>
        /// These labels end in a space so a name can follow directly: Analyzing plus 'Disk' gives
        /// 'Analyzing Disk'.
        /// </summary>
        public const string Analyzing = "Analyzing ";
        public const string Optimizing = "Optimizing ";
        public const string Generalize = "Generalize ";
        public const string Finalize = "Finalize ";
        public const string WindowsUpdate = "WindowsUpdate ";
        /// <summary>
        /// Padded on both sides for use between two names: Optimizing + 'A' + StrFor + 'B' gives
        /// 'Optimizing A for B'.
        /// </summary>
        public const string StrFor = " for ";

        //Capital letters are used for WMI variable
        public const string StrName = "name";
        public const string StrCapName = "Name";
        /// <summary>
        /// WMI namespace for the queries below; the doubled backslash in the literal is a single
        /// backslash at run time, giving root\CIMV2.
        /// </summary>
        public const string StrRoot = "root\\CIMV2";
        public const string QueryWin32Pro = "SELECT * FROM Win32_Processor";
        /// <summary>
        /// Selects only two properties, and the Caption and WindowsDirectory constants below are
        /// the names used to read them from each returned object.
        /// </summary>
        public const string QueryWin32OS = "SELECT Caption,WindowsDirectory FROM Win32_OperatingSystem";
        public const string QueryWin32CompSys = "Select TotalPhysicalMemory from Win32_ComputerSystem";
        public const string QueryWin32Display = "SELECT Caption FROM Win32_DisplayControllerConfiguration";
        public const string QueryWin32AdapterRam = "SELECT AdapterRAM FROM Win32_VideoController";
        /// <summary>
        /// The WHERE clause limits results to adapters whose PhysicalAdapter property is true.
        /// </summary>
        public const string QueryWin32NetworkAdapter = "SELECT Description FROM Win32_NetworkAdapter WHERE PhysicalAdapter=True";
        public const string Caption = "Caption";
        public const string WindowsDirectory = "WindowsDirectory";
        public const string TotalPhysicalMemory = "TotalPhysicalMemory";

        //Title
        public const string Title = "VMware OS Optimization Tool";

        //Names
        public const string PowerShellModulesDir = @"WindowsPowerShell\Modules";
        public const string TabOptimize = "tabOptimize";
        public const string TreeViewAnalyze = "treeViewAnalyze";
        public const string Entity = "Entity";
        public const string FrameOptMaster = "frameoptMaster";
        public const string TabControlVMware = "tabControlVMware";
        public const string TxtResult = "txtResult";
        /// <summary>
        /// Ends with ': ' so the step name can be appended directly.
        /// </summary>
        public const string StrStepName = "Current Step: ";
        public const string Legend = "Legend";               //legend in the analysis result graphical presentation
        public const string ChartArea = "ChartArea";         //chart area in the analysis result graphical presentation
        public const string AliceBlue = "AliceBlue";         //Back ground color of the chart area
        /// <summary>
        /// Series display names differ from the constant names: Matched shows 'Optimization
        /// Applied' and UnMatched shows 'Optimization Not Applied'.
        /// </summary>
        public const string Matched = "Optimization Applied";          //Series name
        public const string Series = "series";               //Series in graphical presentation
        public const string PixelPointWidth = "PixelPointWidth";   //Name of the property used in the graphical presentation
        public const string UnMatched = "Optimization Not Applied";    //Series name
        public const string Total = "Total";                 // Series name

        //Result variables
        public const string Failed = "FAILED";
        /// <summary>
        /// Uppercase result keys; string comparison in C# is case-sensitive by default, so lookups
        /// must use this exact case.
        /// </summary>
        public const string Collection = "COLLECTION";
        public const string Optimization = "OPTIMIZATION";
        public const string Result = "RESULT";
        public const string ExpectedValue = "EXPECTEDVALUE";
        public const string ActualValue = "ACTUALVALUE";
        public const string ErrorCode = "ERRORCODE";
        public const string ErrorString = "ERRORSTRING";
        /// <summary>
        /// Placeholder 'N.A' used where no value applies.
        /// </summary>
        public const string NotApplicable = "N.A";
        /// <summary>
        /// Labels ending in ' : ' that go before a value, giving for example 'Error Code : 5'.
        /// </summary>
        public const string SettingType = "Setting Type : ";
        public const string StrErrorCode = "Error Code : ";
        public const string StrErrorString = "Error String : ";

        //Messages
        public const string ErrFileNotFound = "Error : File Not Found";
        /// <summary>
        /// ErrSelectedFile + 'X' + ErrXMLNotLoad reads 'Error : Selected Template file X.xml can
        /// not load. ', since ErrXMLNotLoad begins with the extension.
        /// </summary>
        public const string ErrSelectedFile = "Error : Selected Template file ";
        public const string ErrXMLNotLoad = ".xml can not load. ";
        public const string StrError = "Error";
        public const string StrNotFound = "Not found";
        public const string StrWarning = "Warning";
        public const string StrInformation = "Information";
        /// <summary>
        /// Prefix 'My_'; putting it before 'Win10' gives 'My_Win10'.
        /// </summary>
        public const string NamePreFix = "My_";
        /// <summary>
        /// Phrased as a yes/no question, so it fits a prompt that offers Yes and No.
        /// </summary>
        public const string IncompatibleWarning = "The selected template is not designed for the current OS and it's incompatible. Do you want to continue?";
        public const string TaskNameToolTip = "TaskName";

        //Default templates
        public const string DefaultWindows7 = @"VMware\Windows 7";
        /// <summary>
        /// Relative names with a backslash between the group folder and the template name, and
        /// without the '.xml' extension that StrXML holds.
        /// </summary>
        public const string DefaultWindows8 = @"VMware\Windows 8";
        public const string DefaultWindows8_1 = @"VMware\Windows 8.1";
        public const string DefaultWindowsServer2008_2012 = @"VMware\WindowsServer 2008-2012";
        public const string DefaultWindows10 = @"VMware\Windows 10 and Server 2016 or later";
        public const string DefaultWindowsServer2016 = @"VMware\Windows Server 2016 - Desktop";

        //XML Element Variable
        public const string Group = "GROUP";
        /// <summary>
        /// Names as they appear in template XML; XML names are case-sensitive, so GROUP and STEP
        /// must stay uppercase while the others stay as written.
        /// </summary>
        public const string Step = "STEP";
        public const string SequenceSingle = "sequence";
        /// <summary>
        /// Holds the same value as StrName; both are 'name'.
        /// </summary>
        public const string Name = "name";
        public const string Description = "description";
        public const string Author = "author";
        /// <summary>
        /// The constant is called ContactInfo, but the XML name it holds is authorEmail.
        /// </summary>
        public const string ContactInfo = "authorEmail";
        public const string RunOnOs = "runOnOs";
        public const string OsReleaseId = "osReleaseId";
        public const string Version = "version";
        public const string UId = "uid";
        public const string Website = "website";
        public const string SupportCommonOptions = "supportCommonOptions";
        public const string Action = "action";
        public const string Category = "category";
        public const string Recommended = "recommended";
        public const string Mandatory = "mandatory";
        public const string Optional = "optional";
        /// <summary>
        /// XPath using //, so it finds changeLog elements at any depth below sequence, not only
        /// direct children; ChangeLogSingle is the bare element name.
        /// </summary>
        public const string ChangeLogNode = "sequence//changeLog";
        public const string ChangeLogSingle = "changeLog";
        public const string LogNode = "log";

        //XML Sequence variables
        public const string Never = "Never";

        //XML Command variables
        public const string Command = "Command";
        public const string RegistryValue = "Registry value";
        public const string SystemEnv = "System environment";
        public const string WMIQuery = "WMI query";

        //Registry compare operands
        public const string Contains = "Contains";
        /// <summary>
        /// The constant Equal holds 'Equals' with a trailing s; matching against template text must
        /// use the value, not the member name.
        /// </summary>
        public const string Equal = "Equals";
        public const string In = "In";
        public const string NotContain = "Not contain";
        public const string NotEqual = "Not equal";
        public const string NotIn = "Not in";
        /// <summary>
        /// Empty and NotEmpty hold full phrases rather than single words.
        /// </summary>
        public const string Empty = "Result is Empty";
        public const string NotEmpty = "Result is Not Empty";
        public const string NotMeetCondition = "condition not met";

        /// <summary>
        /// Fixed path on drive C: to the default user's NTUSER.DAT registry hive file.
        /// </summary>
        public const string DefaultUserProfile = @"C:\Users\Default\NTUSER.DAT";

        /// <summary>
        /// Joins 'OSOT_Report_', the machine name, an underscore and the current local time as
        /// two-digit month, day, four-digit year, underscore, then 24-hour hours, minutes and
        /// seconds; the invariant culture keeps the format the same in every locale, two calls in
        /// the same second give the same name, and no extension is added.
        /// </summary>
        public static string SuggestReportName()
        {
            return (
            (("OSOT_Report_" + System.Environment.MachineName) + "_") +
            System.DateTime.Now.ToString("MMddyyyy_HHmmss", CultureInfo.InvariantCulture));
        }


        /// <summary>
        /// Mutable generic holder for two values and the value type of AnalysisGraphData; it is
        /// nested, so outside code refers to it as CAction.Pair.
        /// </summary>
        public class Pair<T, U>
        {
            /// <summary>
            /// Leaves First and Second at default(T) and default(U), for example 0 for int.
            /// </summary>
            public Pair() { }
            public Pair(T first, U second)
            {
                this.First = first;
                this.Second = second;
            }

            public T First { get; set; }
            public U Second { get; set; }
        };
    }
}
