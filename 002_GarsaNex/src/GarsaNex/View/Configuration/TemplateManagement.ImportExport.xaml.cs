/*
 * Imports template XML files into the My Templates folder and exports them as XML or as an HTML
 * report. It also drives the template page's file tree and properties panel. Selecting a file
 * loads it into the shared xmlDoc field, fills the step tree and properties from it, and sets
 * commitType and which fields can be edited. Those choices depend on the parent directory type and
 * on a key file named after the template Id. Import keeps the uid and version of a template it
 * replaces, saves the file, and drops the stale entry from the My Templates view model before
 * handing the new file to Copy2MyTemplate. Mouse handlers ask about unsaved group or step edits
 * before the file selection changes, and save an edited step back into xmlDoc before the step tree
 * selection moves.
 */
using _Logger;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using GarsaNex;
using GarsaNex.Common;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using GarsaNex.Report;

namespace GarsaNex.View.Configuration
{
	public partial class TemplateManagement : System.Windows.Controls.Page
	{
        /// <summary>
        /// Copies the file at filePath into the My Templates folder as fileName. It asks before
        /// replacing an existing file, validates the XML, gives the root a uid and version, saves
        /// it, and then refreshes the listing so the saved file appears once.
        /// </summary>
        private void BtnImport_ClickAction(string fileName, string filePath)
        {
            string myTemplatesPath = LocalTemplateManager.GetMyTemplatesPath();
            string destFullPath = System.IO.Path.Combine(myTemplatesPath, fileName);
            // Answering No returns before anything is read or written. Yes falls through, and the
            // same existence check below then decides whether the old identity is carried over.
            if (System.IO.File.Exists(destFullPath))
            {
                string text = string.Format("{0} already exists. Do you want to replace it?", fileName);
                if (System.Windows.MessageBoxResult.No == System.Windows.MessageBox.Show(text, "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation))
                {
                    return;
                }
            }
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With a null resolver, Load does not fetch external DTDs or entities that the
                // imported document refers to.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(filePath);
                // SelectSingleNode("sequence") run from the document matches only a root element
                // named sequence. The uid and version attributes below are written on this node.
                XmlNode xmlNode = xmlDocument.SelectSingleNode("sequence");
                if (validateXML(xmlDocument))
                {
                    // When the destination already exists and ExistKeyFile returns true, the Id
                    // and Version in localTemplateInfo are written onto the imported root. This
                    // way a replaced template keeps its identity. If ExistKeyFile returns false,
                    // the imported file's own uid and version are saved unchanged.
                    if (System.IO.File.Exists(destFullPath))
                    {
                        LocalTemplateInfo localTemplateInfo = new LocalTemplateInfo();
                        if (this.ExistKeyFile(destFullPath, ref localTemplateInfo))
                        {
                            // A non-empty Id overwrites the uid attribute, or adds one if it is
                            // missing. An empty Id leaves the uid to addId2Node instead.
                            if (localTemplateInfo.Id != string.Empty)
                            {
                                if (xmlNode.Attributes["uid"] != null)
                                {
                                    xmlNode.Attributes["uid"].Value = localTemplateInfo.Id;
                                }
                                else
                                {
                                    XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("uid");
                                    xmlAttribute.Value = localTemplateInfo.Id;
                                    xmlNode.Attributes.Append(xmlAttribute);
                                }
                            }
                            else
                            {
                                this.addId2Node(xmlDocument, xmlNode);
                            }
                            // Unlike the uid, an empty stored Version has no fallback, so the
                            // imported file's version attribute is kept as it is.
                            if (localTemplateInfo.Version != string.Empty)
                            {
                                if (xmlNode.Attributes["version"] != null)
                                {
                                    xmlNode.Attributes["version"].Value = localTemplateInfo.Version;
                                }
                                else
                                {
                                    XmlAttribute xmlAttribute2 = xmlDocument.CreateAttribute("version");
                                    xmlAttribute2.Value = localTemplateInfo.Version;
                                    xmlNode.Attributes.Append(xmlAttribute2);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A brand-new destination always gets its uid from addId2Node, whatever
                        // uid the source file carried.
                        this.addId2Node(xmlDocument, xmlNode);
                    }
                    // Overwrites destFullPath. This happens before the view-model cleanup and
                    // before GetTemplateInfoFromXML, so any exception before this line leaves the
                    // My Templates folder untouched.
                    xmlDocument.Save(destFullPath);
                    // Only the first directory of type MyTemplates is searched, and the outer loop
                    // stops there even when no file matched. Inside it, the entry whose Path
                    // equals destFullPath is removed from both the view-model list and the model
                    // list, so the Copy2MyTemplate call below does not leave a duplicate. The
                    // comparison is plain string equality, so a path that differs only in case or
                    // separators is not removed.
                    using (IEnumerator<GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel> enumerator = this.TemplateDirectories.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel templateDirectoryViewModel = enumerator.Current;
                            if (templateDirectoryViewModel.TemplateDirectory.Type == TemplateType.MyTemplates)
                            {
                                // Iterates from the end and breaks after the first match, so at
                                // most one entry is removed per import.
                                for (int i = templateDirectoryViewModel.TemplateFiles.Count - 1; i >= 0; i--)
                                {
                                    GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel = templateDirectoryViewModel.TemplateFiles[i];
                                    TemplateFile templateFile = templateFileViewModel.TemplateFile;
                                    if (templateFile.Path == destFullPath)
                                    {
                                        templateDirectoryViewModel.TemplateFiles.Remove(templateFileViewModel);
                                        templateDirectoryViewModel.TemplateDirectory.TemplateFiles.Remove(templateFile);
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // The display name passed on is read from the saved document's own metadata,
                    // not from fileName.
                    LocalTemplateInfo templateInfoFromXML = LocalTemplateManager.GetTemplateInfoFromXML(xmlDocument);
                    this.Copy2MyTemplate(SelectedTemplateFileViewModel, templateInfoFromXML.Name, destFullPath);                    
                    // Set only after a successful validation, save and copy, so a rejected or
                    // failed import leaves the flag as it was.
                    Configuration.FlagNewTemplateAdd = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading, validating, saving or refreshing is shown as a message
                // and not rethrown. If the save already succeeded, the written file stays on disk.
                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Exports the template file selected in the left tree. If a directory is selected, a
        /// warning is shown. Nothing happens when there is no selection or the dialog is cancelled.
        /// After writing, the file is opened with whatever program the shell associates with its
        /// extension.
        /// </summary>
        private void btnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            object selectedItem = this.treeViewTemplateFiles.SelectedItem;
            if (selectedItem is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                System.Windows.Forms.MessageBox.Show("Please select template to export!", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            else if (selectedItem is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel)
            {
                GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel = selectedItem as GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel;
                TemplateFile templateFile = templateFileViewModel.TemplateFile;
                string name = templateFile.Name;                
                // The dialog suggests the template's Name as the file name and starts on the XML
                // filter. After ShowDialog, FilterIndex reports the filter the user picked, which
                // selects the writer below.
                using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    Filter = "XML files (*.xml)|*.xml|HTML files (*.html)|*.html",
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    FileName = name
                })
                {
                    if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    string FileName = saveFileDialog.FileName;
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                            // FileName is passed by ref because ExportTemplate may append ".xml".
                            // Process.Start must then open the adjusted path, not the one typed in
                            // the dialog.
                            ExportTemplate(ref FileName, templateFile);
                            break;
                        case 2:
                            // The HTML branch writes to the path exactly as returned by the
                            // dialog, with no extension added.
                            WriteReport(FileName, templateFile);
                            break;
                    }
                    Process.Start(FileName);
                }
            }
        }

        /// <summary>
        /// Writes the template stored at templateFile.Path to exportFullPath as indented XML. It
        /// reads from disk, so edits held only in the page's xmlDoc are not exported.
        /// </summary>
        private void ExportTemplate(ref string exportFullPath, TemplateFile templateFile)
        {
            // The check is case-sensitive, so "a.XML" becomes "a.XML.xml", while "a.xml" is kept
            // as it is.
            if (!exportFullPath.EndsWith(".xml"))
            {
                exportFullPath += ".xml";
            }

            string outerXml = TemplateCollectionManager.LoadTemplate(templateFile.Path).OuterXml;
            // FileMode.Create truncates any existing file at the chosen path before writing.
            using (FileStream fileStream = new FileStream(exportFullPath, FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    // Round-tripping through XDocument re-indents the markup. XDocument.ToString
                    // also leaves out any XML declaration, so the exported file starts at the root
                    // element.
                    XDocument xDocument = XDocument.Parse(outerXml);
                    streamWriter.Write(xDocument.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a template report from the file on disk. The template name comes from
        /// templateFile, while author, version and description are read through
        /// CommonHelper.GetXmlNodeAttr from the root sequence element. The step details are added
        /// from the whole document before the report is written to fileName.
        /// </summary>
        private void WriteReport(string fileName, TemplateFile templateFile)
        {
            ReportWriter reportWriter = new ReportWriter(ReportType.REPORTTEMPLATE);
            reportWriter.Set("template", templateFile.Name);
            XmlDocument xmlDocument = TemplateCollectionManager.LoadTemplate(templateFile.Path);
            XmlNode xmlNode = xmlDocument.SelectSingleNode("sequence");
            string xmlNodeAttr = CommonHelper.GetXmlNodeAttr(xmlNode, "author");
            reportWriter.Set("author", xmlNodeAttr);
            string xmlNodeAttr2 = CommonHelper.GetXmlNodeAttr(xmlNode, "version");
            reportWriter.Set("version", xmlNodeAttr2);
            string xmlNodeAttr3 = CommonHelper.GetXmlNodeAttr(xmlNode, "description");
            reportWriter.Set("description", xmlNodeAttr3);
            reportWriter.SetTemplateDetails(xmlDocument);
            reportWriter.WriteTo(fileName, true);
        }

        /// <summary>
        /// Looks for a key file next to the template and returns its first line through key. The
        /// file name is built from the template Id plus ".key", not from the template's file name.
        /// For example, a template with Id 42 stored in folder D has its key at D\42.key. Templates
        /// whose path ends with VMWARE_TEMPLATE_NAME_POSTFIX look in the folder from
        /// LocalTemplateManager.GetVMwareTemplatePath instead.
        /// </summary>
        private bool ExistKeyFile(GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templViewModel, out string key)
        {
            bool result = false;
            key = string.Empty;
            string text = templViewModel.TemplateFile.Path;
            string text2 = string.Empty;
            if (text.EndsWith(GarsaNex.DataAccess.TemplateCollectionManager.VMWARE_TEMPLATE_NAME_POSTFIX))
            {
                text2 = LocalTemplateManager.GetVMwareTemplatePath();
            }
            else
            {
                text2 = System.IO.Path.GetDirectoryName(text);
            }
            string text3 = System.IO.Path.GetFileNameWithoutExtension(text);
            LocalTemplateInfo templateInfo = templViewModel.TemplateFile.TemplateInfo;
            string text4 = templateInfo.Id + ".key";
            string key2 = System.IO.Path.Combine(text2, text4);
            // When the file is missing, the method returns false and key stays empty. When the
            // file exists but is empty, ReadLine gives null, so callers must accept a null key.
            if (File.Exists(key2))
            {               
                using (FileStream fileStream = new FileStream(key2, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream))
                    {
                        key = streamReader.ReadLine();
                    }
                }
                // The result is true only for the two directory types listed here. For any other
                // parent type, key may still have been read, but the method reports false.
                switch (templViewModel.TemplateFile.ParentNode.Type)
                {
                    case TemplateType.VMware:
                        result = true;
                        break;
                    case TemplateType.MyTemplates:
                        result = true;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns change-log entries into display text. Each entry adds a blank line, then "Version
        /// " with the version on its own line, then the log text. For example, one entry with
        /// version 1.1 and log "fix" gives a newline, "Version 1.1", newline, "fix", newline. An
        /// empty list gives an empty string.
        /// </summary>
        private string FormatChangLog(List<ChangeLog> changeLogs)
        {
            string text = string.Empty;
            foreach (ChangeLog current in changeLogs)
            {
                text += Environment.NewLine;
                text = text + "Version " + current.Version + Environment.NewLine;
                text = text + current.Log + Environment.NewLine;
            }
            return text;
        }

        /// <summary>
        /// Fills the properties panel from templInfo and decides commitType. It also rebuilds the
        /// editable OS list and the release-version list from this.xmlDoc, so xmlDoc must already
        /// hold the same template when this is called.
        /// </summary>
        private void DisplayTemplateFileProperties(LocalTemplateInfo templInfo, GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel)
        {
            this.templateId.Content = templInfo.Id;
            this.templateName.Text = templInfo.Name;
            this.templateDesc.Text = templInfo.Description;
            this.templateAuthor.Text = templInfo.Author;
            this.templateVersion.Text = templInfo.Version;
            this.templateContact.Text = templInfo.ContactInfo;
            this.templateWebsite.Text = templInfo.Website;
            string text = this.FormatChangLog(templInfo.ChangeLogs);
            this.templateChangeLog.Text = text;
            // Cleared first so the link text does not pile up across selections.
            this.WebsiteLink.Inlines.Clear();
            this.WebsiteLink.Inlines.Add(templInfo.Website);
            TemplateType type = templateFileViewModel.TemplateFile.ParentNode.Type;
            LocalTemplateInfo templateInfo2 = templateFileViewModel.TemplateFile.TemplateInfo;
            // commitType is Update only when a key file exists with a non-empty first line, and
            // Publish otherwise. For any other directory type, commitType is left as the previous
            // selection set it.
            if (type == TemplateType.MyTemplates || type == TemplateType.VMware)
            {
                string empty = string.Empty;
                if (this.ExistKeyFile(templateFileViewModel, out empty))
                {
                    if (empty != null && empty != string.Empty)
                    {
                        this.commitType = GarsaNex.View.Configuration.TemplateManagement.CommitType.Update;
                    }
                    else
                    {
                        this.commitType = GarsaNex.View.Configuration.TemplateManagement.CommitType.Publish;
                    }
                }
                else
                {
                    this.commitType = GarsaNex.View.Configuration.TemplateManagement.CommitType.Publish;
                }
            }
            // The read-only list shows only the template's own OS names. The editable list below
            // shows every OS, with the template's OSes marked.
            this.templateSupportedOS.Items.Clear();
            using (List<GarsaNex.Model.OSInfo>.Enumerator enumerator = templInfo.SupportedOSList.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GarsaNex.Model.OSInfo current = enumerator.Current;
                    this.templateSupportedOS.Items.Add(current.OsName);
                }
            }
            this.OsCollection.Clear();
            // The full OS list comes from the page's xmlDoc, not from templInfo. Only its OSInfo
            // objects whose OSId matches an entry in SupportedOSList are set to selected here.
            // Others keep whatever IsSelected value the selection model gave them.
            OSSelectionModel oSSeclection = LocalTemplateManager.GetOSSeclection(this.xmlDoc);
            int num = -1;
            using (IEnumerator<GarsaNex.Model.OSInfo> enumerator2 = oSSeclection.AllOsCollection.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    GarsaNex.Model.OSInfo current2 = enumerator2.Current;
                    foreach (GarsaNex.Model.OSInfo current3 in templInfo.SupportedOSList)
                    {
                        if (current2.OSId.Equals(current3.OSId))
                        {
                            current2.IsSelected = true;
                            // Only the first matching OS's index is kept, so the list scrolls to
                            // the first supported OS.
                            if (num == -1)
                            {
                                num = oSSeclection.AllOsCollection.IndexOf(current2);
                            }
                            break;
                        }
                    }
                    this.OsCollection.Add(current2);
                }
            }
            this.myTemplateSupportedOS.ItemsSource = this.OsCollection;
            // The release versions the template names stay selected, so saving writes them back.
            this.ReleaseVersionCollection.Clear();
            foreach (GarsaNex.Model.ReleaseVersionInfo releaseVersion in LocalTemplateManager.GetOSReleaseVersionSeclection(this.xmlDoc).IncludeOSCollection)
            {
                releaseVersion.IsSelected = true;
                this.ReleaseVersionCollection.Add(releaseVersion);
            }
            // OsCollection mirrors AllOsCollection item for item and is already the ItemsSource,
            // so num indexes the same item in the list control. When nothing matched, no scrolling
            // happens.
            if (num != -1)
            {
                this.myTemplateSupportedOS.ScrollIntoView(this.myTemplateSupportedOS.Items[num]);
            }
        }

        /// <summary>
        /// Sets which property fields are editable for the selected file. MyTemplates files are
        /// fully editable and deletable. Files of the other directory type are editable only when
        /// ExistKeyFile succeeds, and even then they cannot be deleted. Without a key file they are
        /// read-only, the website is shown as a link, and save is disabled. Other types change
        /// nothing.
        /// </summary>
        private void UpdateTemplatePropertiesInterface(GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templFileViewModel)
        {
            TemplateType type = templFileViewModel.TemplateFile.ParentNode.Type;
            string text = templFileViewModel.TemplateFile.TemplateInfo.Author;
            switch (type)
            {
                case TemplateType.MyTemplates:
                    this.templateName.IsEnabled = true;
                    this.templateDesc.IsEnabled = true;
                    this.templateDesc.IsReadOnly = false;
                    this.templateAuthor.IsEnabled = true;
                    this.templateAuthor.Visibility = System.Windows.Visibility.Visible;
                    this.templateVersion.IsEnabled = true;
                    this.templateContact.IsReadOnly = false;
                    this.templateEmailLabel.Visibility = System.Windows.Visibility.Visible;
                    this.templateContact.Visibility = System.Windows.Visibility.Visible;
                    this.templateSupportedOS.IsEnabled = true;
                    this.vmwareFlag.Visibility = System.Windows.Visibility.Hidden;
                    this.templateWebsite.Visibility = System.Windows.Visibility.Visible;
                    this.Website.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnDelete.IsEnabled = true;
                    this.templateSupportedOS.Visibility = System.Windows.Visibility.Collapsed;
                    this.myTemplateSupportedOS.Visibility = System.Windows.Visibility.Visible;
                    this.calculate.Visibility = System.Windows.Visibility.Visible;
                    this.btnSave.IsEnabled = true;
                    return;
                case TemplateType.VMware:
                    {
                        string text2 = string.Empty;
                        if (this.ExistKeyFile(templFileViewModel, out text2))
                        {
                            this.templateName.IsEnabled = true;
                            this.templateDesc.IsEnabled = true;
                            this.templateDesc.IsReadOnly = false;
                            this.templateAuthor.IsEnabled = true;
                            this.templateAuthor.Visibility = System.Windows.Visibility.Visible;
                            this.templateVersion.IsEnabled = true;
                            this.templateContact.IsReadOnly = false;
                            this.templateEmailLabel.Visibility = System.Windows.Visibility.Visible;
                            this.templateContact.Visibility = System.Windows.Visibility.Visible;
                            this.templateWebsite.Visibility = System.Windows.Visibility.Visible;
                            this.Website.Visibility = System.Windows.Visibility.Collapsed;
                            this.templateSupportedOS.IsEnabled = true;
                            this.vmwareFlag.Visibility = System.Windows.Visibility.Hidden;
                            this.btnDelete.IsEnabled = false;
                            this.templateSupportedOS.Visibility = System.Windows.Visibility.Collapsed;
                            this.myTemplateSupportedOS.Visibility = System.Windows.Visibility.Visible;
                            this.calculate.Visibility = System.Windows.Visibility.Visible;
                            this.btnSave.IsEnabled = true;
                            return;
                        }
                        this.templateName.IsEnabled = false;
                        this.templateDesc.IsReadOnly = true;
                        this.templateAuthor.IsEnabled = false;
                        // In the read-only case, an author equal to this fixed string is shown as
                        // the flag element instead of the author text box.
                        if (text.Equals("VMware Fling"))
                        {
                            this.templateAuthor.Visibility = System.Windows.Visibility.Collapsed;
                            this.vmwareFlag.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.templateAuthor.Visibility = System.Windows.Visibility.Visible;
                            this.vmwareFlag.Visibility = System.Windows.Visibility.Hidden;
                        }
                        this.templateVersion.IsEnabled = false;
                        this.templateContact.IsReadOnly = true;
                        this.templateEmailLabel.Visibility = System.Windows.Visibility.Collapsed;
                        this.templateContact.Visibility = System.Windows.Visibility.Collapsed;
                        this.templateWebsite.Visibility = System.Windows.Visibility.Collapsed;
                        this.Website.Visibility = System.Windows.Visibility.Visible;
                        this.templateSupportedOS.IsEnabled = false;
                        this.btnDelete.IsEnabled = false;
                        this.templateSupportedOS.Visibility = System.Windows.Visibility.Visible;
                        this.myTemplateSupportedOS.Visibility = System.Windows.Visibility.Collapsed;
                        this.calculate.Visibility = System.Windows.Visibility.Collapsed;
                        this.btnSave.IsEnabled = false;
                        return;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// Preview handler that guards unsaved group or step edits before another file in the left
        /// tree is selected. It walks up the visual tree from the clicked element to its
        /// TreeViewItem. If there is none, or that item is already selected, the click passes
        /// through untouched.
        /// </summary>
        private void trvTemplateFiles_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.DependencyObject dependencyObject = e.OriginalSource as System.Windows.DependencyObject;
            while (dependencyObject != null && !(dependencyObject is TreeViewItem))
            {
                dependencyObject = System.Windows.Media.VisualTreeHelper.GetParent(dependencyObject);
            }
            TreeViewItem treeViewItem = dependencyObject as TreeViewItem;
            if (treeViewItem == null)
            {
                return;
            }
            if (treeViewItem.IsSelected)
            {
                return;
            }
            if (this.bGroupModified || this.bStepModified)
            {
                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(string.Format("{0} had been changed, Do you want to save before leave?", this.SelectedTemplateFileViewModel.Name), "Warning", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
                // Cancel marks the event handled, so the click never reaches the tree and the
                // current selection stays.
                if (System.Windows.Forms.DialogResult.Cancel == dialogResult)
                {
                    e.Handled = true;
                    return;
                }
                if (System.Windows.Forms.DialogResult.Yes == dialogResult)
                {
                    this.SaveTemplate();
                }
                else
                {
                    // No discards the edits by clearing both flags, so the new selection is not
                    // prompted again.
                    this.bGroupModified = false;
                    this.bStepModified = false;
                }
                // The handler is detached while the clicked item is selected in code, then
                // reattached. Setting IsSelected raises SelectedItemChanged, which loads the new
                // template through TreeviewTemplateFiles_SelectedItemChangedAction.
                this.treeViewTemplateFiles.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.trvTemplateFiles_MouseLeftButtonDown);
                if (treeViewItem.IsSelected)
                {
                    treeViewItem.IsSelected = false;
                }
                treeViewItem.IsSelected = true;
                this.treeViewTemplateFiles.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.trvTemplateFiles_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Every selection change, including the one forced by the mouse handler, goes through the
        /// same action with the tree's current selection.
        /// </summary>
        private void treeViewTemplateFiles_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.TreeviewTemplateFiles_SelectedItemChangedAction(this.treeViewTemplateFiles.SelectedItem);
        }

        /// <summary>
        /// Rebuilds the page for the selected tree node. A directory hides all template controls
        /// and shows a fixed name and description. A file loads into xmlDoc, fills the step tree
        /// and properties, and records the selection and currentVersion.
        /// </summary>
        private void TreeviewTemplateFiles_SelectedItemChangedAction(object obj)
        {
            this.btnReset.IsEnabled = false;
            this.scrollView.ScrollToLeftEnd();
            this.scrollView.ScrollToTop();
            try
            {
				bool flag = obj is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel;
				if (flag)
				{
					this.btnCopyEdit.IsEnabled = false;
					this.btn_AddGroup.Visibility = System.Windows.Visibility.Hidden;
					this.btn_AddStep.Visibility = System.Windows.Visibility.Hidden;
					this.btnRemove.Visibility = System.Windows.Visibility.Hidden;
					this.btnDown.Visibility = System.Windows.Visibility.Hidden;
					this.btnUp.Visibility = System.Windows.Visibility.Hidden;
					this.treeViewTemplate.Visibility = System.Windows.Visibility.Hidden;
					this.treeViewTemplate.ItemsSource = null;
					this.btnImport.Visibility = System.Windows.Visibility.Hidden;
					this.btnExport.Visibility = System.Windows.Visibility.Hidden;
					this.btnDelete.Visibility = System.Windows.Visibility.Hidden;
					this.btnSave.Visibility = System.Windows.Visibility.Hidden;
					this.btnCopyEdit.Visibility = System.Windows.Visibility.Hidden;
					this.btnReset.Visibility = System.Windows.Visibility.Hidden;
					this.LabelId.Visibility = System.Windows.Visibility.Collapsed;
					this.templateId.Visibility = System.Windows.Visibility.Collapsed;
					this.LabelAuthor.Visibility = System.Windows.Visibility.Hidden;
					this.PanelAuthor.Visibility = System.Windows.Visibility.Hidden;
					this.LabelVersion.Visibility = System.Windows.Visibility.Hidden;
					this.templateVersion.Visibility = System.Windows.Visibility.Hidden;
					this.templateEmailLabel.Visibility = System.Windows.Visibility.Collapsed;
					this.templateContact.Visibility = System.Windows.Visibility.Collapsed;
					this.templateWebsite.Visibility = System.Windows.Visibility.Collapsed;
					this.LabelWebsite.Visibility = System.Windows.Visibility.Collapsed;
					this.Website.Visibility = System.Windows.Visibility.Collapsed;
					this.lblChangeLog.Visibility = System.Windows.Visibility.Collapsed;
					this.templateChangeLog.Visibility = System.Windows.Visibility.Collapsed;
					this.LabelOS.Visibility = System.Windows.Visibility.Hidden;
					this.PanelOS.Visibility = System.Windows.Visibility.Hidden;
					GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel templateDirectoryViewModel = obj as GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel;
					this.templateName.IsEnabled = false;
					this.templateDesc.IsReadOnly = true;
					switch (templateDirectoryViewModel.TemplateDirectory.Type)
					{
					case TemplateType.VMware:
						this.templateName.Text = "VMware Templates";
						this.templateDesc.Text = "VMware templates are published with VMware Flings.These templates are read only.\n\nYou can copy a template into My Templates and edit.";
                        // Import is offered on the MyTemplates directory node but hidden on the
                        // other directory node.
                        this.btnImport.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case TemplateType.MyTemplates:
						this.templateName.Text = "My Templates";
						this.templateDesc.Text = "My Templates groups your custom templates.\n\n";
                        this.btnImport.Visibility = System.Windows.Visibility.Visible;
                        break;
					}
					// This return leaves the method, so the search box and step buttons at the end
					// are reset only after a file selection, a null selection or an exception.
					return;
				}
				else
				{
					bool flag2 = obj is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel;
					if (flag2)
					{
						this.btn_AddGroup.Visibility = System.Windows.Visibility.Visible;
						this.btn_AddStep.Visibility = System.Windows.Visibility.Visible;
						this.btnRemove.Visibility = System.Windows.Visibility.Visible;
						this.btnDown.Visibility = System.Windows.Visibility.Visible;
						this.btnUp.Visibility = System.Windows.Visibility.Visible;
						this.btnImport.Visibility = System.Windows.Visibility.Visible;
						this.btnExport.Visibility = System.Windows.Visibility.Visible;
						this.btnDelete.Visibility = System.Windows.Visibility.Visible;
						this.btnSave.Visibility = System.Windows.Visibility.Visible;
						this.btnCopyEdit.Visibility = System.Windows.Visibility.Visible;
						this.btnReset.Visibility = System.Windows.Visibility.Visible;
						this.btnCopyEdit.IsEnabled = true;
						this.PropertiesTabItem.Visibility = System.Windows.Visibility.Collapsed;
						this.TemplateTabItem.Visibility = System.Windows.Visibility.Visible;
						this.TemplateTabItem.IsSelected = true;
						this.treeViewTemplate.Visibility = System.Windows.Visibility.Visible;
						this.LabelId.Visibility = System.Windows.Visibility.Visible;
						this.templateId.Visibility = System.Windows.Visibility.Visible;
						this.LabelAuthor.Visibility = System.Windows.Visibility.Visible;
						this.PanelAuthor.Visibility = System.Windows.Visibility.Visible;
						this.LabelVersion.Visibility = System.Windows.Visibility.Visible;
						this.templateVersion.Visibility = System.Windows.Visibility.Visible;
						this.templateEmailLabel.Visibility = System.Windows.Visibility.Visible;
						this.templateContact.Visibility = System.Windows.Visibility.Visible;
						this.LabelWebsite.Visibility = System.Windows.Visibility.Visible;
						this.lblChangeLog.Visibility = System.Windows.Visibility.Visible;
						this.templateChangeLog.Visibility = System.Windows.Visibility.Visible;
						this.LabelOS.Visibility = System.Windows.Visibility.Visible;
						this.PanelOS.Visibility = System.Windows.Visibility.Visible;
						GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel = obj as GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel;
                        // SelectedTemplateFileViewModel is set before loading, so
                        // BtnImport_ClickAction and the unsaved-changes prompt refer to this file
                        // even if loading fails.
                        this.SelectedTemplateFileViewModel = templateFileViewModel;                        
                        string name = templateFileViewModel.TemplateFile.Name;
						this.xmlDoc = TemplateCollectionManager.LoadTemplate(templateFileViewModel.TemplateFile.Path);
						bool flag3 = this.xmlDoc != null;
						if (flag3)
						{
							// Filling the step tree has its own catch, so a template whose steps
							// fail to load still gets its properties and edit state shown.
							try
							{
								this.FillTemplateTreeview(this.xmlDoc);
							}
							catch (Exception ex)
							{
								Logger.Write(LogLevel.Debug, new object[]
								{
									ex
								});
								this.treeViewTemplate.ItemsSource = null;
								System.Windows.Forms.MessageBox.Show("Error : Selected Template file " + name + ".xml can not load. Provided XML file is invalid." + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
							}
							// DisplayTemplateFileProperties runs before
							// UpdateTemplatePropertiesInterface. The first needs xmlDoc for the OS
							// lists, and the second then sets which of those fields can be edited.
							LocalTemplateInfo templateInfoFromXML = LocalTemplateManager.GetTemplateInfoFromXML(this.xmlDoc);
							this.DisplayTemplateFileProperties(templateInfoFromXML, templateFileViewModel);
							this.UpdateTemplatePropertiesInterface(templateFileViewModel);
                            this.Selected = this.SelectedTemplateFileViewModel;
                            this.currentVersion = templateInfoFromXML.Version;
                        }
						else
						{
							this.treeViewTemplate.ItemsSource = null;
							System.Windows.Forms.MessageBox.Show("File [" + name + "] not found.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						}
					}
				}
			}
			catch (Exception ex2)
			{
				// Only file nodes supply a name for the message. For a directory failure, the
				// message is left with an empty name.
				string text = string.Empty;
				bool flag4 = obj is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel;
				if (flag4)
				{
					GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel2 = obj as GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel;
					text = templateFileViewModel2.TemplateFile.Name;
				}
				Logger.Write(LogLevel.Debug, new object[]
				{
					ex2
				});
				System.Windows.Forms.MessageBox.Show("Error : Selected Template file " + text + ".xml can not load. Provided XML file is invalid." + ex2.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
			// After each file load the filter is cleared, and the group and step editing buttons
			// are disabled.
			this.txt_searchbox.Text = string.Empty;
			this.btn_AddGroup.IsEnabled = false;
            this.btn_AddStep.IsEnabled = false;
            this.btnRemove.IsEnabled = false;
            this.btnDown.IsEnabled = false;
            this.btnUp.IsEnabled = false;
        }

        /// <summary>
        /// Enables Copy and Edit only for a file node and switches the right side back to the
        /// template tab. The tab switch happens whatever the selection is.
        /// </summary>
        private void trvTemplateFiles_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            object selectedItem = this.treeViewTemplateFiles.SelectedItem;
            if (selectedItem is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                this.btnCopyEdit.IsEnabled = false;
            }
            else if (selectedItem is GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel)
            {
                this.btnCopyEdit.IsEnabled = true;
            }
            this.PropertiesTabItem.Visibility = System.Windows.Visibility.Collapsed;
            this.TemplateTabItem.Visibility = System.Windows.Visibility.Visible;
            this.TemplateTabItem.IsSelected = true;
        }

        /// <summary>
        /// Writes the step being edited back into xmlDoc. The edited copy lives in xmlDocAddStep.
        /// The method finds the original step in xmlDoc by its Id attribute and copies that Id onto
        /// the edited copy. It then imports the copy deeply into xmlDoc and swaps it into the same
        /// position. Nothing happens while flagAddInTemplate is set or when the selected item is
        /// not a Step.
        /// </summary>
        private void saveStepUpdate()
        {
            if (!this.flagAddInTemplate)
            {
                object selectedItem = this.treeViewTemplate.SelectedItem;
                if (selectedItem is Step)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    if (step == null)
                    {
                        return;
                    }
                    step.IsSelected = true;
                    // The Id goes into the XPath unquoted, so the match is numeric. For example,
                    // Id 7 gives //step[@Id=7].
                    XmlNode xmlNode = this.xmlDoc.SelectSingleNode("//step[@Id=" + step.Id.ToString() + "]");
                    XmlNode xmlNode2 = this.xmlDocAddStep.SelectSingleNode("//step");
                    System.Xml.XmlAttribute xmlAttribute = xmlDocAddStep.CreateAttribute("Id");
                    if (xmlAttribute != null)
                    {
                        xmlAttribute.Value = xmlNode.Attributes["Id"].Value;
                        xmlNode2.Attributes.Append(xmlAttribute);
                    }
                    if (xmlNode != null)
                    {
                        XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "step", null);
                        // ImportNode is needed because a node from xmlDocAddStep cannot be
                        // inserted into xmlDoc directly. ReplaceChild keeps the step at its
                        // original position among its siblings.
                        node = xmlNode.OwnerDocument.ImportNode(xmlNode2, true);
                        xmlNode.ParentNode.ReplaceChild(node, xmlNode);
                    }
                }
            }
        }

        private void trvTemplatePre_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // if this step is changed, save its changes before navigating away
            object selectedItem = treeViewTemplate.SelectedItem;
            if (selectedItem is Step)
            {
                Step step = selectedItem as Step;

                // IsChanged is cleared after saving, so a later click on the same unchanged step
                // does not write it again.
                if (step.IsChanged)
                {
                    saveStepUpdate();
                    step.IsChanged = false;
                }
            }
        }

        /// <summary>
        /// Any mouse-up in the step tree switches the right side to the properties tab, whatever is
        /// selected.
        /// </summary>
        private void trvTemplate_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            object selectedItem = this.treeViewTemplate.SelectedItem;
            this.PropertiesTabItem.Visibility = System.Windows.Visibility.Visible;
            this.TemplateTabItem.Visibility = System.Windows.Visibility.Collapsed;
            this.PropertiesTabItem.IsSelected = true;
        }

        /// <summary>
        /// Returns the OSIds of the selected entries joined by commas, in collection order. For
        /// example, entries a, b and c with a and c selected give "a,c". With none selected, the
        /// result is an empty string.
        /// </summary>
        private string GetSupportedOS(ObservableCollection<GarsaNex.Model.OSInfo> OsCollection)
        {
            List<string> list = new List<string>();
            foreach (GarsaNex.Model.OSInfo current in OsCollection)
            {
                if (current.IsSelected)
                {
                    list.Add(current.OSId);
                }
            }
            return string.Join(",", list.ToArray());
        }

        /// <summary>
        /// Same rule for release versions. The parameter is named OsCollection but holds
        /// ReleaseVersionInfo items, and their ReleaseVersionId values are joined, such as "r1,r3".
        /// </summary>
        private string GetSupportedReleaseVersion(ObservableCollection<GarsaNex.Model.ReleaseVersionInfo> OsCollection)
        {
            List<string> list = new List<string>();
            foreach (GarsaNex.Model.ReleaseVersionInfo current in OsCollection)
            {
                if (current.IsSelected)
                {
                    list.Add(current.ReleaseVersionId);
                }
            }
            return string.Join(",", list.ToArray());
        }

        /// <summary>
        /// Adds a log element for changeLog under changeLogNode, with a version attribute and the
        /// log as its text. The element is created in xmlDoc, so changeLogNode must belong to
        /// xmlDoc.
        /// </summary>
        private void appendLogNode(XmlNode changeLogNode, ChangeLog changeLog)
        {
            XmlNode xmlNode = xmlDoc.CreateElement("log");
            XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("version");
            xmlAttribute.Value = changeLog.Version;
            xmlNode.Attributes.Append(xmlAttribute);
            xmlNode.InnerText = changeLog.Log;
            // The new entry goes before the first existing log child, so the newest entry ends up
            // first. An empty change log just gets it appended.
            XmlNode xmlNode2 = changeLogNode.SelectSingleNode("log");
            if (xmlNode2 == null)
            {
                changeLogNode.AppendChild(xmlNode);
            }
            else
            {
                changeLogNode.InsertBefore(xmlNode, xmlNode2);
            }
        }
	}
}
