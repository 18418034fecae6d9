/*
 * Turns a UseCaseSetting into check states on AnalyzeCollectionModel entries and, for built-in
 * apps and solid backgrounds, rewrites command and data nodes in an XML template document. Each
 * public Update method handles one category and sets check states through UpdateCollection, which
 * matches entries by category and, optionally, by level. The built-in-app path restores saved
 * command text before it appends keep-clauses built by RemainedAppsCmd, so the caller must capture
 * the original commands first. UpdateWindowsSearchSelection can set the Cortana flag that
 * RemainedAppsCmd reads, so calling it before UpdateBuildInAppSelection changes the generated
 * command.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.Model;
using GarsaNex.Entities;
using System;
using GarsaNex.DataAccess;
using System.Windows.Media;
using System.Xml;
using System.Reflection;

namespace GarsaNex.View.Configuration
{
    public class UsecaseOptionControl
    {
        /// <summary>
        /// Sets ValueChildIsChecked on every entry whose category equals usecaseCatagory; when
        /// usecaseLevel is given, the entry's UseCaseLevel must also match. Both comparisons are
        /// ordinal and case-sensitive. Entries that don't match keep their current state.
        /// </summary>
        private void UpdateCollection(ObservableCollection<AnalyzeCollectionModel> collection, bool isSelected, string usecaseCatagory, string usecaseLevel = null)
        {
            foreach (AnalyzeCollectionModel analyzeModel in collection)
            {
                if (usecaseLevel != null)
                {
                    if (analyzeModel.UseCaseCatagory.Equals(usecaseCatagory) && usecaseLevel.Equals(analyzeModel.UseCaseLevel))
                    {
                        analyzeModel.ValueChildIsChecked = isSelected;
                    }
                }
                else
                {
                    if (analyzeModel.UseCaseCatagory.Equals(usecaseCatagory))
                    {
                        analyzeModel.ValueChildIsChecked = isSelected;
                    }
                }
            }
        }

        public void UpdateVisualEffectSelection(ObservableCollection<AnalyzeCollectionModel> collection, UseCaseSetting usecaseSetting)
        {
            const string visualeffectCatagory = "VisualEffect";

            const string balanced = "Balanced";
            const string bestPerf = "BestPerformance";
            // Order matters here: the whole category is selected first, then the chosen level is
            // cleared. For Balanced, every VisualEffect entry becomes checked, and then those at
            // level "Balanced" go back to unchecked. BestQuality clears the whole category, and an
            // unlisted enum value leaves it unchanged.
            switch (usecaseSetting.VisualEffect)
            {
                case VisualEffect.BestQuality:
                    UpdateCollection(collection, false, visualeffectCatagory);
                    break;
                case VisualEffect.Balanced:
                    UpdateCollection(collection, true, visualeffectCatagory);
                    UpdateCollection(collection, false, visualeffectCatagory, balanced);
                    break;
                case VisualEffect.BestPerformance:
                    UpdateCollection(collection, true, visualeffectCatagory);
                    UpdateCollection(collection, false, visualeffectCatagory, bestPerf);
                    break;
            }
            // Hardware acceleration is applied in every case, separately from the switch.
            UpdateCollection(collection, usecaseSetting.DisableHardwareAcceleration, "HardwareAcceleration");
        }


        public void UpdateNotificationSelection(ObservableCollection<AnalyzeCollectionModel> collection, UseCaseSetting usecaseSetting)
        {
            const string catagory = "Notification";
            // Disabling notifications selects the category's entries, and enabling them clears the
            // entries.
            switch (usecaseSetting.Notification)
            {
                case Notification.Enable:
                    UpdateCollection(collection, false, catagory);
                    break;
                case Notification.Disable:
                    UpdateCollection(collection, true, catagory);
                    break;
            }
        }


        public void UpdateWindowsUpdateSelection(ObservableCollection<AnalyzeCollectionModel> collection, UseCaseSetting usecaseSetting)
        {
            const string catagory = "WindowsUpdate";
            const bool disable = true;
            bool IsSelected = usecaseSetting.WindowsUpdate.DisableWindowsUpdate;
            
            // True selects all WindowsUpdate entries and false clears them.
            if (!IsSelected)
            {
                UpdateCollection(collection, false, catagory);
            }
            else if (IsSelected == disable)
            {
                UpdateCollection(collection, true, catagory);
            }
        }

        public void UpdateWindowsSearchSelection(ObservableCollection<AnalyzeCollectionModel> collection, UseCaseSetting usecaseSetting)
        {
            string catagory = "CortanaSearch";
            if (usecaseSetting.WindowsSearch.KeepCortanaSearch)
            {
                UpdateCollection(collection, false, catagory);
                // Keeping Cortana search also marks Cortana as a kept app, so RemainedAppsCmd adds
                // it to the exclusions if it runs afterwards.
                usecaseSetting.BuildInApp.Cortana = true;
            }
            else
            {
                UpdateCollection(collection, true, catagory);
            }

            catagory = "SearchFuncInTaskbar";
            // Showing the search box as an icon selects the taskbar search entries; otherwise they
            // are cleared.
            if (usecaseSetting.WindowsSearch.SearchBoxAsIcon)
            {
                UpdateCollection(collection, true, catagory);
            }
            else
            {
                UpdateCollection(collection, false, catagory);
            }
        }
        public void UpdateBuildInAppSelection(ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, UseCaseSetting usecaseSetting, string[] originalCmd)
        {
            string catagory = "BuildInApp";
            bool isSelected = usecaseSetting.BuildInApp.All;
            // The XML template is changed only when All is true, but the check state is always
            // applied, so false clears the BuildInApp entries.
            if (isSelected)
            {
                UpdateBuildInAppXmlContent(templateDocNode, usecaseSetting.BuildInApp, originalCmd);
            }
            UpdateCollection(collection, isSelected, catagory);
        }

        private void UpdateBuildInAppXmlContent(XmlDocument templateDocNode, BuildInApp buildInApp, string[] originalCmd) 
        {
            if (buildInApp.All)
            {
                //Remove
                XmlNode provisionedNode = templateDocNode.SelectSingleNode("//step[@name='Remove All Windows build-in apps(Provisioned)']//action//command");
                if (provisionedNode != null)
                {
                    // Restores the saved original command when the current text's length differs.
                    // Without this step, every call would append its clauses again after the
                    // anchor. Equal lengths are taken to mean the text is unchanged. originalCmd
                    // must hold at least two elements whenever the matching nodes exist.
                    if (originalCmd[0] != null && originalCmd[0].Length != provisionedNode.InnerXml.Length)
                    {
                        provisionedNode.InnerXml = originalCmd[0];
                    }
                    // Appends the keep-clauses right after the Microsoft.WindowsStore exclusion,
                    // which serves as the anchor. If the anchor text is absent, Replace changes
                    // nothing. The provisioned command filters on $_.DisplayName, while the one
                    // below filters on $_.Name.
                    string modifiedCmd = provisionedNode.InnerXml.Replace("-and $_.DisplayName -NotMatch 'Microsoft.WindowsStore'", "-and $_.DisplayName -NotMatch 'Microsoft.WindowsStore'" + RemainedAppsCmd(buildInApp, "$_.DisplayName", " -NotMatch "));
                    provisionedNode.InnerXml = modifiedCmd;
                }

                XmlNode noProvisionedNode = templateDocNode.SelectSingleNode("//step[@name='Remove All Windows build-in apps']//action//command");
                if (noProvisionedNode != null)
                {
                    if (originalCmd[1] != null && originalCmd[1].Length != noProvisionedNode.InnerXml.Length)
                    {
                        noProvisionedNode.InnerXml = originalCmd[1];
                    }
                    string modifiedCmd = noProvisionedNode.InnerXml.Replace("$_.Name -NotMatch 'Microsoft.WindowsStore'", "$_.Name -NotMatch 'Microsoft.WindowsStore'" + RemainedAppsCmd(buildInApp, "$_.Name", " -NotMatch "));
                    noProvisionedNode.InnerXml = modifiedCmd;
                }                
            }            
        }

        public void UpdateSecuritySelection(ObservableCollection<AnalyzeCollectionModel> collection, UseCaseSetting usecaseSetting)
        {
            const string catagory = "Security";
            Security analysis = usecaseSetting.Security;
            // Only properties listed in SecurityEditedProps are applied, and the others keep their
            // current check state. Entries are selected when the feature is off: a Bitlocker value
            // of false checks the Bitlocker entries.
            if (usecaseSetting.SecurityEditedProps.Contains("Bitlocker"))
            {
                UpdateCollection(collection, !analysis.Bitlocker, catagory, "Bitlocker");
            }
            if (usecaseSetting.SecurityEditedProps.Contains("Antivirus"))
            {
                UpdateCollection(collection, !analysis.Antivirus, catagory, "Antivirus");
            }
            if (usecaseSetting.SecurityEditedProps.Contains("Firewall"))
            {
                UpdateCollection(collection, !analysis.Firewall, catagory, "Firewall");
            }
            if (usecaseSetting.SecurityEditedProps.Contains("Smartscreen"))
            {
                UpdateCollection(collection, !analysis.Smartscreen, catagory, "Smartscreen");
            }            
            if (usecaseSetting.SecurityEditedProps.Contains("HVCI"))
            {
                // HVCI is not inverted: the entries are checked when HVCI is true.
                UpdateCollection(collection, analysis.HVCI, catagory, "HVCI");
            }
            // Clearing the list means the next call applies only properties edited after this one.
            usecaseSetting.SecurityEditedProps.Clear();
        }

        public void UpdateBackgroundSelection(ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, UseCaseSetting usecaseSetting)
        {
            const string catagory = "Background";
            Background background = usecaseSetting.Background;
            UpdateCollection(collection, background.AllowSolidBackground, catagory, "AllowSolidBackground");
            // The entries are checked when users may not change the background.
            UpdateCollection(collection, !background.AllowUserChangeBackground, catagory, "AllowUserChangeBackground");
            // A theme is built only for a solid background that has a color string. Existing
            // SolidColor*.theme files are deleted first so that earlier colors don't pile up in
            // the themes folder.
            if (background.AllowSolidBackground && !string.IsNullOrEmpty(background.ColorValue))
            {
                PowerShellHelper ps = new PowerShellHelper();
                ps.ExecuteScript("del C:\\Windows\\Resources\\Themes\\SolidColor*.theme");
                MakeBackgroundTheme(templateDocNode, background);
            }
        }

        /// <summary>
        /// Manifest resource name of the embedded theme template that
        /// CopyCustomizedThemeToProfileLocation reads.
        /// </summary>
        private static string ThemeTemplatePath = @"GarsaNex.Templates.ThemeTemplate.theme";
        private void MakeBackgroundTheme(XmlDocument templateDocNode, Background background)
        {
            // ConvertFromString accepts WPF color strings such as "#FF0080FF" or named colors. An
            // unparsable string throws.
            Color color = (Color)ColorConverter.ConvertFromString(background.ColorValue);
            string wallpaperName = background.ColorName;

            // Space-separated byte values; #FF0080FF gives "0 128 255", and alpha is dropped.
            string RGB = color.R + " " + color.G + " " + color.B;//Customized Color
            string dfThemePath = CopyCustomizedThemeToProfileLocation(RGB);

            // The system-wide step receives the full path of the generated theme file, while the
            // current-user step below receives the RGB triple itself.
            XmlNode themeDataNode = templateDocNode.SelectSingleNode("//step[@name='Set wallpaper to solid color']//action//params//data");
            if (themeDataNode != null)
            {
                themeDataNode.InnerXml = dfThemePath;
            }

            XmlNode signleThemeData = templateDocNode.SelectSingleNode("//step[@name='Set wallpaper to solid color for current user']//action//params//data");
            if (signleThemeData != null)
            {
                signleThemeData.InnerXml = RGB;
            }            
        }
        /// <summary>
        /// Builds one " -and &lt;prop&gt;&lt;condition&gt; '&lt;package&gt;'" clause for each kept
        /// app, in a fixed order, and returns an empty string when no app is kept. For example,
        /// with AlarmsClock and Camera set, prop "$_.Name" and condition " -NotMatch ", the result
        /// is " -and $_.Name -NotMatch  'Microsoft.WindowsAlarms' -and $_.Name -NotMatch
        /// 'Microsoft.WindowsCamera'".
        /// </summary>
        public static string RemainedAppsCmd(BuildInApp buildInApp, string prop,  string condition)
        {
            string remainedAppsCmd = string.Empty;
            if (buildInApp.AlarmsClock)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.WindowsAlarms'";
            }
            if (buildInApp.ScreenSketch)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.ScreenSketch'";
            }
            if (buildInApp.Camera)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.WindowsCamera'";
            }
            if (buildInApp.SoundRecorder)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.WindowsSoundRecorder'";
            }
            if (buildInApp.Calculator)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.WindowsCalculator'";
            }
            if (buildInApp.StickyNotes)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.MicrosoftStickyNotes'";
            }
            if (buildInApp.MSPaint)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.MSPaint'";
            }
            if (buildInApp.Photos)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.Windows.Photos'";
            }
            if (buildInApp.Cortana)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.549981C3F5F10'";
            }

            // WebExtensions keeps three packages at once, each clause followed by a trailing
            // space.
            if (buildInApp.WebExtensions)
            {
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.VP9VideoExtensions' ";
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.WebMediaExtensions' ";
                remainedAppsCmd += " -and " + prop + condition + " 'Microsoft.WebpImageExtension' ";
            }

            return remainedAppsCmd;
        }
        /// <summary>
        /// Fills the embedded theme template with the RGB triple and writes it to the Windows
        /// themes folder. The file name includes the color: "0 128 255" gives
        /// "C:\Windows\resources\Themes\SolidColor 0 128 255.theme". The method returns that full
        /// path, and an existing file with that name is overwritten.
        /// </summary>
        public static string CopyCustomizedThemeToProfileLocation(string RGB)
        {
            string fileName = null;
            string themeFileName = @"\SolidColor ${CV}.theme";
            themeFileName = themeFileName.Replace("${CV}", RGB);
            // If the resource name doesn't match, the stream is null and the StreamReader
            // constructor throws ArgumentNullException.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ThemeTemplatePath))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string themeString = reader.ReadToEnd().Replace("${CustomizedColor}", RGB);
                    // fileName is assigned inside the argument list, so it holds the path that was
                    // written and is what the method returns.
                    File.WriteAllText(fileName = @"C:\Windows\resources\Themes" + themeFileName, themeString);
                }
            }
            return fileName;
        }
    }
}
