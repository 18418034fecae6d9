/*
 * Drives the template editor's add-step panel and the tree's add-group command, keeping the XML
 * template and the bound Group tree in step. menuAddStep_Click opens a blank step form for a group
 * and sets flagAddInTemplate, which btnAddStepClear_Click later reads to choose between resetting
 * that blank form and reloading a selected step after the user confirms. menuAddGroup_Click opens
 * or focuses a single AddGroup window, and the public AddGroupDetails inserts a new group beside
 * or under the currently selected group, in both xmlDoc and the Groups collections.
 * FillActionParamGridWithControl rebuilds gridActionParam with the inputs for one action type, and
 * ClearActionParam empties those inputs again. The methods share page-wide state with the rest of
 * the partial class: xmlDoc, xmlDocAddStep, the nodeId counter and several flags. Most handlers
 * catch any exception and show its message in an error box instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using GarsaNex.Common;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {   

        #region Tree Menu
        /// <summary>
        /// Opens the add-step panel for the group whose context menu was clicked. The sender must
        /// be a MenuItem whose DataContext is a Group, or the casts throw and the catch below
        /// reports the error.
        /// </summary>
        private void menuAddStep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                    // A fresh document for the step being built, so nothing from a previously
                    // edited step carries over.
                    xmlDocAddStep = new XmlDocument();
                    MenuItem selectMenu = (MenuItem)sender;
                    Group group = (Group)selectMenu.DataContext;

                    // Marks the clicked group as selected, since the context menu can be opened on
                    // a group other than the current selection.
                    group.IsSelected = true;
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Visible;
                    lblGroupName.Content = group.Name;
                    txtaddStepName.Text = "";
                    txtaddStepDesc.Text = "";
                    txtaddStepOsReleaseId.Text = "";
                    cmbAddStepType.SelectedIndex = 0;
                    btnStepSet.IsEnabled = true;
                    btnAddStepClear.IsEnabled = false;
                    btnAddStepRemove.IsEnabled = false;
                    cmbAddType.SelectedIndex = 0;
                    cmbActionType.SelectedIndex = 0;
                    // For a blank form the Add button is shown with the caption "Add" but left
                    // disabled.
                    btnAddStep.Visibility = Visibility.Visible;
                    btnAddStep.Content = "Add";
                    btnAddStep.IsEnabled = false;
                    // Puts the panel into add mode; btnAddStepClear_Click checks this flag to
                    // decide whether Clear simply blanks the form or offers to discard edits to an
                    // existing step.
                    flagAddInTemplate = true;
                    btnAddStepClear.Content = "Clear";
                    btnActionParamSet.IsEnabled = false;
                    btnAddStepRemove.IsEnabled = false;
                    cmbAddType.IsEnabled = false;
                    cmbActionType.IsEnabled = false;
                    // Uses the same index 1 as btnAddStepClear_Click, so both resets leave the
                    // reboot choice the same.
                    cmbIsRebootRequired.SelectedIndex = 1;
                    // Drops any OS entries left from the previous step.
                    cmbRunOnOS.Items.Clear();
                    // Only TextBox children are emptied; check boxes, combo boxes and the layout
                    // that FillActionParamGridWithControl last built stay as they were.
                    foreach (var item in gridActionParam.Children)
                    {
                        if (item is TextBox)
                        {
                            TextBox textBox = (TextBox)item;
                            textBox.Text = "";
                        }
                    }
                    txtPreview.Text = "";
                    flagAddActionIsExist = false;

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Acts only when a Group is selected in the tree; with a Step or nothing selected the
        /// click does nothing. At most one AddGroup window is opened, and an open one is brought
        /// forward instead.
        /// </summary>
        private void menuAddGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (treeViewTemplate.SelectedItem is Group)
                {

                    Group group = (Group)treeViewTemplate.SelectedItem;
                    bool bExist = false;
                    // The loop does not stop at the first match, so every open AddGroup window
                    // gets activated.
                    foreach (Window tmpWindow in Application.Current.Windows)
                    {
                        if (tmpWindow is AddGroup)
                        {
                            bExist = true;
                            tmpWindow.Activate();
                        }
                    }
                    if (bExist == false)
                    {
                        // The new window is given this page as its constructor argument.
                        AddGroup w = new AddGroup(this);
                        w.Show();

                    }
                }


            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public void AddGroupDetails(string groupName, string desc, bool level)
        {
            try
            {
                Group nodeToAdd = new Group();
                // Pre-increment, so nodeId always holds the last id handed out and the new group
                // never reuses it.
                nodeToAdd.Id = ++nodeId;

                // If nothing is selected the cast yields null and group.Id below throws; a
                // selected Step fails the cast. Both end in the error box.
                Group group = (Group)treeViewTemplate.SelectedItem;
                // Takes the first group element in document order whose Id attribute equals the
                // selected group's id.
                XmlNode node = xmlDoc.SelectSingleNode("//group[@Id=" + group.Id.ToString() + "]");
                XmlNode myNewNode = xmlDoc.CreateNode(XmlNodeType.Element, "group", null);
                XmlAttribute myAttributeName = xmlDoc.CreateAttribute("name");
                if (myAttributeName != null)
                {
                    myAttributeName.Value = groupName;
                    myNewNode.Attributes.Append(myAttributeName);
                }
                XmlAttribute myAttributeDesc = xmlDoc.CreateAttribute("description");
                if (myAttributeDesc != null)
                {
                    myAttributeDesc.Value = desc;
                    myNewNode.Attributes.Append(myAttributeDesc);
                }
                XmlAttribute myAttributeId = xmlDoc.CreateAttribute("Id");
                if (myAttributeId != null)
                {
                    myAttributeId.Value = nodeToAdd.Id.ToString();
                    myNewNode.Attributes.Append(myAttributeId);
                }
                // When no element matches, the XML stays unchanged, but the tree is still updated
                // below.
                if (node != null)
                {
                    if (level.Equals(true))
                    {
                        // A sibling is appended as the last child of the parent element, not
                        // directly after the selected group.
                        if (node.ParentNode != null) node.ParentNode.AppendChild(myNewNode);
                    }
                    else
                    {
                        node.AppendChild(myNewNode);
                    }
                }


                nodeToAdd.Name = groupName;
                // Any added group enables the Reset button.
                btnReset.IsEnabled = true;
                if (level.Equals(true))
                {
                    // The new group is also kept in groupNodeForAdd.
                    groupNodeForAdd = nodeToAdd;
                    groupNodeForAdd.IsSelected = true;

                    // Walks the top-level groups. If the selected group is one of them, the new
                    // group is appended to Groups, matching the XML append at the end of the
                    // parent. Otherwise each earlier top-level item's SubNodes are passed to
                    // ModifyItemSource together with the selected id.
                    foreach (Group item in Groups)
                    {
                        if (item != null)
                        {
                            Group _item = item as Group;
                            if (_item.Id.Equals(group.Id))
                            {
                                Groups.Add(groupNodeForAdd);
                                // Leaves the loop right after adding to Groups, so the enumerator
                                // never advances over the collection it just changed.
                                break;
                            }
                            ModifyItemSource("add", item.SubNodes, group.Id);
                        }

                    }

                }
                else
                {
                    // Creates the child list the first time a group receives a child.
                    if (group.SubNodes == null)
                    {
                        group.SubNodes = new ObservableCollection<object>();
                    }
                    nodeToAdd.IsSelected = true;
                    group.SubNodes.Add(nodeToAdd);

                    // Expands the parent so the new, selected child is visible.
                    group.IsExpanded = true;
                }

                // Records that the group structure changed since it was loaded.
                bGroupModified = true;

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        #endregion

        #region AddStep
        /// <summary>
        /// Only hides the panel; its fields and xmlDocAddStep keep their values, and
        /// menuAddStep_Click resets them the next time it runs.
        /// </summary>
        private void btnCloseStep_Click(object sender, RoutedEventArgs e)
        {
            groupboxAddStep.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// In add mode this blanks the form; otherwise it asks for confirmation and reloads the
        /// selected step from stored data. The blank reset differs from menuAddStep_Click: it
        /// re-enables btnEditOS, disables cmbEnablerule and leaves the Add button's caption,
        /// visibility and the cmbAddType and cmbActionType indices unchanged.
        /// </summary>
        private void btnAddStepClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (flagAddInTemplate == true)
                {
                    // ClearActionParam runs first because it enables btnActionParamSet,
                    // btnAddStepRemove and cmbAddType; the lines after it disable them again, so
                    // the final state is the one set here.
                    ClearActionParam();
                    cmbRunOnOS.Items.Clear();
                    btnStepSet.IsEnabled = true;
                    // Enabled here but disabled again below, so Clear ends up disabled on a blank
                    // form.
                    btnAddStepClear.IsEnabled = true;
                    btnEditOS.IsEnabled = true;
                    txtPreview.Text = "";
                    txtaddStepName.Text = "";
                    txtaddStepDesc.Text = "";
                    txtaddStepOsReleaseId.Text = "";
                    cmbAddStepType.SelectedIndex = 0;
                    btnAddStep.IsEnabled = false;
                    btnActionParamSet.IsEnabled = false;
                    btnAddStepRemove.IsEnabled = false;
                    cmbAddType.IsEnabled = false;
                    cmbActionType.IsEnabled = false;
                    btnAddStepClear.IsEnabled = false;
                    cmbIsRebootRequired.SelectedIndex = 1;
                    cmbEnablerule.IsEnabled = false;
                    xmlDocAddStep = new XmlDocument();

                }
                else
                {
                    // Edit mode: the tree selection must be a Step, or the cast throws and the
                    // error box appears. Answering No leaves everything as it is.
                    if (System.Windows.Forms.MessageBox.Show("Are you sure you want to discard changes made?", "Information", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information).Equals(System.Windows.Forms.DialogResult.Yes))
                    {
                        Step step = (Step)treeViewTemplate.SelectedItem;
                        // Refills the group box from the stored step with this id, replacing the
                        // user's unsaved edits.
                        FillNodeInformationWithGroupBox(step.Id);
                        // Copies the reloaded name back onto the tree item, so its label drops any
                        // edited name as well.
                        step.Name = txtaddStepName.Text;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Empties the action parameter inputs and removes the required-field marker named
        /// lblStarFlag. Nothing is cleared unless cmbAddType has a selected item.
        /// </summary>
        private void ClearActionParam()
        {
            try
            {
                if (gridActionParam != null)
                {
                    // The buttons and cmbAddType are enabled whether or not the clearing below
                    // takes place.
                    btnActionParamSet.IsEnabled = true;
                    btnAddStepRemove.IsEnabled = true;
                    cmbAddType.IsEnabled = true;
                }
                ComboBoxItem cmbSelectedItem = null;
                if (cmbAddType != null)
                {
                    object tmpObj = cmbAddType.SelectedItem;
                    if (tmpObj != null)
                    {
                        cmbSelectedItem = (ComboBoxItem)tmpObj;
                    }
                }

                if (cmbSelectedItem != null)
                {
                    // Only TextBox contents are cleared; combo box selections and check box states
                    // in the grid stay as they are.
                    foreach (object item in gridActionParam.Children)
                    {
                        if (item is TextBox)
                        {
                            TextBox textBox = (TextBox)item;
                            textBox.Text = "";
                        }
                    }
                    // Only labels placed in grid row 3 are checked, and at most one label named
                    // lblStarFlag is removed.
                    var lblFind = gridActionParam.Children.Cast<UIElement>()
                                                                .OfType<Label>()
                                                                .Where(c => Grid.GetRow(c) == 3);
                    Label findLabel = null;
                    foreach (Label label in lblFind)
                    {
                        if (label.Name.Equals("lblStarFlag"))
                        {
                            findLabel = label;
                            break;
                        }
                    }
                    if (findLabel != null)
                    {
                        gridActionParam.Children.Remove(findLabel);
                    }

                    // Resets the marker flag together with removing the label, so the two stay
                    // consistent.
                    flagAddTypeStar = false;
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same as ClearActionParam; any error is reported inside that method.
        /// </summary>
        private void btnActionpClear_Click(object sender, RoutedEventArgs e)
        {
            ClearActionParam();
        }

        /// <summary>
        /// Rebuilds gridActionParam for one action type. Each known type first clears the grid,
        /// then places captions in column 0, inputs in column 1 and red "*" markers for required
        /// inputs in column 2. An unknown type leaves the grid untouched. Event handlers go on the
        /// new controls, and the old controls are dropped when the grid is cleared.
        /// </summary>
        private void FillActionParamGridWithControl(string type)
        {
            try
            {
                if (gridActionParam != null)
                {
                    switch (type)
                    {
                        // Registry layout: row 0 holds the show-message check box in column 1, and
                        // row 1 holds the Command caption and a combo box with five registry
                        // commands.
                        case "Registry":
                            gridActionParam.Children.Clear();
                            CheckBox chbShowMsg = new CheckBox();
                            chbShowMsg.Content = "Show message only";
                            chbShowMsg.Height = 23;
                            Grid.SetRow(chbShowMsg, 0);
                            Grid.SetColumn(chbShowMsg, 1);

                            gridActionParam.Children.Add(chbShowMsg);
                            chbShowMsg.Checked += chbShowMessage_Checked;
                            chbShowMsg.Unchecked += chbShowMessage_Unchecked;
                            chbShowMsg.GotFocus += chbShowMessage_GotFocus;
                            chbShowMsg.LostFocus += chbShowMessage_LostFocus;

                            Label lblRegCommand = new Label();
                            lblRegCommand.Name = "lblCommand";
                            lblRegCommand.VerticalAlignment = VerticalAlignment.Center;
                            lblRegCommand.HorizontalAlignment = HorizontalAlignment.Right;
                            lblRegCommand.Margin = new Thickness(0, 0, 3, 0);
                            lblRegCommand.Content = "Command: ";
                            Grid.SetRow(lblRegCommand, 1);
                            Grid.SetColumn(lblRegCommand, 0);
                            ComboBox comboRegCmdType = new ComboBox();
                            comboRegCmdType.Name = "cmbCmdType";
                            comboRegCmdType.Height = 23;
                            // SelectionChanged is wired before the items are added, so setting
                            // SelectedIndex to 0 below raises cmbCmdType_SelectionChanged for ADD,
                            // after the combo box has joined the grid.
                            comboRegCmdType.SelectionChanged += cmbCmdType_SelectionChanged;
                            ComboBoxItem add = new ComboBoxItem();
                            add.Content = "ADD";
                            comboRegCmdType.Items.Add(add);
                            ComboBoxItem deleteKey = new ComboBoxItem();
                            deleteKey.Content = "DELETEKEY";
                            comboRegCmdType.Items.Add(deleteKey);
                            ComboBoxItem deleteValue = new ComboBoxItem();
                            deleteValue.Content = "DELETEVALUE";
                            comboRegCmdType.Items.Add(deleteValue);
                            ComboBoxItem load = new ComboBoxItem();
                            load.Content = "LOAD";
                            comboRegCmdType.Items.Add(load);
                            ComboBoxItem unLoad = new ComboBoxItem();
                            unLoad.Content = "UNLOAD";
                            comboRegCmdType.Items.Add(unLoad);
                            Grid.SetRow(comboRegCmdType, 1);
                            Grid.SetColumn(comboRegCmdType, 1);

                            gridActionParam.Children.Add(lblRegCommand);
                            gridActionParam.Children.Add(comboRegCmdType);
                            comboRegCmdType.SelectedIndex = 0;
                            break;
                        // Service layout: check box in row 0, a required service name text box in
                        // row 1 and the start-mode combo box in row 2.
                        case "Service":
                            gridActionParam.Children.Clear();
                            CheckBox chbShowMsgService = new CheckBox();
                            chbShowMsgService.Content = "Show message only";
                            chbShowMsgService.Height = 23;
                            Grid.SetRow(chbShowMsgService, 0);
                            Grid.SetColumn(chbShowMsgService, 1);

                            gridActionParam.Children.Add(chbShowMsgService);
                            chbShowMsgService.Checked += chbShowMessage_Checked;
                            chbShowMsgService.Unchecked += chbShowMessage_Unchecked;
                            chbShowMsgService.GotFocus += chbShowMessage_GotFocus;
                            chbShowMsgService.LostFocus += chbShowMessage_LostFocus;

                            Label lblServiceConf = new Label();
                            lblServiceConf.Name = "lblServiceName";
                            lblServiceConf.VerticalAlignment = VerticalAlignment.Center;
                            lblServiceConf.HorizontalAlignment = HorizontalAlignment.Right;
                            lblServiceConf.Margin = new Thickness(0, 0, 3, 0);
                            lblServiceConf.Content = "Service Name: ";
                            Grid.SetRow(lblServiceConf, 1);
                            Grid.SetColumn(lblServiceConf, 0);

                            Label labeltemp = new Label();
                            labeltemp.Content = "*";
                            labeltemp.VerticalAlignment = VerticalAlignment.Center;
                            labeltemp.HorizontalAlignment = HorizontalAlignment.Left;
                            labeltemp.Margin = new Thickness(0, 0, 3, 0);
                            labeltemp.Foreground = System.Windows.Media.Brushes.Red;
                            labeltemp.FontSize = 20;
                            Grid.SetRow(labeltemp, 1);
                            Grid.SetColumn(labeltemp, 2);

                            Label lblServiceStartModeConf = new Label();
                            lblServiceStartModeConf.Name = "lblStartMode";
                            lblServiceStartModeConf.VerticalAlignment = VerticalAlignment.Center;
                            lblServiceStartModeConf.HorizontalAlignment = HorizontalAlignment.Right;
                            lblServiceStartModeConf.Margin = new Thickness(0, 0, 3, 0);
                            lblServiceStartModeConf.Content = "Start Mode: ";
                            Grid.SetRow(lblServiceStartModeConf, 2);
                            Grid.SetColumn(lblServiceStartModeConf, 0);

                            TextBox txtServiceName = new TextBox();
                            txtServiceName.Height = 25;

                            Grid.SetRow(txtServiceName, 1);
                            Grid.SetColumn(txtServiceName, 1);

                            ComboBox comboServiceStartMode = new ComboBox();
                            comboServiceStartMode.Name = "cmbStartMode";
                            comboServiceStartMode.Height = 23;
                            ComboBoxItem auto = new ComboBoxItem();
                            auto.Content = "AUTO";
                            comboServiceStartMode.Items.Add(auto);
                            ComboBoxItem disabled = new ComboBoxItem();
                            disabled.Content = "DISABLED";
                            comboServiceStartMode.Items.Add(disabled);
                            ComboBoxItem manual = new ComboBoxItem();
                            manual.Content = "MANUAL";
                            comboServiceStartMode.Items.Add(manual);
                            Grid.SetRow(comboServiceStartMode, 2);
                            Grid.SetColumn(comboServiceStartMode, 1);
                            gridActionParam.Children.Add(lblServiceConf);
                            gridActionParam.Children.Add(lblServiceStartModeConf);
                            gridActionParam.Children.Add(txtServiceName);
                            gridActionParam.Children.Add(comboServiceStartMode);
                            gridActionParam.Children.Add(labeltemp);
                            // The default AUTO is selected before the SelectionChanged handler is
                            // attached, so cmbStartMode_SelectionChanged does not run for this
                            // initial choice.
                            comboServiceStartMode.SelectedIndex = 0;

                            txtServiceName.GotFocus += txtServiceName_GotFocus;
                            txtServiceName.TextChanged += txtServiceName_TextChanged;
                            txtServiceName.LostFocus += txtServiceName_LostFocus;
                            comboServiceStartMode.GotFocus += cmbStartMode_GotFocus;
                            comboServiceStartMode.SelectionChanged += cmbStartMode_SelectionChanged;
                            comboServiceStartMode.LostFocus += cmbStartMode_LostFocus;
                            break;
                        // ShellExecute layout: a single required command text box in row 0.
                        case "ShellExecute":
                            gridActionParam.Children.Clear();
                            Label lblShellExecutecmd = new Label();
                            lblShellExecutecmd.Name = "lblShellExecutecmd";
                            lblShellExecutecmd.VerticalAlignment = VerticalAlignment.Center;
                            lblShellExecutecmd.HorizontalAlignment = HorizontalAlignment.Right;
                            lblShellExecutecmd.Margin = new Thickness(0, 0, 3, 0);
                            lblShellExecutecmd.Content = "Command: ";
                            Grid.SetRow(lblShellExecutecmd, 0);
                            Grid.SetColumn(lblShellExecutecmd, 0);

                            Label shellExtemp = new Label();
                            shellExtemp.Content = "*";
                            shellExtemp.VerticalAlignment = VerticalAlignment.Center;
                            shellExtemp.HorizontalAlignment = HorizontalAlignment.Left;
                            shellExtemp.Margin = new Thickness(0, 0, 3, 0);
                            shellExtemp.Foreground = System.Windows.Media.Brushes.Red;
                            shellExtemp.FontSize = 20;
                            Grid.SetRow(shellExtemp, 0);
                            Grid.SetColumn(shellExtemp, 2);

                            TextBox txtShellExecutecmd = new TextBox();
                            txtShellExecutecmd.Height = 25;
                            Grid.SetRow(txtShellExecutecmd, 0);
                            Grid.SetColumn(txtShellExecutecmd, 1);

                            gridActionParam.Children.Add(lblShellExecutecmd);
                            gridActionParam.Children.Add(txtShellExecutecmd);
                            gridActionParam.Children.Add(shellExtemp);

                            txtShellExecutecmd.GotFocus += txtShellExecutecmd_GotFocus;
                            txtShellExecutecmd.TextChanged += txtShellExecutecmd_TextChanged;
                            txtShellExecutecmd.LostFocus += txtShellExecutecmd_LostFocus;
                            break;
                        // SchTasks layout: a required task name text box in row 0 and a required
                        // status combo box in row 1.
                        case "SchTasks":
                            gridActionParam.Children.Clear();
                            Label lbltaskName = new Label();
                            lbltaskName.Name = "lbltaskName";
                            lbltaskName.VerticalAlignment = VerticalAlignment.Center;
                            lbltaskName.HorizontalAlignment = HorizontalAlignment.Right;
                            lbltaskName.Margin = new Thickness(0, 0, 3, 0);
                            lbltaskName.Content = "Task Name: ";
                            Grid.SetRow(lbltaskName, 0);
                            Grid.SetColumn(lbltaskName, 0);
                            Label lblstatus = new Label();
                            lblstatus.Name = "lblstatus";
                            lblstatus.VerticalAlignment = VerticalAlignment.Center;
                            lblstatus.HorizontalAlignment = HorizontalAlignment.Right;
                            lblstatus.Margin = new Thickness(0, 0, 3, 0);
                            lblstatus.Content = "Status: ";
                            Grid.SetRow(lblstatus, 1);
                            Grid.SetColumn(lblstatus, 0);
                            TextBox txttaskName = new TextBox();
                            txttaskName.Height = 25;
                            txttaskName.ToolTip = "TaskName";
                            Grid.SetRow(txttaskName, 0);
                            Grid.SetColumn(txttaskName, 1);
                            // No SelectedIndex is set, so the status box starts empty until the
                            // user chooses ENABLED or DISABLED.
                            ComboBox combstatus = new ComboBox();
                            ComboBoxItem itmEnabled = new ComboBoxItem();
                            itmEnabled.Content = "ENABLED";
                            combstatus.Items.Add(itmEnabled);
                            ComboBoxItem itmDisabled = new ComboBoxItem();
                            itmDisabled.Content = "DISABLED";
                            combstatus.Items.Add(itmDisabled);
                            combstatus.Height = 23;
                            Grid.SetRow(combstatus, 1);
                            Grid.SetColumn(combstatus, 1);
                            Label lblstart = new Label();
                            lblstart.Content = "*";
                            lblstart.VerticalAlignment = VerticalAlignment.Center;
                            lblstart.HorizontalAlignment = HorizontalAlignment.Left;
                            lblstart.Margin = new Thickness(0, 0, 3, 0);
                            lblstart.Foreground = System.Windows.Media.Brushes.Red;
                            lblstart.FontSize = 20;
                            Grid.SetRow(lblstart, 0);
                            Grid.SetColumn(lblstart, 2);
                            Label lblstart1 = new Label();
                            lblstart1.Content = "*";
                            lblstart1.VerticalAlignment = VerticalAlignment.Center;
                            lblstart1.HorizontalAlignment = HorizontalAlignment.Left;
                            lblstart1.Margin = new Thickness(0, 0, 3, 0);
                            lblstart1.Foreground = System.Windows.Media.Brushes.Red;
                            lblstart1.FontSize = 20;
                            Grid.SetRow(lblstart1, 1);
                            Grid.SetColumn(lblstart1, 2);
                            gridActionParam.Children.Add(lbltaskName);
                            gridActionParam.Children.Add(lblstatus);
                            gridActionParam.Children.Add(txttaskName);
                            gridActionParam.Children.Add(combstatus);
                            gridActionParam.Children.Add(lblstart);
                            gridActionParam.Children.Add(lblstart1);
                            txttaskName.GotFocus += txtTaskName_GotFocus;
                            txttaskName.TextChanged += txtTaskName_TextChanged;
                            txttaskName.LostFocus += txtTaskName_LostFocus;
                            combstatus.GotFocus += combStatus_GotFocus;
                            combstatus.SelectionChanged += combStatus_SelectionChanged;
                            combstatus.LostFocus += combStatus_LostFocus;

                            break;

                        // Custom Check layout: one Target combo box in row 0 with three targets.
                        case "Custom Check":

                            gridActionParam.Children.Clear();
                            Label lblTarget = new Label();
                            lblTarget.Name = "lblTarget";
                            lblTarget.VerticalAlignment = VerticalAlignment.Center;
                            lblTarget.HorizontalAlignment = HorizontalAlignment.Right;
                            lblTarget.Margin = new Thickness(0, 0, 3, 0);
                            lblTarget.Content = "Target: ";
                            Grid.SetRow(lblTarget, 0);
                            Grid.SetColumn(lblTarget, 0);

                            ComboBox comboTarget = new ComboBox();
                            comboTarget.Name = "cmbTarget";
                            comboTarget.Height = 23;
                            // Wired before the selection is set, so setting SelectedIndex to 0
                            // below raises cmbTarget_SelectionChanged for "Disk Count" once the
                            // combo box is in the grid.
                            comboTarget.SelectionChanged += cmbTarget_SelectionChanged;
                            ComboBoxItem target1 = new ComboBoxItem();
                            target1.Content = "Disk Count";
                            comboTarget.Items.Add(target1);
                            ComboBoxItem target2 = new ComboBoxItem();
                            target2.Content = "Disk Space";
                            comboTarget.Items.Add(target2);
                            ComboBoxItem target3 = new ComboBoxItem();
                            target3.Content = "Installed Program";
                            comboTarget.Items.Add(target3);
                            Grid.SetRow(comboTarget, 0);
                            Grid.SetColumn(comboTarget, 1);

                            gridActionParam.Children.Add(lblTarget);
                            gridActionParam.Children.Add(comboTarget);
                            comboTarget.SelectedIndex = 0;

                            break;
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception thrown while the grid is being built is shown here, which can
                // leave the grid partly filled.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }


        #endregion
    }
}
