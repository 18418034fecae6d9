/*
 * Shows archived history entries from HistoryManager.Instance in a list and lets the user roll
 * back to one of them. Checking a row rebuilds that entry's archive file name and path into the
 * shared fields templatename and strTemplatePath. The Rollback button later reads those fields, so
 * a row must be checked before the click for it to act on that entry. A click loads the archived
 * XML, runs the Rollback action in a ProgressBar dialog, saves the result through HistoryBAL and
 * reloads the list. TemplateSelectorHistory picks each row's template from the entry's type.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.View.Configuration;
using GarsaNex.Model;
using OSOT.Common;
using GarsaNex.ViewModel;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.Forms.MessageBox;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for History.xaml
    /// </summary>
    public partial class History : Page
    {
        public History()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Holds the document from the last rollback; it is set to null whenever the archive file
        /// is missing.
        /// </summary>
        private XmlDocument _templateDocNode;
        /// <summary>
        /// Starts as the display name of the checked row, then carries its bracketed timestamp
        /// suffix; SaveHistoryRollBackResult appends ".xml" to it.
        /// </summary>
        string templatename = string.Empty;
        /// <summary>
        /// Full archive path built by the last check; it stays empty until a row has been checked.
        /// </summary>
        string strTemplatePath = string.Empty;
        /// <summary>
        /// Rebuilds the whole list on each call, one HistoryModel per history entry.
        /// </summary>
        private void FillHistoryDetails()
        {
            List<HistoryModel> lsthistory = new List<HistoryModel>();
            foreach (HistoryDetails History in HistoryManager.Instance)
            {
                HistoryModel objHistory = new HistoryModel();
                // Invariant-culture formats fix the separators to '/' and ':', which
                // chkHistory_Checked splits on to rebuild the archive name.
                objHistory.Date = History.TimeStamp.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                objHistory.Time = History.TimeStamp.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                objHistory.Type = History.OperationType;
                objHistory.MachineName = History.MachineName;
                objHistory.Description = History.Description;
                // Keeps the text after the last backslash; with no backslash, LastIndexOf gives -1
                // and the whole string is kept.
                string fullpath = History.TemplateName.Substring(History.TemplateName.LastIndexOf(@"\") + 1);
                string templatename = Path.GetFileNameWithoutExtension(fullpath);
                // Cuts at the last '[' to drop the timestamp suffix, so "Base[stamp].xml" shows as
                // "Base". Names must contain '[', because Substring(0, -1) throws otherwise.
                objHistory.TemplateName = templatename.Substring(0, templatename.LastIndexOf('['));
                objHistory.IsRollbackEnabled = History.IsTemplateRollback;
                lsthistory.Add(objHistory);
            }

            ListCollectionView view = new ListCollectionView(lsthistory);
            listViewOptimize.ItemsSource = view;
        }
        /// <summary>
        /// Saves the document under the name of the last checked row plus ".xml", and shows a
        /// message if HistoryBAL reports failure.
        /// </summary>
        private void SaveHistoryRollBackResult(XmlDocument xmlDoc)
        {
            string templateName = templatename + ".xml";
            if (!HistoryBAL.SaveRollbackResult(templateName, xmlDoc))
            {
                MessageBox.Show("Rollback Result save failed!");
            }
        }
        private void listViewOptimize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as System.Windows.Controls.ListBox;
            var sellist = list.SelectedItems;
        }

        /// <summary>
        /// Works on check box checked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkHistory_Checked(object sender, RoutedEventArgs e)
        {
            btnRollback.IsEnabled = true;
            // The checkbox's DataContext is the row's HistoryModel; its name, date and time are
            // read from there.
            templatename = ((HistoryModel)((FrameworkElement)sender).DataContext).TemplateName;
            string date = ((HistoryModel)((FrameworkElement)sender).DataContext).Date;
            string time = ((HistoryModel)((FrameworkElement)sender).DataContext).Time;
            // Date pieces are [0] month, [1] day, [2] year. For example, name "Base" with Date
            // "M/D/Y" and Time "h:m:s" becomes "Base[Y_M_D_h_m_s]", the archive naming.
            templatename = templatename + "[" + date.Split(new char[] { '/' })[2] + "_" + date.Split(new char[] { '/' })[0] + "_" + date.Split(new char[] { '/' })[1]
                        + "_" + time.Split(new char[] { ':' })[0] + "_" + time.Split(new char[] { ':' })[1] + "_" + time.Split(new char[] { ':' })[2]
            + "]";
            strTemplatePath = System.Environment.CurrentDirectory;
            // The archive path is ArchiveFolder, a backslash, the rebuilt name and ".xml".
            strTemplatePath = HistoryManager.Instance.ArchiveFolder +
                              @"\" + templatename + ".xml";
            // If the archive is missing, the user is told, the loaded document is cleared and the
            // list is reloaded.
            if (!File.Exists(strTemplatePath))
            {
                System.Windows.Forms.MessageBox.Show(strTemplatePath + " not found", "",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                _templateDocNode = null;
                FillHistoryDetails();
            }

        }

        /// <summary>
        /// Works on Rollback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRollback_Click(object sender, RoutedEventArgs e)
        {
            //Save the rollback contents to template
            if (File.Exists(strTemplatePath))
            {
                // The archive is loaded again on each click, so edits made to the file after the
                // check are picked up.
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(strTemplatePath);
                _templateDocNode = xdoc;
                if (_templateDocNode != null)
                {
                    // The result is saved and the list reloaded only after ShowDialog returns.
                    ProgressBar progressBar = new ProgressBar(_templateDocNode, ActionName.Rollback);
                    progressBar.ShowDialog();
                    SaveHistoryRollBackResult(_templateDocNode);
                    System.Windows.Forms.MessageBox.Show("RollBack operation completed.", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    // Reloading lets the list show any history entry added by the rollback.
                    FillHistoryDetails();
                }
            }
            else
            {
                // Also reached when no row has been checked yet, because strTemplatePath starts
                // empty and File.Exists returns false for it.
                System.Windows.Forms.MessageBox.Show(strTemplatePath + " not found", "",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                _templateDocNode = null;
                FillHistoryDetails();
            }
        }

        /// <summary>
        /// Works on check box unchecked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            // Any uncheck disables Rollback; the path stored by the last check is kept.
            btnRollback.IsEnabled = false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is cleared and Rollback starts disabled until a row is checked.
            listViewOptimize.ItemsSource = null;
            btnRollback.IsEnabled = false;

            FillHistoryDetails();
        }
        /// <summary>
        /// Works on mouse enter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The override applies to the whole application while the pointer is over the element;
            // OnMouseLeave sets it to null to restore normal cursor lookup.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void UIElement_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
    /// <summary>
    /// Chooses a history row's template from its Type, ignoring case. "optimization" gets
    /// AlternateTemplate when rollback is enabled and DefaultTemplate otherwise; "rollback" gets
    /// RollBackTemplate; any other type gets null, leaving WPF's default presentation.
    /// </summary>
    public class TemplateSelectorHistory : DataTemplateSelector
    {
        private DataTemplate _defaultTemplate;
        public DataTemplate DefaultTemplate
        {
            get { return _defaultTemplate; }
            set { _defaultTemplate = value; }
        }

        private DataTemplate _alternateTemplate;

        public DataTemplate AlternateTemplate
        {
            get { return _alternateTemplate; }
            set { _alternateTemplate = value; }
        }
        private DataTemplate _rollBackTemplate;
        public DataTemplate RollBackTemplate
        {
            get { return _rollBackTemplate; }
            set { _rollBackTemplate = value; }
        }
        private string _propertyToEvaluate;

        public string PropertyToEvaluate
        {
            get { return _propertyToEvaluate; }
            set { _propertyToEvaluate = value; }
        }

        private string _propertyValueToAlter;

        public string PropertyValueToAlter
        {
            get { return _propertyValueToAlter; }
            set { _propertyValueToAlter = value; }
        }


        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            HistoryModel objModel = item as HistoryModel;
            switch (objModel.Type.ToLower())
            {
                case "optimization":
                    if (objModel._isRollbackEnabled)
                        return AlternateTemplate;
                    else
                        return DefaultTemplate;
                case "rollback":
                    return RollBackTemplate;
            }
            return null;
        }
    }
}
