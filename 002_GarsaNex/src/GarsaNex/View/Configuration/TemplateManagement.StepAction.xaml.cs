/*
 * Edits one template step in a working XML document, xmlDocAddStep, and then copies the finished
 * step into the template document under the group selected in the tree. btnStepSet_Click writes
 * the step's attributes from the form, and fillParam loads or clears the action parameter boxes
 * for the chosen action. RemoveActionStep passes removal to objStepXMLBAL and refreshes the
 * preview. btnAddStep_Click imports the step into xmlDoc and adds a Step item to the tree. The
 * shared flags flagAddActionIsExist and flagAddInTemplate decide when the Add Step button is
 * enabled, and after a set or a removal txtPreview shows the working XML re-indented.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Forms;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Text.RegularExpressions;

using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Win32.TaskScheduler;

using GarsaNex.BAL;
using GarsaNex.Properties;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : System.Windows.Controls.Page
    {
        /// <summary>
        /// Chooses which node of xmlDocAddStep to compare with selectedItem from the action-type
        /// combo's text. Custom Optimization uses the first child of customOptimization, Custom
        /// RollBack uses the first child of customRollback, and any other type scans the children
        /// of the first action element. A match loads the boxes through FillActionParam and enables
        /// removal; no match empties them and disables removal.
        /// </summary>
        private void fillParam(string selectedItem)
        {
            ComboBoxItem selectedType = null;
            var combobojItem = cmbActionType.SelectedItem;
            if (combobojItem != null)
            {
                selectedType = (ComboBoxItem)combobojItem;
            }
            if (selectedType != null)
            {
                // Contains is used, so the item's content only has to include the phrase. With no
                // selection in the combo, selectedType stays null and no control changes.
                if (selectedType.Content.ToString().Contains("Custom Optimization"))
                {
                    XmlNode customOpt = xmlDocAddStep.SelectSingleNode("//customOptimization");

                    if (customOpt != null)
                    {
                        // Only the first child's inner XML is compared. If the customOptimization
                        // node is absent, the controls keep their current state.
                        if (customOpt.FirstChild.InnerXml == selectedItem)
                        {
                            FillActionParam(customOpt.FirstChild);
                            btnAddStepRemove.IsEnabled = true;
                        }
                        else
                        {
                            // reset the action param
                            foreach (var ctr in gridActionParam.Children)
                            {
                                // Only TextBox children are emptied; other controls in
                                // gridActionParam keep their values.
                                if (ctr is System.Windows.Controls.TextBox)
                                {
                                    System.Windows.Controls.TextBox ctrtxtbox = (System.Windows.Controls.TextBox)ctr;
                                    ctrtxtbox.Text = "";
                                }
                            }
                            btnActionParamSet.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                            cmbAddType.IsEnabled = true;
                        }
                    }
                }
                else if (selectedType.Content.ToString().Contains("Custom RollBack"))
                {
                    XmlNode customRoll = xmlDocAddStep.SelectSingleNode("//customRollback");

                    if (customRoll != null)
                    {
                        if (customRoll.FirstChild.InnerXml == selectedItem)
                        {
                            FillActionParam(customRoll.FirstChild);
                            btnAddStepRemove.IsEnabled = true;
                        }
                        else
                        {
                            // reset the action param
                            foreach (var ctr in gridActionParam.Children)
                            {
                                if (ctr is System.Windows.Controls.TextBox)
                                {
                                    System.Windows.Controls.TextBox ctrtxtbox = (System.Windows.Controls.TextBox)ctr;
                                    ctrtxtbox.Text = "";
                                }
                            }
                            btnActionParamSet.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                            cmbAddType.IsEnabled = true;
                        }
                    }
                }
                else
                {
                    XmlNode actionnode = xmlDocAddStep.SelectSingleNode("//action");

                    if(actionnode != null)
                    {
                        XmlNodeList xnl = actionnode.ChildNodes;

                        foreach (XmlNode node in xnl)
                        {
                            // Custom nodes are skipped here because the two branches above handle
                            // them. For example, with an action holding a type node "X" and a
                            // customRollback node, selecting "X" matches only the type node.
                            if(node.Name != "customRollback" && node.Name != "customOptimization")
                            {
                                // A matching child of any other name still sets
                                // flagAddActionIsExist, but only a node named type feeds
                                // FillActionParam.
                                if (node.InnerXml == selectedItem)
                                {
                                    flagAddActionIsExist = true;
                                    if (node.Name == "type")
                                    {
                                        FillActionParam(node);
                                    }
                                }
                            }
                        }

                        // These buttons are enabled whenever an action element exists, even
                        // without a match. The block below then disables removal if the flag is
                        // still false.
                        btnActionParamSet.IsEnabled = true;
                        btnAddStepRemove.IsEnabled = true;
                        cmbAddType.IsEnabled = true;
                    }
                    // The flag is only ever set in this method, so a true left from an earlier
                    // call also skips the reset. btnAddStep_Click clears it, and so does
                    // RemoveActionStep when combo index 0 is selected.
                    if (!flagAddActionIsExist)
                    {
                        // reset the action param
                        foreach (var ctr in gridActionParam.Children)
                        {
                            if (ctr is System.Windows.Controls.TextBox)
                            {
                                System.Windows.Controls.TextBox ctrtxtbox = (System.Windows.Controls.TextBox)ctr;
                                ctrtxtbox.Text = "";
                            }
                        }
                        btnActionParamSet.IsEnabled = true;
                        btnAddStepRemove.IsEnabled = false;
                        cmbAddType.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any change of action type reloads the parameter boxes through FillExistActionParamSet.
        /// </summary>
        private void cmbActionType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            FillExistActionParamSet();
        }

        /// <summary>
        /// After removal, Add Step stays enabled only while flagAddActionIsExist says an action is
        /// left. Clear is re-enabled, and the add-type combo goes back to its first entry.
        /// RemoveActionStep reports its own errors, so this catch covers only the control updates.
        /// </summary>
        private void btnAddStepRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoveActionStep();
                btnAddStepRemove.IsEnabled = false;
                if (!flagAddActionIsExist)
                    btnAddStep.IsEnabled = false;
                else
                    btnAddStep.IsEnabled = true;

                btnAddStepClear.IsEnabled = true;



                cmbAddType.SelectedIndex = 0;
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Removing action step 
        /// </summary>
        private void RemoveActionStep()
        {
            try
            {
                // The cast yields null when nothing is selected, and the method then returns with
                // the document unchanged.
                ComboBoxItem selectedType = (ComboBoxItem)cmbActionType.SelectedItem;

                if (selectedType == null)
                {
                    return;
                }


                // Index 0 of the action-type list clears the action-exists flag. Other indexes
                // leave it as it is, so removing a custom node does not change whether Add Step is
                // enabled.
                if (cmbActionType.SelectedIndex == 0)
                {
                    flagAddActionIsExist = false;
                }

                // The returned document replaces the working one, and the selected type's text
                // tells RemoveStep what to remove.
                xmlDocAddStep = objStepXMLBAL.RemoveStep(xmlDocAddStep, selectedType.Content.ToString());

                XmlNode actionNode = xmlDocAddStep.SelectSingleNode("//action");
                // With no action element left, the step cannot be added.
                if (actionNode == null)
                {
                    btnAddStep.IsEnabled = false;
                }

                // Parsing InnerXml into an XDocument and calling ToString gives indented text for
                // the preview. Parse throws on XML without a single root, and the catch below
                // shows that error.
                XDocument docPreview = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                txtPreview.Text = docPreview.ToString();

                ClearActionParam();
            }
            catch(Exception ex){
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
        }

        /// <summary>
        /// After the step is added, less and greater go back to the extremes of long, so the first
        /// later value is below one and above the other. The cleared action flag means the next
        /// step needs its own action.
        /// </summary>
        private void btnAddStep_Click(object sender, RoutedEventArgs e)
        {
            fillxmlForAddStep();
            btnReset.IsEnabled = true;
            less = long.MaxValue;
            greater = long.MinValue;
            flagAddActionIsExist = false;
            bGroupModified = true;
        }

        /// <summary>
        /// loading xml for add step (common version)
        /// </summary>
        private void fillxmlForAddStep()
        {
            try
            {
                // Nothing is added unless the page is in add-into-template mode.
                if (flagAddInTemplate)
                {
                    Group groupnode = (Group)treeViewTemplate.SelectedItem;

                    Step step = new Step();
                    step.Name = txtaddStepName.Text;
                    // nodeId is incremented and shared with the new step, so each added step takes
                    // the next id; for example, 41 becomes 42.
                    step.Id = nodeId = nodeId + 1;

                    // Finds the target group in the template document by its Id attribute, which
                    // the XPath compares as a number.
                    XmlNode xnode = xmlDoc.SelectSingleNode("//group[@Id=" + groupnode.Id.ToString() + "]");

                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, "step", null);
                    /******** Assign attribute Id to xmldocadd node ********/
                    XmlNode xmlAddNode = xmlDocAddStep.SelectSingleNode("//step");
                    // The Id is put on the working step before copying, so the XML copy and the
                    // tree item carry the same id.
                    XmlAttribute attribute = xmlDocAddStep.CreateAttribute("Id");
                    if (attribute != null)
                    {
                        attribute.Value = step.Id.ToString();
                        xmlAddNode.Attributes.Append(attribute);
                    }

                    if (xnode != null)
                    {
                        newNode = xmlAddNode;
                        // ImportNode with deep set to true makes a copy owned by xmlDoc; a node
                        // from another XmlDocument cannot be appended directly. If the group is
                        // not found, the XML is left alone but the tree still gets the step.
                        newNode = xnode.OwnerDocument.ImportNode(xmlAddNode, true);
                        xnode.AppendChild(newNode);
                    }

                    // The SubNodes collection is created on the group's first step. Both branches
                    // select the new step and expand the group.
                    if (groupnode.SubNodes == null)
                    {
                        groupnode.SubNodes = new ObservableCollection<object>();
                        step.IsSelected = true;
                        groupnode.IsExpanded = true;
                        groupnode.SubNodes.Add(step);
                    }
                    else
                    {
                        step.IsSelected = true;
                        groupnode.SubNodes.Add(step);
                        groupnode.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnStepSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an exactly empty name is rejected; a name of spaces passes.
                if (this.txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.txtaddStepName.Focus();

                    return;
                }

                ComboBoxItem step_type = null;
                var combo_type = cmbAddStepType.SelectedItem;

                if (combo_type != null)
                {
                    step_type = (ComboBoxItem)combo_type;
                }

                XmlNode stepNode = xmlDocAddStep.SelectSingleNode("//step");

                // For an existing step, only attributes already present are updated; a missing
                // name or description is not added here.
                if (stepNode != null)
                {
                    if (stepNode.Attributes["name"] != null)
                        stepNode.Attributes["name"].Value = txtaddStepName.Text;
                    if (stepNode.Attributes["description"] != null)
                        stepNode.Attributes["description"].Value = txtaddStepDesc.Text;
                    if (stepNode.Attributes["osReleaseId"] != null)
                        stepNode.Attributes["osReleaseId"].Value = txtaddStepOsReleaseId.Text;
                    if (stepNode.Attributes["category"] != null)
                    {
                        ComboBoxItem CateType = null;
                        var combobojItem = cmbAddStepType.SelectedItem;
                        if (combobojItem != null)
                        {
                            CateType = (ComboBoxItem)combobojItem;
                            stepNode.Attributes["category"].Value = CateType.Content.ToString();
                        }

                    }
                    if (stepNode.Attributes["isRebootRequired"] != null)
                    {
                        // Index 1 of the reboot combo means not specified, so the attribute is
                        // removed; any other index writes "true".
                        if (cmbIsRebootRequired.SelectedIndex == 1)
                        {
                            // Remove the isRebootRequired attribute, as it is not specified
                            stepNode.Attributes.Remove(stepNode.Attributes["isRebootRequired"]);
                        }
                        else
                        {
                            stepNode.Attributes["isRebootRequired"].Value = "true";
                        }
                    }
                }
                else
                {

                    // A new step gets name, description, osReleaseId and category, with the
                    // category taken from the step-type combo's content.
                    stepNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "step", null);

                    XmlAttribute node_name = xmlDocAddStep.CreateAttribute("name");
                    if (node_name != null)
                    {
                        node_name.Value = this.txtaddStepName.Text;
                        stepNode.Attributes.Append(node_name);
                    }
                    XmlAttribute node_desc = xmlDocAddStep.CreateAttribute("description");
                    if (node_desc != null)
                    {
                        node_desc.Value = this.txtaddStepDesc.Text;
                        stepNode.Attributes.Append(node_desc);
                    }
                    XmlAttribute node_osReleaseId = xmlDocAddStep.CreateAttribute("osReleaseId");
                    if (node_osReleaseId != null)
                    {
                        node_osReleaseId.Value = this.txtaddStepOsReleaseId.Text;
                        stepNode.Attributes.Append(node_osReleaseId);
                    }
                    XmlAttribute node_category = xmlDocAddStep.CreateAttribute("category");
                    if (node_category != null)
                    {
                        node_category.Value = step_type.Content.ToString();
                        stepNode.Attributes.Append(node_category);
                    }
                }

                // Index 0 appends isRebootRequired="true". XmlAttributeCollection.Append replaces
                // an attribute of the same name, so an existing step does not get a duplicate.
                if (cmbIsRebootRequired.SelectedIndex == 0)
                {
                    XmlAttribute attribute = xmlDocAddStep.CreateAttribute("isRebootRequired");
                    if (attribute != null)
                    {
                        if (cmbIsRebootRequired.SelectedIndex == 1)
                        {
                            attribute.Value = "none";
                        }
                        else
                        {
                            attribute.Value = "true";
                        }
                        stepNode.Attributes.Append(attribute);
                    }
                }

                // Add the Run On OS
                // Codition for check combobox has filled
                if (cmbRunOnOS.Items.Count != 0)
                {
                    // Joins the Tag of every item in cmbRunOnOS, not only the selected one, with
                    // commas; for example, tags 10 and 11 give "10,11". An empty list instead
                    // removes runOnOs.
                    String lstOS = String.Empty;
                    foreach (ComboBoxItem item in cmbRunOnOS.Items)
                    {
                        if (lstOS == String.Empty)
                        {
                            lstOS = item.Tag.ToString();
                        }
                        else
                        {
                            lstOS = lstOS + "," + item.Tag.ToString();
                        }
                    }
                    // An existing runOnOs value is overwritten; otherwise the attribute is created
                    // and appended.
                    if (stepNode.Attributes["runOnOs"] != null)
                    {
                        stepNode.Attributes["runOnOs"].Value = lstOS;
                    }
                    else
                    {
                        XmlAttribute node_runOnOS = xmlDocAddStep.CreateAttribute("runOnOs");
                        if (node_runOnOS != null)
                        {
                            node_runOnOS.Value = lstOS;
                            stepNode.Attributes.Append(node_runOnOS);
                        }
                    }
                }else if (stepNode.Attributes["runOnOs"] != null)
                    {
                        stepNode.Attributes.Remove(stepNode.Attributes["runOnOs"]);
                    }
                // A step element that already belongs to the document is moved to the end. A new
                // element can be added only while the document has no root, since XmlDocument
                // allows one.
                xmlDocAddStep.AppendChild(stepNode);

                XDocument docPreview = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                txtPreview.Text = docPreview.ToString();
                // Once the step is set, the action controls are unlocked so an action can be
                // attached.
                cmbActionType.IsEnabled = true;
                cmbAddType.IsEnabled = true;
                btnActionParamSet.IsEnabled = true;
                btnAddStepClear.IsEnabled = true;

                // The step can be added only when it already has an action and the page
                // is adding into a template.
                if (flagAddActionIsExist && flagAddInTemplate)
                {
                    btnAddStep.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


        }

        /// <summary>
        /// The parameter boxes are written into the step's action by SetStepActionParams.
        /// </summary>
        private void btnActionParamSet_Click(object sender, RoutedEventArgs e)
        {
            SetStepActionParams();
        }
    }
}
