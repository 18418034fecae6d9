/*
 * Checks the parameter controls of an action step on the template page and turns them into XML,
 * and reloads the parameter controls for a step that already has an action. validateTypeDetails
 * finds each control by its kind and grid row in gridActionParam and collects the values into a
 * string dictionary. It passes that dictionary, the action combo text and the type name to
 * objStepXMLBAL.FillStepParams, stores the returned document back in xmlDocAddStep and shows it in
 * txtPreview. On a failed check it disables btnAddStep and clears flagAddActionIsExist.
 * FillExistActionParamSet looks for a customOptimization, customRollback or action node in that
 * same xmlDocAddStep and either clears the parameters or hands the stored type name through
 * ChangeTypeComboSelection to fillParam. Error dialogs name System.Windows.Forms.MessageBox in
 * full because the short MessageBox name is aliased to the WPF class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.BAL;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Input;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Page = System.Windows.Controls.Page;
using TextBox = System.Windows.Controls.TextBox;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Checks the parameter controls for the given action type and collects them into a
        /// key/value dictionary. It then writes that into the step XML through FillStepParams and
        /// refreshes the preview. Returns false when a required text or selection is empty, in
        /// which case btnAddStep is disabled and flagAddActionIsExist is cleared, or after a caught
        /// exception. It returns true for a null type, no action combo selection, or an unknown
        /// type or command.
        /// An unknown type or command leaves the step XML and the preview as they were.
        /// </summary>
        bool validateTypeDetails(string type)
        {
            // Every control lookup below uses First, which throws InvalidOperationException when
            // no control of that kind sits in the requested row, so the grid layout for the chosen
            // type must match the row numbers used here.
            try
            {
                if (type != null)
                {
                    if (cmbActionType.SelectedItem != null)
                    {
                        // The text of the selected action item is passed as the action name to
                        // every FillStepParams call below; the cast assumes the combo holds
                        // ComboBoxItem objects.
                        ComboBoxItem msgCmbObj = (ComboBoxItem)cmbActionType.SelectedItem;

                        // Matching is exact and case-sensitive, so "Custom Check" needs its space
                        // and any other spelling falls through with a true result.
                        switch (type)
                        {
                            case "Registry":
                                #region Registry
                                // Collects every registry key in this dictionary; Add throws on a
                                // repeated key, so each key may be added only once per call.
                                Dictionary<string, string> dicRegParams = new Dictionary<string, string>();

                                // Row 0 of the registry layout is the message-only check box.
                                var regMsgOnly = (from c in gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>()
                                                  where Grid.GetRow(c) == 0
                                                  select c).First();
                                if (regMsgOnly != null)
                                {
                                    // IsChecked is a nullable bool, so ToString yields "True",
                                    // "False" or an empty string when the box is indeterminate.
                                    dicRegParams.Add("messageOnly", regMsgOnly.IsChecked.ToString());
                                }

                                // This case is only reached with type equal to "Registry", so the
                                // value stored here is always that word.
                                dicRegParams.Add("Registrytype", type);

                                // Row 1 holds the combo that picks the registry operation: ADD,
                                // LOAD, DELETEVALUE, DELETEKEY or UNLOAD.
                                var regCmb = (from c in gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>()
                                              where Grid.GetRow(c) == 1
                                              select c).First();
                                if (regCmb != null)
                                {
                                    // With no operation selected, the rest is skipped and the
                                    // method returns true without changing the step XML or the
                                    // preview.
                                    ComboBoxItem regCmbType = (ComboBoxItem)regCmb.SelectedItem;
                                    if (regCmbType != null)
                                    {
                                        string regType = regCmbType.Content.ToString();

                                        // The command key is added only when the message-only box
                                        // is explicitly unchecked; an indeterminate box leaves it
                                        // out.
                                        if (regMsgOnly != null && regMsgOnly.IsChecked == false)
                                        {
                                            dicRegParams.Add("command", regType);
                                        }

                                        // Picks the row of the HKU check box for the operation:
                                        // ADD gives row 6 and DELETEVALUE gives row 4; every other
                                        // operation keeps 0.
                                        int line = 0;
                                        if (regType.Equals("ADD"))
                                        {
                                            line = 6;
                                        }
                                        else if (regType.Equals("DELETEVALUE"))
                                        {
                                            line = 4;
                                        }

                                        // For LOAD, DELETEKEY and UNLOAD, line stays 0, so this
                                        // finds the same row-0 check box read as messageOnly and
                                        // skipForHku copies its value.
                                        var regChkbox = (from c in gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>()
                                                         where Grid.GetRow(c) == line
                                                         select c).First();
                                        if (regChkbox != null)
                                        {
                                            dicRegParams.Add("skipForHku", regChkbox.IsChecked.ToString());
                                        }

                                        // The dictionary accepts a null value; every registry
                                        // operation that writes XML carries this params key ahead
                                        // of its field keys.
                                        dicRegParams.Add("params", null);

                                        // Rows 2 and 3 are read once for all operations. Row 3 is
                                        // stored as valueName for ADD and DELETEVALUE and as
                                        // fileName for LOAD, and it is ignored by DELETEKEY and
                                        // UNLOAD.
                                        var regKeyName = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                          where Grid.GetRow(c) == 2
                                                          select c).First();

                                        var regvalueName = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                            where Grid.GetRow(c) == 3
                                                            select c).First();

                                        // An operation text that matches no case leaves the XML
                                        // and preview unchanged and the method returns true.
                                        switch (regType)
                                        {
                                            case "ADD":

                                                if (regKeyName != null)
                                                {
                                                    // For ADD, an empty key name shows an error and
                                                    // moves focus to the box. The empty value-name check
                                                    // that follows returns false without any message.
                                                    if (regKeyName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        System.Windows.Forms.MessageBox.Show("Please enter Key Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                                        regKeyName.Focus();
                                                        return false;
                                                    }
                                                    dicRegParams.Add("keyName", regKeyName.Text);
                                                }

                                                if (regvalueName != null)
                                                {
                                                    if (regvalueName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    dicRegParams.Add("valueName", regvalueName.Text);
                                                }

                                                // In the ADD layout row 4 is the value-type combo,
                                                // while the DELETEVALUE layout puts its HKU check
                                                // box in that row.
                                                var regTypeValue = (from c in gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>()
                                                                    where Grid.GetRow(c) == 4
                                                                    select c).First();
                                                // A row-4 combo with no selection gives an empty
                                                // value type, which fails in the empty check below.
                                                var regValueType = regTypeValue.SelectedItem != null ? ((ComboBoxItem)regTypeValue.SelectedItem).Content.ToString() : string.Empty;
                                                // The value type is either item text or an empty
                                                // string, so an unselected row-4 combo always ends
                                                // in the false branch below.
                                                if (regValueType != null)
                                                {
                                                    if (regValueType == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    dicRegParams.Add("type", regValueType);
                                                }
                                                // Row 5 data is optional: it is added only when the
                                                // text is non-empty, so an empty box produces no
                                                // data key rather than an empty one.
                                                var regData = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                               where Grid.GetRow(c) == 5
                                                               select c).First();
                                                if (regData != null)
                                                {
                                                    if (regData.Text != string.Empty)
                                                    {
                                                        dicRegParams.Add("data", regData.Text);
                                                    }
                                                }

                                                // FillStepParams returns the document that replaces
                                                // xmlDocAddStep, so later steps and
                                                // FillExistActionParamSet see the updated XML.
                                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicRegParams, msgCmbObj.Content.ToString(), type);
                                                // Re-parsing the inner XML through XDocument and
                                                // calling ToString gives an indented form for the
                                                // preview box.
                                                XDocument xdocreg = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                txtPreview.Text = xdocreg.ToString();
                                                break;
                                            case "LOAD":

                                                // LOAD requires both the key name and the row-3
                                                // text, and both checks fail without a message.
                                                if (regKeyName != null)
                                                {
                                                    if (regKeyName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    dicRegParams.Add("keyName", regKeyName.Text);
                                                }

                                                if (regvalueName != null)
                                                {
                                                    if (regvalueName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    // For LOAD the row-3 text is stored under fileName,
                                                    // not valueName.
                                                    dicRegParams.Add("fileName", regvalueName.Text);
                                                }

                                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicRegParams, msgCmbObj.Content.ToString(), type);
                                                XDocument xdocregLoad = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                txtPreview.Text = xdocregLoad.ToString();
                                                break;
                                            case "DELETEVALUE":

                                                // DELETEVALUE needs both the key name and the value
                                                // name, and each empty box shows its own error and
                                                // takes focus.
                                                if (regKeyName != null)
                                                {
                                                    if (regKeyName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        System.Windows.Forms.MessageBox.Show("Please enter Key Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                                        regKeyName.Focus();
                                                        return false;
                                                    }
                                                    dicRegParams.Add("keyName", regKeyName.Text);
                                                }

                                                if (regvalueName != null)
                                                {
                                                    if (regvalueName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        System.Windows.Forms.MessageBox.Show("Please enter Value.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                                        regvalueName.Focus();
                                                        return false;
                                                    }
                                                    dicRegParams.Add("valueName", regvalueName.Text);
                                                }
                                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicRegParams, msgCmbObj.Content.ToString(), type);
                                                XDocument xdocDelVal = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                txtPreview.Text = xdocDelVal.ToString();
                                                break;
                                            // DELETEKEY and UNLOAD share one branch that needs
                                            // only the key name; row 3 and any data are not read.
                                            case "DELETEKEY":
                                            case "UNLOAD":
                                                if (regKeyName != null)
                                                {
                                                    if (regKeyName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        System.Windows.Forms.MessageBox.Show("Please enter Key Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                                        regKeyName.Focus();
                                                        return false;
                                                    }
                                                    dicRegParams.Add("keyName", regKeyName.Text);
                                                }
                                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicRegParams, msgCmbObj.Content.ToString(), type);
                                                XDocument xdocKeyDel = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                txtPreview.Text = xdocKeyDel.ToString();
                                                break;
                                        }

                                    }
                                }
                                #endregion

                                // Leaving the Registry case after any operation, or after an empty
                                // operation combo, ends in the final return of true.
                                break;

                            case "Service":
                                #region Service
                                XmlNode xmlNodeParams = xmlDocAddStep.CreateNode(XmlNodeType.Element, "params", null);

                                // Service keys are messageOnly, type, params, serviceName and an
                                // optional startMode.
                                Dictionary<string, string> dicServiceParams = new Dictionary<string, string>();
                                // Row 0 of the service layout is the message-only check box, read
                                // the same way as in the registry layout.
                                var serviceMsgOnly = (from c in gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>()
                                                      where Grid.GetRow(c) == 0
                                                      select c).First();

                                if (serviceMsgOnly != null)
                                {
                                    dicServiceParams.Add("messageOnly", serviceMsgOnly.IsChecked.ToString());
                                }

                                var serviceName = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                   where Grid.GetRow(c) == 1
                                                   select c).First();

                                if (serviceName != null)
                                {
                                    // An empty service name shows an error, focuses the box and
                                    // returns false before any other key is added.
                                    if (serviceName.Text == string.Empty)
                                    {
                                        btnAddStep.IsEnabled = false;
                                        flagAddActionIsExist = false;
                                        System.Windows.Forms.MessageBox.Show("Please enter Service Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                        serviceName.Focus();
                                        return false;
                                    }
                                    // In this dictionary the type key holds the literal "Service",
                                    // whereas the Registry branch uses type for the registry value
                                    // type.
                                    dicServiceParams.Add("type", "Service");
                                    dicServiceParams.Add("params", null);
                                    dicServiceParams.Add("serviceName", serviceName.Text);
                                }
                                // Row 2 holds the start-mode combo. The start mode is optional and
                                // is added only when an item is selected.
                                var startType = (from c in gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>()
                                                 where Grid.GetRow(c) == 2
                                                 select c).First();

                                if (startType != null)
                                {
                                    ComboBoxItem startTypeValue = (ComboBoxItem)startType.SelectedItem;
                                    if (startTypeValue != null)
                                    {
                                        dicServiceParams.Add("startMode", startTypeValue.Content.ToString());
                                    }
                                }

                                // The Service branch writes XML once the service name passes,
                                // whether or not a start mode was chosen.
                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicServiceParams, msgCmbObj.Content.ToString(), type);
                                XDocument serviceDoc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                txtPreview.Text = serviceDoc.ToString();
                                break;
                            #endregion
                            case "ShellExecute":
                                #region ShellExecute

                                Dictionary<string, string> dicShellParams = new Dictionary<string, string>();
                                // ShellExecute reads only the row-0 command text and adds no
                                // params or messageOnly key.
                                var command = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                               where Grid.GetRow(c) == 0
                                               select c).First();
                                if (command != null)
                                {
                                    // An empty command shows an error, focuses the box and returns
                                    // false.
                                    if (command.Text == string.Empty)
                                    {
                                        btnAddStep.IsEnabled = false;
                                        flagAddActionIsExist = false;
                                        System.Windows.Forms.MessageBox.Show("Please enter Command.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                        command.Focus();
                                        return false;
                                    }
                                    dicShellParams.Add("type", "ShellExecute");
                                    dicShellParams.Add("command", command.Text);
                                }

                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicShellParams, msgCmbObj.Content.ToString(), type);
                                XDocument xdocShell = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                txtPreview.Text = xdocShell.ToString();
                                break;
                                #endregion

                            case "SchTasks":
                                #region SchTasks

                                Dictionary<string, string> dicSchParams = new Dictionary<string, string>();
                                // SchTasks reads the task name from row 0 and the task status from
                                // the row-1 combo; both are required.
                                var taskName = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                where Grid.GetRow(c) == 0
                                                select c).First();
                                if (taskName != null)
                                {
                                    // An empty task name fails without a message.
                                    if (taskName.Text == string.Empty)
                                    {
                                        btnAddStep.IsEnabled = false;
                                        flagAddActionIsExist = false;
                                        return false;
                                    }
                                    dicSchParams.Add("type", "SchTasks");
                                    dicSchParams.Add("params", null);
                                    dicSchParams.Add("taskName", taskName.Text);
                                }

                                var taskType = (from c in gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>()
                                                where Grid.GetRow(c) == 1
                                                select c).First();
                                // Starts as null so an unselected row-1 combo is caught by the
                                // check below and fails without a message.
                                ComboBoxItem taskTypeValue = null;
                                if (taskType != null)
                                {
                                    if (taskType.SelectedItem != null)
                                    {
                                        taskTypeValue = (ComboBoxItem)taskType.SelectedItem;
                                    }

                                    if (taskTypeValue == null)
                                    {
                                        btnAddStep.IsEnabled = false;
                                        flagAddActionIsExist = false;
                                        return false;
                                    }
                                    // The selected item text is stored under the status key.
                                    dicSchParams.Add("status", taskTypeValue.Content.ToString());
                                }

                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicSchParams, msgCmbObj.Content.ToString(), type);
                                XDocument xdocSch = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                txtPreview.Text = xdocSch.ToString();
                                break;
                                #endregion

                            case "Custom Check":
                                #region Custom Check

                                Dictionary<string, string> dicCheckParams = new Dictionary<string, string>();

                                // Row 0 holds the combo that picks the check target. With nothing
                                // selected, the method returns true without writing XML.
                                var checkParams = (from c in gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>()
                                                   where Grid.GetRow(c) == 0
                                                   select c).First();

                                if (checkParams != null)
                                {
                                    ComboBoxItem checkParamObj = (ComboBoxItem)checkParams.SelectedItem;
                                    if (checkParamObj != null)
                                    {
                                        string cmbParams = checkParamObj.Content.ToString();

                                        // type, target and params are added before the
                                        // target-specific fields, so every written Custom Check
                                        // step carries them.
                                        dicCheckParams.Add("type", "Custom Check");
                                        dicCheckParams.Add("target", cmbParams);
                                        dicCheckParams.Add("params", null);
                                        // A target other than the three listed leaves the XML and
                                        // preview unchanged and the method returns true.
                                        switch (cmbParams)
                                        {
                                            case "Disk Count":
                                            case "Disk Space":
                                                #region Disk Space, Disk Count

                                                // Disk Count and Disk Space read row 1 as noLess and
                                                // row 2 as noGreater. Any non-empty text is accepted
                                                // as typed; for example "10" and "50" are stored as
                                                // those strings.
                                                var noLess = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                              where Grid.GetRow(c) == 1
                                                              select c).First();

                                                var noGreater = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                                 where Grid.GetRow(c) == 2
                                                                 select c).First();
                                                // Both bounds are required, and each empty box fails
                                                // without a message.
                                                if (noLess != null)
                                                {
                                                    if (noLess.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    dicCheckParams.Add("noLess", noLess.Text);
                                                }
                                                if (noGreater != null)
                                                {
                                                    if (noGreater.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    dicCheckParams.Add("noGreater", noGreater.Text);
                                                }
                                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicCheckParams, msgCmbObj.Content.ToString(), type);
                                                XDocument xdocCheck = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                txtPreview.Text = xdocCheck.ToString();
                                                break;
                                                #endregion
                                            case "Installed Program":
                                                #region Installed Program

                                                // Installed Program needs only the row-1 program
                                                // name, which is required and fails silently when
                                                // empty.
                                                var programName = (from c in gridActionParam.Children.Cast<UIElement>().OfType<TextBox>()
                                                                   where Grid.GetRow(c) == 1
                                                                   select c).First();

                                                if (programName != null)
                                                {
                                                    if (programName.Text == string.Empty)
                                                    {
                                                        btnAddStep.IsEnabled = false;
                                                        flagAddActionIsExist = false;
                                                        return false;
                                                    }
                                                    dicCheckParams.Add("programName", programName.Text);
                                                }

                                                xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, dicCheckParams, msgCmbObj.Content.ToString(), type);
                                                XDocument xdocProgram = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                txtPreview.Text = xdocProgram.ToString();
                                                break;
                                                #endregion
                                        }
                                    }
                                }
                                break;
                                #endregion
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is shown and the caller gets false after any exception, including a
                // missing grid control.
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                // A false result here does not disable btnAddStep or clear flagAddActionIsExist,
                // unlike the failed checks above.
                return false;
            }
            // Reached after any successful XML write and also after every branch that writes
            // nothing.
            return true;
        }
        /// <summary>
        /// Sets up the parameter controls for the step currently held in xmlDocAddStep. It first
        /// enables the three controls, then finds the node that matches the selected action and
        /// passes its type name on to fillParam. When the node is absent, it clears the parameters
        /// instead and leaves the remove button off.
        /// </summary>
        private void FillExistActionParamSet()
        {
            try
            {
                // These enable states stay in place when no action is selected or when a matching
                // node is found.
                btnActionParamSet.IsEnabled = true;
                btnAddStepRemove.IsEnabled = true;
                cmbAddType.IsEnabled = true;

                ComboBoxItem ActionCmb = null;
                if (cmbActionType.SelectedItem != null)
                {
                    ActionCmb = (ComboBoxItem)cmbActionType.SelectedItem;
                }
                if (ActionCmb != null)
                {
                    // Contains is a case-sensitive substring test. Custom Optimization is tested
                    // before Custom RollBack, and any other action text uses the generic action
                    // node.
                    if (ActionCmb.Content.ToString().Contains("Custom Optimization"))
                    {
                        // The // path searches the whole step document for the first
                        // customOptimization element.
                        XmlNode xmlCustomOptimization = xmlDocAddStep.SelectSingleNode("//customOptimization");
                        if (xmlCustomOptimization == null)
                        {
                            // The enable flags are set after ClearActionParam, so whatever it
                            // changes, the end state has the remove button off and the type combo
                            // and parameter button on.
                            ClearActionParam();
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                            return;
                        }

                        // The first child's inner text is taken as the type name; a node with no
                        // children makes FirstChild null, and the exception is shown by the catch.
                        XmlNode xmlAction = xmlCustomOptimization.FirstChild;
                        ChangeTypeComboSelection(xmlAction.InnerText);
                    }
                    else if (ActionCmb.Content.ToString().Contains("Custom RollBack"))
                    {
                        // Mirrors the Custom Optimization branch, using the lowercase-b
                        // customRollback element name.
                        XmlNode xmlCustomRollBack = xmlDocAddStep.SelectSingleNode("//customRollback");
                        if (xmlCustomRollBack == null)
                        {
                            ClearActionParam();
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                            return;
                        }

                        XmlNode xmlAction = xmlCustomRollBack.FirstChild;
                        ChangeTypeComboSelection(xmlAction.InnerText);
                    }
                    else
                    {
                        // Every other action looks for the first action element anywhere in the
                        // step document.
                        XmlNode xmlRegistry = xmlDocAddStep.SelectSingleNode("//action");

                        if (xmlRegistry != null)
                        {
                            // An XPath starting with // searches from the document root even when
                            // called on a node, so this returns the first type element anywhere in
                            // the document, not only under the action node.
                            XmlNode xmlActionType = xmlRegistry.SelectSingleNode("//type");
                            ChangeTypeComboSelection(xmlActionType.InnerText); //Registry,..
                        }
                        else
                        {
                            // With no action element present, this gives the same cleared state as
                            // the two custom branches.
                            ClearActionParam();
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                            return;
                        }
                    }

                }


            }
            catch (Exception Ex)
            {
                // Errors, including a null node dereference, are shown and swallowed, so the
                // caller gets no signal beyond the dialog.
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Passes the stored type name to fillParam and shows any exception it throws in an error
        /// dialog instead of passing it on.
        /// </summary>
        private void ChangeTypeComboSelection(string actionType)
        {
            try
            {
                // The string passed in is the raw inner text from the step XML, so it must match
                // the type names fillParam knows.
                fillParam(actionType);

            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

    }
}
