/*
 * A results page that shows the outcome of an optimization run as a tree of steps. On the first
 * load in the process it takes the result XML, the grouped tree and a flat step dictionary from
 * Application.Current.Properties. It saves the XML to history under a timestamped name, then marks
 * as visible only the steps that have a non-empty result and binds the tree. The tree and the
 * dictionary hold the same StepItem entries, so changes made through the dictionary show in the
 * grid. Export builds an HTML report from the same XML plus system details. Result hyperlinks open
 * a popup with an error code and text parsed from their Tag. TemplateSelectorOPT chooses row
 * templates from an item's category and state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using OSOT.Common;
using GarsaNex.BAL;
using GarsaNex.Common;
using GarsaNex.Model;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.Report;
using System.ComponentModel;
using System.Windows.Data;
using FlatGroupItem = GarsaNex.Model.OptimizeModel;
using VMOSOGroupItem = GarsaNex.Model.AnalyzeModel.GroupItem;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for Optimize.xaml
    /// </summary>
    public partial class Optimize : Page
    {
        /// <summary>
        /// Rebuilt by CreateGridViewColumn on every hyperlink click, so each popup gets a fresh
        /// list.
        /// </summary>
        ListView listError;
        /// <summary>
        /// Static, so only the first Optimize page in the process loads the results; later
        /// instances keep their empty collection and dictionary.
        /// </summary>
        public static bool flagIsFirstLoad = true;
        public Optimize()
        {
            this.InitializeComponent();
            
        }
      
        public ObservableCollection<VMOSOGroupItem> OptimizationCollection
        {
            get { return _optimizationCollection; }
            set { _optimizationCollection = value; }
        }
        ObservableCollection<VMOSOGroupItem> _optimizationCollection = new ObservableCollection<VMOSOGroupItem>();

        /// <summary>
        /// Keyed by Entity concatenated with Step; FillOptimizeCollection looks entries up with the
        /// same key.
        /// </summary>
        public Dictionary<string, StepItem> FlatOptimizationDict = new Dictionary<string, StepItem>();

        SystemInfoModel _objSysInfoModel;
        /// <summary>
        /// The BAL flattens the sequence's child nodes into extensionList; their results are then
        /// copied onto the matching dictionary entries.
        /// </summary>
        private void FillOptimizeCollection(ref XmlDocument xmlDoc)
        {
            try
            {
                var bal = new OptimizeBAL();
                var extensionList = new List<FlatGroupItem>();

                bal.GetOptimization(xmlDoc.SelectNodes("sequence/*"), ref extensionList);

                // Hiding everything first means that any step with no result in this run stays
                // hidden.
                foreach (var item in FlatOptimizationDict.Values)
                {
                    item.IsVisible = false;
                }

                foreach (var tapTest in extensionList)
                {
                    // An empty Result counts as "not run", so that step keeps IsVisible false.
                    if (string.Empty.Equals(tapTest.Result))
                    {
                        continue;
                    }
                    // For example, Entity "A" and Step "1" look up key "A1". A missing key throws
                    // KeyNotFoundException, which the catch below reports, and the remaining items
                    // are left as they were.
                    var currentItem = FlatOptimizationDict[tapTest.Entity + tapTest.Step];
                    currentItem.Result = tapTest.Result;
                    currentItem.Opterrorcode = tapTest.Opterrorcode;
                    currentItem.IsVisible = true;
                }

                // Only the first root group is expanded; an empty collection throws here and the
                // grid is never bound.
                VMOSOGroupItem.ExpandAllGroup(_optimizationCollection[0], true);
                TreeListViewGrid.ItemsSource = _optimizationCollection;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

 
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"HTML files (*.html)|*.html",
                FilterIndex = 1,
                RestoreDirectory = true,
                FileName = CAction.SuggestReportName()
            };

            using (dialog)
            {
                // Cancelling the dialog writes nothing.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                WriteReport(dialog.FileName);
            }          
        }

        /// <summary>
        /// Fills the report's named placeholders and then writes the file; system details are
        /// fetched again on each export.
        /// </summary>
        private void WriteReport(string fileName)
        {
            try
            {
                ReportWriter writer = new ReportWriter(ReportType.OPTIMIZATION_RESULT);

                _objSysInfoModel = new SystemInfoBAL().getTemplateDetails();

                writer.Set("OS", _objSysInfoModel.OsName);
                writer.Set("win.dir", _objSysInfoModel.WinDirectory);
                writer.Set("sys.ver", _objSysInfoModel.Version);
                writer.Set("sys.dir", Environment.SystemDirectory);
                writer.Set("sys.name", Environment.MachineName);
                writer.Set("processor", _objSysInfoModel.Processor);
                writer.Set("sys.type", _objSysInfoModel.SystemType);
                writer.Set("ram", _objSysInfoModel.RAM);
                writer.Set("user.name", Environment.UserName);
                writer.Set("locale", _objSysInfoModel.Locate);
                // Uses the current culture's date format, unlike the invariant name used for the
                // history file.
                writer.Set("timestamp", DateTime.Now.ToString());

                // Read from application properties again rather than from the page, so this
                // throws, and is reported below, if the result was never stored.
                var OptimizeResult = (System.Xml.XmlDocument)Application.Current.Properties["OptimizeResult"];
                writer.Set("template", CommonHelper.GetXmlNodeAttr(OptimizeResult.SelectSingleNode("sequence"), "description"));
                writer.SetOptimizationResultDetails(OptimizeResult);
                
                writer.WriteTo(fileName, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving file. " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The name becomes TemplateName + "[yyyy_MM_dd_HH_mm_ss].xml"; the invariant culture keeps
        /// the digits and separators the same under any locale.
        /// </summary>
        private void SaveOptimizationResult(XmlDocument xmlDoc)
        {
            string templateName = CAction.TemplateName;
            string date = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", System.Globalization.CultureInfo.InvariantCulture);
            templateName = templateName + "[" + date + "].xml";

            if (!HistoryBAL.SaveOptimizeResult(templateName, xmlDoc))
            {
                System.Windows.Forms.MessageBox.Show("Optimization Result save failed!");
            }
        }
         
        /// <summary>
        /// Builds a two-column grid (Error Code 200 wide, Error String auto-sized) with the page's
        /// "winbrush" resource as the header background.
        /// </summary>
        private void CreateGridViewColumn()
        {
            listError = new ListView();
            GridView gv = new GridView();
            Style gridViewColStyle = new Style();
            gridViewColStyle.Setters.Add(new Setter(Border.BackgroundProperty, this.FindResource("winbrush")));
            gv.ColumnHeaderContainerStyle = gridViewColStyle;

            GridViewColumn gvc1 = new GridViewColumn();
            gvc1.DisplayMemberBinding = new System.Windows.Data.Binding("ErrorCode");
            gvc1.Header = "Error Code";
            gvc1.Width = 200;
            gv.Columns.Add(gvc1);

            GridViewColumn gvc2 = new GridViewColumn();
            gvc2.DisplayMemberBinding = new System.Windows.Data.Binding("ErrorString");
            gvc2.Header = "Error String";
            gv.Columns.Add(gvc2);
            listError.View = gv;
        }

        /// <summary>
        /// SUCCESS rows do nothing. Other rows get a new popup placed at the mouse, and StaysOpen
        /// false closes it on the next click outside.
        /// </summary>
        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink h = sender as Hyperlink;
                TextBlock tbk = h.FindName("txtResult") as TextBlock;
                if (tbk.Text.Equals(ResultValue.SUCCESS.ToString())) { return; }

                CreateGridViewColumn();
                ConnectPopup = new Popup();
                ConnectPopup.Child = listError;
                ConnectPopup.Height = 65;
                ConnectPopup.StaysOpen = false;
                listError.ItemsSource = null;

                // The Tag is read as "code|text" and split at the first pipe only. For example,
                // "5|Access denied" gives code "5" and text "Access denied", "a|b|c" gives "a" and
                // "b|c", no pipe gives the whole tag with "Not found", and an empty tag opens no
                // popup.
                string ErrorCode = h.Tag.ToString().Trim();

                if (ErrorCode != "")
                {
                    List<ErrorData> objlist = new List<ErrorData>();
                    ErrorData objdata = new ErrorData();
                    int index = ErrorCode.IndexOf('|');
                    if (index != -1)
                    {
                        objdata.ErrorCode = ErrorCode.Substring(0, index);
                        objdata.ErrorString = ErrorCode.Substring(index + 1, ErrorCode.Length - (index + 1));
                    }
                    else
                    {
                        objdata.ErrorCode = ErrorCode;
                        objdata.ErrorString = "Not found";
                    }
                    objlist.Add(objdata);
                    listError.ItemsSource = objlist;
                    ConnectPopup.Placement = PlacementMode.Mouse;
                    ConnectPopup.IsOpen = true;
               }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows a resize cursor while the mouse is over a column splitter; OnMouseLeave clears the
        /// override.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Attaches the hover handler, and draws SUCCESS or SKIPPED results as plain black text
        /// without underline. This comparison is case-sensitive.
        /// </summary>
        private void OPTHyperlink_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink h = sender as Hyperlink;
                h.MouseEnter += new MouseEventHandler(hp_MouseEnter);

                TextBlock tbk = h.FindName("txtResult") as TextBlock;
                if (tbk.Text.Equals(ResultValue.SUCCESS.ToString()) ||
                    tbk.Text.Equals(ResultValue.SKIPPED.ToString()))
                {
                    tbk.Foreground = Brushes.Black;
                    h.TextDecorations = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Compares in upper case, so "success" also matches. Such rows get an arrow cursor and
        /// lose their Click handler, so they can never open the error popup.
        /// </summary>
        private void hp_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Hyperlink h = e.Source as Hyperlink;

                if (h == null) return;

                TextBlock tbk = h.FindName("txtResult") as TextBlock;

                if (tbk == null) return;

                if (tbk.Text.ToUpper().Equals(ResultValue.SUCCESS.ToString()))
                {
                    h.Cursor = Cursors.Arrow;
                    h.Foreground = Brushes.Black;
                    h.Click -= Hyperlink_Click;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The flag is cleared before any work, so a failure here is not retried on a later load.
        /// History is saved before the grid is filled, and an exception while saving skips the
        /// fill.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (flagIsFirstLoad)
                {
                    flagIsFirstLoad = false;
                    var OptimizeResult = (System.Xml.XmlDocument)Application.Current.Properties["OptimizeResult"];
                    _optimizationCollection = (ObservableCollection<VMOSOGroupItem>)Application.Current.Properties["OptimizationTreeListResult"];
                    FlatOptimizationDict = (Dictionary<string, StepItem>)Application.Current.Properties["OptimizationTreeListFlatResult"];
                    SaveOptimizationResult(OptimizeResult);

                    FillOptimizeCollection(ref OptimizeResult);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Row templates are assigned from XAML; SelectTemplate reads only the item, so the two string
    /// properties do not affect the result.
    /// </summary>
    public class TemplateSelectorOPT : DataTemplateSelector
    {
        private DataTemplate _lblTemplate;
        private DataTemplate _defaultTemplate;
        private DataTemplate _mandatoryTemplate;
        private DataTemplate _optionalTemplate;
        private DataTemplate _errorTemplate;
        private DataTemplate _recommendedTemplate;

        public DataTemplate LblTemplate
        {
            get { return _lblTemplate; }
            set { _lblTemplate = value; }
        }

        public DataTemplate DefaultTemplate
        {
            get { return _defaultTemplate; }
            set { _defaultTemplate = value; }
        }
        public DataTemplate MandatoryTemplate
        {
            get { return _mandatoryTemplate; }
            set { _mandatoryTemplate = value; }
        }
        public DataTemplate OptionalTemplate
        {
            get { return _optionalTemplate; }
            set { _optionalTemplate = value; }
        }
        public DataTemplate ErrorTemplate
        {
            get { return _errorTemplate; }
            set { _errorTemplate = value; }
        }
        public DataTemplate RecommendedTemplate
        {
            get { return _recommendedTemplate; }
            set { _recommendedTemplate = value; }
        }

        private string _propertyToEvaluate;
        private string _propertyValueToAlter;
        public string PropertyToEvaluate
        {
            get { return _propertyToEvaluate; }
            set { _propertyToEvaluate = value; }
        }
        public string PropertyValueToAlter
        {
            get { return _propertyValueToAlter; }
            set { _propertyValueToAlter = value; }
        }

        /// <summary>
        /// Non-OptimizeModel items get DefaultTemplate, and uncollected items get an empty
        /// template. When the recommended and current states match, ignoring case, the category
        /// template is used only if Errorcode equals COLLECTION_FAIL, otherwise DefaultTemplate.
        /// Mismatched states always use the category template. For example, "Disabled" vs
        /// "disabled" with a non-fail code gives DefaultTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var itemData = item as GarsaNex.Model.OptimizeModel;

            if (itemData == null)
            {
                return this.DefaultTemplate;
            }

            if (itemData.IsCollected == false)
            {
                DataTemplate tempObj = new DataTemplate();
                return tempObj;
            }

            if (itemData.RecommendedState.ToLower().Equals(itemData.CurrentState.ToLower()))
            {

                if (Convert.ToInt32(OSOT.CollectorMechanism.CollectionErrorCodes.COLLECTION_FAIL) == itemData.Errorcode)
                {
                    switch (itemData.Category.ToLower())
                    {
                        case "mandatory":
                            return this.MandatoryTemplate;                            
                        case "recommended":
                            return this.RecommendedTemplate;                            
                        case "optional":
                            return this.OptionalTemplate;                            
                    }
                }
                else
                {
                    return this.DefaultTemplate;
                }
            }
            else
            {
                switch (itemData.Category.ToLower())
                {
                    case "mandatory":
                        return this.MandatoryTemplate;                        
                    case "recommended":
                        return this.RecommendedTemplate;                        
                    case "optional":
                        return this.OptionalTemplate;                        
                }
            }
            // Reached when the category is not mandatory, recommended or optional; no template is
            // selected.
            return null;
        }
    }

    /// <summary>
    /// One popup row; the property names must match the ErrorCode and ErrorString bindings in
    /// CreateGridViewColumn.
    /// </summary>
    public class ErrorData
    {
        public string ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }
}
