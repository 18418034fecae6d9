/*
 * Handles the template-community commit, several template-tree buttons and the step condition
 * editor for the template management page. Publish or update runs on a background worker:
 * bw_DoWork finds the key file, gets an author key based on the shared commitType field, and sends
 * the template info to the public template manager. It writes a new key only when a publish
 * succeeds. bw_RunWorkerCompleted then saves xmlDoc, refreshes page fields and switches commitType
 * to Update after a first publish. The condition controls load a step's first condition through
 * FillConditionParam, and on user edits tracked by focus flags they rebuild the step XML and its
 * preview through SetStepConditionParams.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using OSOT.CloudTemplate;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using GarsaNex.BAL;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using GarsaNex.ViewModel;
using GarsaNex.ViewModel.TemplateManagementViewModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        #region TemplateCommunity

        /// <summary>
        /// DoWork handler for the commit worker; the PublishInfo argument carries the template
        /// info, type and path, while commitType is read from the page field, so it must be set
        /// before the worker starts and left alone until completion. The int result it stores is
        /// read by bw_RunWorkerCompleted; any exception sets the result to null so that handler
        /// does nothing.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            PublishInfo publishInfo = (PublishInfo)e.Argument;
            TemplateInfo tempInfo = publishInfo.Info;
            OSOT.Common.TemplateType tempType = publishInfo.Type;

            try
            {
                string path = publishInfo.Path;

                // Built-in templates, whose path ends with the built-in postfix, keep their key file under
                // the built-in template folder. Every other template keeps it beside its own file.
                if (path.EndsWith(TemplateCollectionManager.VMWARE_TEMPLATE_NAME_POSTFIX))
                {
                    path = LocalTemplateManager.GetVMwareTemplatePath();
                }
                else
                {
                    // For an ordinary template the key lives in the template's folder, e.g. a path
                    // C:\T\a.xml gives C:\T and, with Id "x1", a key file C:\T\x1.key.
                    path = System.IO.Path.GetDirectoryName(path);
                }

                string templateFile = System.IO.Path.GetFileNameWithoutExtension(publishInfo.Path);

                string templateId = tempInfo.Id;
                // The key file is named after the template Id, not the template file name.
                string fileKeyName = templateId + ".key";

                string filePath = System.IO.Path.Combine(path, fileKeyName);

                string authorKey = string.Empty;

                switch (commitType)
                {
                    case CommitType.Publish:
                        // A publish always gets a freshly generated author key; it is written to
                        // disk only after the server reports success.
                        authorKey = LocalTemplateManager.GenerateKey();
                        break;
                    case CommitType.Update:
                        // An update reuses the key on the first line of the existing key file; if
                        // that file is missing, opening it throws, the catch shows the message and
                        // the result becomes null.
                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader SR = new StreamReader(fs))
                            {
                                authorKey = SR.ReadLine();
                            }
                        }
                        break;
                    default:
                        break;
                }

                tempInfo.AuthorKey = authorKey;

                // The first case marks the template certified, MyTemplates clears the flag, and
                // any other type keeps the value the info already holds.
                switch (tempType)
                {
                    case OSOT.Common.TemplateType.VMware:
                        tempInfo.Certified = true;
                        break;
                    case OSOT.Common.TemplateType.MyTemplates:
                        tempInfo.Certified = false;
                        break;
                    default:
                        break;
                }

                // The returned value is stored in e.Result and compared as an int against
                // TemplateUpdateResult here and in the completion handler.
                e.Result = GarsaNex.CloudTemplate.PublicTemplateManager.Update(tempInfo);

                if ((int)e.Result == (int)TemplateUpdateResult.Sucessful)
                {
                    // Add/Update AuthorKey file
                    if (commitType == CommitType.Publish)
                    {
                        // FileMode.Create replaces any earlier key file with the new key.
                        using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            using (StreamWriter KeyWriter = new StreamWriter(fs))
                            {
                                KeyWriter.WriteLine(authorKey);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message.ToString(), "EvteTo OS Optimization Tool", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Result = null;
            }
        }

        /// <summary>
        /// Runs after bw_DoWork finishes and acts only on an int result, so a null result from a
        /// caught error skips everything here, including clearing newVersion.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null && e.Result is int)
            {
                int updateResult = (int)e.Result;

                switch (updateResult)
                {
                    case (int)TemplateUpdateResult.Failed:
                        switch (commitType)
                        {
                            case CommitType.Publish:
                                System.Windows.Forms.MessageBox.Show("Publish template to community failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            case CommitType.Update:
                                System.Windows.Forms.MessageBox.Show("Update template to community failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            default:
                                break;
                        }
                        break;
                    case (int)TemplateUpdateResult.Sucessful:
                        // On success the in-memory xmlDoc is written back so the local file
                        // matches what was sent.
                        string xmlPath = SelectedTemplateFileViewModel.TemplateFile.Path;

                        // Built-in templates are saved into the built-in folder as Id + ".xml"
                        // instead of over their original path.
                        if (xmlPath.EndsWith(TemplateCollectionManager.VMWARE_TEMPLATE_NAME_POSTFIX))
                        {
                            string path = LocalTemplateManager.GetVMwareTemplatePath();
                            string currentFileName = SelectedTemplateFileViewModel.TemplateFile.TemplateInfo.Id + ".xml";
                            xmlPath = System.IO.Path.Combine(path, currentFileName);
                        }

                        xmlDoc.Save(xmlPath);

                        // The tree name, cached TemplateInfo and change log text are refreshed
                        // from the just-saved document.
                        SelectedTemplateFileViewModel.Name = templateName.Text;
                        SelectedTemplateFileViewModel.TemplateFile.TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(xmlDoc);

                        templateChangeLog.Text = FormatChangLog(SelectedTemplateFileViewModel.TemplateFile.TemplateInfo.ChangeLogs);

                        // A non-empty newVersion becomes both the shown and current version;
                        // otherwise the version box text is taken as current, so currentVersion
                        // tracks what was committed.
                        if (newVersion != null && newVersion != string.Empty)
                        {
                            templateVersion.Text = newVersion;
                            currentVersion = newVersion;
                        }
                        else
                        {
                            currentVersion = templateVersion.Text;
                        }

                        switch (commitType)
                        {
                            case CommitType.Publish:
                                System.Windows.Forms.MessageBox.Show("Publish template to community successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                                // After a first publish succeeds, commitType becomes Update so the
                                // next commit reads the key file written by bw_DoWork instead of
                                // generating a new key.
                                commitType = CommitType.Update;
                                break;
                            case CommitType.Update:
                                System.Windows.Forms.MessageBox.Show("Update template to community successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                            default:
                                break;
                        }

                        // refresh public
                        Configuration.FlagNewTemplateAdd = true;
                        break;
                    case (int)TemplateUpdateResult.AuthorKeyIncorrect:
                        System.Windows.Forms.MessageBox.Show("Author Key is not correct", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        break;
                }

                // newVersion is cleared after every int result, including a failure or a wrong
                // author key, so a version entered for a rejected commit is not reused.
                this.newVersion = string.Empty;
            }
        }

        #endregion

        #region Button Action

        /// <summary>
        /// Deletes the tree's selected item; DeleteAction ignores anything that is not a template
        /// file.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteAction(treeViewTemplateFiles.SelectedItem);
        }

        /// <summary>
        /// After a Yes answer, removes the template from the tree, deletes its key file when one is
        /// found, deletes the template file, clears the selection and raises the refresh flag; a No
        /// answer or a non-template object changes nothing.
        /// </summary>
        private void DeleteAction(object obj)
        {
            if (obj is TemplateFileViewModel)
            {
                TemplateFileViewModel templateFileViewModel = obj as TemplateFileViewModel;
                string templateFileName = templateFileViewModel.TemplateFile.Name;
                string filePath = templateFileViewModel.TemplateFile.Path;
                TemplateDirectory parentNode = templateFileViewModel.TemplateFile.ParentNode;

                if (DialogResult.Yes == System.Windows.Forms.MessageBox.Show("Do you want delete " + templateFileName + " template?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                {
                    // Each directory whose TemplateDirectory equals the file's parent node loses
                    // the file from both its model list and its view-model list, keeping the two
                    // in step.
                    foreach (TemplateDirectoryViewModel templateDirectory in TemplateDirectories)
                    {
                        if (templateDirectory.TemplateDirectory.Equals(parentNode))
                        {
                            templateDirectory.TemplateDirectory.TemplateFiles.Remove(templateFileViewModel.TemplateFile);
                            templateDirectory.TemplateFiles.Remove(templateFileViewModel);
                        }
                    }

                    // The key file name comes from the Id in xmlDoc, the document held by the
                    // page, while its folder comes from the selected file's path.
                    LocalTemplateInfo localTemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(xmlDoc);
                    string templateId = localTemplateInfo.Id;
                    string fileKeyName = templateId + ".key";
                    string filePathKey = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filePath), fileKeyName);

                    string filePath2 = string.Empty;
                    // The key file is deleted only when ExistKeyFile reports one for this template
                    // and the computed path exists; the out path is not used for the delete.
                    if (ExistKeyFile(templateFileViewModel, out filePath2) && File.Exists(filePathKey))
                    {
                        File.Delete(filePathKey);
                    }

                    // The template file goes last, after the tree is updated, and Selected is
                    // cleared so the page stops pointing at the removed file.
                    File.Delete(filePath);
                    Selected = null;

                    Configuration.FlagNewTemplateAdd = true;
                }
            }
        }

        /// <summary>
        /// Every entry in OsCollection is set selected exactly when its OSId matches one of the ids
        /// the template reports, and unselected otherwise, so earlier choices are overwritten.
        /// </summary>
        private void btnAuto_Click(object sender, RoutedEventArgs e)
        {
            object obj = treeViewTemplateFiles.SelectedItem;

            if (obj is TemplateFileViewModel)
            {
                TemplateFileViewModel templateFileViewModel = obj as TemplateFileViewModel;
                TemplateFile templateFile = templateFileViewModel.TemplateFile;
                string supportedOS = LocalTemplateManager.GetTemplateSupportedOS(templateFile);

                // Split does no trimming, so matching is exact text: "1,2" yields "1" and "2", but
                // "1, 2" yields " 2", which does not equal "2".
                string[] supportOS = supportedOS.Split(',');

                foreach (OSInfo osInfo in OsCollection)
                {
                    bool isSelected = false;

                    foreach (string osID in supportOS)
                    {
                        if (osInfo.OSId.Equals(osID))
                        {
                            isSelected = true;
                            break;
                        }
                    }

                    osInfo.IsSelected = isSelected;
                }
            }
        }

        /// <summary>
        /// Collects file names from every directory model in tree order; duplicates are kept and an
        /// empty tree gives an empty list.
        /// </summary>
        public List<string> GetAllTemplateNames()
        {
            List<string> allTempName = new List<string>();

            string templateName = string.Empty;
            foreach (TemplateDirectoryViewModel directory in TemplateDirectories)
            {
                foreach (TemplateFile template in directory.TemplateDirectory.TemplateFiles)
                {
                    templateName = template.Name;
                    allTempName.Add(templateName);
                }
            }

            return allTempName;
        }


        // https://learn.microsoft.com/en-us/dotnet/framework/wpf/app-development/navigate-through-hyperlinks-in-a-wpf-document
        // https://stackoverflow.com/questions/17385592/wpf-textblock-with-hyperlinks/17386986#17386986
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            // Get the URI from the hyperlink's text.
            Run run = ((Hyperlink)sender).Inlines.FirstOrDefault() as Run;
            string url = run.Text;

            // Null or empty text opens nothing and leaves the event unhandled.
            if (url != null && url != "")
            {
                // Open the URI in the default browser.
                Process.Start(new ProcessStartInfo(url));

                // Prevent Hyperlinked text to be opened by other program
                e.Handled = true;
            }
        }





        /// <summary>
        /// Stores the selected template's Id in viewId and switches the main window's tab control
        /// to the item named tabPublicTemplate; if the page is not hosted in a MainWindow, only
        /// viewId changes.
        /// </summary>
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            object obj = treeViewTemplateFiles.SelectedItem;

            if (obj is TemplateFileViewModel)
            {
                TemplateFileViewModel templateFileViewModel = obj as TemplateFileViewModel;

                viewId = templateFileViewModel.TemplateFile.TemplateInfo.Id;

                MainWindow mainWindow = Window.GetWindow(sender as DependencyObject) as MainWindow;

                if (mainWindow != null)
                {
                    // active community page
                    System.Windows.Controls.TabControl templateTabControl = mainWindow.tabControlVMware as System.Windows.Controls.TabControl;
                    templateTabControl.SelectedItem = templateTabControl.FindName("tabPublicTemplate") as TabItem;
                }
            }
        }


        #endregion


        /// <summary>
        /// Resets every condition control to its first item or empty text, so a step without a
        /// condition shows the no-rule state; FillConditionParam calls this before filling
        /// anything.
        /// </summary>
        private void SetDefaultConditonParam()
        {
            cmbEnablerule.SelectedIndex = 0;
            txtConditionKey.Text = "";
            cmbConditionOperator.SelectedIndex = 0;
            txtConditionValue.Text = "";
            txtWMIQuery.Text = "";
            cmbWMIQueryOperator.SelectedIndex = 0;
        }

        private void SetCommonCondition(XmlNode conditionNode)
        {
            // ".//key" finds the first key element anywhere below the condition, not only a direct
            // child; the same holds for the other lookups here.
            XmlNode keyNode = conditionNode.SelectSingleNode(".//key");
            if (keyNode != null)
            {
                txtConditionKey.Text = keyNode.InnerText;
            }

            XmlNode operatorNode = conditionNode.SelectSingleNode(".//operator");
            if (operatorNode != null)
            {
                // Operator text maps to positions 0 to 5, so the item order in
                // cmbConditionOperator must match this list; unknown text keeps index 0 from
                // SetDefaultConditonParam.
                switch (operatorNode.InnerText)
                {
                    case "Contains":
                        cmbConditionOperator.SelectedIndex = 0;
                        break;
                    case "Equals":
                        cmbConditionOperator.SelectedIndex = 1;
                        break;
                    case "In":
                        cmbConditionOperator.SelectedIndex = 2;
                        break;
                    case "Not contain":
                        cmbConditionOperator.SelectedIndex = 3;
                        break;
                    case "Not equal":
                        cmbConditionOperator.SelectedIndex = 4;
                        break;
                    case "Not in":
                        cmbConditionOperator.SelectedIndex = 5;
                        break;
                }
            }

            XmlNode valueNode = conditionNode.SelectSingleNode(".//value");
            if (valueNode != null)
            {
                txtConditionValue.Text = valueNode.InnerText;
            }
        }

        private void SetWMICondition(XmlNode conditionNode)
        {
            XmlNode queryNode = conditionNode.SelectSingleNode(".//query");
            if (queryNode != null)
            {
                txtWMIQuery.Text = queryNode.InnerText;
            }

            XmlNode operatorNode = conditionNode.SelectSingleNode(".//operator");
            if (operatorNode != null)
            {
                // Only two WMI operators are known; any other text keeps the default index 0.
                switch (operatorNode.InnerText)
                {
                    case "Result is Empty":
                        cmbWMIQueryOperator.SelectedIndex = 0;
                        break;
                    case "Result is Not Empty":
                        cmbWMIQueryOperator.SelectedIndex = 1;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the first condition under the first conditions element is read, so further
        /// conditions in a step never appear in the form; a null step leaves the reset defaults.
        /// </summary>
        private void FillConditionParam(XmlNode stepNode)
        {
            SetDefaultConditonParam();

            if (stepNode != null)
            {
                XmlNode conditionsNode = stepNode.SelectSingleNode(".//conditions");
                if (conditionsNode != null)
                {
                    XmlNode conditionNode = conditionsNode.SelectSingleNode(".//condition");
                    if (conditionNode != null)
                    {
                        XmlNode typeNode = conditionNode.SelectSingleNode(".//type");
                        if (typeNode != null)
                        {
                            // Type text picks enable-rule index 1 to 4 and the matching filler,
                            // while a missing or unknown type keeps index 0, the no-rule choice.
                            // These indexes must line up with the item texts that
                            // SetStepConditionParams compares.
                            switch (typeNode.InnerText)
                            {
                                case "Command":
                                    cmbEnablerule.SelectedIndex = 1;
                                    SetCommonCondition(conditionNode);
                                    break;
                                case "Registry value":
                                    cmbEnablerule.SelectedIndex = 2;
                                    SetCommonCondition(conditionNode);
                                    break;
                                case "System environment":
                                    cmbEnablerule.SelectedIndex = 3;
                                    SetCommonCondition(conditionNode);
                                    break;
                                case "WMI query":
                                    cmbEnablerule.SelectedIndex = 4;
                                    SetWMICondition(conditionNode);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These focus flags mark user edits: each change handler rebuilds the step XML only while
        /// its control has focus, so values set in code, such as by FillConditionParam, do not
        /// rewrite the step while focus is elsewhere.
        /// </summary>
        private void cmbEnablerule_GotFocus(object sender, RoutedEventArgs e)
        {
            bEnableruleFocus = true;
        }

        private void cmbEnablerule_LostFocus(object sender, RoutedEventArgs e)
        {
            bEnableruleFocus = false;
        }

        private void cmbEnablerule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null checks cover SelectionChanged firing before the grids exist. Index 1 shows
            // the common grid labelled Command, 2 and 3 label it Key, 4 shows the WMI grid, and 0
            // or any other index hides both.
            if (gridCondition != null && gridWMIQuery != null)
            {
                switch (cmbEnablerule.SelectedIndex)
                {
                    case 0:
                    default:
                        gridCondition.Visibility = Visibility.Hidden;
                        gridWMIQuery.Visibility = Visibility.Hidden;
                        break;
                    case 1:
                        gridCondition.Visibility = Visibility.Visible;
                        gridWMIQuery.Visibility = Visibility.Hidden;
                        this.lblKey.Content = "Command:";
                        break;
                    case 2:
                        gridCondition.Visibility = Visibility.Visible;
                        gridWMIQuery.Visibility = Visibility.Hidden;
                        this.lblKey.Content = "Key:";
                        break;
                    case 3:
                        gridCondition.Visibility = Visibility.Visible;
                        gridWMIQuery.Visibility = Visibility.Hidden;
                        this.lblKey.Content = "Key:";
                        break;
                    case 4:
                        gridCondition.Visibility = Visibility.Hidden;
                        gridWMIQuery.Visibility = Visibility.Visible;
                        break;
                }
            }

            if (bEnableruleFocus)
            {
                SetStepConditionParams();
            }
        }



        /// <summary>
        /// Builds a parameter dictionary from the form, passes it with xmlDocAddStep to
        /// objStepXMLBAL.FillStepCondition, keeps the returned document and shows it as preview
        /// text. For example, rule "Registry value" with key "abc", operator "Equals" and an empty
        /// value sends type, key and operator entries and leaves value out.
        /// </summary>
        private void SetStepConditionParams()
        {
            Dictionary<string, string> dictConditionParams = new Dictionary<string, string>();
            //condition type
            SetConditionType(ref dictConditionParams);

            //Check Enable Condition.
            if (cmbEnablerule != null)
            {
                ComboBoxItem cboItem = (ComboBoxItem)cmbEnablerule.SelectedItem;

                // The branch is chosen by the item's shown text, so index 0 matches neither and
                // only type is sent; "operator" is added by one branch only, so Dictionary.Add
                // never sees it twice.
                if (cboItem.Content.ToString() == "Command" || cboItem.Content.ToString() == "Registry value" || cboItem.Content.ToString() == "System environment")
                {
                    SetConditionKey(ref dictConditionParams);
                    SetConditionOperator(ref dictConditionParams);
                    SetConditionValue(ref dictConditionParams);
                }
                else if (cboItem.Content.ToString() == "WMI query")
                {
                    SetConditionWMI(ref dictConditionParams);
                    SetWMIOperator(ref dictConditionParams);
                }
            }

            xmlDocAddStep = objStepXMLBAL.FillStepCondition(xmlDocAddStep, dictConditionParams);
            // Reparsing the InnerXml through XDocument gives the indented text shown in the
            // preview box.
            XDocument xdoc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
            txtPreview.Text = xdoc.ToString();

            // Any condition edit that reaches here enables the add and clear buttons.
            btnAddStep.IsEnabled = true;
            btnAddStepClear.IsEnabled = true;
        }

        /// <summary>
        /// A missing selection is first forced to index 0 so the cast item is not null before its
        /// text is stored under "type".
        /// </summary>
        private void SetConditionType(ref Dictionary<string, string> dicConditionParams)
        {
            if (cmbEnablerule != null)
            {
                if (cmbEnablerule.SelectedItem == null)
                {
                    cmbEnablerule.SelectedIndex = 0;
                }

                ComboBoxItem cboItem = (ComboBoxItem)cmbEnablerule.SelectedItem;

                dicConditionParams.Add("type", cboItem.Content.ToString());
            }
        }

        /// <summary>
        /// Empty key text is left out rather than sent as an empty entry; value and query below
        /// follow the same rule.
        /// </summary>
        private void SetConditionKey(ref Dictionary<string, string> dicConditionParams)
        {
            if (txtConditionKey != null)
            {
                string keyText = txtConditionKey.Text;

                if (!keyText.Equals(string.Empty))
                {
                    dicConditionParams.Add("key", keyText);
                }
            }
        }

        /// <summary>
        /// Falls back to the first operator when none is selected, then stores the item text under
        /// "operator".
        /// </summary>
        private void SetConditionOperator(ref Dictionary<string, string> dicConditionParams)
        {
            if (cmbConditionOperator != null)
            {
                if (cmbConditionOperator.SelectedItem == null)
                {
                    cmbConditionOperator.SelectedIndex = 0;
                }

                ComboBoxItem cboItem = (ComboBoxItem)cmbConditionOperator.SelectedItem;

                dicConditionParams.Add("operator", cboItem.Content.ToString());
            }
        }

        private void SetConditionValue(ref Dictionary<string, string> dicConditionParams)
        {
            if (txtConditionValue != null)
            {
                string valueText = txtConditionValue.Text;

                if (!valueText.Equals(string.Empty))
                {
                    dicConditionParams.Add("value", valueText);
                }
            }
        }

        private void SetConditionWMI(ref Dictionary<string, string> dicConditionParams)
        {
            if (txtWMIQuery != null)
            {
                string queryText = txtWMIQuery.Text;

                if (!queryText.Equals(string.Empty))
                {
                    dicConditionParams.Add("query", queryText);
                }
            }
        }

        /// <summary>
        /// Same fallback for the WMI operator, which uses the "operator" key shared with
        /// SetConditionOperator.
        /// </summary>
        private void SetWMIOperator(ref Dictionary<string, string> dicConditionParams)
        {
            if (cmbWMIQueryOperator != null)
            {
                if (cmbWMIQueryOperator.SelectedItem == null)
                {
                    cmbWMIQueryOperator.SelectedIndex = 0;
                }

                ComboBoxItem cboItem = (ComboBoxItem)cmbWMIQueryOperator.SelectedItem;

                dicConditionParams.Add("operator", cboItem.Content.ToString());
            }
        }

        private void txtConditionKey_GotFocus(object sender, RoutedEventArgs e)
        {
            bConditioKeynFocus = true;
        }

        private void txtConditionKey_LostFocus(object sender, RoutedEventArgs e)
        {
            bConditioKeynFocus = false;
        }

        private void conditionKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds only for typing in the focused key box.
            if (bConditioKeynFocus)
            {
                SetStepConditionParams();
            }
        }

        private void cmbConditionOperator_GotFocus(object sender, RoutedEventArgs e)
        {
            bOperatorFocus = true;
        }

        private void cmbConditionOperator_LostFocus(object sender, RoutedEventArgs e)
        {
            bOperatorFocus = false;
        }


        private void cmbConditionOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bOperatorFocus)
            {
                SetStepConditionParams();
            }
        }

        private void txtConditionValue_GotFocus(object sender, RoutedEventArgs e)
        {
            bConditionValueFocus = true;
        }

        private void txtConditionValue_LostFocus(object sender, RoutedEventArgs e)
        {
            bConditionValueFocus = false;
        }


        private void conditionValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bConditionValueFocus)
            {
                SetStepConditionParams();
            }
        }

        private void txtWMIQuery_GotFocus(object sender, RoutedEventArgs e)
        {
            bQueryFocus = true;
        }

        private void txtWMIQuery_LostFocus(object sender, RoutedEventArgs e)
        {
            bQueryFocus = false;
        }


        /// <summary>
        /// The query box rebuilds the preview from this handler only while it has focus.
        /// </summary>
        private void txtWMIQuery_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (bQueryFocus)
            {
                SetStepConditionParams();
            }
        }

        private void cmbWMIQueryOperator_GotFocus(object sender, RoutedEventArgs e)
        {
            bWMIOperatorFocus = true;
        }

        private void cmbWMIQueryOperator_LostFocus(object sender, RoutedEventArgs e)
        {
            bWMIOperatorFocus = false;
        }

        private void cmbWMIQueryOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bWMIOperatorFocus)
            {
                SetStepConditionParams();
            }
        }

        /// <summary>
        /// Each change creates a StepByNameFilter with the lowercased search text and replaces the
        /// tree's filter with its FilterStep; if the view is not an ItemCollection the tree is left
        /// as it was.
        /// </summary>
        private void txt_searchbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ItemCollection itemCollection = CollectionViewSource.GetDefaultView(treeViewTemplate.Items) as ItemCollection;

            if (itemCollection != null)
            {
                StepByNameFilter searchByNameFilter = new StepByNameFilter(txt_searchbox.Text.ToLower());
                itemCollection.Filter = new Predicate<object>(searchByNameFilter.FilterStep);
            }
        }

        /// <summary>
        /// Only a selected Group that passes ValidateStepOrGroupForProperties("Group") is changed;
        /// its Id and the lowercased check state, "true" here, are passed to SetPropertyForGroup as
        /// the expanded property, and Reset is enabled.
        /// </summary>
        private void chkexp_Checked(object sender, RoutedEventArgs e)
        {
            object obj = treeViewTemplate.SelectedItem;

            if (obj is Group && ValidateStepOrGroupForProperties("Group"))
            {
                int val = (obj as Group).Id;
                SetPropertyForGroup(val, "expanded", chkexp.IsChecked.ToString().ToLower());

                btnReset.IsEnabled = true;
            }
        }
    }
}
