/*
 * Turns the common-options model into row selections and into template XML edits. UpdateCollection
 * sets the checked state of each non-optimized AnalyzeCollectionModel row whose category (and, if
 * given, use-case level) matches. It copies the same value into the flat StepItem dictionary under
 * the key Entity plus Step. The Update*Selection methods call it once or more per tab, and a later
 * call with a level overrides part of what an earlier category-wide call set. For built-in apps
 * and the background, it also rewrites command text or registry data nodes in the template
 * XmlDocument, and MakeBackgroundTheme writes a theme file to disk before patching the color data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using GarsaNex.Model;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.AnalyzeViewModel;
using OSOT.Common;

namespace GarsaNex.DAL
{
    public class CommonOptionsDAL
    {
        /// <summary>
        /// Matches on category alone when useCaseLevel is null, otherwise on both category and
        /// level. Equals is called on the non-null useCaseLevel, so a row with a null level simply
        /// fails to match.
        /// </summary>
        public static void UpdateCollection(Dictionary<string, StepItem> flatItemDict, ObservableCollection<AnalyzeCollectionModel> collection, bool isSelected, string useCaseCategory, string useCaseLevel = null)
        {
            foreach (var item in collection)
            {
                // Rows already optimized keep their state, both in the collection and in the
                // dictionary.
                if (item._isOptimized == true)
                    continue;
                
                if (useCaseLevel != null)
                {
                    if (item.useCaseCategory.Equals(useCaseCategory) && useCaseLevel.Equals(item.UseCaseLevel))
                    {
                        item.ValueChildIsChecked = isSelected;
                        // An empty dictionary means there is nothing to mirror into. When it is
                        // non-empty, each matching row needs an Entity+Step key (Entity "A" and
                        // Step "B" give "AB"), or the indexer throws KeyNotFoundException.
                        if (flatItemDict.Count > 0)
                        {
                            flatItemDict[item.Entity + item.Step].DefaultSelected = isSelected;
                        }
                    }
                }
                else
                {
                    if (item.useCaseCategory.Equals(useCaseCategory))
                    {
                        item.ValueChildIsChecked = isSelected;
                        if (flatItemDict.Count > 0)
                        {
                            flatItemDict[item.Entity + item.Step].DefaultSelected = isSelected;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The enum member's name is the category string matched against each row, so
        /// TabType.VisualEffect matches rows whose category is "VisualEffect".
        /// </summary>
        public static void UpdateCollection(Dictionary<string, StepItem> flatItemDict, ObservableCollection<AnalyzeCollectionModel> collection, bool isSelected, TabType useCaseCategory, string useCaseLevel = null)
        {
            var caseCategory = useCaseCategory.ToString();
            CommonOptionsDAL.UpdateCollection(flatItemDict, collection, isSelected, caseCategory, useCaseLevel);
        }

        /// <summary>
        /// One flag drives both halves. When it is set, the template commands are rewritten and the
        /// BuildInApp rows are checked. When it is clear, the XML is left alone and the rows are
        /// unchecked.
        /// </summary>
        public static void UpdateBuildInAppSelection(Dictionary<string, StepItem> flatItemDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, CommonOptionsModel useCaseSetting)
        {
            var isRemoveAllBuildInApp = useCaseSetting.BuildInApp.RemoveAllBuildInApps;
            if (isRemoveAllBuildInApp)
            {
                UpdateBuildInAppXmlContent(templateDocNode, useCaseSetting.BuildInApp);
            }
            UpdateCollection(flatItemDict, collection, isRemoveAllBuildInApp, TabType.BuildInApp);
        }

        public static void UpdateBuildInAppXmlContent(XmlDocument templateDocNode, BuildInApp buildInApp)
        {
            // Repeats the flag check so that direct callers cannot rewrite the commands when
            // removal is off.
            if (buildInApp.RemoveAllBuildInApps == false)
            {
                return;
            }
            // Format placeholders: {0} is the optional NonRemovable filter and {1} is the list of
            // apps to keep. Doubled braces come out as single script-block braces. The &amp; is
            // written as InnerXml, so it is stored as a literal & in the XML.
            string cmdCurrentUser = @"Powershell ""&amp; {{Get-AppxPackage -AllUsers | Where-Object {{$_.IsFramework -Match 'False' {0} -and $_.Name -NotMatch 'Microsoft.StorePurchaseApp' -and $_.Name -NotMatch 'Microsoft.WindowsStore' {1} }} | Remove-AppxPackage}}""";
            string cmdAllUsers = @"Powershell ""&amp; {{Get-AppxProvisionedPackage -Online | Where {{$_.DisplayName -NotMatch 'Microsoft.StorePurchaseApp' -and $_.DisplayName -NotMatch 'Microsoft.WindowsStore' -and $_.DisplayName -NotMatch 'Microsoft.MicrosoftEdge.Stable' {0} }} | Remove-AppxProvisionedPackage -Online}}""";

            // Each matching command's existing text is replaced wholesale by the formatted
            // template.
            XmlNodeList cmdnode_CurrentUser = templateDocNode.SelectNodes($"//step[@useCaseCategory='BuildInApp' and @useCaseLevel='CurrentUser']//action//command");
            if (cmdnode_CurrentUser != null) 
            {  
                    foreach (XmlNode n1 in cmdnode_CurrentUser) 
                    { 
                        if (n1 != null)
                        {
                            string nameCondition = RemainedAppsCmd(buildInApp, "$_.Name -NotMatch");
                            // The NonRemovable clause is kept only if the template's command
                            // already mentioned $_.NonRemovable, so the template decides whether
                            // that filter applies.
                            n1.InnerXml = string.Format(cmdCurrentUser, n1.InnerXml.Contains("$_.NonRemovable") ? "-and $_.NonRemovable -Match 'False'" : string.Empty, nameCondition);
                        } 
                    } 
            } // Current Node loop end 

            // Provisioned-package commands take only the keep-list. Their filter already excludes
            // the Store, StorePurchaseApp and Edge entries.
            XmlNodeList cmdNode_AllUsers = templateDocNode.SelectNodes($"//step[@useCaseCategory='BuildInApp' and @useCaseLevel='AllUser']//action//command");
            if (cmdNode_AllUsers != null) 
            { 
                    foreach (XmlNode n2 in cmdNode_AllUsers) 
                    { 
                        if (n2 != null)
                        {
                            string nameCondition = RemainedAppsCmd(buildInApp, "$_.DisplayName -NotMatch");
                            n2.InnerXml = string.Format(cmdAllUsers, nameCondition);
                        }
                    } 
            }
        }
        public static void MakeBackgroundTheme(XmlDocument templateDocNode, Background background)
        {
            // Convert inputed color into RGB.
            System.Drawing.Color customColor = System.Drawing.ColorTranslator.FromHtml(background.ColorValue);
            // For example, "#FF8000" gives R 255, G 128, B 0 and the string "255 128 0", the
            // space-separated form used both in the theme file and in the registry data.
            string customizedRGB = customColor.R.ToString() + " " + customColor.G.ToString() + " " + customColor.B.ToString();

            // The theme file is written before the XML is touched, so an exception while writing
            // it leaves the template unchanged.
            CommonOptionsDAL.CopyCustomizedThemeToProfileLocation(customizedRGB);


            XmlNodeList params_CurrentThemeColor = templateDocNode.SelectNodes($"//step[@useCaseCategory='Background' and @useCaseLevel='SolidBackground']//action//params");
            if (params_CurrentThemeColor != null)
            {
                    foreach (XmlNode n in params_CurrentThemeColor) 
                    {
                        XmlNode n2 = n.SelectSingleNode("keyName");
                        if (n2 != null && n2.InnerText.Contains("Control Panel\\Colors"))
                        {
                            n.SelectSingleNode("data").InnerText = customizedRGB;
                            // Only the first params node whose keyName contains Control
                            // Panel\Colors gets the new color.
                            break;
                        }
                    }
            }
        }
        /// <summary>
        /// Adds one "-and condition 'package'" clause for each app the user chose to keep, so those
        /// apps drop out of the removal filter. With condition "$_.Name -NotMatch" and only
        /// Calculator set, the result is "  -and $_.Name -NotMatch 'Microsoft.WindowsCalculator'".
        /// </summary>
        public static string RemainedAppsCmd(BuildInApp buildInApp, string condition)
        {
            StringBuilder selectedAppsBuilder = new StringBuilder(" ");
            if (buildInApp.AlarmsClock == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.WindowsAlarms'");
            }
            
            if (buildInApp.ScreenSketch == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.ScreenSketch'");
            }
            if (buildInApp.Camera == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.WindowsCamera'");
            }
            if (buildInApp.SoundRecorder == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.WindowsSoundRecorder'");
            }
            if (buildInApp.Calculator == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.WindowsCalculator'");
            }
            if (buildInApp.StickyNotes == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.MicrosoftStickyNotes'");
            }
            if (buildInApp.MsPaint == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.MSPaint'");
            }
            if (buildInApp.Photos == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.Windows.Photos'");
            }
            if (buildInApp.Cortana == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.549981C3F5F10'");
            }
            // This one flag keeps three extension packages.
            if (buildInApp.WebExtensions == true)
            {
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.VP9VideoExtensions' ");
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.WebMediaExtensions' ");
                selectedAppsBuilder.Append(" -and " + condition + " 'Microsoft.WebpImageExtension' ");
            }
            string selectedApps = selectedAppsBuilder.ToString();
            // The builder starts with a space, so when no app is chosen the text is whitespace
            // only and an empty string is returned instead.
            if(!string.IsNullOrWhiteSpace(selectedApps))
            {
                return selectedApps;
            }
            return string.Empty;
        }

        /// <summary>
        /// Paints a 10x10 bitmap entirely in the given color and saves it as a PNG to a fixed path
        /// under the Windows themes folder.
        /// </summary>
        public static void GenerateSolidColorPng(Color c)
        {
            using (var bmp = new Bitmap(10, 10))
            {
                using (var graphics = Graphics.FromImage(bmp))
                {
                    graphics.Clear(c);
                }
                bmp.Save(@"C:\Windows\resources\Themes\SolidColor.png", ImageFormat.Png);
            }
        }

        /// <summary>
        /// Reads the embedded theme template, replaces every ${CustomizedColor} with the RGB
        /// triple, writes the result to a fixed path and returns that path.
        /// </summary>
        public static string CopyCustomizedThemeToProfileLocation(string RGB)
        {
            string customTheme = @"C:\Windows\resources\Themes\SolidColor.theme";

            // Any earlier theme file is removed before the new one is written.
            if (File.Exists(customTheme)) { File.Delete(customTheme); }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"GarsaNex.Templates.ThemeTemplate.theme"))
            {
                using (var reader = new StreamReader(stream))
                {
                    string textResult = reader.ReadToEnd();
                    string textReplaced = textResult.Replace("${CustomizedColor}", RGB);
                    File.WriteAllText(customTheme, textReplaced);
                }
            }
            return customTheme;
        }
        /// <summary>
        /// BestQuality unchecks every VisualEffect row. Balanced and BestPerformance first check
        /// all of them and then uncheck only the rows at that preset's *_Unselected level, so the
        /// two calls must stay in this order. If no preset flag is set, the VisualEffect rows are
        /// left as they were.
        /// </summary>
        public static void UpdateVisualEffectSelection(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, CommonOptionsModel commonOptions)
        {
            if (commonOptions.VisualEffect.BestQuality)
            {
                CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect);
            }
            else if (commonOptions.VisualEffect.Balanced)
            {
                CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, true, TabType.VisualEffect);
                CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect, @"Balanced_Unselected");
            }
            else if (commonOptions.VisualEffect.BestPerformance)
            {
                CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, true, TabType.VisualEffect);
                CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect, @"BestPerformance_Unselected");
            }
            // Hardware acceleration is set on its own tab regardless of which preset was applied.
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.VisualEffect.DisableHardwareAcceleration, TabType.HardwareAcceleration);
        }

        public static void UpdateSecuritySelection(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, CommonOptionsModel commonOptions)
        {
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.Security.Firewall, TabType.Security, @"Firewall");
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.Security.Antivirus, TabType.Security, @"Antivirus");
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.Security.SecurityCenter, TabType.Security, @"SecurityCenter");
            // Smartscreen is passed negated, so its rows are checked when the option is off,
            // unlike the other four settings.
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, !commonOptions.Security.Smartscreen, TabType.Security, @"Smartscreen");
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.Security.Hvci, TabType.Security, "HVCI");
        }
    }
}
