/*
 * Drives the template editor page. It lets the user select, rename, describe, reorder, reset and
 * copy a template, whose data is held in two linked models. Edits are written into the in-memory
 * XmlDocument xmlDoc, where each node is found by an XPath match on its numeric Id attribute. The
 * same edits are mirrored into the Group and Step objects shown in treeViewTemplate, through the
 * Groups collection and ModifyItemSource. A selection change goes through SelectItemChangedAction,
 * which fills the property panels, sets the button states and records selectedNodeId so that
 * ResetAction can reselect that node after reloading from disk. Editing controls are enabled for
 * MyTemplates templates, and for VMware templates only when ExistKeyFile finds a key file;
 * bGroupModified and bStepModified track unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using _Logger;
using Microsoft.Win32;
using OSOT.Common;
using GarsaNex.DataAccess;
using GarsaNex.LocalTemplate;
using GarsaNex.ViewModel;
using GarsaNex.ViewModel.MyTemplateViewModel;
using GarsaNex.ViewModel.TemplateManagementViewModel;
using TemplateManagementViewModel = GarsaNex.ViewModel.TemplateManagementViewModel;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateeMangement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        #region FlattenPropertiesTree

        /// <summary>
        /// Walks the group tree depth first and appends nodes to selectedProperties in pre-order,
        /// so a parent always comes before its children. Steps are added only when selected. Groups
        /// are added when expanded or selected, and their children are visited whatever their own
        /// state. The list is appended to and never cleared here, so the caller decides whether
        /// earlier contents stay.
        /// </summary>
        private void FlattenPropertiesTree(Group groups)
        {
            foreach (object child in groups.Items)
            {
                // Any child that is not a Step is handled as a Group, so the tree is expected to
                // hold only these two types.
                if (child is Step)
                {
                    if ((child as Step).IsSelected)
                        selectedProperties.Add(child);
                }
                else
                {
                    if (((child as Group).IsExpanded) || ((child as Group).IsSelected))
                        selectedProperties.Add(child);
                    FlattenPropertiesTree((child as Group));
                }
            }
        }

        #endregion FlattenPropertiesTree

        #region Click Event Of the controls

        /// <summary>
        /// Saves only when the release version text passes ValidateOsReleaseIdTextSyntax. On
        /// failure the error caption next to that field is also shown, and nothing is written.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateOsReleaseIdTextSyntax(txtaddStepOsReleaseId.Text))
            {
                System.Windows.Forms.MessageBox.Show("Value syntax of Release Version is not corrent.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                this.gbOsReleaseIdCaption.Visibility = Visibility.Visible;
                return;
            }
            SaveTemplate();
        }

        /// <summary>
        /// Only a template file can be copied; selecting a directory gives a warning, and when
        /// nothing is selected neither branch runs.
        /// </summary>
        private void btnCopyEdit_Click(object sender, RoutedEventArgs e)
        {
            object selectedTreeViewItem = this.treeViewTemplateFiles.SelectedItem;

            if (selectedTreeViewItem is TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                System.Windows.Forms.MessageBox.Show("Select template to copy and edit", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            if (selectedTreeViewItem is TemplateManagementViewModel.TemplateFileViewModel)
            {
                // If the current template had been modified, ask for save it.
                if ((this.bGroupModified || this.bStepModified))
                {
                    System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(string.Format("{0} had been changed, Do you want to save before leave?", this.SelectedTemplateFileViewModel.Name),
                                                                                                           "Warning", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                    // Cancel leaves everything as it is, Yes saves first, and No clears both
                    // modified flags so the copy goes ahead without the pending edits being saved.
                    if (System.Windows.Forms.DialogResult.Cancel == dialogResult)
                        return;
                    else
                        if (System.Windows.Forms.DialogResult.Yes == dialogResult)
                            SaveTemplate();
                        else
                        {
                            bGroupModified = false;
                            bStepModified = false;
                        }
                }

                TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel = selectedTreeViewItem as TemplateManagementViewModel.TemplateFileViewModel;
                CopyAndEdit copyAndEdit = new CopyAndEdit();
                // The page passes itself to the dialog's view model, which gives the dialog access
                // to public members such as Copy2MyTemplate.
                copyAndEdit.DataContext = new CopyEditViewModel(templateFileViewModel, this);

                copyAndEdit.ShowDialog();
            }
        }

        /// <summary>
        /// Deselects the source template and then adds the new entry under the first directory
        /// whose type is MyTemplates. It builds two TemplateFile objects with the same name,
        /// parent, path and template info: one wrapped by the new view model, the other added to
        /// the directory's own model list. That keeps the tree view and the model collection in
        /// step. If no MyTemplates directory exists, nothing is added, but the source stays
        /// deselected.
        /// </summary>
        public void Copy2MyTemplate(TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel, string name, string path)
        {
            templateFileViewModel.IsSelected = false;

            foreach (TemplateManagementViewModel.TemplateDirectoryViewModel templateDirectoryViewModel in this.TemplateDirectories)
            {
                if (templateDirectoryViewModel.TemplateDirectory.Type == OSOT.Common.TemplateType.MyTemplates)
                {
                    TemplateManagementViewModel.TemplateFileViewModel newTemplateFileViewModel = new TemplateManagementViewModel.TemplateFileViewModel();
                    TemplateFile newTemplateFile = new TemplateFile();
                    newTemplateFileViewModel.TemplateFile.Name = name;
                    newTemplateFile.Name = name;
                    newTemplateFileViewModel.TemplateFile.ParentNode = templateDirectoryViewModel.TemplateDirectory;
                    newTemplateFile.ParentNode = templateDirectoryViewModel.TemplateDirectory;
                    // The new entry is selected and its directory expanded so the copy is visible
                    // right away.
                    newTemplateFileViewModel.IsSelected = true;

                    newTemplateFileViewModel.TemplateFile.Path = path;
                    newTemplateFile.Path = path;

                    templateDirectoryViewModel.IsExpanded = true;
                    // TemplateInfo is read from the XML file at path, so the file must already
                    // exist there when this is called.
                    newTemplateFileViewModel.TemplateFile.TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(TemplateCollectionManager.LoadTemplate(path));
                    newTemplateFile.TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(TemplateCollectionManager.LoadTemplate(path));

                    templateDirectoryViewModel.TemplateFiles.Add(newTemplateFileViewModel);
                    templateDirectoryViewModel.TemplateDirectory.TemplateFiles.Add(newTemplateFile);

                    // Stops after the first MyTemplates directory, so at most one entry is added.
                    return;
                }
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            ResetAction(this.treeViewTemplateFiles.SelectedItem);
        }

        /// <summary>
        /// Throws away in-memory edits by reloading the selected template from disk and rebuilding
        /// the tree. It then reselects the node whose Id was last recorded in selectedNodeId and
        /// clears the modified state. A directory selection returns at once. Any other object,
        /// including null, skips the reload but still reselects the node and resets the flags.
        /// </summary>
        private void ResetAction(object obj)
        {
            if (obj is TemplateManagementViewModel.TemplateDirectoryViewModel)
                return;

            if (obj is TemplateManagementViewModel.TemplateFileViewModel)
            {
                TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel = obj as TemplateManagementViewModel.TemplateFileViewModel;
                TemplateFile templateFile = templateFileViewModel.TemplateFile;
                // The file on disk replaces xmlDoc, so all edits made through SetPropertyForGroup
                // and similar methods are lost here.
                this.xmlDoc = TemplateCollectionManager.LoadTemplate(templateFile.Path);
                if (null != xmlDoc)
                    FillTemplateTreeview(xmlDoc);
            }

            // A top-level match is selected and ends the loop; otherwise the search goes down into
            // that group before trying the next top-level group.
            foreach (Group group in this.Groups)
            {
                if (group.Id == this.selectedNodeId)
                {
                    group.IsSelected = true;
                    break;
                }

                SelectSubNode(group, this.selectedNodeId);
            }

            // Clearing both flags and starting xmlDocAddStep again means the next copy or leave
            // prompt does not offer to save.
            this.btnReset.IsEnabled = false;
            this.bGroupModified = false;
            this.bStepModified = false;
            this.xmlDocAddStep = new XmlDocument();
        }

        /// <summary>
        /// Recursively searches a group's SubNodes for a group or step with nodeId and sets
        /// IsSelected on it. A return only ends the current level, so after a match inside a nested
        /// group the caller's loop goes on with later siblings.
        /// </summary>
        private void SelectSubNode(Group group, int nodeId)
        {
            foreach (object childNode in group.SubNodes)
            {
                if (childNode is Group)
                {
                    Group groupNode = childNode as Group;
                    if (groupNode.Id == nodeId)
                    {
                        groupNode.IsSelected = true;
                        return;
                    }

                    SelectSubNode(groupNode, nodeId);
                }
                else
                    if (childNode is Step)
                {
                    Step stepNode = childNode as Step;
                    if (stepNode.Id == nodeId)
                    {
                        stepNode.IsSelected = true;
                        return;
                    }
                }
            }
        }

        private void SetPropertyForGroup(int groupId, String prop, String value)
        {
            XmlNode nd = this.xmlDoc.SelectSingleNode("//group[@Id=" + groupId + "]");
            if (nd != null)
            {
                if (((XmlNode)(nd)).Attributes[prop] != null)
                    ((XmlNode)(nd)).Attributes[prop].Value = value;
                else
                {
                    XmlAttribute xmlatigraName = xmlDoc.CreateAttribute(prop);

                    if (xmlatigraName != null)
                    {
                        xmlatigraName.Value = value;
                        ((XmlNode)(nd)).Attributes.Append(xmlatigraName);
                    }
                }
            }
        }

        #endregion Click Event Of the controls

        #region GotFocus,TextChnage and LostFocus Events

        /// <summary>
        /// The focus flag marks that the user, not code, is editing the name, so that
        /// txtName_TextChanged only writes user typing back into the template.
        /// </summary>
        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bGroupNameFocus = true;
        }

        /// <summary>
        /// Writes each change of the group name into xmlDoc and into the bound tree item, then
        /// marks the template modified and enables Reset. Text set by DisplayPropertiesForGroup
        /// while the box is not focused is ignored, because bGroupNameFocus is false then.
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bGroupNameFocus == false) return;
            object selectedTreeViewItem = this.treeViewTemplate.SelectedItem;
            // A blank name fails validation, which shows a message and moves focus back to the
            // name box, so the XML keeps its previous name.
            if (!(selectedTreeViewItem is Group) || !(ValidateStepOrGroupForProperties("Group"))) return;
            int id = (selectedTreeViewItem as Group).Id;
            SetPropertyForGroup(id, "name", txtName.Text);
            // A top-level group is renamed directly. Otherwise ModifyItemSource with "set" looks
            // for the Id among that group's descendants and copies txtName.Text onto the match.
            foreach (Group group in this.Groups)
            {
                if (group.Id == id)
                {
                    group.Name = this.txtName.Text;
                    break;
                }

                ModifyItemSource("set", group.SubNodes, id);
            }

            this.bGroupModified = true;
            this.btnReset.IsEnabled = true;
        }

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bGroupNameFocus = false;
        }

        private void txtdesc_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bGroupDescFocus = true;
        }

        /// <summary>
        /// Writes the description into xmlDoc only; the tree items show names, so no tree update is
        /// made here.
        /// </summary>
        private void txtdesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bGroupDescFocus == false) return;
            object selectedTreeViewItem = this.treeViewTemplate.SelectedItem;
            // The check is on the name box, not the description, so a blank group name also blocks
            // description edits.
            if (!(selectedTreeViewItem is Group) || !(ValidateStepOrGroupForProperties("Group"))) return;
            int id = (selectedTreeViewItem as Group).Id;
            this.SetPropertyForGroup(id, "description", this.txtdesc.Text);
            this.bGroupModified = true;
            this.btnReset.IsEnabled = true;
        }

        private void txtdesc_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bGroupDescFocus = false;
        }

        /// <summary>
        /// Clears the focus flags of the step editor fields before another node is loaded. This way
        /// no field counts as focused while the new node's values are put into it.
        /// </summary>
        private void InitElementsFocus()
        {
            // Init
            this.bAddStepNameFocus = false;
            this.bAddStepDescFocus = false;
            this.bAddStepTypeFocus = false;
            this.bIsRebootRequiredFocus = false;
            this.bRunOnOsFocus = false;
            this.bDefaultSelectedFocus = false;
            this.bSatusFocus = false;
            this.bTaskNameFocus = false;

            this.bShellExecCmdFocus = false;
            this.bStartModeFocus = false;
            this.bServiceNameFocus = false;
            this.bKeyNameFocus = false;
            this.bValueFocus = false;
            this.bTypeRegistryFocus = false;
            this.bDataFocus = false;
            this.bFileFocus = false;
            this.bEnableruleFocus = false;
            this.bConditioKeynFocus = false;
            this.bQueryFocus = false;
            this.bOperatorFocus = false;
            this.bWMIOperatorFocus = false;
            this.bConditionValueFocus = false;
        }

        #endregion GotFocus,TextChnage and LostFocus Events

        #region 'Button hide events'

        /// <summary>
        /// Sets the buttons for a selected group: it may receive new groups and steps and be
        /// removed, but the up and down buttons are turned off.
        /// </summary>
        private void SetBtnStatus4Group()
        {
            this.btn_AddGroup.IsEnabled = true;
            this.btn_AddStep.IsEnabled = true;
            this.btnRemove.IsEnabled = true;
            this.btnDown.IsEnabled = false;
            this.btnUp.IsEnabled = false;
        }

        /// <summary>
        /// Turns off every tree editing button; used when a VMware template has no key file.
        /// </summary>
        private void DisableBtnStatus()
        {
            this.btn_AddGroup.IsEnabled = false;
            this.btn_AddStep.IsEnabled = false;
            this.btnRemove.IsEnabled = false;
            this.btnDown.IsEnabled = false;
            this.btnUp.IsEnabled = false;
        }

        /// <summary>
        /// Sets the buttons for a selected step: it can be removed and moved, but no group or step
        /// can be added beneath it.
        /// </summary>
        private void SetBtnStatus4Step()
        {
            this.btn_AddGroup.IsEnabled = false;
            this.btn_AddStep.IsEnabled = false;
            this.btnRemove.IsEnabled = true;
            this.btnDown.IsEnabled = true;
            this.btnUp.IsEnabled = true;
        }

        #endregion 'Button hide events'

        #region TreeView Events

        /// <summary>
        /// Catches and logs every exception from loading the new selection, so a bad node does not
        /// stop the page.
        /// </summary>
        private void treeViewTemplate_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                InitElementsFocus();
                SelectItemChangedAction(this.treeViewTemplate.SelectedItem);
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Debug, ex);
            }
        }

        /// <summary>
        /// Switches to the Properties tab and loads the selected node. It sets the editing buttons
        /// from the template type, and records the node's Id in selectedNodeId for ResetAction. Any
        /// non-null object that is not a Group is treated as a Step. Template types other than
        /// VMware and MyTemplates leave the button states as they were.
        /// </summary>
        private void SelectItemChangedAction(object ParentObj)
        {
            if (ParentObj != null)
            {
                this.PropertiesTabItem.Visibility = Visibility.Visible;
                this.TemplateTabItem.Visibility = Visibility.Collapsed;
                this.PropertiesTabItem.IsSelected = true;

                if (ParentObj is Group)
                {
                    DisplayPropertiesForGroup((ParentObj as Group).Id);
                    // The template type comes from the directory that holds the selected template
                    // file, so SelectedTemplateFileViewModel must be set before a tree node can be
                    // selected.
                    OSOT.Common.TemplateType type = this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type;
                    switch (type)
                    {
                        case OSOT.Common.TemplateType.VMware:
                            string strKeyFileName = string.Empty;
                            if (ExistKeyFile(this.SelectedTemplateFileViewModel, out strKeyFileName))
                            {//if the key file exist, the template is a official template who is initialized from key file.
                                SetBtnStatus4Group();
                                if ((ParentObj as Group).Id == 1) //disable remove button for first Phase group
                                {
                                    this.btnRemove.IsEnabled = false;
                                }
                            }
                            else
                            {//if the key file doesn't exist, disable all clicked to editing operation.
                                DisableBtnStatus();
                            }
                            break;
                        case OSOT.Common.TemplateType.MyTemplates:
                            SetBtnStatus4Group();
                            if ((ParentObj as Group).Id == 1) //disable remove button for first Phase group
                            {
                                this.btnRemove.IsEnabled = false;
                            }
                            break;
                    }
                    this.selectedNodeId = (ParentObj as Group).Id;
                }
                else
                {
                    // A step first updates the group details panel and then loads its full details
                    // into the step editor, which ends with the step editor shown.
                    DisplayPropertiesForStep((ParentObj as Step).Id);
                    FillNodeInformationWithGroupBox((ParentObj as Step).Id);

                    OSOT.Common.TemplateType type = this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type;
                    switch (type)
                    {
                        case OSOT.Common.TemplateType.VMware:
                            string strKeyFileName = string.Empty;
                            if (ExistKeyFile(this.SelectedTemplateFileViewModel, out strKeyFileName))
                            {
                                //if the key file exist, the template is a official template who is initialized from key file. 
                                SetBtnStatus4Step();
                            }
                            else
                            {
                                //if the key file doesn't exist, disable all clicked to editing operation.
                                DisableBtnStatus();
                            }
                            break;
                        case OSOT.Common.TemplateType.MyTemplates:
                            SetBtnStatus4Step();
                            break;
                    }

                    this.selectedNodeId = (ParentObj as Step).Id;
                }
            }
        }

        /// <summary>
        /// Searches a node list recursively for nodeId and applies an action to the match. "set"
        /// renames a group or step to txtName.Text. "add" appends groupNodeForAdd to the list that
        /// holds the matched group, making it a sibling. "remove" takes out a group or step. "up"
        /// and "down" move a step within its list. Each match returns right after changing the
        /// list, so the foreach never goes on over a list that was modified. A null list is
        /// ignored.
        /// </summary>
        private void ModifyItemSource(string action, IList<object> subNodesParam, int nodeId)
        {
            if (subNodesParam == null)
                return;

            foreach (object node in subNodesParam)
            {
                if (node is Group)
                {
                    Group groupNode = node as Group;

                    // When a group matches with "up" or "down", no case applies, so the search
                    // goes on into that group's subnodes.
                    if (groupNode.Id.Equals(nodeId))
                    {
                        switch (action)
                        {
                            case "set":
                                groupNode.Name = this.txtName.Text;
                                return;

                            case "add":
                                subNodesParam.Add(this.groupNodeForAdd);
                                return;

                            case "remove":
                                subNodesParam.Remove(groupNode);
                                return;
                        }
                    }

                    ModifyItemSource(action, groupNode.SubNodes, nodeId);
                }
                else
                    if (node is Step)
                {
                    Step stepNode = node as Step;
                    if (stepNode.Id.Equals(nodeId))
                    {
                        switch (action)
                        {
                            case "remove":
                                subNodesParam.Remove(node);
                                return;

                            case "up":
                                {
                                    // Example: a step at index 2 of a four-item list is removed
                                    // and inserted at index 1. At index 0 the list stays as it is.
                                    int index = subNodesParam.IndexOf(node);
                                    if (index > 0)
                                    {
                                        subNodesParam.RemoveAt(index);
                                        subNodesParam.Insert(index - 1, stepNode);
                                    }

                                    return;
                                }

                            case "down":
                                {
                                    int index = subNodesParam.IndexOf(node);
                                    // Example: a step at index 1 of four moves to index 2. The
                                    // last item, at index 3, fails 3 < 3 and stays in place.
                                    if (index < subNodesParam.Count - 1)
                                    {
                                        subNodesParam.RemoveAt(index);
                                        subNodesParam.Insert(index + 1, stepNode);
                                    }

                                    return;
                                }

                            case "set":
                                stepNode.Name = this.txtName.Text;
                                return;
                        }
                    }
                }
            }
        }

        #endregion TreeView Events

        #region Validation Methods

        /// <summary>
        /// Only an exactly empty name is rejected; whitespace passes. strGrouporStep begins the
        /// message, so "Group" gives "Group name can not be blank."
        /// </summary>
        private bool ValidateStepOrGroupForProperties(string strGrouporStep)
        {
            if (this.txtName.Text == "")
            {
                System.Windows.MessageBox.Show(strGrouporStep + " name can not be blank.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.txtName.Focus();
                return false;
            }

            return true;
        }

        #endregion Validation Methods

        #region "Property Tab"

        /// <summary>
        /// Shows the group details panel and fills name, description and the expanded check box
        /// from the group's XML attributes; missing attributes give empty text or unchecked. If no
        /// group has that Id, the panel is shown but the fields keep their previous values.
        /// </summary>
        private void DisplayPropertiesForGroup(int groupId)
        {
            this.groupBoxSteporGroupDetails.Visibility = Visibility.Visible;
            this.groupboxAddStep.Visibility = Visibility.Collapsed;
            string xPath = "//group[@Id=" + groupId + "]";
            XmlNode xmlnodeGroup = this.xmlDoc.SelectSingleNode(xPath);
            if (xmlnodeGroup != null)
            {
                if (xmlnodeGroup.Attributes["name"] != null)
                    this.txtName.Text = xmlnodeGroup.Attributes["name"].Value;
                else
                    this.txtName.Text = string.Empty;

                if (xmlnodeGroup.Attributes["description"] != null)
                    this.txtdesc.Text = xmlnodeGroup.Attributes["description"].Value;
                else
                    this.txtdesc.Text = string.Empty;

                // bool.Parse accepts only "true" or "false", in any case and with surrounding
                // whitespace; any other expanded value throws, and the selection handler catches
                // and logs it.
                if (xmlnodeGroup.Attributes["expanded"] != null)
                    this.chkexp.IsChecked = bool.Parse(xmlnodeGroup.Attributes["expanded"].Value);
                else
                    this.chkexp.IsChecked = false;

                // Name and description can be edited in MyTemplates templates, and in VMware
                // templates only when a key file exists. Other types keep their current enabled
                // state.
                OSOT.Common.TemplateType type = this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type;
                switch (type)
                {
                    case OSOT.Common.TemplateType.VMware:
                        string strKeyFileName = string.Empty;
                        IsEnabledGroupPropertiesEdit(ExistKeyFile(this.SelectedTemplateFileViewModel, out strKeyFileName));
                        break;

                    case OSOT.Common.TemplateType.MyTemplates:
                        IsEnabledGroupPropertiesEdit(true);
                        break;
                }
            }
        }

        private void IsEnabledGroupPropertiesEdit(bool bEnable)
        {
            this.txtName.IsEnabled = bEnable;
            this.txtdesc.IsEnabled = bEnable;
        }

        /// <summary>
        /// Shows the details panel for a step and greys out the up or down button when the step's
        /// XML element has no following or preceding sibling. This method only disables and never
        /// enables them. XmlNode siblings include comments and text nodes, so such a node beside a
        /// step counts as a sibling here.
        /// </summary>
        private void DisplayPropertiesForStep(int stepId)
        {
            this.groupboxAddStep.Visibility = Visibility.Collapsed;
            this.groupBoxSteporGroupDetails.Visibility = Visibility.Visible;
            XmlNode xmlStep = this.xmlDoc.SelectSingleNode("//step[@Id=" + stepId + "]");
            if (xmlStep == null) return;
            if (xmlStep.NextSibling == null)
            {
                this.btnDown.IsEnabled = false;
                this.imgDownArrow.Opacity = 0.5;
            }
            if (xmlStep.PreviousSibling == null)
            {
                this.btnUp.IsEnabled = false;
                this.imgUpArrow.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Copies both text boxes into the group's name and description attributes, creating them
        /// if absent, then renames the matching tree item. It uses the same top-level-first search
        /// as txtName_TextChanged. Nothing happens when no group has that Id.
        /// </summary>
        private void SetPropertiesForGroup(int groupId)
        {
            XmlNode xmlNodeGrp = this.xmlDoc.SelectSingleNode("//group[@Id=" + groupId + "]");

            if (xmlNodeGrp != null)
            {
                if (((XmlNode)(xmlNodeGrp)).Attributes["name"] != null)
                    ((XmlNode)(xmlNodeGrp)).Attributes["name"].Value = this.txtName.Text;
                else
                {
                    XmlAttribute xmlatigraName = xmlDoc.CreateAttribute("name");

                    if (xmlatigraName != null)
                    {
                        xmlatigraName.Value = this.txtName.Text;
                        ((XmlNode)(xmlNodeGrp)).Attributes.Append(xmlatigraName);
                    }
                }

                if (((XmlNode)(xmlNodeGrp)).Attributes["description"] != null)
                    ((XmlNode)(xmlNodeGrp)).Attributes["description"].Value = this.txtdesc.Text;
                else
                {
                    XmlAttribute xmlatigradesc = xmlDoc.CreateAttribute("description");
                    if (xmlatigradesc != null)
                    {
                        xmlatigradesc.Value = this.txtdesc.Text;
                        ((XmlNode)(xmlNodeGrp)).Attributes.Append(xmlatigradesc);
                    }
                }

                foreach (Group group in this.Groups)
                {
                    if (group.Id == groupId)
                    {
                        group.Name = this.txtName.Text;

                        break;
                    }

                    ModifyItemSource("set", group.SubNodes, groupId);
                }
            }
        }

        #endregion "Property Tab"

        #region "Steps - tab start"

        /// <summary>
        /// Loads one step into the step editor. It copies the step element as the root of a fresh
        /// xmlDocAddStep, which feeds the preview, and fills every field from the original
        /// element's attributes. The form is then set to update mode with its Update and Discard
        /// buttons disabled. Errors are logged and shown in a message box. Field editability is set
        /// after the try block, and a missing step returns before that point, so then it is not
        /// changed.
        /// </summary>
        private void FillNodeInformationWithGroupBox(int stepId)
        {
            try
            {
                this.flagAddActionIsExist = false;
                // Replacing xmlDocAddStep on every load makes sure the preview never holds the
                // previous step as well.
                this.xmlDocAddStep = new XmlDocument();
                XmlNode xmlStep = this.xmlDoc.SelectSingleNode("//step[@Id=" + stepId + "]");
                if (xmlStep == null) return;

                XmlNode xmlNodeClone = xmlStep;

                // The parent group must have a name attribute; if it does not, this throws, and
                // the catch shows the error.
                this.lblGroupName.Content = xmlStep.ParentNode.Attributes["name"].Value;
                // ImportNode with deep set to true copies the step and all its children into
                // xmlDocAddStep, so the preview and later edits do not touch xmlDoc.
                xmlNodeClone = xmlDocAddStep.ImportNode(xmlStep, true);
                xmlDocAddStep.AppendChild(xmlNodeClone);

                XmlNode xmlClonedStep = xmlDocAddStep.SelectSingleNode("//step");

                // Removing the Id attribute and appending it again moves Id to the end of the
                // cloned step's attribute list, with the same value.
                string strId = string.Empty;
                if (xmlClonedStep.Attributes["Id"] != null)
                {
                    strId = xmlClonedStep.Attributes["Id"].Value;
                    xmlClonedStep.Attributes.Remove(xmlClonedStep.Attributes["Id"]);
                }
                XmlAttribute xmlatigraName = xmlDocAddStep.CreateAttribute("Id");
                if (xmlatigraName != null)
                {
                    xmlatigraName.Value = strId;
                    xmlClonedStep.Attributes.Append(xmlatigraName);
                }

                if (xmlStep.Attributes["name"] != null)
                    this.txtaddStepName.Text = xmlStep.Attributes["name"].Value;
                else
                    this.txtaddStepName.Text = string.Empty;

                if (xmlStep.Attributes["description"] != null)
                    this.txtaddStepDesc.Text = xmlStep.Attributes["description"].Value;
                else
                    this.txtaddStepDesc.Text = string.Empty;

                if (xmlStep.Attributes["osReleaseId"] != null)
                    this.txtaddStepOsReleaseId.Text = xmlStep.Attributes["osReleaseId"].Value;
                else
                    this.txtaddStepOsReleaseId.Text = string.Empty;

                this.gbOsReleaseIdCaption.Visibility = Visibility.Collapsed;

                if (xmlStep.Attributes["category"] != null)
                {
                    string strCategory = xmlStep.Attributes["category"].Value;
                    // The category is compared in lower case: "Recommended" selects 0, "optional"
                    // selects 1, and any other value selects 2. A missing category selects 0.
                    this.cmbAddStepType.SelectedIndex = (strCategory.ToLower() == "recommended") ? 0 : ((strCategory.ToLower() == "optional") ? 1 : 2);
                }
                else
                    this.cmbAddStepType.SelectedIndex = 0;
                this.cmbRunOnOS.Items.Clear();
                if (xmlStep.Attributes["runOnOs"] != null)
                {
                    this.cmbRunOnOS.Items.Clear();
                    // The runOnOs value is turned into pairs by GetOSFilterlist. Each key becomes
                    // an item's displayed content and each value its Tag.
                    Dictionary<string, string> OSFilterList = objStepXMLBAL.GetOSFilterlist(xmlStep.Attributes["runOnOs"].Value.ToString());
                    foreach (KeyValuePair<string, string> OSFilter in OSFilterList)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = OSFilter.Key;
                        item.Tag = OSFilter.Value;
                        this.cmbRunOnOS.Items.Add(item);
                    }
                }
                this.cmbRunOnOS.SelectedIndex = 0;

                if (xmlStep.Attributes["defaultSelected"] != null)
                {
                    string strdefaultSelected = xmlStep.Attributes["defaultSelected"].Value;
                    // Only "true", in any case, selects index 0; any other value selects 1, while
                    // a missing attribute also selects 0.
                    this.cmbDefaultSelected.SelectedIndex = ((strdefaultSelected.ToLower() == "true") ? 0 : 1);
                }
                else
                    this.cmbDefaultSelected.SelectedIndex = 0;

                // Resetting the action type to its first entry comes before the existing action
                // parameters are read and fillParam runs for the selected add type.
                this.cmbActionType.SelectedIndex = 0;
                this.FillExistActionParamSet();

                object item1 = cmbAddType.SelectedItem;
                if (item1 != null)
                {
                    ComboBoxItem item2 = (ComboBoxItem)item1;
                    this.fillParam(item2.Content.ToString());
                }

                this.groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                this.groupboxAddStep.Visibility = Visibility.Visible;

                // flagAddInTemplate set to false, with the button labelled Update, puts the editor
                // in update mode for an existing step rather than adding a new one.
                this.flagAddInTemplate = false;

                this.btnAddStep.Content = "Update";
                this.btnAddStep.IsEnabled = false;
                this.btnAddStep.Visibility = Visibility.Collapsed;

                this.btnAddStepClear.Content = "Discard";
                this.btnAddStepClear.IsEnabled = false;

                // Only the presence of isRebootRequired is checked: any value selects index 0, and
                // absence selects 1.
                if (xmlStep.Attributes["isRebootRequired"] != null)
                {
                    this.cmbIsRebootRequired.SelectedIndex = 0;
                }
                else
                {
                    xmlStep.Attributes.Remove(xmlStep.Attributes["isRebootRequired"]);
                    this.cmbIsRebootRequired.SelectedIndex = 1;
                }

                this.FillConditionParam(xmlStep);
                // Parsing the clone's InnerXml with XDocument and printing it gives indented XML
                // text for the preview box.
                var formattedStep = XDocument.Parse(this.xmlDocAddStep.InnerXml.ToString());
                txtPreview.Text = formattedStep.ToString();
            }
            catch (Exception Ex)
            {
                Logger.Write(LogLevel.Debug, Ex);
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            // Step fields can be edited in MyTemplates templates, and in VMware templates only
            // when a key file exists.
            OSOT.Common.TemplateType type = this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type;
            switch (type)
            {
                case OSOT.Common.TemplateType.VMware:
                    string strKeyFileName = string.Empty;
                    IsEnabledStepDetailsEdit(ExistKeyFile(this.SelectedTemplateFileViewModel, out strKeyFileName));
                    break;

                case OSOT.Common.TemplateType.MyTemplates:
                    IsEnabledStepDetailsEdit(true);
                    break;
            }
        }

        private void IsEnabledStepDetailsEdit(bool bEnable)
        {
            this.txtaddStepName.IsEnabled = bEnable;
            this.txtaddStepDesc.IsEnabled = bEnable;
            this.txtaddStepOsReleaseId.IsEnabled = bEnable;
            this.cmbAddStepType.IsEnabled = bEnable;
            this.cmbIsRebootRequired.IsEnabled = bEnable;
            this.cmbRunOnOS.IsEnabled = bEnable;
            this.btnEditOS.IsEnabled = bEnable;
            this.cmbDefaultSelected.IsEnabled = bEnable;
            this.cmbActionType.IsEnabled = bEnable;
            this.cmbAddType.IsEnabled = bEnable;
            this.btnAddStepRemove.IsEnabled = bEnable;
        }

        #endregion "Steps - tab end"

        #region ContextMenu events

        /// <summary>
        /// Disables every item in both context menus of a group; used for VMware templates without
        /// a key file.
        /// </summary>
        private void DisabaledGroupContextMenu(ContextMenu txtImageMenu, ContextMenu txtMenu)
        {
            foreach (MenuItem menuItem in txtImageMenu.Items)
            {
                menuItem.IsEnabled = false;
            }

            foreach (MenuItem menuItem in txtMenu.Items)
            {
                menuItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets a group's context menus and Remove button when editing is allowed. The group with
        /// Id 1 cannot be removed, and Up and Down are never offered for groups. The menu items are
        /// only ever disabled here, never enabled again.
        /// </summary>
        private void EnabaledGroupContextMenu(ContextMenu txtImageMenu, ContextMenu txtMenu, int groupId)
        {
            if (groupId == 1)
            {
                this.btnRemove.IsEnabled = false;//disable button.
            }
            else
            {
                this.btnRemove.IsEnabled = true;
            }
            foreach (MenuItem menuItem in txtImageMenu.Items)
            {
                // Header is compared as an object with Equals, so the match is exact and
                // case-sensitive against the menu text.
                if ((groupId == 1) && (menuItem.Header.Equals("Remove")))
                {
                    menuItem.IsEnabled = false; //disable 'Remove' item in 'More'
                }
                if (menuItem.Header.Equals("Down") || menuItem.Header.Equals("Up"))
                {
                    menuItem.IsEnabled = false;
                }
            }

            foreach (MenuItem menuItem in txtMenu.Items)
            {
                if (groupId == 1) //disable 'Remove' and 'Up' menu item for first Phase group.
                {
                    if (menuItem.Header.Equals("Remove") || menuItem.Header.Equals("Down") || menuItem.Header.Equals("Up"))
                    {
                        menuItem.IsEnabled = false;
                    }
                }
                else if (menuItem.Header.Equals("Down") || menuItem.Header.Equals("Up"))
                {
                    menuItem.IsEnabled = false;
                }
            }
        }

        private void DisabledStepContextMenu(ContextMenu txtImageMenu, ContextMenu txtMenu)
        {
            foreach (MenuItem menuItem in txtImageMenu.Items)
            {
                menuItem.IsEnabled = false;
            }

            foreach (MenuItem menuItem in txtMenu.Items)
            {
                menuItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disables Up or Down in both menus when the step's XML element has no following or
        /// preceding sibling. The step is assumed to be in xmlDoc; if the lookup returns null,
        /// reading NextSibling throws and the right-click handler shows the error.
        /// </summary>
        private void EnabledStepContextMenu(Step selectedStep, ContextMenu txtImageMenu, ContextMenu txtMenu)
        {
            //disable the item 'Up' and 'Down' while a group or a step doesn't have sibling node.
            XmlNode selectedXmlStep = this.xmlDoc.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");
            XmlNode nextSibling = selectedXmlStep.NextSibling;
            XmlNode previousSibling = selectedXmlStep.PreviousSibling;
            foreach (MenuItem menuItem in txtImageMenu.Items)
            {
                if ((nextSibling == null) && (menuItem.Header.Equals("Down")))
                {
                    menuItem.IsEnabled = false;
                }
                if ((previousSibling == null) && (menuItem.Header.Equals("Up")))
                {
                    menuItem.IsEnabled = false;
                }
            }
            foreach (MenuItem menuItem in txtMenu.Items)
            {
                if ((nextSibling == null) && (menuItem.Header.Equals("Down")))
                {
                    menuItem.IsEnabled = false;
                }
                if ((previousSibling == null) && (menuItem.Header.Equals("Up")))
                {
                    menuItem.IsEnabled = false;
                }
            }
        }

        #endregion ContextMenu events

        #region Keyboard Events

        /// <summary>
        /// Right-clicking a tree item selects its group or step first, then sets the context menus
        /// of the item's first Image and TextBlock. The same template-type and key-file rules
        /// decide whether the menus are enabled or disabled. A step is also loaded into the step
        /// editor at once. Any exception is shown in a message box.
        /// </summary>
        private void trv_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeViewItem selectedTreeviewItem = sender as TreeViewItem;

                if (selectedTreeviewItem != null)
                {
                    object objHeader = selectedTreeviewItem.Header;
                    if (objHeader is Group)
                    {
                        Group selectedGroup = (Group)selectedTreeviewItem.Header;
                        // Setting IsSelected on the model makes the right-clicked node the
                        // selected one before its menu opens.
                        selectedGroup.IsSelected = true;
                        int groupId = selectedGroup.Id;
                        Image templateImage = FindVisualChild<Image>(selectedTreeviewItem);
                        TextBlock textBlock = FindVisualChild<TextBlock>(selectedTreeviewItem);

                        if (null != templateImage && null != textBlock)
                        {
                            ContextMenu txtImageMenu = templateImage.ContextMenu;
                            ContextMenu txtMenu = textBlock.ContextMenu;

                            if (txtImageMenu != null && txtMenu != null)
                            {
                                OSOT.Common.TemplateType type = this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type;
                                switch (type)
                                {
                                    case OSOT.Common.TemplateType.VMware:
                                        string strKeyFileName = string.Empty;
                                        if (ExistKeyFile(this.SelectedTemplateFileViewModel, out strKeyFileName))
                                        {
                                            EnabaledGroupContextMenu(txtImageMenu, txtMenu, groupId);
                                        }
                                        else
                                        {
                                            DisabaledGroupContextMenu(txtImageMenu, txtMenu);
                                        }
                                        break;

                                    case OSOT.Common.TemplateType.MyTemplates:
                                        EnabaledGroupContextMenu(txtImageMenu, txtMenu, groupId);
                                        break;
                                }
                            }
                        }
                    }
                    else if (objHeader is Step)
                    {
                        Step selectedStep = (Step)selectedTreeviewItem.Header;
                        selectedStep.IsSelected = true;
                        FillNodeInformationWithGroupBox(selectedStep.Id);
                        Image stepImage = FindVisualChild<Image>(selectedTreeviewItem);
                        TextBlock textBlock = FindVisualChild<TextBlock>(selectedTreeviewItem);

                        if (null != stepImage && null != textBlock)
                        {
                            ContextMenu txtImageMenu = stepImage.ContextMenu;
                            ContextMenu txtMenu = textBlock.ContextMenu;

                            if (txtImageMenu != null && txtMenu != null)
                            {
                                OSOT.Common.TemplateType type = this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type;
                                switch (type)
                                {
                                    case OSOT.Common.TemplateType.VMware:
                                        string strKeyFileName = string.Empty;
                                        if (ExistKeyFile(this.SelectedTemplateFileViewModel, out strKeyFileName))
                                        {
                                            EnabledStepContextMenu(selectedStep, txtImageMenu, txtMenu);
                                        }
                                        else
                                        {
                                            DisabledStepContextMenu(txtImageMenu, txtMenu);
                                        }
                                        break;

                                    case OSOT.Common.TemplateType.MyTemplates:
                                        EnabledStepContextMenu(selectedStep, txtImageMenu, txtMenu);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Searches the visual tree under obj depth first and returns the first element of type
        /// childItem. Each child is checked before its own descendants, and the whole subtree of
        /// one child is searched before the next child. It returns null when no such element
        /// exists.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
 where childItem : DependencyObject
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

        #endregion Keyboard Events
    }
}
