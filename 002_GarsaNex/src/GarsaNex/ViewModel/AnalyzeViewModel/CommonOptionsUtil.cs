/*
 * Keeps a static map from option keys to embedded template resource names, which option pages fill
 * in unless the lock flag is set. ComposeCommonOptionsCommand loads each mapped template from the
 * assembly's manifest resources and adjusts some of them from the options model. It then runs the
 * collector parser over each template and returns the documents. GenerateCommonOptionTemplate
 * prunes map entries whose settings compare unequal between a current and an imported model.
 * UpdateCommonOptionSelection pushes the model's choices into the flat step dictionary and the
 * analyze collection through CommonOptionsDAL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Controls;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;

using GarsaNex.Model;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.DAL;
using GarsaNex.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public static class CommonOptionsUtil
    {
        /// <summary>
        /// Keys are the tab name, optionally followed by a mark, and values are "Tab.Suffix"
        /// resource paths. For example, Background with suffix "AllowSolidBackground" and mark
        /// "_SolidBackground" gives key "Background_SolidBackground" and value
        /// "Background.AllowSolidBackground".
        /// </summary>
        private static Dictionary<string, string> CommonOptionTemplateDictionary = new Dictionary<string, string>();
        /// <summary>
        /// While true, WriteToCommonOptionTemplateDictionary silently ignores writes, freezing the
        /// current map.
        /// </summary>
        public static bool LockCommonOptionTemplateDictionary = false;

        public static void WriteToCommonOptionTemplateDictionary(TabType type, string templateResSurfix, string extraMark = null)
        {
            if (LockCommonOptionTemplateDictionary == true)
            {
                return;
            }

            string key;
            if (extraMark == null)
            {
                key = type.ToString();
            }
            else
            {
                key = type.ToString() + extraMark;
            }
            // The indexer overwrites an existing key, so only the last template written for a
            // given tab and mark is kept.
            CommonOptionTemplateDictionary[key] = BuildResourcePath(type, templateResSurfix);
        }

        /// <summary>
        /// Returns the shared instance, not a copy, so removals by callers such as
        /// GenerateCommonOptionTemplate change what ComposeCommonOptionsCommand later iterates.
        /// </summary>
        public static Dictionary<string, string> GetCommonOptionTemplateDictionary()
        {
            return CommonOptionTemplateDictionary;
        }

        public static string BuildResourcePath(TabType type, string templateResSurfix)
        {
            return type.ToString() + "." + templateResSurfix;
        }

        /// <summary>
        /// Runs Get-AppxPackage filtered by name in a fresh PowerShell instance. It returns true
        /// when at least one package object comes back.
        /// </summary>
        public static bool IsAppExisting(string appName)
        {
            using (PowerShell powershell = PowerShell.Create())
            {
                powershell.AddCommand("Get-AppxPackage").AddParameter("Name", appName);
                Collection<PSObject> results = powershell.Invoke();

                return !(results.Count == 0);
            }
        }

        public static List<XmlDocument> ComposeCommonOptionsCommand(CommonOptionsModel optionsModel)
        {
            List<XmlDocument> collectorResults = new List<XmlDocument>();

            var Dictionary = GetCommonOptionTemplateDictionary();
            foreach (KeyValuePair<string, string> kvp in Dictionary)
            {
                // Each value is a resource path, and a missing resource makes
                // GetBuildInCommonOptionsTemplate throw, which stops the whole composition.
                XmlDocument result = GetBuildInCommonOptionsTemplate(kvp.Value);

                // Template-specific adjustments match on the resource path, while the Windows
                // Update case below matches on the key.
                if (kvp.Value.Equals("Background.AllowSolidBackground"))
                {
                    CommonOptionsDAL.MakeBackgroundTheme(result, optionsModel.Background);
                }
                if (kvp.Value.Equals("WindowsSearch.KeepCortanaSearch"))
                {
                    // Selecting the keep-Cortana template also marks Cortana as a built-in app to
                    // keep on the caller's model.
                    optionsModel.BuildInApp.Cortana = true;
                }
                // Only the plain "WindowsUpdate" key, written without a mark, reaches this branch.
                // The two flags are chosen from the template name, and any other WindowsUpdate
                // template passes false for both.
                if (kvp.Key.Equals(TabType.WindowsUpdate.ToString()))
                {
                    WindowsUpdateDal windowsUpdateDal = new WindowsUpdateDal();
                    bool enableService = false;
                    bool allowManuallyCheckUpdate = false;
                    if (kvp.Value.Equals("WindowsUpdate.Enable"))
                    {
                        enableService = true;
                    }
                    else if (kvp.Value.Equals("WindowsUpdate.Disable"))
                    {
                        enableService = true;
                        allowManuallyCheckUpdate = true;
                    }
                    windowsUpdateDal.ConfigureWindowsUpdatePlan(result, enableService, allowManuallyCheckUpdate);
                }

                if (result != null)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    CollectorXMLParser collectionParser = new CollectorXMLParser(result, new WMICollectorFactory());
#pragma warning restore CS0618 // Type or member is obsolete
                    // The collector parser is run on each template before the document is added to
                    // the results.
                    collectionParser.SetCollectionValues();
                    collectorResults.Add(result);
                }
            }
            return collectorResults;
        }

        public static XmlDocument GetBuildInCommonOptionsTemplate(string resourcePath)
        {
            XmlDocument resultDoc;
            Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Resource names follow "<AssemblyName>.Templates.CommonOptions.<Tab>.<Suffix>.xml",
            // so the path must match an embedded file exactly, including case.
            string resName = _assembly.GetName().Name + ".Templates.CommonOptions." + resourcePath + ".xml";
            using (Stream stream = _assembly.GetManifestResourceStream(resName))
            {
                resultDoc = new XmlDocument();
                // A null stream means no such resource exists, and it surfaces as
                // InvalidOperationException rather than an XML load error.
                resultDoc.Load(stream ?? throw new InvalidOperationException());
            }
            return resultDoc;
        }

        /// <summary>
        /// Applies each option group in turn to the same flat dictionary and collection.
        /// </summary>
        public static void UpdateCommonOptionSelection(Dictionary<string, StepItem> flatOptimizationDict,
                                                       ObservableCollection<AnalyzeCollectionModel> collection,
                                                       XmlDocument templateDocNode,
                                                       CommonOptionsModel commonOptions)
        {
            CommonOptionsDAL.UpdateVisualEffectSelection(flatOptimizationDict, collection, commonOptions);
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.Notification.Disable, TabType.Notification);
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.WindowsUpdate.DisableWindowsUpdate, TabType.WindowsUpdate);
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.WindowsSearch.SearchBoxAsIcon, TabType.WindowsSearch, TabType.SearchFuncInTaskbar.ToString());
            // Cortana and user-changeable background are passed negated, because their steps apply
            // when the feature is not kept or not allowed.
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, !commonOptions.WindowsSearch.KeepCortanaSearch, TabType.WindowsSearch, TabType.CortanaSearch.ToString());
            // Cortana must be set before UpdateBuildInAppSelection runs at the end, so the
            // built-in app step sees it as kept.
            if (commonOptions.WindowsSearch.KeepCortanaSearch)
            {
                commonOptions.BuildInApp.Cortana = true;
            }
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, !commonOptions.Background.AllowUserChangeBackground, TabType.Background, "NotAllowUserChangeBackground");
            // The background theme is written into the template document only when a solid
            // background is chosen, and before its step selection is updated.
            if (commonOptions.Background.AllowSolidBackground == true)
            {
                CommonOptionsDAL.MakeBackgroundTheme(templateDocNode, commonOptions.Background);
            }
            CommonOptionsDAL.UpdateCollection(flatOptimizationDict, collection, commonOptions.Background.AllowSolidBackground, TabType.Background, "SolidBackground");

            CommonOptionsDAL.UpdateBuildInAppSelection(flatOptimizationDict, collection, templateDocNode, commonOptions);
            CommonOptionsDAL.UpdateSecuritySelection(flatOptimizationDict, collection, commonOptions);
        }

        /// <summary>
        /// The keys removed here are built with the tab name plus a mark, and they must match the
        /// marks used when the entries were written, otherwise nothing is removed. Removing an
        /// absent key is a no-op, so calling this on a partly filled map is harmless.
        /// </summary>
        public static void GenerateCommonOptionTemplate(
            CommonOptionsModel currentModel,
            CommonOptionsModel importedModel,
            Dictionary<string, string> templateDic)
        {
            if (!currentModel.VisualEffect.CompareBasicVisualEffect(importedModel.VisualEffect))
            {
                templateDic.Remove(TabType.VisualEffect.ToString());
            }
            if (!currentModel.VisualEffect.CompareHardwareAcceleration(importedModel.VisualEffect))
            {
                templateDic.Remove(TabType.HardwareAcceleration.ToString());
            }
            if (!currentModel.Notification.CompareNotification(importedModel.Notification))
            {
                templateDic.Remove(TabType.Notification.ToString());
            }
            if (!currentModel.WindowsUpdate.CompareWindowsUpdate(importedModel.WindowsUpdate))
            {
                templateDic.Remove(TabType.WindowsUpdate.ToString());
            }
            if (!currentModel.OfficeUpdate.CompareOfficeUpdate(importedModel.OfficeUpdate))
            {
                templateDic.Remove(TabType.OfficeUpdate.ToString());
            }
            if (!currentModel.WindowsSearch.CompareCortanaSearch(importedModel.WindowsSearch))
            {
                templateDic.Remove(TabType.WindowsSearch.ToString() + "_" + TabType.CortanaSearch.ToString());
            }
            if (!currentModel.WindowsSearch.CompareSearchBoxAsIcon(importedModel.WindowsSearch))
            {
                templateDic.Remove(TabType.WindowsSearch.ToString() + "_" + TabType.SearchFuncInTaskbar.ToString());
            }
            if (!currentModel.Background.CompareSolidBackground(importedModel.Background))
            {
                templateDic.Remove(TabType.Background.ToString() + "_SolidBackground");
            }
            if (!currentModel.Background.CompareUserChangeBackground(importedModel.Background))
            {
                templateDic.Remove(TabType.Background.ToString() + "_NotAllowUserChangeBackground");
            }
            if (!currentModel.Security.CompareSecurityFirewall(importedModel.Security))
            {
                templateDic.Remove(TabType.Security.ToString() + "_Firewall");
            }
            if (!currentModel.Security.CompareSecurityAntivirus(importedModel.Security))
            {
                templateDic.Remove(TabType.Security.ToString() + "_Antivirus");
            }
            if (!currentModel.Security.CompareSecuritySmartscreen(importedModel.Security))
            {
                templateDic.Remove(TabType.Security.ToString() + "_Smartscreen");
            }
            if (!currentModel.Security.CompareSecurityHvci(importedModel.Security))
            {
                templateDic.Remove(TabType.Security.ToString() + "_HVCI");
            }
            if (!currentModel.Security.CompareSecuritySecurityCenter(importedModel.Security))
            {
                templateDic.Remove(TabType.Security.ToString() + "_SecurityCenter");
            }
        }
    }
}
