/*
 * Fills the action-parameter controls of the template management page from one XML action
 * description. The text of the given node picks the action kind (Registry, Service, ShellExecute,
 * SchTasks or Custom Check), and its following sibling nodes carry the command and the parameters.
 * No controls are created apart from one optional red star label. Each control already in
 * gridActionParam is found by its Grid row and control type, then given values from the XML, and
 * the registryType field is updated along the way. A final pass enables or disables every grid
 * child according to the type of the selected template's parent node. Any exception is shown to
 * the user in a message box.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using OSOT.Common;
using GarsaNex.ViewModel;

namespace GarsaNex.View.Configuration
{
    public partial class TemplateManagement : Page
    {


        /// <summary>
        /// Gets its data from the node passed in and its neighbours. The node's own text names the
        /// action kind, its parent carries the messageOnly and skipForHku attributes, and its next
        /// sibling holds either a command element or the parameters. Each value is written into
        /// whichever control of the expected type sits first in a given row of gridActionParam.
        /// Rows are counted from 0, and their meaning changes with the action kind. For example,
        /// row 0 is a CheckBox for Registry and Service but a TextBox for ShellExecute and
        /// SchTasks.
        /// </summary>
        private void FillActionParam(XmlNode xmlNodefillAction)
        {
            // Every lookup below uses First, which throws when a row holds no control of the
            // wanted type. A missing sibling node also causes a null dereference. Either exception
            // ends the fill at that point and reaches the catch at the bottom, so controls filled
            // earlier keep their new values and later ones keep their old values. The enabling
            // loop is then skipped.
            try
            {
                XmlNode xmlNodefield = xmlNodefillAction;
                // With a null node nothing is filled and the enabling loop at the end does not run
                // either.
                if (xmlNodefield != null)
                {
                    bool IsDynmicVMMessageOnly = false;
                    // messageOnly is read from the parent element. When the attribute is absent
                    // the flag stays false. It is applied to the row 0 checkbox only in the
                    // Registry and Service branches.
                    XmlAttribute tmpXmlAttMsgOnly = xmlNodefield.ParentNode.Attributes["messageOnly"];
                    if (tmpXmlAttMsgOnly != null)
                    {
                        // Convert.ToBoolean accepts the texts True and False in any letter case,
                        // with surrounding white space allowed. Any other text, such as 1 or yes,
                        // throws a FormatException, which ends in the catch block.
                        IsDynmicVMMessageOnly = Convert.ToBoolean(tmpXmlAttMsgOnly.Value);
                    }

                    // The comparison is case-sensitive, so a text such as registry matches no
                    // case. Such a text fills nothing but still runs the enabling loop below. Each
                    // case starts by selecting the matching cmbAddType entry: Registry 0, Service
                    // 1, ShellExecute 2, SchTasks 3 and Custom Check 4.
                    switch (xmlNodefield.InnerText)
                    {
                        case "Registry":
                            {
                                cmbAddType.SelectedIndex = 0;
                                // What follows the field node decides the layout. A command
                                // element leads to the command switch below. Anything else leads
                                // to the branch that reads a params child of the parent directly.
                                XmlNode fillNodeAction = xmlNodefield.NextSibling;

                                // In the registry layout, row 0 holds the message-only checkbox.
                                // It receives the messageOnly value before any command-specific
                                // row is touched.
                                CheckBox tmpBoolMessageOnly = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 0)
                                                                .OfType<CheckBox>()
                                                                .First() as CheckBox;
                                tmpBoolMessageOnly.IsChecked = IsDynmicVMMessageOnly;

                                // skipForHku also comes from the parent element and defaults to
                                // false when absent. Of the branches below, only ADD applies it,
                                // to the checkbox in row 6.
                                bool IsSkipWindowsHomeUser = false;
                                XmlAttribute tmpSkipForHku;
                                if (xmlNodefield.ParentNode != null)
                                {
                                    tmpSkipForHku = xmlNodefield.ParentNode.Attributes["skipForHku"];
                                    if (tmpSkipForHku != null)
                                    {
                                        IsSkipWindowsHomeUser = Convert.ToBoolean(tmpSkipForHku.Value);
                                    }
                                }
                                // Row 1 holds the command combo box. It is looked up before the
                                // branch because both the command path and the params path set its
                                // index.
                                ComboBox fillComboBoxCommand = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 1)
                                                                .OfType<ComboBox>()
                                                                .First() as ComboBox;

                                // Worked example: the field text is Registry and is followed by a
                                // command element with text ADD. The element after that has
                                // children keyName with text Software\X, type REG_DWORD and data
                                // 1. The trace gives cmbAddType 0, command combo 0, row 2 set to
                                // Software\X, row 3 cleared, type combo 2 and row 5 set to 1. No
                                // star is added, since no valueName is present.
                                if (fillNodeAction.Name.Equals("command"))
                                {
                                    if (fillComboBoxCommand != null)
                                    {
                                        // Command texts map to combo indexes ADD 0, DELETEKEY 1,
                                        // DELETEVALUE 2, LOAD 3 and UNLOAD 4. The match is
                                        // case-sensitive. Any other text leaves the combo and
                                        // every parameter row as they were.
                                        switch (fillNodeAction.InnerText)
                                        {
                                            case "ADD":
                                                {
                                                    fillComboBoxCommand.SelectedIndex = 0;
                                                    // The element holding keyName, valueName, type and
                                                    // data is the one right after the command element.
                                                    // The ./ paths look only at its direct children. If
                                                    // no sibling follows the command, the
                                                    // SelectSingleNode call throws and the catch reports
                                                    // it.
                                                    XmlNode nodeKeyNameVal = fillNodeAction.NextSibling;
                                                    XmlNode nodeKeyName = nodeKeyNameVal.SelectSingleNode("./keyName");
                                                    TextBox textBoxKeyName = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 2)
                                                                                .OfType<TextBox>()
                                                                                .First();

                                                    // Unlike valueName and data below, a missing keyName
                                                    // is not cleared here. Row 2 then keeps whatever
                                                    // text it held before this call.
                                                    if (nodeKeyName != null && nodeKeyName.Name.Equals("keyName") && textBoxKeyName != null)
                                                    {
                                                        textBoxKeyName.Text = nodeKeyName.InnerText;
                                                    }

                                                    XmlNode nodeValueName = nodeKeyNameVal.SelectSingleNode("./valueName");
                                                    TextBox textBoxValueName = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 3)
                                                                                .OfType<TextBox>()
                                                                                .First();
                                                    if (nodeValueName != null)
                                                    {
                                                        if (nodeValueName.Name.Equals("valueName") && textBoxValueName != null)
                                                        {
                                                            textBoxValueName.Text = nodeValueName.InnerText;
                                                            // The first valueName filled puts a red star label
                                                            // in row 4, column 2, beside the type combo.
                                                            // flagAddTypeStar is then set, so later fills, here
                                                            // or in the params branch, add no second label while
                                                            // the flag stays true.
                                                            if (!this.flagAddTypeStar)
                                                            {
                                                                Label lblStarFlag = new Label();
                                                                lblStarFlag.Content = "*";
                                                                lblStarFlag.Name = "lblStarFlag";
                                                                lblStarFlag.VerticalAlignment = VerticalAlignment.Center;
                                                                lblStarFlag.HorizontalAlignment = HorizontalAlignment.Left;
                                                                lblStarFlag.Margin = new Thickness(0, 0, 3, 0);
                                                                lblStarFlag.Foreground = Brushes.Red;
                                                                lblStarFlag.FontSize = 20;
                                                                Grid.SetRow(lblStarFlag, 4);
                                                                Grid.SetColumn(lblStarFlag, 2);
                                                                this.gridActionParam.Children.Add(lblStarFlag);
                                                                this.flagAddTypeStar = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A missing valueName clears row 3, so no text from
                                                        // earlier content stays there. In that case no star
                                                        // is added.
                                                        if (textBoxValueName != null)
                                                        {
                                                            textBoxValueName.Text = "";
                                                        }
                                                    }
                                                
                                                    XmlNode nodeType = nodeKeyNameVal.SelectSingleNode("./type");
                                                    ComboBox comboBoxType = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 4)
                                                                                .OfType<ComboBox>()
                                                                                .First();

                                                    if (nodeType != null)
                                                    {
                                                        if (nodeType.Name.Equals("type"))
                                                        {
                                                            String _regType = nodeType.InnerText;
                                                            // registryType takes the raw text even when it
                                                            // matches none of the cases below. For example,
                                                            // REG_EXPAND_SZ is stored as is, while the combo
                                                            // falls back to index 0.
                                                            this.registryType = _regType;

                                                            // Type names map to REG_BINARY 1, REG_DWORD 2,
                                                            // REG_SZ 3 and REG_MULTI_SZ 4. The comparison is
                                                            // case-sensitive, so reg_sz or any unlisted name
                                                            // selects index 0, the same index used when the type
                                                            // element is missing.
                                                            switch (_regType)
                                                            {
                                                                case "REG_BINARY":
                                                                    {
                                                                        comboBoxType.SelectedIndex = 1;
                                                                        break;
                                                                    }
                                                                case "REG_DWORD":
                                                                    {
                                                                        comboBoxType.SelectedIndex = 2;
                                                                        break;
                                                                    }
                                                                case "REG_SZ":
                                                                    {
                                                                        comboBoxType.SelectedIndex = 3;
                                                                        break;
                                                                    }
                                                                case "REG_MULTI_SZ":
                                                                    {
                                                                        comboBoxType.SelectedIndex = 4;
                                                                        break;
                                                                    }
                                                                default:
                                                                    {
                                                                        comboBoxType.SelectedIndex = 0;
                                                                        break;
                                                                    }
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // With no type element the combo goes to index 0 as
                                                        // well. registryType is not written in this case and
                                                        // keeps its previous value.
                                                        if (comboBoxType != null)
                                                        {
                                                            comboBoxType.SelectedIndex = 0;
                                                        }
                                                    }

                                                    XmlNode nodeData = nodeKeyNameVal.SelectSingleNode("./data");
                                                    TextBox textBoxData = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 5)
                                                                                .OfType<TextBox>()
                                                                                .First();

                                                    // Row 6 holds the checkbox that receives the
                                                    // skipForHku flag read earlier. The ADD command is
                                                    // the only path in this method that writes it.
                                                    CheckBox  boolApplyStandard = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 6)
                                                                                .OfType<CheckBox>()
                                                                                .First();
                                                    boolApplyStandard.IsChecked = IsSkipWindowsHomeUser;

                                                    // data goes into row 5 as its full inner text. A
                                                    // missing data element clears the box, matching how
                                                    // valueName is handled.
                                                    if (nodeData != null)
                                                    {
                                                        if (nodeData.Name.Equals("data") && textBoxData != null)
                                                        {
                                                            textBoxData.Text = nodeData.InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (textBoxData != null)
                                                        {
                                                            textBoxData.Text = "";
                                                        }
                                                    }
                                                    break;
                                                }
                                            // DELETEKEY fills only the key name in row 2 and
                                            // clears it when keyName is absent. Rows 3 to 6 keep
                                            // whatever they held before.
                                            case "DELETEKEY":
                                                {
                                                    fillComboBoxCommand.SelectedIndex = 1;
                                                    // As with ADD, the parameters are the direct
                                                    // children of the element after the command. A
                                                    // missing sibling throws into the catch.
                                                    XmlNode nodeAction = fillNodeAction.NextSibling;
                                                    XmlNode nodekeyName = nodeAction.SelectSingleNode("./keyName");

                                                    TextBox textBox_Params = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 2)
                                                                                .OfType<TextBox>()
                                                                                .First();

                                                    if (nodekeyName != null)
                                                    {
                                                        if (nodekeyName.Name.Equals("keyName") && textBox_Params != null)
                                                        {
                                                            textBox_Params.Text = nodekeyName.InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (textBox_Params != null)
                                                        {
                                                            textBox_Params.Text = "";
                                                        }
                                                    }

                                                    break;
                                                }
                                            // DELETEVALUE fills the key name into row 2 and the
                                            // value name into row 3. Neither box is cleared when
                                            // its element is missing, so earlier text can remain
                                            // in either one.
                                            case "DELETEVALUE":
                                                {
                                                    fillComboBoxCommand.SelectedIndex = 2;
                                                    XmlNode nodeAction = fillNodeAction.NextSibling;
                                                    XmlNode nodeName = nodeAction.SelectSingleNode("./keyName");

                                                    TextBox textBox_Param_1 = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 2)
                                                                                .OfType<TextBox>()
                                                                                .First();
                                                    if (nodeName != null && nodeName.Name.Equals("keyName") && textBox_Param_1 != null)
                                                    {
                                                        textBox_Param_1.Text = nodeName.InnerText;
                                                    }

                                                    // This lookup targets the valueName child, and row 3
                                                    // receives its text.
                                                    XmlNode nodeType = nodeAction.SelectSingleNode("./valueName");

                                                    TextBox textBox_Param_2 = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 3)
                                                                                .OfType<TextBox>()
                                                                                .First();
                                                    if (nodeType != null && nodeType.Name.Equals("valueName") && textBox_Param_2 != null)
                                                    {
                                                        textBox_Param_2.Text = nodeType.InnerText;
                                                    }

                                                    break;
                                                }

                                            // LOAD reads keyName into row 2 and fileName into row
                                            // 3. It clears each box whose element is missing, so
                                            // both rows always reflect the current XML.
                                            case "LOAD":
                                                {
                                                    fillComboBoxCommand.SelectedIndex = 3;
                                                    XmlNode nodeAction = fillNodeAction.NextSibling;
                                                    XmlNode nodeName = nodeAction.SelectSingleNode("./keyName");
                                                    TextBox textBoxKeyName = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 2)
                                                                                .OfType<TextBox>()
                                                                                .First();
                                                    if (nodeName != null)
                                                    {
                                                        if (nodeName.Name.Equals("keyName") && textBoxKeyName != null)
                                                        {
                                                            textBoxKeyName.Text = nodeName.InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (textBoxKeyName != null)
                                                        {
                                                            textBoxKeyName.Text = "";
                                                        }
                                                    }
                                                    
                                                    // In this layout row 3 carries the fileName text
                                                    // instead of a value name.
                                                    XmlNode nodeRegType = nodeAction.SelectSingleNode("./fileName");
                                                    TextBox textBoxRegType = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 3)
                                                                                .OfType<TextBox>()
                                                                                .First();

                                                    if (nodeRegType != null)
                                                    {
                                                        if (nodeRegType.Name.Equals("fileName") && textBoxRegType != null)
                                                        {
                                                            textBoxRegType.Text = nodeRegType.InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (textBoxRegType != null)
                                                        {
                                                            textBoxRegType.Text = "";
                                                        }
                                                    }
                                                    break;
                                                }
                                            // UNLOAD uses only keyName in row 2 and empties that
                                            // box when the element is absent.
                                            case "UNLOAD":
                                                {
                                                    fillComboBoxCommand.SelectedIndex = 4;
                                                    XmlNode nodeAction = fillNodeAction.NextSibling;
                                                    XmlNode nodeName = nodeAction.SelectSingleNode("./keyName");

                                                    TextBox textBox_Param_1 = gridActionParam.Children.Cast<UIElement>()
                                                                                .Where(c => Grid.GetRow(c) == 2)
                                                                                .OfType<TextBox>()
                                                                                .First();

                                                    if (nodeName != null)
                                                    {
                                                        if (nodeName.Name.Equals("keyName") && textBox_Param_1 != null)
                                                        {
                                                            textBox_Param_1.Text = nodeName.InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (textBox_Param_1 != null)
                                                        {
                                                            textBox_Param_1.Text = "";
                                                        }
                                                    }

                                                    break;
                                                }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a command element the command combo still gets index
                                    // 0, which is the ADD position in the mapping above, and
                                    // showCommandRow is called with false. Rows 2 to 5 are then
                                    // filled just as in the ADD case, but from the params child of
                                    // the field's parent. The row 6 checkbox is not written, so
                                    // skipForHku is read but not applied here.
                                    fillComboBoxCommand.SelectedIndex = 0;
                                    showCommandRow(false);
                                    // params is searched only among the parent's direct children.
                                    // If there is none, nodeParams is null, the next line throws,
                                    // and the catch reports the error.
                                    XmlNode nodeParams = xmlNodefield.ParentNode.SelectSingleNode("./params");
                                    XmlNode nodeParamKeyName = nodeParams.SelectSingleNode("./keyName");
                                    TextBox textBoxParamKeyName = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 2)
                                                                .OfType<TextBox>()
                                                                .First();
                                    // As in the ADD case, a missing keyName leaves row 2 unchanged
                                    // rather than clearing it.
                                    if (nodeParamKeyName != null && nodeParamKeyName.Name.Equals("keyName") && textBoxParamKeyName != null)
                                    {
                                        textBoxParamKeyName.Text = nodeParamKeyName.InnerText;
                                    }

                                    XmlNode nodeParamValueName = nodeParams.SelectSingleNode("./valueName");
                                    TextBox textBoxParamValueName = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 3)
                                                                .OfType<TextBox>()
                                                                .First();
                                    if (nodeParamValueName != null)
                                    {
                                        if (nodeParamValueName.Name.Equals("valueName") && textBoxParamValueName != null)
                                        {
                                            textBoxParamValueName.Text = nodeParamValueName.InnerText;
                                            // This shares flagAddTypeStar with the ADD branch. A
                                            // star added by either path blocks a second one from
                                            // both paths, and both labels use the same name and
                                            // position.
                                            if (!this.flagAddTypeStar)
                                            {
                                                Label lblParamStarFlag = new Label();
                                                lblParamStarFlag.Content = "*";
                                                lblParamStarFlag.Name = "lblStarFlag";
                                                lblParamStarFlag.VerticalAlignment = VerticalAlignment.Center;
                                                lblParamStarFlag.HorizontalAlignment = HorizontalAlignment.Left;
                                                lblParamStarFlag.Margin = new Thickness(0, 0, 3, 0);
                                                lblParamStarFlag.Foreground = Brushes.Red;
                                                lblParamStarFlag.FontSize = 20;
                                                Grid.SetRow(lblParamStarFlag, 4);
                                                Grid.SetColumn(lblParamStarFlag, 2);
                                                this.gridActionParam.Children.Add(lblParamStarFlag);
                                                this.flagAddTypeStar = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (textBoxParamValueName != null)
                                        {
                                            textBoxParamValueName.Text = "";
                                        }
                                    }

                                    // The type handling matches the ADD case: the same index
                                    // mapping, registryType set to the raw text, and index 0 when
                                    // the element is missing.
                                    XmlNode nodeParamType = nodeParams.SelectSingleNode("./type");
                                    ComboBox comboBoxParamType = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 4)
                                                                .OfType<ComboBox>()
                                                                .First();
                                    if (nodeParamType != null)
                                    {
                                        if (nodeParamType.Name.Equals("type"))
                                        {
                                            String _paramRegType = nodeParamType.InnerText;
                                            this.registryType = _paramRegType;

                                            switch (_paramRegType)
                                            {
                                                case "REG_BINARY":
                                                    {
                                                        comboBoxParamType.SelectedIndex = 1;
                                                        break;
                                                    }
                                                case "REG_DWORD":
                                                    {
                                                        comboBoxParamType.SelectedIndex = 2;
                                                        break;
                                                    }
                                                case "REG_SZ":
                                                    {
                                                        comboBoxParamType.SelectedIndex = 3;
                                                        break;
                                                    }
                                                case "REG_MULTI_SZ":
                                                    {
                                                        comboBoxParamType.SelectedIndex = 4;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        comboBoxParamType.SelectedIndex = 0;
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (comboBoxParamType != null)
                                        {
                                            comboBoxParamType.SelectedIndex = 0;
                                        }
                                    }

                                    // Row 5 gets the full text of the data child, or is cleared
                                    // when there is none.
                                    XmlNode nodeParamData = nodeParams.SelectSingleNode("./data");
                                    TextBox textBoxParamData = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 5)
                                                                .OfType<TextBox>()
                                                                .First();
                                    if (nodeParamData != null)
                                    {
                                        if (nodeParamData.Name.Equals("data") && textBoxParamData != null)
                                        {
                                            textBoxParamData.Text = nodeParamData.InnerText;
                                        }
                                    }
                                    else
                                    {
                                        if (textBoxParamData != null)
                                        {
                                            textBoxParamData.Text = "";
                                        }
                                    }
                                }
                                break;
                            }
                        // Service selects by position instead of by name. The first child of the
                        // following element is treated as serviceName and the second as startMode,
                        // and each is used only when its name matches. XmlNodeList returns null
                        // for a missing index, so an element with fewer children just skips that
                        // field. Comment or white space nodes placed first shift both positions.
                        case "Service":
                            {
                                cmbAddType.SelectedIndex = 1;
                                // If the field node has no next sibling, reading ChildNodes below
                                // throws and the catch reports it.
                                XmlNode nodeAction = xmlNodefield.NextSibling;


                                XmlNode nodeServiceName = nodeAction.ChildNodes[0];
                                CheckBox tmpBoolMessageOnly = gridActionParam.Children.Cast<UIElement>()
                                                               .Where(c => Grid.GetRow(c) == 0)
                                                               .OfType<CheckBox>()
                                                               .First() as CheckBox;
                                tmpBoolMessageOnly.IsChecked = IsDynmicVMMessageOnly;

                                // In the service layout, row 1 holds the service name text box and
                                // row 2 the start mode combo box.
                                TextBox txtBox_ServiceName = gridActionParam.Children.Cast<UIElement>()
                                                            .Where(c => Grid.GetRow(c) == 1)
                                                            .OfType<TextBox>()
                                                            .First() as TextBox;
                                // A missing or misnamed first child leaves the service name box
                                // with its earlier text.
                                if (nodeServiceName != null)
                                {
                                    if (nodeServiceName.Name.Equals("serviceName") && txtBox_ServiceName != null)
                                    {
                                        txtBox_ServiceName.Text = nodeServiceName.InnerText;
                                    }
                                }

                                XmlNode nodeStartupType = nodeAction.ChildNodes[1];
                                ComboBox comboBoxStartUpType = gridActionParam.Children.Cast<UIElement>()
                                                            .Where(c => Grid.GetRow(c) == 2)
                                                            .OfType<ComboBox>()
                                                            .First() as ComboBox;

                                if (nodeStartupType != null)
                                {
                                    if (nodeStartupType.Name.Equals("startMode") && comboBoxStartUpType != null)
                                    {
                                        // startMode is upper-cased before matching. So Auto, auto
                                        // and AUTO all give index 0, Disabled gives 1 and Manual
                                        // gives 2. Any other text, such as Boot, leaves the
                                        // combo's selection unchanged.
                                        String _startUpMode = nodeStartupType.InnerText.ToUpper();
                                        
                                        switch (_startUpMode)
                                        {
                                            case "AUTO":
                                                {
                                                    comboBoxStartUpType.SelectedIndex = 0;
                                                    break;
                                                }
                                            case "DISABLED":
                                                {
                                                    comboBoxStartUpType.SelectedIndex = 1;
                                                    break;
                                                }
                                            case "MANUAL":
                                                {
                                                    comboBoxStartUpType.SelectedIndex = 2;
                                                    break;
                                                }
                                            default: break;
                                        }
                                    }
                                }

                                break;
                            }
                        // ShellExecute uses only row 0. The command element's whole inner text
                        // goes into the text box, and a missing or differently named sibling
                        // leaves the box untouched.
                        case "ShellExecute":
                            {
                                cmbAddType.SelectedIndex = 2;
                                XmlNode nodeAction = xmlNodefield.NextSibling;

                                if (nodeAction != null)
                                { 
                                    TextBox textBox_Params = gridActionParam.Children.Cast<UIElement>()
                                                                .Where(c => Grid.GetRow(c) == 0)
                                                                .OfType<TextBox>()
                                                                .First();


                                    if (nodeAction.Name.Equals("command") && textBox_Params != null)
                                    {
                                        textBox_Params.Text = nodeAction.InnerText;
                                    }
                                }
                                break;
                            }
                        // SchTasks reads taskName into row 0 and status into row 1, both by
                        // element name among the direct children of the following element. Either
                        // value is skipped, not cleared, when its element is missing.
                        case "SchTasks":
                            {
                                cmbAddType.SelectedIndex = 3;
                                XmlNode nodeAction = xmlNodefield.NextSibling;
                                // A missing sibling throws here and ends the fill in the catch
                                // block.
                                XmlNode nodTaskName = nodeAction.SelectSingleNode("./taskName");

                                TextBox txtBox_TasksName = gridActionParam.Children.Cast<UIElement>()
                                                            .Where(c => Grid.GetRow(c) == 0)
                                                            .OfType<TextBox>()
                                                            .First() as TextBox;

                                if (nodTaskName != null)
                                {
                                    if (nodTaskName.Name.Equals("taskName") && txtBox_TasksName != null)
                                    {
                                        txtBox_TasksName.Text = nodTaskName.InnerText;
                                    }
                                }

                                XmlNode nodeTaskStatus = nodeAction.SelectSingleNode("./status");
                                ComboBox comboBoxTaskState = gridActionParam.Children.Cast<UIElement>()
                                                            .Where(c => Grid.GetRow(c) == 1)
                                                            .OfType<ComboBox>()
                                                            .First() as ComboBox;

                                if (nodeTaskStatus != null)
                                {
                                    if (nodeTaskStatus.Name.Equals("status") && comboBoxTaskState != null)
                                    {
                                        // The status is upper-cased and assigned through the
                                        // combo's Text instead of an index. For example, a status
                                        // of enabled is written as ENABLED.
                                        comboBoxTaskState.Text = nodeTaskStatus.InnerText.ToUpper();
                                    }
                                }
                                break;
                            }
                        // Custom Check expects two siblings in order: a type element, then a
                        // parameters element. The type text picks the combo index and the helper
                        // that fills the rest from the parameters node. Disk Count (0) and Disk
                        // Space (1) both use FillDiskCheckProperties, and Installed Program (2)
                        // uses FillProgramCheckProperties.
                        case "Custom Check":
                            {
                                cmbAddType.SelectedIndex = 4;
                                XmlNode xmlNodeType = xmlNodefield.NextSibling;
                                // If the field has no next sibling, reading NextSibling here
                                // throws into the catch. A missing second sibling instead passes
                                // null on to the helper.
                                XmlNode xmlNodeParams = xmlNodeType.NextSibling;
                                ComboBox comboBoxCustomCheckType = gridActionParam.Children.Cast<UIElement>()
                                                                    .Where(c => Grid.GetRow(c) == 0)
                                                                    .OfType<ComboBox>()
                                                                    .First();
                                string _checkType = xmlNodeType.InnerText;
                                // The match is exact and case-sensitive. An unlisted type text
                                // leaves the combo selection unchanged and calls neither helper.
                                switch (_checkType)
                                {
                                    case "Disk Count":
                                        {
                                            comboBoxCustomCheckType.SelectedIndex = 0;
                                            FillDiskCheckProperties(xmlNodeParams);
                                            break;
                                        }
                                    case "Disk Space":
                                        {
                                            comboBoxCustomCheckType.SelectedIndex = 1;
                                            FillDiskCheckProperties(xmlNodeParams);
                                            break;
                                        }
                                    case "Installed Program":
                                        {
                                            comboBoxCustomCheckType.SelectedIndex = 2;
                                            FillProgramCheckProperties(xmlNodeParams);
                                            break;
                                        }
                                }
                                break;
                            }
                    }

                    // After filling, each child of the grid, including a star label added above,
                    // is enabled or disabled by the type of the selected template's parent node.
                    // For VMware each child is enabled only when ExistKeyFile returns true. For
                    // MyTemplates all are enabled. Any other type leaves every IsEnabled as it
                    // was.
                    foreach (UIElement control in gridActionParam.Children)
                    {
                        switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                        {
                            case TemplateType.VMware:

                                string folderName = string.Empty;
                                // ExistKeyFile is called once per child with the same template, so
                                // a grid of eight children makes eight calls. The folder name it
                                // returns through the out parameter is not used here.
                                bool kyfl = ExistKeyFile(SelectedTemplateFileViewModel, out folderName);
                                control.IsEnabled = kyfl ? true : false;
                                break;
                            case TemplateType.MyTemplates:                          
                                control.IsEnabled = true;
                                break;

                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Only the exception message is shown, in a Windows Forms message box titled Error
                // with an OK button. The exception is not rethrown, so the caller carries on after
                // a partial fill.
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
