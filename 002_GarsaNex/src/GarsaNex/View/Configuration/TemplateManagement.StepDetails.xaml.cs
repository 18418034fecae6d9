/*
 * Keeps the "add step" form of the template management page and the in-memory step document
 * xmlDocAddStep in step with each other, and handles a few template file tasks. Each editable
 * control has a focus flag that its GotFocus handler sets and its LostFocus handler clears, and
 * the matching change handler acts only while that flag is true. A value that code assigns while
 * the control lacks focus therefore does not reach SetStep. SetStep copies the control values onto
 * the step element and refreshes the XML preview. While an existing step is being edited
 * (flagAddInTemplate false), the change handlers also mark the tree's selected Step as changed and
 * enable Reset. The OS and release filter dialogs return their results through the combo fillers.
 * AddStep_Click resets everything to start a new step under the selected group.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using GarsaNex.Common;
using GarsaNex.LocalTemplate;
using MessageBox = System.Windows.MessageBox;
using RegistryHive = Microsoft.Win32.RegistryHive;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBox = System.Windows.Controls.TextBox;

namespace GarsaNex.View.Configuration {
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page {

        /// <summary>
        /// Copies noLess and noGreater from the parameter node into the text boxes placed in rows 1
        /// and 2 of gridActionParam. The grid row is the only link between an XML element and its
        /// text box. First() throws InvalidOperationException if no TextBox sits in that row.
        /// </summary>
        private void FillDiskCheckProperties(XmlNode xmlNodeParams)
        {
            if(xmlNodeParams != null)
            {
                // ".//" searches all descendants of the parameter node, so the element may be
                // nested at any depth, and the first match in document order is used.
                XmlNode noLessNode = xmlNodeParams.SelectSingleNode(".//noLess");
                if(noLessNode != null)
                {
                    var tbnoLessValue = gridActionParam.Children.Cast<UIElement>()
                        .OfType<TextBox>()
                        .Where(c => Grid.GetRow(c) == 1)
                        .First();
                    tbnoLessValue.Text = noLessNode.InnerText;
                }

                XmlNode noGreaterNode = xmlNodeParams.SelectSingleNode(".//noGreater");
                if (noGreaterNode != null)
                {
                    var tbnoGreaterValue = gridActionParam.Children.Cast<UIElement>()
                        .OfType<TextBox>()
                        .Where(c => Grid.GetRow(c) == 2)
                        .First();
                    tbnoGreaterValue.Text = noGreaterNode.InnerText;
                }
            }
        }
        /// <summary>
        /// Same row-based lookup as the disk check: programName goes into the TextBox in row 1.
        /// Nothing is written when the node or the element is absent.
        /// </summary>
        private void FillProgramCheckProperties(XmlNode xmlNodeParams)
        {
            if (xmlNodeParams != null)
            {
                XmlNode programNameNode = xmlNodeParams.SelectSingleNode(".//programName");
                if (programNameNode != null)
                {
                    var tbProgramNameValue = gridActionParam.Children.Cast<UIElement>()
                        .OfType<TextBox>()
                        .Where(c => Grid.GetRow(c) == 1)
                        .First();
                    tbProgramNameValue.Text = programNameNode.InnerText;
                }
            }
        }

        private void FillRunOnOsCombo(string strRunOnOsValue)
        {
            try
            {
                // The combo is cleared first, so an empty string leaves it empty, and SetStep then
                // removes the runOnOs attribute.
                cmbRunOnOS.Items.Clear();
                if (strRunOnOsValue != String.Empty)
                {
                    
                    List<string> ListRunOnOsValue = new List<string>(strRunOnOsValue.Split('\u0002'));
                    if (ListRunOnOsValue != null)
                    {
                        foreach (string strTmp in ListRunOnOsValue)
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = strTmp.Split('\u0004')[1];
                            item.Tag = strTmp.Split('\u0004')[0];
                            cmbRunOnOS.Items.Add(item);
                        }
                        // Runs only after every entry has been added, so the first parsed entry is
                        // the one shown.
                        cmbRunOnOS.SelectedIndex = 0;
                    }
                }
            }
            
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void FillRunOnReleaseVersionCombo(string strRunOnOsValue)
        {
            try
            {
                
                if (strRunOnOsValue != String.Empty)
                {

                    
                    var ListRunOnOsValue = new List<string>(strRunOnOsValue.Split('\u0002'));
                    if (ListRunOnOsValue != null)
                    {
                        foreach (string strTmp in ListRunOnOsValue)
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = strTmp.Split('\u0004')[1];
                            item.Tag = strTmp.Split('\u0004')[0];
                            
                        }
                        
                    }
                }
            }

            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the release version filter dialog for the current step. It passes in the step's
        /// osReleaseId attribute or, when that is missing, a new empty one. On OK, and only when
        /// the step has a name, it marks the selected tree Step as changed and rewrites the XML
        /// through SetStep.
        /// </summary>
        private void btnEditReleaseVer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = treeViewTemplate.SelectedItem;

                XmlNode addStepOSNode = null;
                // For a Step selected in the tree, the node is looked up by its Id attribute.
                // Otherwise the first step element in the document is used, which is the step
                // being built in add mode.
                if(item is Step)
                {
                    var selectedStep =  (Step) treeViewTemplate.SelectedItem;
                    // The Id is spliced unquoted into the XPath, so an Id of 5 gives
                    // "//step[@Id=5]", which XPath compares as a number.
                    addStepOSNode = xmlDocAddStep.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");
                }
                else
                {
                    addStepOSNode = xmlDocAddStep.SelectSingleNode("//step");
                }

                

                XmlAttribute addStepRunOnOsAttr = null;
                if(addStepOSNode!= null)
                {
                    addStepRunOnOsAttr = addStepOSNode.Attributes["osReleaseId"];
                }

                // The new attribute is not appended to any node. It only carries an empty value
                // into the dialog.
                if (addStepRunOnOsAttr == null)
                {
                        addStepRunOnOsAttr = xmlDocAddStep.CreateAttribute("osReleaseId");
                        string runOsAttrValue = String.Empty;
                        
                        addStepRunOnOsAttr.Value = runOsAttrValue;
                }

                ReleaseVersionSelection wd = null;
                // A CustomException raised while the dialog is built is shown with its own caption
                // and ends the handler before any dialog opens.
                try
                {
                    wd = new ReleaseVersionSelection(addStepRunOnOsAttr);
                }
                catch (CustomException ex)
                {
                    MessageBox.Show(ex.Message, "Operating System Filter Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
               

                // Any result other than OSSELECTION_OK leaves the form and the XML untouched.
                if (wd.ShowDialog() == ReleaseVersionSelection.WindowAction.OSSELECTION_OK)
                {
                    FillRunOnReleaseVersionCombo(wd.GetResult());
                    // With an empty name nothing is written. SetStep would otherwise disable the
                    // action controls and move focus back to the name box.
                    if (txtaddStepName.Text.Equals(""))
                    {
                        return;
                    }
                    // Only a Step selected in the tree is marked changed.
                    var step = treeViewTemplate.SelectedItem as Step;
                    if (step != null)
                        step.IsChanged = true;
                    SetStep();
                    
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the OS filter dialog with a runOnOs attribute built from the tags of the current
        /// cmbRunOnOS items. On OK it refills the combo from the dialog result and, when the step
        /// has a name, calls SetStep to write the new list into the XML.
        /// </summary>
        private void btnEditOS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = treeViewTemplate.SelectedItem;

                XmlNode addStepOSNode = null;
                if (item is Step)
                {
                    var selectedStep = (Step)treeViewTemplate.SelectedItem;
                    addStepOSNode = xmlDocAddStep.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");
                }
                else
                {
                    addStepOSNode = xmlDocAddStep.SelectSingleNode("//step");
                }

                

                XmlAttribute addStepRunOnOsAttr = null;
                if (addStepOSNode != null)
                {
                    addStepRunOnOsAttr = addStepOSNode.Attributes["runOnOs"];
                }
                

                addStepRunOnOsAttr = xmlDocAddStep.CreateAttribute("runOnOs");
                if (addStepRunOnOsAttr != null)
                {
                    
                        string runOsAttrValue = String.Empty;
                        // Joins the item Tags with commas: items tagged A and B give "A,B", and an
                        // empty combo gives an empty string.
                        foreach (ComboBoxItem item2 in cmbRunOnOS.Items)
                        {

                            if (runOsAttrValue == String.Empty)
                            {
                                runOsAttrValue = item2.Tag.ToString();
                            }
                            else
                            {
                                runOsAttrValue = runOsAttrValue + "," + item2.Tag.ToString();
                            }
                        }

                        addStepRunOnOsAttr.Value = runOsAttrValue;
                }

                // Same construction guard as the release version dialog: a CustomException is
                // reported and the dialog is never shown.
                OSSelection wd = null;
                try
                {
                    wd = new OSSelection(addStepRunOnOsAttr);
                }
                catch (CustomException ex)
                {
                    MessageBox.Show(ex.Message, "Operating System Filter Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (wd.ShowDialog() == OSSelection.WindowAction.OSSELECTION_OK)
                {
                    FillRunOnOsCombo(wd.GetResult());
                    if (txtaddStepName.Text.Equals(""))
                    {
                        return;
                    }
                    SetStep();
                }
            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The flag is true only between GotFocus and LostFocus. Text assigned by code while the
        /// box lacks focus, such as the reset in AddStep_Click, therefore does not trigger SetStep.
        /// </summary>
        private void txtaddStepName_GotFocus(object sender, RoutedEventArgs e)
        {
            bAddStepNameFocus = true;
        }

        
        private void txtaddStepName_LostFocus(object sender, RoutedEventArgs e)
        {

            bAddStepNameFocus = false;
        }

        /// <summary>
        /// Unlike the other change handlers, this one calls SetStep even when the name becomes
        /// empty. That lets SetStep disable the action controls as soon as the name is cleared.
        /// </summary>
        private void txtaddStepName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bAddStepNameFocus)
            {
                SetStep();

                // Add becomes available once there is a name and SetStepActionParams has recorded
                // a real action.
                if (!txtaddStepName.Text.Equals("") && flagAddActionIsExist)
                {
                    btnAddStep.IsEnabled = true;
                }
                // In edit mode the tree's selection must be a Step, because the direct cast throws
                // otherwise. The new name is copied onto that Step so the tree shows it.
                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step) treeViewTemplate.SelectedItem;
                    selectedObject.Name = txtaddStepName.Text;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }
            }
            
        }

        /// <summary>
        /// An empty or null value is accepted. Otherwise the value must match one of four shapes
        /// built from four-digit numbers: "1000+", "1000+, !(1100, 1200)", "1000-2000" or
        /// "1000-2000, !(1100)". A three-digit value such as "100+" fails.
        /// </summary>
        private bool ValidateOsReleaseIdTextSyntax(string value)
        {
            if (string.IsNullOrEmpty(value))
                return true;

            string onlyValidPattern = "^\\d{4,4}[+]$";

            // Whitespace may appear around the comma and inside the parentheses. Commas between
            // the excluded numbers are optional, because each one matches zero or one time.
            string list1ValidPattern = "^\\d{4,4}[+][\\s]*[,][\\s]*[!][(]([\\s]*\\d{4,4}[\\s]*[,]?[\\s]*)+[)]$";

            string range2ValidPattern = "^\\d{4,4}[-]\\d{4,4}$";

            string range2List3ValidPattern = "^\\d{4,4}[-]\\d{4,4}[\\s]*[,][\\s]*[!][(]([\\s]*\\d{4,4}[\\s]*[,]?[\\s]*)+[)]$";
            if (Regex.IsMatch(value, onlyValidPattern) ||
                Regex.IsMatch(value, list1ValidPattern) ||
                Regex.IsMatch(value, range2ValidPattern) ||
                Regex.IsMatch(value, range2List3ValidPattern))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Shows the help caption for the release id field when it is collapsed, and collapses it
        /// otherwise.
        /// </summary>
        private void ToggleOsReleaseIdCaption(object sender, RoutedEventArgs e)
        {
            if (gbOsReleaseIdCaption.Visibility.Equals(Visibility.Collapsed))
            {
                gbOsReleaseIdCaption.Visibility = Visibility.Visible;
            }
            else
                gbOsReleaseIdCaption.Visibility = Visibility.Collapsed;
        }

        private void txtaddStepOsReleaseId_GotFocus(object sender, RoutedEventArgs e)
        {
            bAddStepOsReleaseIdFocus = true;
        }

        /// <summary>
        /// The syntax check gives visible feedback only when the field is left: the caption is
        /// shown for invalid text and hidden for valid text.
        /// </summary>
        private void txtaddStepOsReleaseId_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!ValidateOsReleaseIdTextSyntax((sender as TextBox).Text))
            {
                
                gbOsReleaseIdCaption.Visibility = Visibility.Visible;

            }
            else
                gbOsReleaseIdCaption.Visibility = Visibility.Collapsed;
            bAddStepOsReleaseIdFocus = false;
        }

        /// <summary>
        /// This handler writes the text to the XML only when its syntax is valid. It still marks
        /// the step as changed even when the text is invalid.
        /// </summary>
        private void txtaddStepOsReleaseId_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bAddStepOsReleaseIdFocus)
            {
                if (ValidateOsReleaseIdTextSyntax((sender as TextBox).Text))
                {
                    SetStep();
                }

                // Add becomes available once the release id is non-empty and a real action exists.
                if (!txtaddStepOsReleaseId.Text.Equals("") && flagAddActionIsExist)
                {
                    btnAddStep.IsEnabled = true;
                }


                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step) treeViewTemplate.SelectedItem;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }

            }
        }

        private void txtaddStepDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            bAddStepDescFocus = true;
        }
        
        private void txtaddStepDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            bAddStepDescFocus = false;
        }

        /// <summary>
        /// With an empty name the handler returns before SetStep, so neither the XML nor the
        /// changed flag is touched.
        /// </summary>
        private void txtaddStepDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bAddStepDescFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                {
                    return;
                }
                SetStep();

                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step)treeViewTemplate.SelectedItem;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }

            }
        }

        private void cmbAddStepType_GotFocus(object sender, RoutedEventArgs e)
        {
            bAddStepTypeFocus = true;
        }

        private void cmbAddStepType_LostFocus(object sender, RoutedEventArgs e)
        {
            bAddStepTypeFocus = false;
        }

        /// <summary>
        /// Same pattern as the other combo handlers: it acts only under user focus, needs a
        /// non-empty name, rewrites the step XML and, in edit mode, marks the selected Step as
        /// changed.
        /// </summary>
        private void cmbAddStepType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bAddStepTypeFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                {
                    return;
                }
                SetStep();

                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step)treeViewTemplate.SelectedItem;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }

            }
        }

        private void cmbIsRebootRequired_GotFocus(object sender, RoutedEventArgs e)
        {
            bIsRebootRequiredFocus = true;
        }

        private void cmbIsRebootRequired_LostFocus(object sender, RoutedEventArgs e)
        {
            bIsRebootRequiredFocus = false;
        }

        /// <summary>
        /// The reboot combo's index is read by SetStep, where index 1 means no isRebootRequired
        /// attribute and index 0 means "true".
        /// </summary>
        private void cmbIsRebootRequired_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bIsRebootRequiredFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                {
                    return;
                }
                SetStep();

                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step)treeViewTemplate.SelectedItem;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }

            }
        }

        private void cmbRunOnOS_GotFocus(object sender, RoutedEventArgs e)
        {

            bRunOnOsFocus = true;
        }

        private void cmbRunOnOS_LostFocus(object sender, RoutedEventArgs e)
        {

            bRunOnOsFocus = false;
        }

        /// <summary>
        /// Fires when the user picks a different entry in cmbRunOnOS. SetStep rebuilds runOnOs from
        /// every item in the combo, not only the selected one.
        /// </summary>
        private void cmbRunOnOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bRunOnOsFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                {
                    return;
                }
                SetStep();

                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step)treeViewTemplate.SelectedItem;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }
            }
        }

        private void cmbDefaultSelected_GotFocus(object sender, RoutedEventArgs e)
        {
            bDefaultSelectedFocus = true;
        }

        private void cmbDefaultSelected_LostFocus(object sender, RoutedEventArgs e)
        {
            bDefaultSelectedFocus = false;
        }

        /// <summary>
        /// Writes the chosen defaultSelected text into the step through SetStep, with the same name
        /// and edit-mode rules as the other combos.
        /// </summary>
        private void cmbDefaultSelected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bDefaultSelectedFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                {
                    return;
                }
                SetStep();
                if (!flagAddInTemplate)
                {
                    var selectedObject = (Step)treeViewTemplate.SelectedItem;
                    selectedObject.IsChanged = true;
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    
                }

            }
        }

        /// <summary>
        /// Writes the form onto the first step element of xmlDocAddStep. If a step element exists,
        /// it updates the attributes already present and adds osReleaseId and defaultSelected when
        /// they are missing. If none exists, it builds a new element carrying name, description,
        /// osReleaseId, category and defaultSelected. It then sets the reboot and runOnOs
        /// attributes and refreshes the preview. Finally it enables or disables the action controls
        /// depending on whether the step has a name.
        /// </summary>
        private void SetStep()
        {
            try
            {
                ComboBoxItem addStepSelectedType = null;
                object sel = cmbAddStepType.SelectedItem;
                if (sel != null)
                {
                    addStepSelectedType = (ComboBoxItem) sel;
                }

                // "//step" takes the first step element in document order, whichever step the tree
                // has selected.
                XmlNode addstepTypeNode = xmlDocAddStep.SelectSingleNode("//step");
                

                if (addstepTypeNode != null)
                {
                    // In this branch, name and description are only updated; they are never
                    // created here.
                    if (addstepTypeNode.Attributes["name"] != null)
                    {
                        addstepTypeNode.Attributes["name"].Value = txtaddStepName.Text;
                    }

                    if (addstepTypeNode.Attributes["description"] != null)
                    {
                        addstepTypeNode.Attributes["description"].Value = txtaddStepDesc.Text;
                    }


                    if (addstepTypeNode.Attributes["osReleaseId"] != null)
                    {
                        addstepTypeNode.Attributes["osReleaseId"].Value = txtaddStepOsReleaseId.Text;
                    }
                    else
                    {
                        XmlAttribute att1 = xmlDocAddStep.CreateAttribute("osReleaseId");
                        if (att1 != null)
                        {
                            att1.Value = txtaddStepOsReleaseId.Text;
                            addstepTypeNode.Attributes.Append(att1);
                        }
                    }


                    // The category takes the selected type item's display text. It is written only
                    // when the attribute already exists and a type is selected.
                    if (addstepTypeNode.Attributes["category"] != null)
                    {


                        ComboBoxItem addStepSelectedType2 = null;
                        object seltype2 = cmbAddStepType.SelectedItem;


                        if (seltype2 != null)
                        {
                            addStepSelectedType2 = (ComboBoxItem)seltype2;
                            addstepTypeNode.Attributes["category"].Value = addStepSelectedType2.Content.ToString();
                        }
                    }

                    if (addstepTypeNode.Attributes["defaultSelected"] != null)
                    {
                        if (cmbDefaultSelected.SelectedItem != null)
                        {
                            // The text written is the display Content of the selected combo item,
                            // not its index.
                            string defaultSelectedStr = ((ComboBoxItem)(cmbDefaultSelected.SelectedValue)).Content.ToString();
                            addstepTypeNode.Attributes["defaultSelected"].Value = defaultSelectedStr;

                        }
                    }
                    else
                    {
                        XmlAttribute att1 = xmlDocAddStep.CreateAttribute("defaultSelected");
                        if (att1 != null)
                        {
                            string defaultSelectedStr = ((ComboBoxItem)(cmbDefaultSelected.SelectedValue)).Content.ToString();
                            att1.Value = defaultSelectedStr;
                            addstepTypeNode.Attributes.Append(att1);
                        }
                    }



                    // Index 1 removes the attribute, and any other index sets it to "true", so a
                    // missing isRebootRequired means no reboot is needed.
                    if (addstepTypeNode.Attributes["isRebootRequired"] != null)
                    {
                        if (cmbIsRebootRequired.SelectedIndex == 1)
                        {
                            addstepTypeNode.Attributes.Remove(addstepTypeNode.Attributes["isRebootRequired"]);
                        }
                        else
                            addstepTypeNode.Attributes["isRebootRequired"].Value = "true";
                    }


                }
                else
                {
                    // CreateNode gives a detached element with no namespace. It is attached to the
                    // document further down.
                    addstepTypeNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "step", null);

                    XmlAttribute att1 = xmlDocAddStep.CreateAttribute("name");
                    if (att1 != null)
                    {
                        att1.Value = txtaddStepName.Text;
                        addstepTypeNode.Attributes.Append(att1);
                    }

                    XmlAttribute att2 = xmlDocAddStep.CreateAttribute("description");
                    if (att2 != null)
                    {
                        att2.Value = txtaddStepDesc.Text;
                        addstepTypeNode.Attributes.Append(att2);
                    }


                    XmlAttribute att3 = xmlDocAddStep.CreateAttribute("osReleaseId");
                    if (att3 != null)
                    {
                        att3.Value = txtaddStepOsReleaseId.Text;
                        addstepTypeNode.Attributes.Append(att3);


                    }

                    XmlAttribute att4 = xmlDocAddStep.CreateAttribute("category");
                    if (att4 != null)
                    {
                        att4.Value = addStepSelectedType.Content.ToString();
                        addstepTypeNode.Attributes.Append(att4);
                    }

                    XmlAttribute att5 = xmlDocAddStep.CreateAttribute("defaultSelected");
                    if (att5 != null)
                    {
                        string defaultSelectedStr = ((ComboBoxItem)(cmbDefaultSelected.SelectedValue)).Content.ToString();
                        att5.Value = defaultSelectedStr;
                        addstepTypeNode.Attributes.Append(att5);
                    }

                }

                // Index 0 asks for a reboot. Appending an attribute whose name the collection
                // already holds replaces the old one, so repeated calls do not duplicate
                // isRebootRequired.
                if (cmbIsRebootRequired.SelectedIndex == 0)
                {
                    XmlAttribute att2 = xmlDocAddStep.CreateAttribute("isRebootRequired");
                    if (att2 != null)
                    {
                        if (cmbIsRebootRequired.SelectedIndex == 1)
                        {
                            att2.Value = "none";
                        }
                        else
                            att2.Value = "true";
                        addstepTypeNode.Attributes.Append(att2);
                    }
                }

                // An empty OS combo removes runOnOs. Otherwise the item Tags are joined with
                // commas, so items tagged A and B give "A,B".
                if (cmbRunOnOS.Items.Count == 0)
                {
                    if (addstepTypeNode.Attributes["runOnOs"] != null)
                    {
                        addstepTypeNode.Attributes.Remove(addstepTypeNode.Attributes["runOnOs"]);
                    }


                }
                else
                {
                    string runOsAttrValue = String.Empty;
                    foreach (ComboBoxItem item in cmbRunOnOS.Items)
                    {

                        if (runOsAttrValue == String.Empty)
                        {
                            runOsAttrValue = item.Tag.ToString();
                        }
                        else
                        {
                            runOsAttrValue = runOsAttrValue + "," + item.Tag.ToString();
                        }
                    }

                    if (addstepTypeNode.Attributes["runOnOs"] != null)
                    {

                        addstepTypeNode.Attributes["runOnOs"].Value = runOsAttrValue;
                    }
                    else
                    {
                        XmlAttribute addStepRunOnOsAttr = xmlDocAddStep.CreateAttribute("runOnOs");
                        if (addStepRunOnOsAttr != null)
                        {
                            addStepRunOnOsAttr.Value = runOsAttrValue;
                            addstepTypeNode.Attributes.Append(addStepRunOnOsAttr);
                        }
                    }
                }



                xmlDocAddStep.AppendChild(addstepTypeNode);
                // Parsing the InnerXml into an XDocument and calling ToString produces indented
                // XML for the preview. A parse failure lands in the catch below.
                XDocument xDoc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                
                txtPreview.Text = xDoc.ToString();
                // Without a name, every action control is disabled and focus returns to the name
                // box, so no action can be attached to an unnamed step.
                if (txtaddStepName.Text.Equals(""))
                {
                    cmbActionType.IsEnabled = false;
                    cmbAddType.IsEnabled = false;

                    btnActionParamSet.IsEnabled = false;
                    btnAddStep.IsEnabled = false;
                    btnAddStepClear.IsEnabled = false;
                    cmbEnablerule.IsEnabled = false;
                    txtaddStepName.Focus();
                }
                else
                {
                    cmbActionType.IsEnabled = true;
                    cmbAddType.IsEnabled = true;
                    cmbEnablerule.IsEnabled = true;
                    btnActionParamSet.IsEnabled = true;
                    btnAddStepClear.IsEnabled = true;
                    
                    // Add is re-enabled here only in edit mode and only once a real action has
                    // been recorded.
                    if (flagAddActionIsExist && !flagAddInTemplate)
                    {
                        btnAddStep.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Validates the type details for the five known type names and returns without any change
        /// if validation fails. A type name outside those five skips validation. The method then
        /// checks whether the action element has a real child and updates the Add button and the
        /// edit-mode change markers.
        /// </summary>
        private void SetStepActionParams()
        {
            try
            {
                object sel = cmbAddType.SelectedItem;
                if (sel != null)
                {
                    ComboBoxItem selectedItem = (ComboBoxItem) sel;
                    switch (selectedItem.Content.ToString())
                    {
                        case "Registry":
                            if (!validateTypeDetails("Registry"))
                            {
                                return;
                            }
                            break;
                        case "Service":
                            if (!validateTypeDetails("Service"))
                            {
                                return;
                            }
                            break;
                        case "ShellExecute":
                            if (!validateTypeDetails("ShellExecute"))
                            {
                                return;
                            }
                            break;
                        case "SchTasks":
                            if (!validateTypeDetails("SchTasks"))
                            {
                                return;
                            }
                            break;
                        case "Custom Check":
                            if (!validateTypeDetails("Custom Check"))
                            {
                                return;
                            }
                            break;
                    }
                    btnAddStepRemove.IsEnabled = true;
                    btnAddStepClear.IsEnabled = true;


                    XmlNode actionChildren = xmlDocAddStep.SelectSingleNode("//action");
                    if (actionChildren != null)
                    {
                        XmlNodeList testchildren = actionChildren.ChildNodes;
                        foreach (XmlNode node in testchildren)
                        {
                            // customRollback and customOptimization children do not count as an
                            // action. Any other child sets flagAddActionIsExist, and this method
                            // never clears it again.
                            if (node.Name != "customRollback" && node.Name != "customOptimization")
                            {
                                flagAddActionIsExist = true;
                                btnAddStep.IsEnabled = true;

                            }
                        }
                    }

                    if (!flagAddActionIsExist)
                    {
                        btnAddStep.IsEnabled = false;
                    }

                    if (!flagAddInTemplate)
                    {
                        bStepModified = true;
                        btnReset.IsEnabled = true;

                        // In edit mode the selection must be a Step; it is marked as changed so
                        // the tree reflects the edit.
                        var selectedObject = (Step) treeViewTemplate.SelectedItem;
                        selectedObject.IsChanged = true;
                    }
                }
                
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }


       



        /// <summary>
        /// Does anything only when a Group is selected. It starts a new, empty step document, shows
        /// the add panel with the group's name, resets every step and action field, and switches to
        /// add mode by setting flagAddInTemplate.
        /// </summary>
        private void AddStep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (treeViewTemplate.SelectedItem is Group)
                {
                    // A new XmlDocument discards any step that was being built.
                    xmlDocAddStep = new XmlDocument();
                    
                    Group gr2 = (Group) treeViewTemplate.SelectedItem;
                    gr2.IsSelected = true; 
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Visible;

                    lblGroupName.Content = gr2.Name;

                    IsEnabledStepDetailsEdit(true);


                    txtaddStepName.Text = "";
                    txtaddStepDesc.Text = "";
                    txtaddStepOsReleaseId.Text = "";
                    cmbAddStepType.SelectedIndex = 0;
                    btnStepSet.IsEnabled = true;

                    btnAddStepClear.IsEnabled = false;
                    btnAddStepRemove.IsEnabled = false;
                
                    cmbActionType.SelectedIndex = 0;
                    cmbAddType.SelectedIndex = 0; 
                    btnAddStep.Visibility = Visibility.Visible;
                    btnAddStep.Content = "Add";
                    btnAddStep.IsEnabled = false;
                    flagAddInTemplate = true; 
                    btnAddStepClear.Content = "Clear";
                    btnActionParamSet.IsEnabled = false;

                    btnAddStepRemove.IsEnabled = false;
                    cmbActionType.IsEnabled = false;
                    cmbAddType.IsEnabled = false;
                    // Index 1 means no reboot; SetStep then leaves isRebootRequired out.
                    cmbIsRebootRequired.SelectedIndex = 1;
                    cmbEnablerule.IsEnabled = false;

                    cmbRunOnOS.Items.Clear();

                    // Resets only the first ComboBox named cmbCmdType, then stops the search.
                    foreach (UIElement child in gridActionParam.Children)
                    {
                        if (child is ComboBox)
                        {
                            ComboBox elemName = (ComboBox)child;
                            if (elemName.Name.Equals("cmbCmdType"))
                            {
                                elemName.SelectedIndex = 0;
                                break;
                            }
                            
                        }
                    }




                    // Re-enables every control in the action parameter grid and empties each of
                    // its text boxes.
                    foreach (UIElement child in gridActionParam.Children)
                    {
                        child.IsEnabled = true;
                        if (child is TextBox)
                        {
                            TextBox elemName = (TextBox)child;
                            elemName.Text = "";
                        }

                    }
                    SetDefaultConditonParam();
                    txtPreview.Text = "";
                    // Cleared so that Add stays disabled until SetStepActionParams finds a real
                    // action for the new step.
                    flagAddActionIsExist = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads the template XML, reads its template info and looks for a key file named after the
        /// template Id in the template's own folder. For example, a template at dir/a.xml with Id X
        /// needs dir/X.key. The ref argument is replaced only when that file exists; otherwise it
        /// keeps its incoming value.
        /// </summary>
        private bool ExistKeyFile(string templateFilePath, ref LocalTemplateInfo localTemplInfo)
        {
            bool bExistKeyFile = false;
            string templateFileDirPath = System.IO.Path.GetDirectoryName(templateFilePath);

            XmlDocument xdoc = new XmlDocument();
            // Load throws for a missing or malformed file, and this method does not catch the
            // exception.
            xdoc.Load(templateFilePath);
            LocalTemplateInfo templInfo = LocalTemplateManager.GetTemplateInfoFromXML(xdoc);
            string temporaryTemplate = templInfo.Id;
            // A template with an empty Id returns false without touching the file system.
            if (temporaryTemplate != string.Empty)
            {
                string keyFileName = temporaryTemplate + ".key";
                string keyFilePath = System.IO.Path.Combine(templateFileDirPath, keyFileName);
                if (File.Exists(keyFilePath))
                {
                    localTemplInfo = templInfo;
                    bExistKeyFile = true;
                }
            }

            return bExistKeyFile;
        }
        /// <summary>
        /// Gives the node a fresh uid from GenerateUID, overwriting any uid it already has or
        /// appending a new attribute.
        /// </summary>
        private void addId2Node(XmlDocument xmlDoc, XmlNode node)
        {
            string uid = LocalTemplateManager.GenerateUID();
            if (node.Attributes["uid"] != null)
                node.Attributes["uid"].Value = uid;
            else
            {
                XmlAttribute att = xmlDoc.CreateAttribute("uid");
                att.Value = uid;
                node.Attributes.Append(att);
            }
        }


        /// <summary>
        /// Lets the user choose one XML file and passes its bare name and full path to
        /// BtnImport_ClickAction. Cancelling the dialog returns without doing anything else.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            string strFilePath = string.Empty;
            string strFileName = string.Empty;
            System.Windows.Forms.OpenFileDialog theDialog = new System.Windows.Forms.OpenFileDialog();
            // The dialog starts in the process's current directory. RestoreDirectory puts the
            // current directory back after the dialog closes.
            theDialog.InitialDirectory = Environment.CurrentDirectory;
            theDialog.Filter = "XML files (*.xml)|*.xml";
            theDialog.FilterIndex = 1;
            theDialog.RestoreDirectory = true;

            using (theDialog)
            {
                if (theDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    strFilePath = theDialog.FileName;
                    strFileName = theDialog.SafeFileName;
                }
                else
                    return;
            }

            // Runs after the using block has disposed the dialog; by then only the two copied
            // strings are needed.
            BtnImport_ClickAction(strFileName, strFilePath);

        }
    }
}
