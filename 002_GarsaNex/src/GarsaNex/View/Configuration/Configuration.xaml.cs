/*
 * Drives the template analyze-and-optimize page: it fills a template combo box, checks the chosen
 * XML template, runs an analysis over it, and shows the results as a chart and as a checkable
 * group/step tree. The user's choices are kept in two parallel stores: AnalysisCollectionDict
 * (flat rows) and FlatOptimizationDict/FlatGroupList (tree nodes), both keyed by Entity + Step.
 * Before optimizing, unchecked steps are collected into _dicStepNameValueForSkip and deleted from
 * _templateDocNode, so the optimizer runs only what remains. Selections and common options are
 * saved as JSON and can be re-applied after a later analysis. Analyze, Optimize and Export buttons
 * are enabled and disabled as each stage completes, so the order is select, analyze, adjust,
 * optimize. State is saved through OptimizeAfterReboot and replayed through RestoreState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Newtonsoft.Json;
using GarsaNex.BAL;
using GarsaNex.Common;
using GarsaNex.DAL;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using AnalyzeModel = GarsaNex.Model.AnalyzeModel;
using GarsaNex.Report;
using GarsaNex.RestoreMechanism;
using GarsaNex.ViewModel.AnalyzeViewModel;
using Color = System.Drawing.Color;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace GarsaNex.View.Configuration
{
    public partial class Configuration : IActionReceiver, INotifyPropertyChanged
    {
        /// <summary>
        /// Lets Page_Loaded tell the first load, which fills the combo and reads system info, from
        /// later navigations back to the page.
        /// </summary>
        private bool _isPageFirstLoad = true;
        /// <summary>
        /// Template name with any " (built-in)" suffix removed; written into the exported report.
        /// </summary>
        private string _globalSelectedTemplateName = string.Empty;
        private SystemInfoModel _objSysInfoModel;
        private readonly ObservableCollection<TemplateFile> templateCollection = new ObservableCollection<TemplateFile>();
        /// <summary>
        /// Once a template error is shown, FillTemplateNameCombo stops re-enabling Analyze.
        /// </summary>
        private bool _isErrorMessageShown;
        private TabItem _tabItem;
        /// <summary>
        /// The template document that is analyzed, pruned of skipped steps and then optimized; it
        /// is also handed to the Optimize page through Application properties.
        /// </summary>
        private XmlDocument _templateDocNode = null;
        /// <summary>
        /// Built once by InitializeChartArea and re-added on each redraw, so its axis styling
        /// survives Chart.ChartAreas.Clear().
        /// </summary>
        private ChartArea _collectionAnalysischartArea;
        /// <summary>
        /// Created lazily on first use and then reused for every template filter call.
        /// </summary>
        private OSFilterBAL _osFilter = null;
        /// <summary>
        /// Static flags shared with other pages; while FlagNewTemplateAdd is set, a selection
        /// change is absorbed unless FlagBuiltInTemplateUpdate is also set.
        /// </summary>
        public static bool FlagNewTemplateAdd = false;
        public static bool FlagBuiltInTemplateUpdate = false;

        /// <summary>
        /// Analysis rows keyed by Entity concatenated with Step, e.g. Entity "Services" and Step
        /// "Fax" give "ServicesFax"; the step check boxes look rows up by group name plus the check
        /// box Tag in the same form.
        /// </summary>
        public Dictionary<string, AnalyzeCollectionModel> AnalysisCollectionDict = new Dictionary<string, AnalyzeCollectionModel>();
        private OSVERSION _version = OSVERSION.UNKNOWN;
        /// <summary>
        /// Current common options; the CommonOptions dialog can replace it by ref, and loading
        /// saved selections can also replace it.
        /// </summary>
        public CommonOptionsModel CommonOptionsCfg;

        /// <summary>
        /// Maps a group (entity) name to the step names to delete from the template before
        /// optimizing; readonly, but cleared and refilled in place.
        /// </summary>
        private readonly Dictionary<string, List<string>> _dicStepNameValueForSkip;

        /// <summary>
        /// Counts UncheckItem calls since the last analysis; once it equals the number of analysis
        /// rows, Optimize is disabled.
        /// </summary>
        private int CountisAllChecked;
        /// <summary>
        /// True only when the selected template is the one named in EnableUseCaseBtn; it allows the
        /// use-case button after analysis even if the template does not declare common option
        /// support.
        /// </summary>
        private bool _ucBtnC1 = false;

        /// <summary>
        /// Record serialized to JSON by SaveOptimizedTemplate; its item list is cleared after each
        /// analysis and refilled on each save.
        /// </summary>
        private OptimizationRecord OptRec = new OptimizationRecord();

        public Configuration()
        {
            // Resources are loaded before InitializeComponent, and the chart area is built before
            // any chart draw needs it.
            Common.UnitTestHelper.LoadResources(this);
            InitializeComponent();
            InitializeChartArea();
            btnAnalyze.IsEnabled = true;

            // Registers this page as the CONFIGURATION receiver so that actions saved with
            // SaveState are replayed through RestoreState.
            OptimizeAfterReboot.UpdateReceivers(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, this);
            _dicStepNameValueForSkip = new Dictionary<string, List<string>>();
            // When the template folder changes elsewhere in the app, the combo box is rebuilt from
            // the new folder contents.
            VMCommunication.Mediator.Instance.Register("AppTemplateFolderChanged", (param) => FillTemplateNameCombo());
            // Binding to itself lets the XAML reach AnalysisCollection and OptimizationCollection,
            // whose setters raise PropertyChanged.
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name; does nothing when no handler is
        /// attached.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Sets the app-wide override cursor to the horizontal resize arrow while the pointer is
        /// over the element; OnMouseLeave removes it by setting null.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private Dictionary<string, Expander> _collapsedExpanderDic = new Dictionary<string, Expander>();

        /// <summary>
        /// Builds the reusable chart area: no major grid lines, white axis lines and labels, and a
        /// fixed dark background that matches the chart's own back color.
        /// </summary>
        private void InitializeChartArea()
        {
            _collectionAnalysischartArea = new ChartArea { Name = "ChartArea" };

            LabelStyle style1 = new LabelStyle() { ForeColor = Color.White };
            LabelStyle style2 = new LabelStyle() { ForeColor = Color.White };

            _collectionAnalysischartArea.AxisX.MajorGrid.LineWidth = 0;
            _collectionAnalysischartArea.AxisY.MajorGrid.LineWidth = 0;
            _collectionAnalysischartArea.AxisY.MajorGrid.LineColor = Color.FromName("AliceBlue");
            _collectionAnalysischartArea.BackColor = System.Drawing.ColorTranslator.FromHtml("#22343C");
            _collectionAnalysischartArea.AxisX.LineColor = Color.White;
            _collectionAnalysischartArea.AxisY.LineColor = Color.White;
            _collectionAnalysischartArea.AxisY.LabelStyle = style1;
            _collectionAnalysischartArea.AxisX.LabelStyle = style2;
        }

        /// <summary>
        /// Rebuilds the comparison chart from CAction.AnalysisGraphData: each entry becomes one
        /// stacked column, with its First count as "Optimization Applied" on the bottom and its
        /// Second count as "Not Applied" on top. Legends, areas and series are cleared first so
        /// repeated analyses do not stack up old series. Any exception is shown in a message box
        /// and the chart stays partly built.
        /// </summary>
        public void DrawAnalyzeCollectionChart()
        {
            try
            {
                System.Drawing.Color backColor = System.Drawing.ColorTranslator.FromHtml("#22343C");
                collectionAnalysisChart.Legends.Clear();
                collectionAnalysisChart.ChartAreas.Clear();
                collectionAnalysisChart.Series.Clear();
                collectionAnalysisChart.BackColor = backColor;
                collectionAnalysisChart.Legends.Add(new Legend() { Name = "Legend" });
                collectionAnalysisChart.Legends[0].Docking = Docking.Bottom;
                collectionAnalysisChart.Legends[0].BackColor = backColor;
                collectionAnalysisChart.Legends[0].ForeColor = Color.FromName("AliceBlue");
                collectionAnalysisChart.ChartAreas.Add(_collectionAnalysischartArea);
                Chart chart1 = collectionAnalysisChart;
                chart1.Palette = ChartColorPalette.BrightPastel;
                chart1.Series.Add("Optimization Applied");
                chart1.Series["Optimization Applied"].ChartType = SeriesChartType.StackedColumn;
                chart1.Series["Optimization Applied"]["PixelPointWidth"] = "50";
                chart1.Series["Optimization Applied"].IsValueShownAsLabel = true;
                chart1.Series["Optimization Applied"].LabelForeColor = Color.FromName("AliceBlue");
                chart1.Series["Optimization Applied"].Color = System.Drawing.ColorTranslator.FromHtml("#205522");
                chart1.Series.Add("Optimization Not Applied");
                chart1.Series["Optimization Not Applied"].ChartType = SeriesChartType.StackedColumn;
                chart1.Series["Optimization Not Applied"]["PixelPointWidth"] = "50";
                chart1.Series["Optimization Not Applied"].IsValueShownAsLabel = true;
                chart1.Series["Optimization Not Applied"].LabelForeColor = Color.FromName("AliceBlue");
                chart1.Series["Optimization Not Applied"].Color = System.Drawing.ColorTranslator.FromHtml("#862D31");
                int i = 0;
                // Points are added with Y values only, so the chart places them at X = 1, 2, 3 in
                // enumeration order; the custom label for entry i spans i + 0.5 to i + 1.5, which
                // centres it under that column.
                foreach (KeyValuePair<string, OSOT.Common.CAction.Pair<int, int>> entry in OSOT.Common.CAction.AnalysisGraphData)
                {
                    // Counts are converted to double and rounded to one decimal, so whole counts
                    // such as 12 plot as 12.
                    double a = System.Convert.ToDouble(entry.Value.First);
                    a = Math.Round(a, 1);
                    DataPoint point = new DataPoint();
                    point.AxisLabel = "series";
                    point.YValues = new double[] { a };
                    chart1.Series["Optimization Applied"].Points.Add(new double[] { a });
                    double b = System.Convert.ToDouble(entry.Value.Second);
                    b = Math.Round(b, 1);
                    DataPoint point1 = new DataPoint();
                    point1.AxisLabel = "series";
                    point1.YValues = new double[] { b };
                    chart1.Series["Optimization Not Applied"].Points.Add(new double[] { b });
                    // Capitalizes the key's first letter for the axis label, e.g. "network"
                    // becomes "Network"; the rest of the key is unchanged.
                    chart1.ChartAreas[0].AxisX.CustomLabels.Add(i + 0.5, i + 1.5, entry.Key.First().ToString().ToUpper() + entry.Key.Substring(1));
                    i++;
                }

                chart1.ChartAreas[0].Area3DStyle.Enable3D = false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Copies each system info field into its label; the processor name also goes into a
        /// tooltip because it can be long. A null model leaves the labels as they were. Called on
        /// the UI thread through the dispatcher from the background worker.
        /// </summary>
        private void FillSystemInfo(SystemInfoModel sysInfoModel)
        {
            try
            {
                if (sysInfoModel != null)
                {
                    lblProcessor.Content = sysInfoModel.Processor;
                    lblProcessor.ToolTip = sysInfoModel.Processor;
                    lblRam.Content = sysInfoModel.RAM;
                    lblOperatingSystem.Content = sysInfoModel.OsName;
                    lblOperatingVersion.Content = sysInfoModel.VersionName;
                    lblSystemType.Content = sysInfoModel.SystemType;
                    lblLocate.Content = sysInfoModel.Locate;
                    lblWinDirectory.Content = sysInfoModel.WinDirectory;
                    lblDisplayCtr.Content = sysInfoModel.DisplayControl;
                    lblDisplayAdapterRAM.Content = sysInfoModel.DisplayAdapterRAM;
                    lblNetworkAdapter.Content = sysInfoModel.NetworkAdapter;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Reloads every template file into the combo box, then selects the one matching the
        /// running OS. With no templates it shows an error and disables Analyze. Otherwise Analyze
        /// is re-enabled unless a template error was already shown.
        /// </summary>
        private void FillTemplateNameCombo()
        {
            try
            {
                // ItemsSource must be cleared before Items.Clear, because WPF throws on direct
                // Items changes while an ItemsSource is bound.
                cmbTemplate.ItemsSource = null;

                cmbTemplate.Items.Clear();
                lblError.Text = "";

                var templates = TemplateCollectionManager.GetAllTemplateFiles();
                // The same ObservableCollection instance is cleared and refilled, so
                // SelectTemplateByOs searches the fresh list.
                templateCollection.Clear();
                templates.ForEach(templateCollection.Add);

                // bind data to the combobox
                cmbTemplate.ItemsSource = templateCollection;
                // select item as per the OS
                SelectTemplateByOs();

                if (cmbTemplate.Items.Count == 0)
                {
                    lblError.Text = @"Error : File Not Found";
                    btnAnalyze.IsEnabled = false;
                }
                else if (!_isErrorMessageShown)
                {
                    btnAnalyze.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns a fixed template name; the current release id is not consulted.
        /// </summary>
        private string SelectWin10TemplateByReleaseId()
        {
            return @"VMware\Windows 10 and Server 2016 or later";
        }

        /// <summary>
        /// Reads the OS version into _version, which TemplateFitOs also uses, and selects the
        /// template whose prefixed name matches that OS family. If no such template exists,
        /// FirstOrDefault yields null and nothing is selected. An OS outside these branches leaves
        /// the selection untouched.
        /// </summary>
        private void SelectTemplateByOs()
        {
            _version = CommonHelper.GetCurrentOSVersion();
            CommonHelper.GetCurrentOSReleaseVersion();

            if (_version == OSVERSION.WINDOWS_7)
            {
                cmbTemplate.SelectedItem = templateCollection.Where(file => file.NameWithPreFix.Equals(@"VMware\Windows 7")).FirstOrDefault();
            }
            else if (_version == OSVERSION.WINDOWS_8)
            {
                cmbTemplate.SelectedItem = templateCollection.Where(file => file.NameWithPreFix.Equals(@"VMware\Windows 8")).FirstOrDefault();
            }
            else if (_version == OSVERSION.WINDOWS_8_1)
            {
                cmbTemplate.SelectedItem = templateCollection.Where(file => file.NameWithPreFix.Equals(@"VMware\Windows 8.1")).FirstOrDefault();
            }
            else if (_version == OSVERSION.WINDOWS_SERVER_2008 ||
                     _version == OSVERSION.WINDOWS_SERVER_2008_R2 ||
                     _version == OSVERSION.WINDOWS_SERVER_2012 || _version == OSVERSION.WINDOWS_SERVER_2012_R2)
            {
                cmbTemplate.SelectedItem = templateCollection.Where(
                    file => file.NameWithPreFix.Equals(@"VMware\WindowsServer 2008-2012")).FirstOrDefault();
            }
            else if (_version == OSVERSION.WINDOWS_10 || _version == OSVERSION.WINDOWS_SERVER_2016 ||
                     _version == OSVERSION.WINDOWS_SERVER_2019)
            {
                cmbTemplate.SelectedItem = templateCollection.Where(
                    file => file.NameWithPreFix.Equals(SelectWin10TemplateByReleaseId())).FirstOrDefault();
            }
        }

        /// <summary>
        /// Flat analysis rows bound by the view; setting a new collection raises PropertyChanged so
        /// the binding picks up the replacement.
        /// </summary>
        public ObservableCollection<AnalyzeCollectionModel> AnalysisCollection
        {
            get { return _collection; }
            set
            {
                _collection = value;
                OnPropertyChanged("AnalysisCollection");
            }
        }

        /// <summary>
        /// Tree of groups and steps; FillAnalysisCollection puts one root group at index 0, and
        /// later code relies on that index.
        /// </summary>
        public ObservableCollection<AnalyzeModel.GroupItem> OptimizationCollection
        {
            get { return _optimizationCollection; }
            set
            {
                _optimizationCollection = value;
                OnPropertyChanged("OptimizationCollection");
            }
        }

        ObservableCollection<AnalyzeCollectionModel> _collection = new ObservableCollection<AnalyzeCollectionModel>();
        ObservableCollection<AnalyzeModel.GroupItem> _optimizationCollection = new ObservableCollection<AnalyzeModel.GroupItem>();
        /// <summary>
        /// Tree steps keyed by Entity + Step, the same key form as AnalysisCollectionDict, so
        /// SyncSelectionDict can pair the two.
        /// </summary>
        public Dictionary<string, AnalyzeModel.StepItem> FlatOptimizationDict = new Dictionary<string, AnalyzeModel.StepItem>();
        public List<AnalyzeModel.GroupItem> FlatGroupList = new List<AnalyzeModel.GroupItem>();

        /// <summary>
        /// Runs when the template changes: it resets all analysis state, records the template path
        /// and name in CAction, and checks the XML structure. Each group needs a name attribute,
        /// and a named step must exist. If the file is missing, the combo is refilled. Any
        /// structural error disables Analyze and sets _isErrorMessageShown. The finally block
        /// always runs, even after the early returns. It clears search and analysis results and
        /// disables the use-case, import and export buttons, so these wait for a new analysis.
        /// </summary>
        private void cmbTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty combo means the list is being rebuilt; the pending new-template flag is
            // dropped and nothing else runs.
            if (cmbTemplate.Items.Count == 0)
            {
                FlagNewTemplateAdd = false;
                return;
            }

            try
            {
                FlatOptimizationDict.Clear();
                FlatGroupList.Clear();
                OptimizationCollection.Clear();
                // A selection made while a new template is being added is absorbed and the flag
                // reset, unless a built-in template update forces a full reload.
                if (!FlagNewTemplateAdd || FlagBuiltInTemplateUpdate)
                {
                    FlagBuiltInTemplateUpdate = false;
                    FlagNewTemplateAdd = false;
                    btnAnalyze.IsEnabled = true;
                    string selectedTemplate = cmbTemplate.SelectedValue.ToString();
                    TemplateFile templateFile = (TemplateFile)cmbTemplate.SelectedItem;
                    string templateName = templateFile.NameWithPreFix;

                    // Uses the name before the " (built-in)" suffix is removed, so the exact match
                    // in EnableUseCaseBtn works on the displayed name.
                    EnableUseCaseBtn(templateName);

                    OSOT.Common.CAction.TemplateFullPath = selectedTemplate;
                    // For built-in templates of this parent type the suffix is removed, e.g. "X
                    // (built-in)" becomes "X", so CAction and the report see the plain template
                    // name.
                    if (templateFile.ParentNode.Type == OSOT.Common.TemplateType.VMware &&
                        templateName.EndsWith(" (built-in)"))
                    {
                        templateName = templateName.Replace(" (built-in)", "");
                    }
                    OSOT.Common.CAction.TemplateName = templateName;
                    _globalSelectedTemplateName = templateName;

                    XmlDocument doc = TemplateCollectionManager.LoadTemplate(selectedTemplate);
                    if (doc != null)
                    {
                        gropBoxAnalyze.Visibility = Visibility.Hidden;
                        btnOptimize.IsEnabled = false;
                        btnExport.IsEnabled = false;
                        // The optimization tab is hidden because earlier optimization results no
                        // longer apply; in unit test mode there is no window to search.
                        if (!Launcher.UnitTestMode)
                        {
                            GetOptimizationTab().Visibility = Visibility.Collapsed;
                        }
                        try
                        {
                            lblError.Text = "";

                            if (_osFilter == null)
                            {
                                _osFilter = new OSFilterBAL();
                            }

                            // Filters the document with true here; the analysis path passes false.
                            // Only group and step structure is validated after filtering.
                            _osFilter.GetFilteredTemplate(doc, true);

                            XmlNodeList groupNodes = doc.SelectNodes("//group");

                            // A null node list skips both branches; only an empty list counts as
                            // the "group not found" error.
                            if (groupNodes != null && groupNodes.Count == 0)
                            {
                                lblError.Text = @"Error : Group node not found in selected template file.";
                                btnAnalyze.IsEnabled = false;
                                _isErrorMessageShown = true;
                            }
                            else if (groupNodes != null)
                            {
                                foreach (XmlNode xmlNode in groupNodes)
                                {
                                    if (xmlNode.Attributes != null)
                                    {
                                        XmlAttribute groupAttribute = xmlNode.Attributes["name"];

                                        if (groupAttribute == null)
                                        {
                                            lblError.Text = @"Error : Group node name attribute not found in selected template file.";
                                            btnAnalyze.IsEnabled = false;
                                            _isErrorMessageShown = true;
                                            return;
                                        }
                                    }
                                }

                                foreach (XmlNode node in groupNodes)
                                {
                                    XmlNode steps = node.SelectSingleNode("//step");
                                    if (steps == null)
                                    {
                                        lblError.Text = @"Error : Step node not found in selected template file.";
                                        btnAnalyze.IsEnabled = false;
                                        _isErrorMessageShown = true;
                                        return;
                                    }

                                    if (steps.Attributes != null)
                                    {
                                        XmlAttribute stepAttribute = steps.Attributes["name"];

                                        if (stepAttribute == null)
                                        {
                                            lblError.Text = @"Error : Step node name attribute not found in selected template file.";
                                            btnAnalyze.IsEnabled = false;
                                            _isErrorMessageShown = true;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            lblError.Text = @"Error : Selected Template file " + templateName + ".xml can not load. " + ex.Message;
                            btnAnalyze.IsEnabled = false;
                            _isErrorMessageShown = true;
                        }
                    }
                    else
                    {
                        // A template that cannot be loaded is treated as deleted from disk; the
                        // combo is rebuilt so the stale entry goes away.
                        System.Windows.Forms.MessageBox.Show(@"File [" + templateName + "] not found. To refresh the template collection, click OK",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        FillTemplateNameCombo();
                        btnAnalyze.IsEnabled = false;
                        _isErrorMessageShown = true;
                    }
                }
                else
                {
                    FlagNewTemplateAdd = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                txt_searchbox.Text = string.Empty;

                AnalysisCollection.Clear();

                btnUseCase.IsEnabled = false;
                btnImpSelections.IsEnabled = false;
                btnExpSelections.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true only when the first sequence element has supportCommonOptions exactly
        /// "true"; "True", a missing attribute, a missing sequence or a null document all give
        /// false.
        /// </summary>
        private bool IsCurrentTemplateSupportCommonOptions(XmlDocument xmlDoc)
        {
            var sequence = xmlDoc?.SelectSingleNode("//sequence");
            if (sequence?.Attributes != null)
            {
                var attrSupport = sequence.Attributes["supportCommonOptions"];
                if (attrSupport == null)
                    return false;

                return "true".Equals(attrSupport.Value);
            }

            return false;
        }

        /// <summary>
        /// Sets _ucBtnC1 from an exact, case-sensitive name match; any other name clears it.
        /// </summary>
        private void EnableUseCaseBtn(string templateName)
        {
            _ucBtnC1 = templateName.Equals(@"VMware\Windows 10 and Server 2016 or later");
        }
 
        /// <summary>
        /// Builds both selection stores from an analyzed document. The flat rows go to
        /// AnalysisCollection and AnalysisCollectionDict. The root group goes to
        /// OptimizationCollection, and its steps and groups are flattened into FlatOptimizationDict
        /// and FlatGroupList. Optimize is enabled at the end. A duplicate Entity + Step key is
        /// reported with its step name; that row is left out of the dictionary and the loop
        /// continues. Any other failure, such as an empty group list at index 0, is shown in a
        /// message box.
        /// </summary>
        private void FillAnalysisCollection(ref XmlDocument xmlDoc)
        {
            try
            {
                AnalysisCollectionDict.Clear();
                FlatOptimizationDict.Clear();
                AnalyzeCollectionBAL analyzeCollectionBAL = new AnalyzeCollectionBAL();
                AnalysisCollection = analyzeCollectionBAL.getAnalyzeCollection(xmlDoc);
                AnalyzeModel.GroupItem rootGI = analyzeCollectionBAL.GetOptimizationCollection(xmlDoc)[0];
                OptimizationCollection.Add(rootGI);
                foreach (AnalyzeCollectionModel item in AnalysisCollection)
                {
                    try
                    {
                        AnalysisCollectionDict.Add(item.Entity + item.Step, item);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message + item.Step, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // The flat dictionary and list hold the same node objects as the tree, so
                // visibility and selection changes made through them show in the bound tree.
                AnalyzeModel.GroupItem.InitFlatStepDict(OptimizationCollection[0], FlatOptimizationDict);
                AnalyzeModel.GroupItem.InitFlatGroupList(OptimizationCollection[0], FlatGroupList);
                btnOptimize.IsEnabled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Check if the template applies to the current OS based on windows version and servers.
        /// </summary>
        /// <returns>True if the template is compatible with the current OS.</returns>
        private bool TemplateFitOs()
        {
            bool result = false;

            TemplateFile templateFile = (TemplateFile)cmbTemplate.SelectedItem;

            string supportedOS = LocalTemplateManager.GetTemplateSupportedOS(templateFile);
            string[] supportedOperatingSystems = supportedOS.Split(',');

            switch (_version)
            {
                case OSVERSION.WINDOWS_7:
                    if (supportedOperatingSystems.Contains("1") || supportedOperatingSystems.Contains("2") || supportedOperatingSystems.Contains("3"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_8:
                    if (supportedOperatingSystems.Contains("4") || supportedOperatingSystems.Contains("5") || supportedOperatingSystems.Contains("6"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_8_1:
                    if (supportedOperatingSystems.Contains("13") || supportedOperatingSystems.Contains("14") || supportedOperatingSystems.Contains("15"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_SERVER_2008:
                    if (supportedOperatingSystems.Contains("10") || supportedOperatingSystems.Contains("11") || supportedOperatingSystems.Contains("12"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_SERVER_2008_R2:
                    if (supportedOperatingSystems.Contains("7") || supportedOperatingSystems.Contains("8") || supportedOperatingSystems.Contains("9"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_SERVER_2012:
                    if (supportedOperatingSystems.Contains("19") || supportedOperatingSystems.Contains("20") || supportedOperatingSystems.Contains("21"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_SERVER_2012_R2:
                    if (supportedOperatingSystems.Contains("22") || supportedOperatingSystems.Contains("23") || supportedOperatingSystems.Contains("24"))
                    {
                        result = true;
                    }
                    break;
                case OSVERSION.WINDOWS_10:
                case OSVERSION.WINDOWS_SERVER_2016:
                case OSVERSION.WINDOWS_SERVER_2019:
                    if (supportedOperatingSystems.Contains("16") || supportedOperatingSystems.Contains("17") || supportedOperatingSystems.Contains("18"))
                    {
                        result = true;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Copies tree choices into the analysis rows. A row is checked only when its step should
        /// be optimized and is default-selected. Each unchecked row's step is added to the skip
        /// list of its entity, which RemoveStepNodeFromTemplate then deletes from the template.
        /// </summary>
        private void SyncSelectionDict()
        {
            foreach (String item in FlatOptimizationDict.Keys)
            {
                if (AnalysisCollectionDict.ContainsKey(item))
                {
                    AnalysisCollectionDict[item].ValueChildIsChecked =
                        FlatOptimizationDict[item].IsShouldOptimize ? FlatOptimizationDict[item].DefaultSelected : false;

                    if (!AnalysisCollectionDict[item].ValueChildIsChecked)
                    {
                        List<string> list;
                        if (!_dicStepNameValueForSkip.TryGetValue(AnalysisCollectionDict[item].Entity, out list))
                        {
                            list = new List<string>();
                            _dicStepNameValueForSkip.Add(AnalysisCollectionDict[item].Entity, list);
                        }
                        list.Add(AnalysisCollectionDict[item].Step);

                    }
                }
            }
        }
        /// <summary>
        /// Runs an analysis of the selected template. The user may continue past an OS mismatch.
        /// The template is reloaded from CAction.TemplateFullPath, filtered and tweaked. The combo
        /// choice and the analyzed document are saved for restore. The modal progress dialog
        /// performs the analysis, then the results fill the tree and chart. If a saved optimization
        /// data file exists, its selections are re-applied. Analyze is disabled afterwards, also
        /// when the template was not found, until the selection changes.
        /// </summary>
        private void DoAnallyzeAction()
        {
            if (cmbTemplate.SelectedItem != null)
            {
                if (!TemplateFitOs())
                {
                    var dialogResult = System.Windows.Forms.MessageBox.Show(@"Your OS is not compatible with OSOT. Its major version: " + Environment.OSVersion.Version.Major + " and minor version: " + Environment.OSVersion.Version.Minor,
                        "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (dialogResult != DialogResult.Yes)
                    {
                        return;
                    }
                }
                try
                {
                    FlatOptimizationDict.Clear();
                    FlatGroupList.Clear();
                    OptimizationCollection.Clear();
                    // Restarts the count of unchecked items that UncheckItem uses to decide when
                    // Optimize should be disabled.
                    CountisAllChecked = 0;
                    gropBoxAnalyze.Visibility = Visibility.Hidden;
                    btnOptimize.IsEnabled = false;
                    btnExport.IsEnabled = false;
                    btnUseCase.IsEnabled = false;
                    btnExpSelections.IsEnabled = false;
                    btnImpSelections.IsEnabled = false;

                    if (!Launcher.UnitTestMode)
                    {
                        GetOptimizationTab().Visibility = Visibility.Collapsed;
                    }

                    _templateDocNode = TemplateCollectionManager.LoadTemplate(OSOT.Common.CAction.TemplateFullPath);

                    if (_templateDocNode != null)
                    {
                        if (_osFilter == null)
                        {
                            _osFilter = new OSFilterBAL();
                        }

                        // Unlike the selection-change validation, the filter is called with false
                        // here before analysis.
                        _osFilter.GetFilteredTemplate(_templateDocNode, false);

                        TweakTemplate.UpdateTemplate(_templateDocNode);
                        // Saved before the analysis so a restore can reselect the same template
                        // path in the combo.
                        OptimizeAfterReboot.Instance.SaveState(new ComboSelectionAction(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, "ComboSelected", OSOT.Common.CAction.TemplateFullPath));

                        ProgressBar progress = new ProgressBar(_templateDocNode, OSOT.Common.ActionName.Analyse);
                        // ShowDialog blocks until the analysis run on _templateDocNode finishes,
                        // so the following steps read its results.
                        progress.ShowDialog();
                        progress = null;

                        // The skip list is cleared before the rows are rebuilt, since it refers to
                        // rows from any earlier analysis.
                        _dicStepNameValueForSkip.Clear();
                        FillAnalysisCollection(ref _templateDocNode);
                        DrawAnalyzeCollectionChart();

                        // Saves the analyzed document so RestoreState can redraw the results
                        // without re-running analysis.
                        OptimizeAfterReboot.Instance.SaveState(new RenderAnalysisResultAction(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, "RenderAnalysisResult", ref _templateDocNode));
                        gropBoxAnalyze.Visibility = Visibility.Visible;

                        var temp = cmbTemplate.SelectedItem as TemplateFile;
                        OptRec.TemplateName = temp.NameWithPreFix;
                        // Clears previous items so SaveOptimizedTemplate writes only rows from
                        // this analysis.
                        OptRec.TemplateItemList.Clear();
                        btnExport.IsEnabled = true;
                        btnExpSelections.IsEnabled = true;
                        btnImpSelections.IsEnabled = true;
                        // Re-applies the last optimization's selections and common options when
                        // they were saved for this same template.
                        if (File.Exists(OSOT.Common.CAction.OptimizedTemplateDataFilePath))
                            LoadOptimizedTemplateData(OSOT.Common.CAction.OptimizedTemplateDataFilePath);
                        btnOptimize.IsEnabled = true;

                        if (_ucBtnC1 || IsCurrentTemplateSupportCommonOptions(_templateDocNode))
                        {
                            btnUseCase.IsEnabled = true;
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(@"Unable to find the specified XML template in the template folder.", "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    ListViewGrid.Visibility = Visibility.Visible;
                    PlaceholderGrid.Visibility = Visibility.Hidden;
                    btnAnalyze.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            DoAnallyzeAction();
        }
        /// <summary>
        /// On the first load, fills templates and starts a background worker for the slow
        /// system-info query; later loads refill the combo only when a template was added
        /// elsewhere.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_isPageFirstLoad)
                {
                    _isPageFirstLoad = false;
                    FillTemplateNameCombo();

                    using (var worker = new BackgroundWorker())
                    {
                        worker.DoWork += bwSysInfo_DoWork;
                        worker.RunWorkerCompleted += bwSysInfo_RunWorkerCompleted;
                        worker.RunWorkerAsync();
                    }
                }
                else
                {
                    if (FlagNewTemplateAdd)
                    {
                        FillTemplateNameCombo();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs on a worker thread; the labels are WPF elements owned by the UI thread, so filling
        /// them is queued through the Dispatcher.
        /// </summary>
        private void bwSysInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            _objSysInfoModel = new SystemInfoBAL().getTemplateDetails();
            Dispatcher.BeginInvoke(new System.Action(() => FillSystemInfo(_objSysInfoModel)));

        }

        private void bwSysInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs each composed common-option document through its own modal optimize progress
        /// dialog, one after another in list order.
        /// </summary>
        private void OptimizeCommonOptions()
        {
            foreach (var item in _commonOptionsTemplateList)
            {
                ProgressBar progress = new ProgressBar(item, OSOT.Common.ActionName.Optimize);
                progress.ShowDialog();
            }
        }

        /// <summary>
        /// Appends the first child of each common-option document's root to the target document's
        /// root. ImportNode is needed because a node from another XmlDocument cannot be appended
        /// directly. Returns at once when no option documents were composed.
        /// </summary>
        private void AppendOptimizationResult(XmlDocument templateDocument)
        {
            if (_commonOptionsTemplateList == null)
            {
                return;
            }
            foreach (var item in _commonOptionsTemplateList)
            {
                if (item.DocumentElement != null)
                {
                    var node = templateDocument.ImportNode(item.DocumentElement.FirstChild, true);
                    templateDocument.DocumentElement?.AppendChild(node);
                }
            }
        }

        /// <summary>
        /// Applies common options separately from the main template. It reads the options saved by
        /// the last optimization and generates option templates from the differences between
        /// current and last options. It composes them into documents, runs each, and then tells the
        /// user. The template dictionary is locked before generation. When CommonOptionsCfg is null
        /// only the lock and file read happen.
        /// </summary>
        private void OptimizeByCommonOption()
        {
            var option = CommonOptionsCfg;
            CommonOptionsUtil.LockCommonOptionTemplateDictionary = true;
            string data = File.ReadAllText(OSOT.Common.CAction.OptimizedTemplateDataFilePath);
            OptimizationRecord configuration = JsonConvert.DeserializeObject<OptimizationRecord>(data);
            // A record without saved options is compared against default options.
            var lastOption = configuration.CommonOptions ?? new CommonOptionsModel();

            if (option != null)
            {
                CommonOptionsModel.SyncToDefaultUser = option.Overview.SyncToDefaultUser;
                CommonOptionsUtil.GenerateCommonOptionTemplate(option, lastOption, CommonOptionsUtil.GetCommonOptionTemplateDictionary());
                _commonOptionsTemplateList = CommonOptionsUtil.ComposeCommonOptionsCommand(CommonOptionsCfg);
                OptimizeCommonOptions();

                System.Windows.Forms.MessageBox.Show(@"Last settings in common options is reset with current data.",
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        private List<XmlDocument> _commonOptionsTemplateList;

        /// <summary>
        /// Optimizes with the user's selections. The user may continue past an OS mismatch. In
        /// normal mode the row check states are saved as a bit mask for restore. Unchecked steps
        /// are then deleted from _templateDocNode, and common options run first when supported and
        /// a previous data file exists. If no step is left, the run stops with a warning. Otherwise
        /// the result is saved and passed to the Optimize page through Application properties, and
        /// the optimization tab is shown and selected.
        /// </summary>
        private void btnOptimize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TemplateFitOs())
                {
                    var dialogResult = System.Windows.Forms.MessageBox.Show(@"The selected template is not designed for the current OS and it's incompatible. Do you want to continue?",
                        "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dialogResult != DialogResult.Yes)
                    {
                        return;
                    }
                }


                // Cleared so SyncSelectionDict rebuilds the skip list only from current
                // selections.
                _dicStepNameValueForSkip.Clear();
                if (!OptimizeAfterReboot.IsRestoreMode)
                {
                    // Bit i of the mask holds row i's check state, e.g. rows 0 and 2 checked give
                    // 1 ^ 4 = 5; RestoreState reads it back in the same order.
                    int analyzeCheckStates = 0, flag = 1;
                    foreach (AnalyzeCollectionModel m in AnalysisCollection)
                    {
                        if (m._isChildChecked)
                            analyzeCheckStates ^= flag;
                        flag <<= 1;
                    }
                    OptimizeAfterReboot.Instance.SaveState(new RestoreUserSelectionForOptimization(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, "RestoreAnalyzeCheckBox", analyzeCheckStates));
                }

                // Only all selected items be updated back to the main logic of optimizing here.
                SyncSelectionDict();

                btnImpSelections.IsEnabled = false;

                // Deleting skipped steps changes _templateDocNode itself, so it must follow
                // SyncSelectionDict and come before the step count check.
                RemoveStepNodeFromTemplate(_templateDocNode);

                var temp = (TemplateFile)cmbTemplate.SelectedItem;
                // TryParse leaves the flag false for a missing or non-boolean value.
                bool.TryParse(temp.TemplateInfo.SupportCommonOptions, out bool isSupportCommonOptions);
                if (File.Exists(OSOT.Common.CAction.OptimizedTemplateDataFilePath) && isSupportCommonOptions)
                {
                    OptimizeByCommonOption();
                }

                int? n = _templateDocNode.SelectNodes("//step")?.Count;
                if (!n.HasValue || n == 0)
                {
                    System.Windows.Forms.MessageBox.Show(@"Please select at least one step to run optimization.",
                        "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                var progress = new ProgressBar(_templateDocNode, OSOT.Common.ActionName.Optimize);
                progress.ShowDialog();

                // Writes selections and options to the data file that the next analysis and
                // OptimizeByCommonOption read back.
                SaveOptimizedTemplate(OSOT.Common.CAction.OptimizedTemplateDataFilePath);

                GetOptimizationTab().Visibility = Visibility.Visible;
                Optimize.flagIsFirstLoad = true;
                // The Optimize page reads these keys to show the result tree and the optimized
                // document.
                Application.Current.Properties["OptimizeResult"] = _templateDocNode;
                Application.Current.Properties["OptimizationTreeListResult"] = _optimizationCollection;
                Application.Current.Properties["OptimizationTreeListFlatResult"] = FlatOptimizationDict;

                if (GetWindowObject("frameoptMaster") is Frame frameOptMaster)
                {
                    frameOptMaster.Navigate(new Uri(@"\View\Configuration\Optimize.xaml", UriKind.Relative));
                }
                if (GetWindowObject("tabControlVMware") is TabControl tabControlVMware)
                {
                    tabControlVMware.SelectedItem = GetOptimizationTab();
                }

                btnOptimize.IsEnabled = false;
                Application.Current.Properties["OptDone"] = "Done";

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for an HTML file name with a suggested default and writes the analysis report
        /// there; cancelling writes nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = @"HTML files (*.html)|*.html";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;
                dlg.FileName = OSOT.Common.CAction.SuggestReportName();
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                WriteReport(dlg.FileName);

            }
        }

        /// <summary>
        /// Fills the report's named fields from system info, the environment and the selected
        /// template, adds the analysis rows, and writes the file. It relies on _objSysInfoModel
        /// having been set by the background worker.
        /// </summary>
        private void WriteReport(string fileName)
        {
            var report = new ReportWriter(ReportType.REPORTANALYSIS);

            report.Set("OS", _objSysInfoModel.OsName);
            report.Set("win.dir", _objSysInfoModel.WinDirectory);
            report.Set("sys.ver", _objSysInfoModel.Version);
            report.Set("sys.dir", System.Environment.SystemDirectory);
            report.Set("sys.name", Environment.MachineName);
            report.Set("processor", _objSysInfoModel.Processor);
            report.Set("sys.type", _objSysInfoModel.SystemType);
            report.Set("ram", _objSysInfoModel.RAM);
            report.Set("user.name", Environment.UserName);
            report.Set("locale", _objSysInfoModel.Locate);
            // Uses the invariant culture so the timestamp format does not vary with the user's
            // locale.
            report.Set("timestamp", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            report.Set("template", _globalSelectedTemplateName);
            report.SetAnalysisDetails(AnalysisCollection);

            report.WriteTo(fileName, true);
        }


        /// <summary>
        /// For each group name with skipped steps, finds the group by name attribute and removes
        /// each named step node under it. Empty group or step names are ignored. Names go through
        /// CommonHelper.ParseXPath before they are put into the XPath predicate. ToList iterates
        /// over a copy of each step list.
        /// </summary>
        private void RemoveStepNodeFromTemplate(XmlDocument objtTemplateXmLdoc)
        {
            foreach (var item in _dicStepNameValueForSkip)
            {
                if (item.Key != "")
                {
                    foreach (string stepName in item.Value.ToList())
                    {
                        if (stepName != "")
                        {
                            var entityName = CommonHelper.ParseXPath(item.Key);
                            var groupNode = objtTemplateXmLdoc.SelectSingleNode("//group[@name=" + entityName + "]");
                            if (groupNode != null)
                            {
                                var paraStepName = CommonHelper.ParseXPath(stepName);
                                XmlNode node = groupNode.SelectSingleNode(".//step[@name=" + paraStepName + "]");
                                if (node != null)
                                {
                                    groupNode.RemoveChild(node);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records one unselected step: the counter goes up and Optimize is disabled once every row
        /// has been counted. The step joins its group's skip list. A step already in an existing
        /// list is not added twice, but it still increments the counter.
        /// </summary>
        private void UncheckItem(string groupName, string stepName)
        {
            CountisAllChecked++;
            if (AnalysisCollection.Count.Equals(CountisAllChecked))
            {
                btnOptimize.IsEnabled = false;
            }
            List<string> list;
            if (!_dicStepNameValueForSkip.TryGetValue(groupName, out list))
            {
                list = new List<string>();
                _dicStepNameValueForSkip.Add(groupName, list);
                list.Add(stepName);
            }
            else
            {
                if (!list.Contains(stepName))
                {
                    list.Add(stepName);
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first T. With a tag given, the element's
        /// Tag must match it by ordinal string comparison. Elements that are not T are searched
        /// below. With no tag, the first T found is returned. A null parent gives null.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject parent, string childTag) where T : DependencyObject
        {
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child as T;

                if (childType == null)
                {
                    foundChild = FindVisualChild<T>(child, childTag);
                    if (foundChild != null)
                        break;

                }
                else if (!string.IsNullOrEmpty(childTag))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement?.Tag != null && string.Compare(frameworkElement.Tag.ToString(), childTag, StringComparison.Ordinal) == 0)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Replays an action saved through OptimizeAfterReboot by its runtime type: reselect a
        /// template, redraw an analysis, restore row check states from the bit mask, or re-run
        /// optimization. Any other action type is ignored. True is returned in every case.
        /// </summary>
        public bool RestoreState(IActions actionObj)
        {
            switch (actionObj)
            {
                case ComboSelectionAction selAction:
                    {
                        cmbTemplate.SelectedValue = selAction.TemplateName;
                        break;
                    }
                case RenderAnalysisResultAction renderAction:
                    {
                        XmlDocument analysisResult = renderAction.AnalysisResult;
                        _templateDocNode = analysisResult;
                        FillAnalysisCollection(ref _templateDocNode);
                        gropBoxAnalyze.Visibility = Visibility.Visible;
                        DrawAnalyzeCollectionChart();
                        btnOptimize.IsEnabled = true;
                        break;
                    }
                case RestoreUserSelectionForOptimization optAction:
                    {
                        int flag = 1;
                        int value = optAction.CheckBoxStates;
                        if (AnalysisCollection != null)
                            foreach (AnalyzeCollectionModel cm in AnalysisCollection)
                            {
                                // Decodes the mask saved in btnOptimize_Click; row i is checked
                                // when bit i is set, e.g. value 5 checks rows 0 and 2.
                                cm._isChildChecked = (value & flag) > 0;
                                flag <<= 1;
                            }
                        break;
                    }
                case RestoreOptimization optAction:
                    {
                        XmlDocument optResult = optAction.OptimizationResult;
                        _templateDocNode = optResult;
                        // Raising the Click event runs btnOptimize_Click on the restored document,
                        // the same path as a user click.
                        btnOptimize.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Caches the optimization tab after the first successful lookup; a null result is not
        /// cached, so the lookup is retried next time.
        /// </summary>
        private TabItem GetOptimizationTab()
        {
            return _tabItem ?? (_tabItem = GetWindowObject("tabOptimize") as TabItem);
        }

        /// <summary>
        /// Looks a named element up first in the owning window's name scope, then in the nearest
        /// ancestor Page. The Page's result is returned even when it is null. Returns null when
        /// neither exists.
        /// </summary>
        private object GetWindowObject(string name)
        {
            Window owner = Window.GetWindow(this);
            if (owner != null)
            {
                object obj = owner.FindName(name);
                if (obj != null)
                {
                    return obj;
                }
            }

            DependencyObject current = VisualTreeHelper.GetParent(this);
            while (current != null)
            {
                if (current is Page)
                {
                    return ((Page)current).FindName(name);
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// After a search, makes each group visible unless every one of its steps is hidden. A
        /// group with no steps counts as all hidden, since 0 equals 0. Groups with a visible step
        /// are expanded along with their ancestors so the matches show.
        /// </summary>
        private void ExpandGroup()
        {
            foreach (var item in FlatGroupList)
            {
                int count = 0;
                item.IsVisible = true;
                foreach (var subItem in item.Steps)
                {
                    if (!subItem.IsVisible)
                        count++;
                }

                if (count == item.Steps.Count)
                    item.IsVisible = false;
                else
                {
                    item.Expanded = true;
                    ExpandParentGroup(item.Name);
                }
            }
        }

        /// <summary>
        /// Finds the group that lists groupName among its sub-groups, makes it visible and
        /// expanded, and repeats for that parent until no parent is found. Groups are matched by
        /// name only.
        /// </summary>
        private void ExpandParentGroup(String groupName)
        {
            string parentName = null;
            foreach (var item in FlatGroupList)
            {
                if (!item.Name.Equals(groupName))
                {
                    foreach (var subItem in item.SubGroups)
                    {
                        if (subItem.Name.Equals(groupName))
                        {
                            item.IsVisible = true;
                            item.Expanded = true;
                            parentName = item.Name;
                            break;
                        }
                    }

                    if (parentName != null)
                        break;
                }
            }

            if (parentName != null)
                ExpandParentGroup(parentName);
        }

        private int _commonOptionsLastSelectedTabItemIndex = 0;

        /// <summary>
        /// Opens the common options dialog on the tab used last time. The dialog may replace
        /// CommonOptionsCfg through the ref. On OK, the new options are pushed into the tree, the
        /// rows and the template document, and Optimize is enabled. Analyze is re-enabled when the
        /// dialog asks for it.
        /// </summary>
        private void CommonOptionsCfg_Click(object sender, RoutedEventArgs e)
        {
            var commonOptionsDlg = new CommonOptions(ref CommonOptionsCfg, _commonOptionsLastSelectedTabItemIndex);
            bool? respond = commonOptionsDlg.ShowDialog();
            _commonOptionsLastSelectedTabItemIndex = commonOptionsDlg.CommonOptionsTabsCtl.SelectedIndex;
            if (respond == true)
            {
                if (commonOptionsDlg.ReenableAnalyzeButton)
                {
                    btnAnalyze.IsEnabled = true;
                }
                CommonOptionsUtil.UpdateCommonOptionSelection(FlatOptimizationDict, AnalysisCollection, _templateDocNode, CommonOptionsCfg);
                btnOptimize.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends one row's entity, step and check state to the record; repeated calls add further
        /// entries.
        /// </summary>
        private void UpdateOptimizationItemDic(AnalyzeCollectionModel model)
        {
            TemplateItem data = new TemplateItem(model.Entity, model.Step, model.ValueChildIsChecked);

            OptRec.TemplateItemList.Add(data);
        }

        /// <summary>
        /// Saves every analysis row's state, the template's supported OS list, and the common
        /// options when the template supports them, as JSON in fileName. bool.Parse throws when
        /// SupportCommonOptions holds a non-boolean value.
        /// </summary>
        private void SaveOptimizedTemplate(string fileName)
        {
            var temp = (TemplateFile)cmbTemplate.SelectedItem;
            foreach (AnalyzeCollectionModel model in AnalysisCollection)
            {
                UpdateOptimizationItemDic(model);
            }

            bool isSupportCommonOptions = !string.IsNullOrEmpty(temp.TemplateInfo.SupportCommonOptions) && bool.Parse(temp.TemplateInfo.SupportCommonOptions);
            OptRec.CommonOptions = isSupportCommonOptions ? CommonOptionsCfg : null;
            OptRec.SupportedOsList = temp.TemplateInfo.supportedOSList;
            File.WriteAllText(fileName, JsonConvert.SerializeObject(OptRec));
        }

        private void btnExpSelections_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var temp = (TemplateFile)cmbTemplate.SelectedItem;
                // The default name adds a yyyy-MM-dd-HHmmss stamp to the template name so repeated
                // exports do not overwrite each other.
                using (var dlg = new SaveFileDialog
                {
                    Filter = @"Json files (*.json)|*.json|Text files (*.txt)|*.txt",
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    FileName = temp.Name + " " + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".json"
                })
                {
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return;

                    SaveOptimizedTemplate(dlg.FileName);
                    System.Windows.Forms.MessageBox.Show(@"Succeed to save template selections.", "Information",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show(@"Failed to save template selections.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Applies saved selections to the current analysis. It returns early for an empty path,
        /// empty file or different template name. An OS mismatch only warns; loading continues.
        /// Saved common options are applied next, then each saved item that matches an optimizable
        /// row. Groups left empty are finally deselected. It needs FillAnalysisCollection to have
        /// run, because it indexes FlatOptimizationDict and OptimizationCollection[0].
        /// </summary>
        private void LoadOptimizedTemplateData(string filePath)
        {
            if (filePath == string.Empty)
            {
                return;
            }

            string data = File.ReadAllText(filePath);
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            var configuration = JsonConvert.DeserializeObject<OptimizationRecord>(data);
            if (configuration.TemplateItemList.Count == 0)
            {
                // A record with no items is parsed again in the EditedOptimizationRecord shape and
                // converted.
                configuration = ConvertSelectionRecord(data);
            }

            // Validation : The selections must be compatible with the current template.
            var templateFile = (TemplateFile)cmbTemplate.SelectedItem;
            if (!configuration.TemplateName.Equals(templateFile.NameWithPreFix))
            {
                return;
            }

            // Warns unless at least one OS id in the file equals an id the selected template
            // supports.
            bool foundCmp = false;
            foreach (var compatibleOsImported in configuration.SupportedOsList)
            {
                if (foundCmp)
                    break;

                List<OSInfo> osInfos = templateFile.TemplateInfo.SupportedOSList;
                foreach (var item in osInfos)
                {
                    if (!item.OSId.Equals(compatibleOsImported.OSId)) continue;
                    foundCmp = true;
                    break;
                }
            }
            if (!foundCmp)
                System.Windows.Forms.MessageBox.Show(@"Imported selections are not compatible with current OS.",
                        "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            if (configuration.CommonOptions != null)
            {
                CommonOptionsCfg = configuration.CommonOptions;
                // Keeping Cortana search forces the Cortana built-in app choice on, so the two
                // options stay consistent.
                if (CommonOptionsCfg.WindowsSearch.KeepCortanaSearch)
                {
                    CommonOptionsCfg.BuildInApp.Cortana = true;
                }

                CommonOptionsDAL.UpdateBuildInAppSelection(FlatOptimizationDict, AnalysisCollection, _templateDocNode, CommonOptionsCfg);
                if (CommonOptionsCfg.Background.AllowSolidBackground)
                {
                    CommonOptionsDAL.MakeBackgroundTheme(_templateDocNode, CommonOptionsCfg.Background);
                }
            }
            foreach (var item in configuration.TemplateItemList)
            {
                foreach (AnalyzeCollectionModel model in AnalysisCollection)
                {
                    // Only rows whose step should be optimized take the saved state; others keep
                    // their analyzed state.
                    if (!model.Entity.Equals(item.Entity) || !model.Step.Equals(item.Step) ||
                        !model.IsShouldOptimize) continue;
                    ProcessItemForSkipDict(item);
                    model.ValueChildIsChecked = item.IsSelected;
                    FlatOptimizationDict[model.Entity + model.Step].DefaultSelected = item.IsSelected;
                    break;
                }
            }

            // Collects empty groups from every top-level sub-group, then clears their selection
            // without changing the steps.
            var emptyGroups = new List<string>();
            foreach (var subItem in OptimizationCollection[0].SubGroups)
            {
                var list = AnalyzeModel.GroupItem.FindEmptyGroup(subItem);
                if (list != null)
                    emptyGroups.AddRange(list);
            }

            foreach (var item in emptyGroups)
            {
                AnalyzeModel.GroupItem.ChangeGroupSelection(OptimizationCollection[0], item, false);
            }
        }

        /// <summary>
        /// Builds an OptimizationRecord from JSON in the EditedOptimizationRecord shape by copying
        /// name, OS list and options. Each edited item becomes a TemplateItem, with its string
        /// IsSelected parsed as a boolean. Any failure is written to the console and rethrown.
        /// </summary>
        public static OptimizationRecord ConvertSelectionRecord(string oldRecordStr)
        {
            OptimizationRecord newRecord = new OptimizationRecord();
            try
            {
                var oldRecord = JsonConvert.DeserializeObject<EditedOptimizationRecord>(oldRecordStr);
                newRecord.TemplateName = oldRecord.TemplateName;
                newRecord.SupportedOsList = oldRecord.SupportedOsList;
                newRecord.CommonOptions = oldRecord.CommonOptions;
                foreach (var item in oldRecord.EditedItemDic.Values)
                {
                    newRecord.TemplateItemList.Add(new TemplateItem(item.Entity, item.Step, bool.Parse(item.IsSelected.ToLower())));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return newRecord;
        }

        /// <summary>
        /// Keeps the skip list in line with an imported choice. A selected step is removed from its
        /// group's list, and a list left empty drops the group key. An unselected step goes through
        /// UncheckItem.
        /// </summary>
        public void ProcessItemForSkipDict(TemplateItem item)
        {
            if (item.IsSelected)
            {
                List<string> list;
                if (_dicStepNameValueForSkip.TryGetValue(item.Entity, out list))
                {
                    list.Remove(item.Step);
                    if (!list.Any())
                    {
                        _dicStepNameValueForSkip.Remove(item.Entity);
                    }
                }
            }
            else
            {
                UncheckItem(item.Entity, item.Step);
            }
        }

        /// <summary>
        /// The file dialog is disposed before loading; any exception while loading is reported as
        /// an unsupported file format.
        /// </summary>
        private void btnImpSelections_Click(object sender, RoutedEventArgs e)
        {
            string selectedFile;
            using (var dialog = new OpenFileDialog
            {
                InitialDirectory = Environment.CurrentDirectory,
                Filter = @"Json files (*.json)|*.json|Text files (*.txt)|*.txt",
                FilterIndex = 1,
                RestoreDirectory = true
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                selectedFile = dialog.FileName;
            }

            try
            {
                LoadOptimizedTemplateData(selectedFile);

                System.Windows.Forms.MessageBox.Show(@"Succeed to apply saved template selections.", "Information",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Import can restore selected steps, so Optimize is enabled again even if earlier
                // unchecking disabled it.
                if (btnOptimize.IsEnabled == false)
                {
                    btnOptimize.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show(@"Failed to load saved selections. OSOT doesn't support content format of the imported file.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the first descendant of type childItem, found depth-first and checking each
        /// child before its own descendants; null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs from a step check box to the nearest TreeListViewItem that has children, which is
        /// the group row holding that step.
        /// </summary>
        public ItemsControl GetSelectedTreeListViewItemParent(CheckBox item)
        {
            DependencyObject dObj = VisualTreeHelper.GetParent(item);
            while (!(dObj is TreeListViewItem && (dObj as TreeListViewItem).HasItems))
            {
                dObj = VisualTreeHelper.GetParent(dObj);
            }
            return dObj as ItemsControl;
        }

        /// <summary>
        /// On checking a step: its analysis row is marked checked, the owning group is marked
        /// selected, and every ancestor group is marked selected too.
        /// </summary>
        private void StepChk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox stepChk = e.OriginalSource as CheckBox;
            ItemsControl itemsCtrl = GetSelectedTreeListViewItemParent(stepChk);
            var item = itemsCtrl.DataContext as AnalyzeModel.GroupItem;
            ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(itemsCtrl);
            if (contentPresenter == null) return;

            CheckBox TVIGroupChk = (CheckBox)contentPresenter.ContentTemplate.FindName("GroupChk", contentPresenter);
            if (stepChk?.Tag != null && item != null)
            {
                AnalysisCollectionDict[item.Name + stepChk.Tag?.ToString()].ValueChildIsChecked = true;
            }
            // If GroupChk follows Selected, its Checked event would run GroupChk_Checked and
            // select every step; detaching the handler around the change stops that cascade.
            TVIGroupChk.Checked -= GroupChk_Checked;
            if (item != null)
            {
                item.Selected = true;
            }
            TVIGroupChk.Checked += GroupChk_Checked;
            // Update all parent objects
            BubbleSelectToParent(itemsCtrl);
        }

        /// <summary>
        /// Walks up through each ancestor group row and marks its group selected. The group check
        /// box's Checked handler is detached during each change so no cascade to all steps occurs.
        /// Stops when no further group row exists.
        /// </summary>
        private void BubbleSelectToParent(ItemsControl item)
        {
            while (item != null)
            {
                DependencyObject dObj = VisualTreeHelper.GetParent(item);
                while (dObj != null && !(dObj is TreeListViewItem && (dObj as TreeListViewItem).HasItems))
                {
                    dObj = VisualTreeHelper.GetParent(dObj);
                }

                if (dObj == null) break;
                var groupItem = (dObj as ItemsControl).DataContext as AnalyzeModel.GroupItem;
                ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(dObj);
                if (contentPresenter != null)
                {
                    CheckBox TVIGroupChk = (CheckBox)contentPresenter.ContentTemplate.FindName("GroupChk", contentPresenter);

                    TVIGroupChk.Checked -= GroupChk_Checked;

                    if (groupItem != null)
                    {
                        groupItem.Selected = true;
                    }

                    TVIGroupChk.Checked += GroupChk_Checked;
                }

                item = dObj as ItemsControl;
            }
        }

        /// <summary>
        /// Walks up through ancestor group rows and deselects each group. It stops at the first
        /// group whose CheckSubGroup returns true, or when a row has no content presenter. The
        /// Unchecked handler is detached so clearing Selected does not clear all of its steps.
        /// </summary>
        private void BubbleUnselectToParent(ItemsControl item)
        {
            while (item != null)
            {
                DependencyObject dObj = VisualTreeHelper.GetParent(item);
                while (dObj != null && !(dObj is TreeListViewItem && (dObj as TreeListViewItem).HasItems))
                {
                    dObj = VisualTreeHelper.GetParent(dObj);
                }

                if (dObj == null) break;
                var groupItem = (dObj as ItemsControl).DataContext as AnalyzeModel.GroupItem;
                if (groupItem != null && groupItem.CheckSubGroup())
                    break;

                ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(dObj);
                if (contentPresenter == null)
                    return;

                CheckBox TVIGroupChk = (CheckBox)contentPresenter.ContentTemplate.FindName("GroupChk", contentPresenter);
                TVIGroupChk.Unchecked -= GroupChk_Unchecked;
                if (groupItem != null)
                {
                    groupItem.Selected = false;
                }

                TVIGroupChk.Unchecked += GroupChk_Unchecked;

                item = dObj as ItemsControl;
            }
        }

        /// <summary>
        /// On unchecking a step: its analysis row is marked unchecked. The group is deselected, and
        /// the change bubbles up, only when none of the group's steps is still default-selected;
        /// otherwise the method returns early.
        /// </summary>
        private void StepChk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox stepChk = e.OriginalSource as CheckBox;
            ItemsControl itemsCtrl = GetSelectedTreeListViewItemParent(stepChk);
            var item = itemsCtrl.DataContext as AnalyzeModel.GroupItem;
            ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(itemsCtrl);
            if (contentPresenter == null) return;

            CheckBox TVIGroupChk = (CheckBox)contentPresenter.ContentTemplate.FindName("GroupChk", contentPresenter);

            try
            {
                if (stepChk?.Tag != null && item != null)
                {
                    // A missing Entity + Step key throws here; the catch shows the key that was
                    // not found.
                    AnalysisCollectionDict[item.Name + stepChk.Tag.ToString()].ValueChildIsChecked = false;
                }
            }
            catch (Exception)
            {
                if (item != null && stepChk?.Tag != null)
                    System.Windows.Forms.MessageBox.Show(item.Name + stepChk.Tag,
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (item != null)
            {
                foreach (var step in item.Steps)
                {
                    if (step.DefaultSelected)
                        return;
                }

                TVIGroupChk.Unchecked -= GroupChk_Unchecked;
                item.Selected = false;
            }

            TVIGroupChk.Unchecked += GroupChk_Unchecked;
            // Update all parent objects
            BubbleUnselectToParent(itemsCtrl);
        }

        /// <summary>
        /// When a group check box is checked, every step under the nearest tree row is set to
        /// match, unless the group asked to skip one cascade. The row's group then mirrors the
        /// check box. CancelCascadeSelection is cleared afterwards, so it suppresses only one
        /// cascade.
        /// </summary>
        private void GroupChk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox grpChk = sender as CheckBox;

            DependencyObject dObj = VisualTreeHelper.GetParent(grpChk);
            while (!(dObj is TreeListViewItem))
            {
                dObj = VisualTreeHelper.GetParent(dObj);
            }

            var parentItem = (dObj as ItemsControl).DataContext as AnalyzeModel.GroupItem;
            var item = grpChk.DataContext as AnalyzeModel.GroupItem;
            if (item != null && !item.CancelCascadeSelection)
            {
                parentItem?.SetSelectionToAllItems(grpChk.IsChecked != null && grpChk.IsChecked.Value, grpChk.Tag.ToString(),
                    AnalysisCollectionDict);
            }
            if (grpChk.IsChecked != null && parentItem != null)
            {
                parentItem.Selected = grpChk.IsChecked.Value;
            }

            if (item != null)
            {
                item.CancelCascadeSelection = false;
            }
        }

        /// <summary>
        /// When a group check box is unchecked, every step under the nearest tree row is cleared in
        /// the tree and the analysis rows, and the row's group is deselected.
        /// </summary>
        private void GroupChk_Unchecked(object sender, RoutedEventArgs e)
        {
            // Update all sub items
            CheckBox grpChk = sender as CheckBox;

            DependencyObject dObj = VisualTreeHelper.GetParent(grpChk);
            while (!(dObj is TreeListViewItem))
            {
                dObj = VisualTreeHelper.GetParent(dObj);
            }

            var parentItem = (dObj as ItemsControl).DataContext as AnalyzeModel.GroupItem;
            if (parentItem != null)
            {
                parentItem.SetSelectionToAllItems(false, grpChk.Tag.ToString(), AnalysisCollectionDict);
                parentItem.Selected = false;
            }
        }

        /// <summary>
        /// On Enter, filters the tree by a case-insensitive substring of step names, e.g. "update"
        /// matches "Windows Update". All groups are hidden first and ExpandGroup reveals those with
        /// matches. An empty search shows every step and group and collapses all groups.
        /// </summary>
        private void txt_searchbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string keyWord = txt_searchbox.Text.ToLower();
                if (!string.IsNullOrEmpty(keyWord))
                {
                    foreach (var item in FlatGroupList)
                    {
                        item.IsVisible = false;
                    }

                    foreach (var item in FlatOptimizationDict.Values)
                    {
                        item.IsVisible = true;
                        if (!item.Name.ToLower().Contains(keyWord))
                            item.IsVisible = false;
                    }

                    ExpandGroup();
                }
                else
                {
                    foreach (var item in FlatOptimizationDict.Values)
                    {
                        item.IsVisible = true;
                    }

                    foreach (var item in FlatGroupList)
                    {
                        item.IsVisible = true;
                        item.Expanded = false;
                    }
                }
            }
        }

    }
}
