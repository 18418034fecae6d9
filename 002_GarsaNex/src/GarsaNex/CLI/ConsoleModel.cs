/*
 * Drives command-line runs that load an XML template of group and step nodes, decide which steps
 * stay selected, collect current system values, optionally write an HTML analysis report, and pass
 * the remaining steps to OptimizationManager. Each constructor sets up its own flow: the template
 * constructor feeds AnalysisAndOptimize and GenerateAnalysisReport, the parameterless one loads a
 * sysprep answer file for Generalize and MdtGeneralize, and the FinalizeModel one serves
 * FinalizeStep. All flows share _xmlDoc, which the filter methods prune in place by removing step
 * nodes. In each flow, DoAnalysis runs before FilterItemsByCondition, which reads the collection
 * values under each step.
 */
using Newtonsoft.Json;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.Common;
using GarsaNex.DAL;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using GarsaNex.OptimizerMechanism;
using GarsaNex.Report;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel;
using GarsaNex.ViewModel.AnalyzeViewModel;
using GarsaNex.ViewModel.GeneralizeModel;

namespace GarsaNex.CLI
{
    internal class ConsoleModel
    {
        /// <summary>
        /// Working template. Filters remove step nodes from it directly, so whatever is left when
        /// DoOptimization runs is exactly what gets applied.
        /// </summary>
        XmlDocument _xmlDoc;
        /// <summary>
        /// Answer file document. Only the parameterless constructor loads it, and Generalize and
        /// MdtGeneralize both need it.
        /// </summary>
        XmlDocument _xmlDocSysprep;
        /// <summary>
        /// Collector output. It stays null until DoAnalysis runs, and ReportAnalysisResult adds
        /// analysis details only when it is set.
        /// </summary>
        XmlDocument _xmlDocAnalysis;
        /// <summary>
        /// Only tested against null, in FilterItems: any non-null value turns on removal of
        /// unselected steps before optimization.
        /// </summary>
        string _level;
        IProgressReporter _reporter;
        /// <summary>
        /// Starts as the report directory. After a successful DoReport, it holds the full path of
        /// the written report file.
        /// </summary>
        string _analysisReportFile;
        public LocalTemplateInfo TemplateInfo;
        CommonOptionsModel _commonOptions;
        string _applyOptimizationFilePath;
        private FinalizeModel _finalizeConfig;
        /// <summary>
        /// Selection record read by ValidateImportedSelection; AnalysisAndOptimize reads it right
        /// after that call succeeds.
        /// </summary>
        OptimizationRecord _optRec;
        GeneralizeControl _generalizeCtl = new GeneralizeControl();
        FinalizeDAL _finalizeCtl = new FinalizeDAL();
        /// <summary>
        /// Items are appended by SaveOptimizationRecord and never cleared, so the list grows with
        /// each call on the same instance.
        /// </summary>
        OptimizationRecord _optimizationRecord = new OptimizationRecord();


        /// <summary>
        /// The reporter is set before LoadTemplate because LoadTemplate reports progress through
        /// it. The history archive folder is the public template root plus Archive plus the machine
        /// name.
        /// </summary>
        public ConsoleModel(string template, string level, bool verbose, string analysisReportFile, CommonOptionsModel commonOptions, string applyOptimizationFilePath)
        {
            _commonOptions = commonOptions;
            _level = level;
            _analysisReportFile = analysisReportFile;
            _applyOptimizationFilePath = applyOptimizationFilePath;
            _reporter = verbose ? ProgressReporterUtil.CONSOLE_REPORTER : ProgressReporterUtil.NULL_REPORTER;
            LoadTemplate(template);
            HistoryManager.Instance.ArchiveFolder = LocalTemplateManager.GetPublicTemplateRootPath()+"\\Archive\\"+Environment.MachineName;
        }

        /// <summary>
        /// Uses the embedded default answer file when no sysprep path was given on the command
        /// line, and the external file otherwise. Both are loaded into _xmlDocSysprep under the
        /// name "source".
        /// </summary>
        public ConsoleModel() {
            if (CmdOptions.SysprepPath == null)
                _generalizeCtl.LoadDefaultSysprepToXmlDoc("GarsaNex.Tools.default_unattend.xml", out _xmlDocSysprep, "source");
            else
                _generalizeCtl.LoadExternalSysprepToXmlDoc(CmdOptions.SysprepPath, out _xmlDocSysprep, "source");
            _reporter = ProgressReporterUtil.CONSOLE_REPORTER;
        }
        /// <summary>
        /// Leaves _xmlDoc null; FinalizeStep loads it later from FinalizeDAL.
        /// </summary>
        public ConsoleModel(FinalizeModel finalizeConfig) {
            _reporter = ProgressReporterUtil.CONSOLE_REPORTER;
            _finalizeConfig = finalizeConfig;

        }
        /// <summary>
        /// Returns false without touching the system unless the OS reports audit mode. Order:
        /// adjust the answer file by conditions, derive step XML from it, write it into the Sysprep
        /// folder, drop unselected steps, start the cleanmgr task, then run optimization. Any
        /// exception prints the stack trace and returns false.
        /// </summary>
        public bool Generalize() {
            if (!_generalizeCtl.IsAuditMode())
            {
                _reporter.ReportProgress("\r\nYour OS is not in Audit Mode.Generalize cant't be finished.");
                return false;
            }
            try
            {
                _generalizeCtl.UpdateSysprepByConditions(_xmlDocSysprep);
                _xmlDoc = _generalizeCtl.ConfigExecutionStep(null, _xmlDocSysprep);
                // The answer file is written before optimization runs, so it is in place even if a
                // later step fails.
                File.WriteAllText(@"C:\Windows\System32\Sysprep\unattend.xml", _xmlDocSysprep.InnerXml);
                FilterItemsByDefaultSelection(_xmlDoc);
                // Starts whatever TerminateEndlessProcessByName returns for cleanmgr, before the
                // optimization steps begin.
                _finalizeCtl.TerminateEndlessProcessByName("cleanmgr").Start();
                DoOptimization(OperationType.Generalize);
            }
            catch (Exception e) {
                _reporter.ReportProgress("\r\n" + e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same sequence as Generalize, but the answer settings come from JSON in
        /// CmdOptions.AnswerFileContent. There is no audit-mode check, and failures are only
        /// reported, since the method returns nothing.
        /// </summary>
        public void MdtGeneralize()
        {
            try
            {
                SimpleAnswerFileSetting answerFileSetting = JsonConvert.DeserializeObject<SimpleAnswerFileSetting>(CmdOptions.AnswerFileContent);
                // A password equal to the literal, unreplaced token is treated as no password at
                // all.
                if (answerFileSetting.AdminPassword.Equals("%AdminPassword%"))
                {
                    answerFileSetting.AdminPassword = String.Empty;
                }
                _generalizeCtl.UpdateSysprepBySimpleAnswerFileSetting(_xmlDocSysprep, answerFileSetting);
                _xmlDoc = _generalizeCtl.ConfigExecutionStep(null, _xmlDocSysprep);
                File.WriteAllText(@"C:\Windows\System32\Sysprep\unattend.xml", _xmlDocSysprep.InnerXml);
                FilterItemsByDefaultSelection(_xmlDoc);
                _finalizeCtl.TerminateEndlessProcessByName("cleanmgr").Start();
                DoOptimization(OperationType.Generalize);
            }
            catch (Exception e)
            {
                _reporter.ReportProgress("\r\n" + e.StackTrace);
            }
        }
        /// <summary>
        /// Loads the finalize step XML, refreshes the config's current values, drops unselected
        /// steps, collects values, then removes steps whose condition is already satisfied. The
        /// finally block deletes the working executable from the system directory on every exit,
        /// including the early return and exceptions.
        /// </summary>
        public void FinalizeStep()
        {
            try
            {
                _finalizeCtl.LoadFinalizeXmlDoc();
                _finalizeConfig.RetriveCurrentValue();
                _xmlDoc = _finalizeCtl.getStepXml();
                FilterItemsByDefaultSelection(_xmlDoc);
                DoAnalysis();
                FilterItemsByCondition(_xmlDoc);
                // If every step was unselected or filtered out, the count is 0 and nothing is
                // optimized, although the finally block still runs.
                int stepCount = _xmlDoc.SelectNodes("//step").Count;
                if (stepCount <= 0)
                    return;
                // The cleanmgr task is started only when disk cleanup is enabled in the finalize
                // config.
                if (_finalizeConfig.DiskCleanUp)
                    _finalizeCtl.TerminateEndlessProcessByName("cleanmgr").Start();
                DoOptimization(OperationType.Finalize);
            }
            catch (Exception e)
            {
                _reporter.ReportProgress("\r\n" + e.StackTrace);
            }
            finally
            {
                String workFile = System.IO.Path.Combine(System.Environment.SystemDirectory, FinalizeDAL.GetSdeleteExe());
                if (File.Exists(workFile))
                    File.Delete(workFile);
            }
        }

        /// <summary>
        /// File.ReadAllText sits outside the try, so a missing or unreadable file throws to the
        /// caller instead of returning false. Content that is empty or whitespace-only returns
        /// false with a message.
        /// </summary>
        private bool ValidateImportedSelection(string optimizationRecordFilePath)
        {
            string optimizationRecordJson = File.ReadAllText(optimizationRecordFilePath);
            if (string.IsNullOrEmpty(optimizationRecordJson) || string.IsNullOrWhiteSpace(optimizationRecordJson))
            {
                _reporter.ReportProgress("Empty file can't be applied.");
                return false;
            }
            try
            {
                // Set to true before deserializing and not reset in this method.
                CommonOptionsUtil.LockCommonOptionTemplateDictionary = true;
                _optRec = JsonConvert.DeserializeObject<OptimizationRecord>(optimizationRecordJson);
                // An empty item list is taken to mean the older selection format, so the raw JSON
                // is parsed again through the converter.
                if (_optRec.TemplateItemList.Count == 0) {
                    _optRec = ConvertSelectionRecord(optimizationRecordJson);
                }
            }
            catch (Exception)
            {
                _reporter.ReportProgress("Failed to load last selections. OSOT doesn't support content format of the imported file.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The older selection format is converted by the Configuration page; kept apart so that
        /// reading a current selection file names no page type.
        /// </summary>
        private static OptimizationRecord ConvertSelectionRecord(string optimizationRecordJson)
        {
            return Configuration.ConvertSelectionRecord(optimizationRecordJson);
        }

        private void UpdateTemplateByOptimizationRecord(List<TemplateItem> itemList) {
            foreach (var item in itemList)
            {
                string entityStr = item.Entity;
                // A name containing a double quote is wrapped in single quotes instead, so the
                // XPath literal stays intact. For example, Apps "Store" becomes
                // //group[@name='Apps "Store"'].
                string entityPath = entityStr.Contains("\"") ? "//group[@name='" + entityStr + "']" : "//group[@name=\"" + entityStr + "\"]";
                string stepStr = item.Step;
                string stepPath = stepStr.Contains("\"") ? "//step[@name='" + stepStr + "']" : "//step[@name=\"" + stepStr + "\"]";
                XmlNode stepNode = _xmlDoc.SelectSingleNode(entityPath + stepPath);
                if (stepNode?.Attributes != null)
                {
                    stepNode.Attributes["defaultSelected"].Value = item.IsSelected ? bool.TrueString.ToLower() : bool.FalseString.ToLower();
                }
            }
        }

        /// <summary>
        /// Adds one TemplateItem per analysis row, recording its entity, step and checked state.
        /// </summary>
        private void UpdateOptimizationItemDic(AnalyzeCollectionModel model) 
        {
            TemplateItem templateItem = new TemplateItem(model.Entity, model.Step, model.ValueChildIsChecked);
            _optimizationRecord.TemplateItemList.Add(templateItem);
        }
        /// <summary>
        /// There are three paths. With no apply file and no saved record, command-line options
        /// shape the template. With no apply file but a saved record, saved selections are
        /// reapplied, and any command-line options run as separate documents first. With an apply
        /// file, its selections and options replace _commonOptions. "Done." is printed after
        /// success or a caught failure, but not after the early returns.
        /// </summary>
        public void AnalysisAndOptimize()
        {
            if (_xmlDoc == null)
            {
                return;
            }

            try
            {
                if (this._applyOptimizationFilePath == null)
                {
                    if (!File.Exists(CAction.OptimizedTemplateDataFilePath))
                    {
                        UpdateTemplateByCommonOptions(_commonOptions);
                    }
                    else
                    {
                        if (!ValidateImportedSelection(CAction.OptimizedTemplateDataFilePath))
                        {
                            return;
                        }
                        UpdateTemplateByOptimizationRecord(_optRec.TemplateItemList);
                        // A record without options is given an empty model, so the calls below
                        // always receive a non-null object.
                        CommonOptionsModel optimizationCommonOptions = _optRec.CommonOptions ?? new CommonOptionsModel();
                        if (_commonOptions != null)
                        {
                            // Reading the record set the default-user copy to the saved choice;
                            // this run keeps the command line's.
                            CommonOptionsModel.SyncToDefaultUser = _commonOptions.Overview.SyncToDefaultUser;

                            // Order matters here. The template dictionary is built from the
                            // current and saved options, the composed documents come from the
                            // current options, and the dictionary then unselects the matching
                            // main-template steps so they do not run twice.
                            CommonOptionsUtil.GenerateCommonOptionTemplate(_commonOptions, optimizationCommonOptions, CommonOptionsUtil.GetCommonOptionTemplateDictionary());
                            List<XmlDocument> xmlDocList = CommonOptionsUtil.ComposeCommonOptionsCommand(_commonOptions);
                            UnselectItemByCommonOptions(CommonOptionsUtil.GetCommonOptionTemplateDictionary());
                            foreach (var xmlDoc in xmlDocList)
                            {
                                // Each composed document is optimized immediately, before the main
                                // template run in RunOptimizationByTemplate.
                                this.DoOptimizationForSpecifiedTemplate(xmlDoc);
                            }
                        }
                        // Uses the saved options, not the command-line ones, to rewrite the
                        // built-in app and background step content.
                        UpdateSpecialStepCmd(optimizationCommonOptions);
                    }
                }
                else
                {
                    if (!ValidateImportedSelection(this._applyOptimizationFilePath))
                    {
                        return;
                    }
                    UpdateTemplateByOptimizationRecord(_optRec.TemplateItemList);
                    UpdateTemplateByCommonOptions(_optRec.CommonOptions);
                    // Replacing the field makes SaveOptimizationRecord store the applied file's
                    // options.
                    _commonOptions = _optRec.CommonOptions;
                }

                RunOptimizationByTemplate();
            }
            catch (Exception ex)
            { 
                _reporter.ReportProgress("Failed to execute optimization. Error info: \r\n" + ex.Message);
            }
            _reporter.ReportProgress("Done.");
        }

        /// <summary>
        /// Keeping search forces the BuildInApp.Cortana flag on before the build-in app XML is
        /// rewritten. The background theme is built only when a solid background is allowed.
        /// </summary>
        void UpdateSpecialStepCmd(CommonOptionsModel commonOptionsModel) {
            if (commonOptionsModel == null)
            {
                return;
            }
            if (commonOptionsModel.WindowsSearch.KeepCortanaSearch) {
                commonOptionsModel.BuildInApp.Cortana = true;
            }
            CommonOptionsDAL.UpdateBuildInAppXmlContent(_xmlDoc, commonOptionsModel.BuildInApp);

            if (commonOptionsModel.Background.AllowSolidBackground)
            {
                CommonOptionsDAL.MakeBackgroundTheme(_xmlDoc, commonOptionsModel.Background);
            }
        }

        /// <summary>
        /// Returns false when no template was loaded or when anything throws. It returns true even
        /// if DoReport rejected the path or had none, because DoReport only prints in those cases.
        /// </summary>
        public bool GenerateAnalysisReport()
        {
            if (_xmlDoc == null)
            {
                return false;
            }

            try
            {
                OSFilterBAL ofb = new OSFilterBAL();
                // Filters the template for the running OS before values are collected.
                ofb.GetFilteredTemplate(_xmlDoc, false);
                Console.WriteLine("Exporting...");
                DoAnalysis();
                DoReport();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

           
        }
        /// <summary>
        /// A key with an underscore is split into category and level; a key without one unselects
        /// the whole category. For example, Security_Firewall unselects steps with category
        /// Security and level Firewall. Only the first two parts are used, so
        /// VisualEffect_BestPerformance_Unselected matches level BestPerformance.
        /// </summary>
        private void UnselectItemByCommonOptions(Dictionary<string, string> commonOptionsDic) 
        {
            List<string> keyList = commonOptionsDic.Keys.ToList();
            foreach (var key in keyList)
            {
                if (key.Contains("_")) {
                    string[] strArr = key.Split('_');
                    UpdateTemplateItem(strArr[0], strArr[1], false);
                }
                else
                {
                    UpdateTemplateItem(key, null, false);
                }
            }
        }

        /// <summary>
        /// Order: OS filter, save the record (before level filtering, so the record lists every
        /// remaining step with its selection), analysis, report, level filter, condition filter,
        /// optimize. On any exception, the saved record file is deleted and the exception is
        /// rethrown to AnalysisAndOptimize.
        /// </summary>
        private void RunOptimizationByTemplate()
        {
            try
            {
                OSFilterBAL ofb = new OSFilterBAL();
                ofb.GetFilteredTemplate(this._xmlDoc, false);
                SaveOptimizationRecord(this._xmlDoc);
                DoAnalysis();
                DoReport();
                FilterItems();
                FilterItemsByCondition(this._xmlDoc);
                DoOptimization(OperationType.Optimization);
            }
            catch (Exception)
            {
                if (File.Exists(CAction.OptimizedTemplateDataFilePath))
                {
                    File.Delete(CAction.OptimizedTemplateDataFilePath);
                }
                throw;
            }
        }

        private void SaveOptimizationRecord(XmlDocument templateXmlDoc)
        {
            AnalyzeCollectionBAL analysisBAL = new AnalyzeCollectionBAL();
            ObservableCollection<AnalyzeCollectionModel> analysisCollection = analysisBAL.getAnalyzeCollection(templateXmlDoc);
            foreach (AnalyzeCollectionModel analysisCollectionModel in analysisCollection)
            {
                UpdateOptimizationItemDic(analysisCollectionModel);
            }

            // Options are stored only when SupportCommonOptions parses as true, ignoring case. For
            // example, "True" keeps them, while "yes", an empty value or null stores null.
            if (bool.TryParse(TemplateInfo.SupportCommonOptions, out bool regRslt) && regRslt)
            {
                _optimizationRecord.CommonOptions = _commonOptions;
            }
            else 
            {
                _optimizationRecord.CommonOptions = null;
            }

            _optimizationRecord.SupportedOsList = TemplateInfo.supportedOSList;
            _optimizationRecord.TemplateName = CAction.TemplateNameWithPrefix;

            File.WriteAllText(OSOT.Common.CAction.OptimizedTemplateDataFilePath, JsonConvert.SerializeObject(_optimizationRecord));
        }

        /// <summary>
        /// An empty name selects the OS default template and looks up its prefixed display name by
        /// path. A name with the built-in collection prefix has the prefix and every slash
        /// stripped, then is matched by Name. Any other name gets ".xml" appended if it lacks it,
        /// so "mytemplate" becomes "mytemplate.xml".
        /// </summary>
        private void LoadTemplate(string template)
        {
            _reporter.ReportProgress("Loading template...");

            if (String.IsNullOrEmpty(template))
            {
                template = TemplateCollectionManager.GetDefautTemplateByOS();
                var fileList = TemplateCollectionManager.GetVMwareTemplate(out _);
                var temFile = fileList.Where(file => file.Path.Equals(template)).FirstOrDefault();
                if (temFile != null)
                {
                    CAction.TemplateNameWithPrefix = temFile.NameWithPreFix;
                }
            }
            else
            {
                template = template.Trim();
                if (template.StartsWith("VMware Templates"))
                {
                    template = template.Replace("VMware Templates", "");
                    template = template.Replace("\\", "");
                    template = template.Replace("/", "");
                    var fileList = TemplateCollectionManager.GetVMwareTemplate(out _);
                    var temFile = fileList.Where(file => file.Name.Equals(template)).FirstOrDefault();
                    if (temFile == null)
                    {
                        _reporter.ReportProgress("Invalid specified VMware template: " + template);
                        // Returning here leaves _xmlDoc and TemplateInfo unset, so
                        // AnalysisAndOptimize and GenerateAnalysisReport return early.
                        return;
                    }
                    else
                    {
                        CAction.TemplateNameWithPrefix = temFile.NameWithPreFix;
                        template = temFile.Path;
                    }

                }
                else if (!template.EndsWith(".xml"))
                {
                    template += ".xml";
                }
            }
            _xmlDoc = TemplateCollectionManager.LoadTemplate(template);
            TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(_xmlDoc);
            CAction.TemplateName = TemplateInfo.Name;
        }

        XmlNodeList QueryItemsByUseCaseSettings(string useCaseCategory, string useCaseLevel = null)
        {
            StringBuilder xPath = new StringBuilder("@useCaseCategory='" + useCaseCategory + "'");
            if (useCaseLevel != null)
            {
                xPath.Append("and@useCaseLevel='" + useCaseLevel + "'");
            }
            var xmlPath = string.Format(string.Format("//step[{0}]", xPath));
            return _xmlDoc.SelectNodes(xmlPath);
        }

        /// <summary>
        /// Writes lowercase "true" or "false", the form that FilterItems and
        /// FilterItemsByDefaultSelection compare against. A null list does nothing.
        /// </summary>
        void UpdateItemSelection(XmlNodeList nodes, bool selectionValue)
        {
            string selectionValueStr = selectionValue.ToString().ToLower();
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes != null) node.Attributes["defaultSelected"].Value = selectionValueStr;
                }
            }
        }
        /// <summary>
        /// Applies only the option groups whose ValueUpdated flag is set, and does nothing when the
        /// options are null.
        /// </summary>
        void UpdateTemplateByCommonOptions(CommonOptionsModel commonOptionsParam)
        {
            if (commonOptionsParam == null) {
                return;
            }
            if (commonOptionsParam.VisualEffect.ValueUpdated)
            {
                UpdateVisualEffectItem(commonOptionsParam.VisualEffect);
            }
            if (commonOptionsParam.Notification.ValueUpdated)
            {
                UpdateNotificationItem(commonOptionsParam.Notification);
            }
            if (commonOptionsParam.WindowsUpdate.ValueUpdated)
            {
                UpdateWindowsUpdateItem(commonOptionsParam.WindowsUpdate);
            }
            if (commonOptionsParam.WindowsSearch.ValueUpdated)
            {
                // Setting BuildInApp.ValueUpdated here ensures the build-in app group below is
                // applied even when it was not changed on its own.
                if (commonOptionsParam.WindowsSearch.KeepCortanaSearch) {
                    commonOptionsParam.BuildInApp.ValueUpdated = true;
                    commonOptionsParam.BuildInApp.Cortana = true;
                }
                UpdateCortanaSearchItem(commonOptionsParam.WindowsSearch);
            }
            if (commonOptionsParam.OfficeUpdate.ValueUpdated)
            {
                UpdateOfficeUpdateItem(commonOptionsParam.OfficeUpdate);
            }
            if (commonOptionsParam.BuildInApp.ValueUpdated)
            {
                UpdateBuildInAppItem(commonOptionsParam.BuildInApp);
            }
            if (commonOptionsParam.Background.ValueUpdated)
            {
                UpdateBackgroundItem(commonOptionsParam.Background);
            }
            if (commonOptionsParam.Security.ValueUpdated)
            {
                UpdateSecurityItem(commonOptionsParam.Security);
            }
        }

        void UpdateTemplateItem(TabType useCaseCategory, string useCaseLevel, bool selectionStatus)
        {
            var itemNodes = QueryItemsByUseCaseSettings(useCaseCategory.ToString(), useCaseLevel);
            UpdateItemSelection(itemNodes, selectionStatus);
        }

        void UpdateTemplateItem(string useCaseCategory, string useCaseLevel, bool selectionStatus)
        {
            var itemNodes = QueryItemsByUseCaseSettings(useCaseCategory, useCaseLevel);
            UpdateItemSelection(itemNodes, selectionStatus);
        }

        /// <summary>
        /// BestPerformance and Balanced first select every visual-effect step, then unselect the
        /// subset tagged with that level, so the order of the two calls matters. BestQuality
        /// unselects them all. If none is set, visual-effect steps keep their state, but hardware
        /// acceleration is always set.
        /// </summary>
        void UpdateVisualEffectItem(VisualEffect options)
        {
            if (options.BestPerformance)
            {
                UpdateTemplateItem(TabType.VisualEffect, null, true);
                UpdateTemplateItem(TabType.VisualEffect, "BestPerformance_Unselected", false);
            }
            else if (options.Balanced)
            {
                UpdateTemplateItem(TabType.VisualEffect, null, true);
                UpdateTemplateItem(TabType.VisualEffect, "Balanced_Unselected", false);
            }
            else if (options.BestQuality)
            {
                UpdateTemplateItem(TabType.VisualEffect, null, false);
            }
            UpdateTemplateItem(TabType.HardwareAcceleration, null, options.DisableHardwareAcceleration);

        }

        void UpdateNotificationItem(Notification options)
        {
            UpdateTemplateItem(TabType.Notification, null, options.Disable);
        }


        void UpdateWindowsUpdateItem(WindowsUpdate options)
        {
            UpdateTemplateItem(TabType.WindowsUpdate, null, options.DisableWindowsUpdate);

        }

        void UpdateOfficeUpdateItem(OfficeUpdate options)
        {
            UpdateTemplateItem(TabType.OfficeUpdate, null, options.DisableOffice2016Update);
        }

        void UpdateCortanaSearchItem(WindowsSearch options)
        {
            // The search step is selected when search is not kept; the taskbar step follows
            // SearchBoxAsIcon.
            UpdateTemplateItem(TabType.WindowsSearch, "CortanaSearch", !options.KeepCortanaSearch);
            UpdateTemplateItem(TabType.WindowsSearch, "SearchFuncInTaskbar", options.SearchBoxAsIcon);
        }

        void UpdateBuildInAppItem(BuildInApp options)
        {
            // The step content is rewritten only when all apps are removed; the selection itself
            // always follows that flag.
            if (options.RemoveAllBuildInApps)
            {
                CommonOptionsDAL.UpdateBuildInAppXmlContent(_xmlDoc, options);
            }
            UpdateTemplateItem(TabType.BuildInApp, null, options.RemoveAllBuildInApps);
        }

        void UpdateBackgroundItem(Background options)
        {
            UpdateTemplateItem(TabType.Background, "SolidBackground", options.AllowSolidBackground);
            if (options.AllowSolidBackground)
            {
                CommonOptionsDAL.MakeBackgroundTheme(_xmlDoc, options);
            }
            // The lock step is selected when users may not change the background.
            UpdateTemplateItem(TabType.Background, "NotAllowUserChangeBackground", !options.AllowUserChangeBackground);
        }

        /// <summary>
        /// Each option set to true keeps a feature, so its step is selected only when the option is
        /// false. Hvci is the exception and is passed through directly.
        /// </summary>
        void UpdateSecurityItem(Security options)
        {
            UpdateTemplateItem(TabType.Security, "Firewall", !options.Firewall);
            UpdateTemplateItem(TabType.Security, "Antivirus", !options.Antivirus);
            UpdateTemplateItem(TabType.Security, "SecurityCenter", !options.SecurityCenter);
            UpdateTemplateItem(TabType.Security, "Smartscreen", !options.Smartscreen);
            UpdateTemplateItem(TabType.Security, "HVCI", options.Hvci);
        }

        /// <summary>
        /// Runs only when a level was given. It removes steps whose defaultSelected is exactly
        /// "false" and keeps steps that lack the attribute.
        /// </summary>
        void FilterItems()
        {
            if (_level == null)
                return;

            XmlNodeList objNodeList = _xmlDoc.SelectNodes("//step");
            if (objNodeList != null && objNodeList.Count > 0)
            {
                foreach (XmlNode objNode in objNodeList)
                {
                    if (objNode.Attributes != null && objNode.Attributes["defaultSelected"] != null &&
                        objNode.Attributes["defaultSelected"].Value.Equals("false"))
                    {
                        objNode.ParentNode?.RemoveChild(objNode);
                    }
                }
            }
        }
        /// <summary>
        /// Registry ADD steps are removed when the actual value already equals the expected value
        /// and is neither null nor "N.A". DELETEVALUE steps are removed when the actual value is
        /// "N.A". SchTasks and Service steps are removed when the actual value contains the
        /// expected one, ignoring case; for example, expected "disabled" and actual "Disabled"
        /// removes the step.
        /// </summary>
        void FilterItemsByCondition(XmlDocument xmlDoc)
        {
            XmlNodeList objNodeList = xmlDoc.SelectNodes("//step");
            if (objNodeList != null && objNodeList.Count > 0)
            {
                foreach (XmlNode objNode in objNodeList)
                {
                    string type = objNode.SelectSingleNode(".//type")?.InnerText;
                    string expectedValue = objNode.SelectSingleNode(".//collection/expectedValue")?.InnerText;
                    string actualValue = objNode.SelectSingleNode(".//collection/actualValue")?.InnerText;
                    string condition = objNode.SelectSingleNode(".//collection/meetCondition")?.InnerText;
                    string messageOnly = objNode.Attributes?["messageOnly"]?.Value;
                    switch (type)
                    {
                        case "Registry":
                            var cmd = objNode.SelectSingleNode(".//command")?.InnerText;
                            if ("ADD".Equals(cmd))
                            {
                                if (actualValue == null || "N.A".Equals(actualValue) || !actualValue.Equals(expectedValue))
                                {
                                    // This break leaves only the switch, so the step still goes
                                    // through the condition and messageOnly checks below.
                                    break;
                                }
                                objNode.ParentNode?.RemoveChild(objNode);
                                // The continue skips the checks below for a node that has already
                                // been removed.
                                continue;
                            }
                            if ("DELETEVALUE".Equals(cmd) && "N.A".Equals(actualValue)) {
                                objNode.ParentNode?.RemoveChild(objNode);
                                continue;
                            }
                            break;
                        case "SchTasks":
                        case "Service":
                            if (expectedValue != null && actualValue != null && actualValue.ToLower().Contains(expectedValue.ToLower()))
                            {
                                objNode.ParentNode?.RemoveChild(objNode);
                                continue;
                            }
                            break;
                    }

                    // Steps that survive the type checks are removed when meetCondition reads
                    // "condition not met", or otherwise when they are marked message-only.
                    if ("condition not met".Equals(condition))
                    {
                        objNode.ParentNode?.RemoveChild(objNode);
                    }
                    else {
                        if (messageOnly != null && "true".Equals(messageOnly)) {
                            objNode.ParentNode?.RemoveChild(objNode);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Unlike FilterItems, this ignores _level and expects every step to carry a
        /// defaultSelected attribute.
        /// </summary>
        void FilterItemsByDefaultSelection(XmlDocument xmlDoc) {
            XmlNodeList objNodeList = xmlDoc.SelectNodes("//step");
            if (objNodeList != null && objNodeList.Count > 0)
            {
                foreach (XmlNode objNode in objNodeList)
                {
                    if (objNode.Attributes != null && objNode.Attributes["defaultSelected"].Value.Equals("false"))
                    {
                        objNode.ParentNode?.RemoveChild(objNode);
                    }
                }
            }
        }

        /// <summary>
        /// Collects current values for _xmlDoc through the WMI collector factory and stores the
        /// result in _xmlDocAnalysis for the report. The empty progress line that follows ends the
        /// collector's output.
        /// </summary>
        void DoAnalysis()
        {
            _reporter.ReportProgress("[Analyzing]...");
            
            CollectorXMLParser objCollector = new CollectorXMLParser(this._xmlDoc, new WMICollectorFactory());
            objCollector.SetProgressUpdateHandler(_reporter);
            _xmlDocAnalysis = objCollector.SetCollectionValues();
            _reporter.ReportProgress("");
        }
        bool IsDir(String filePath)
        {
            FileInfo f = new FileInfo(filePath);
            return (f.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }
        /// <summary>
        /// Fills the report with system details and the template name, adds analysis details only
        /// if DoAnalysis has run, and writes the report to path.
        /// </summary>
        void ReportAnalysisResult(string path)
        {
            var writer = new ReportWriter(ReportType.REPORTANALYSIS);
            var details = new SystemInfoBAL().getTemplateDetails();
            writer.Set("OS", details.OsName);
            writer.Set("win.dir", details.WinDirectory);
            writer.Set("sys.ver", Environment.OSVersion.VersionString);
            writer.Set("sys.dir", Environment.SystemDirectory);
            writer.Set("sys.name", Environment.MachineName);
            writer.Set("processor", details.Processor);
            writer.Set("sys.type", details.SystemType);
            writer.Set("ram", details.RAM);
            writer.Set("user.name", Environment.UserName);
            writer.Set("locale", details.Locate);
            writer.Set("timestamp", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            writer.Set("template", this.TemplateInfo.Name);

            if (_xmlDocAnalysis != null)
                writer.SetAnalysisDetails(_xmlDocAnalysis);

            writer.WriteTo(path, false);
        }

        /// <summary>
        /// Does nothing when no report path was given. For a directory, it creates it if needed and
        /// appends the suggested name plus ".html" with one backslash separator; for example,
        /// C:\out becomes C:\out\&lt;name&gt;.html. Any other path only prints a message.
        /// </summary>
        public void DoReport()
        {

            if (_analysisReportFile == null)
                return;

            if (IsDir(_analysisReportFile))
            {
                if (!Directory.Exists(_analysisReportFile))
                    Directory.CreateDirectory(_analysisReportFile);

                var name = CAction.SuggestReportName() + ".html";

                if (_analysisReportFile.EndsWith("\\"))
                    _analysisReportFile = _analysisReportFile + name;
                else
                    _analysisReportFile = _analysisReportFile + "\\" + name;

                ReportAnalysisResult(_analysisReportFile);
                Console.WriteLine("Report analysis result " + _analysisReportFile);
            }
            else
            {
                Console.WriteLine("Invalid report path, must be a directory");
            }
        }

        /// <summary>
        /// On failure, prints "ret: error" and skips saving. On success, saves the result in
        /// history as TemplateName[yyyy_MM_dd_HH_mm_ss].xml.
        /// </summary>
        private void DoOptimizationForSpecifiedTemplate(XmlDocument objXmlDoc) 
        {
            var optimizationManager = new OptimizationManager(objXmlDoc);
            optimizationManager.SetProgressUpdateHandler(_reporter);
            if (!optimizationManager.Optimize(false, out var ret, out var error))
            {
                error = ret + ": " + error;
                Console.Write(error);
                return;
            }
            var name = CAction.TemplateName;
            var time = DateTime.Now.ToString(@"yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
            name += "[" + time + "].xml";
            if (!HistoryBAL.SaveOptimizeResult(name, objXmlDoc))
            {
                Console.Write("Optimization Result save failed!");
            }
        }

        /// <summary>
        /// History is saved only for a successful Optimization run. The completion message in the
        /// switch below is printed even when optimization failed, and Generalize also asks for a
        /// reboot.
        /// </summary>
        void DoOptimization(OperationType operation)
        {
            _reporter.ReportProgress("\r\n[" + operation.ToString() + "]...");
            
            var optimizationManager = new OptimizationManager(this._xmlDoc);
            optimizationManager.SetProgressUpdateHandler(_reporter);
            if (!optimizationManager.Optimize(false, out var ret, out var error))
            {
                error = ret + ": " + error;
                Console.Write(error);
            }
            else if (operation == OperationType.Optimization)
            {
                var name = CAction.TemplateName;
                var time = DateTime.Now.ToString(@"yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
                name += "[" + time + "].xml";
                if (!HistoryBAL.SaveOptimizeResult(name, this._xmlDoc))
                    Console.Write("Optimization Result save failed!");
            }

            switch (operation) {
                case OperationType.Generalize: _reporter.ReportProgress("\r\nGeneralize is done, please reboot your computer."); break;
                case OperationType.Finalize: _reporter.ReportProgress("\r\nFinalize is done."); break;
                default: _reporter.ReportProgress("\r\nOptimization is done."); break;

            }
            
            
        }
    }
}
