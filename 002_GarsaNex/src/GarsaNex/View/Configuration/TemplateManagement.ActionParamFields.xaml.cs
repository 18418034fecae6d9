/*
 * Rebuilds the step-parameter area of the template management page for the chosen registry command
 * and keeps the step's action parameters in step with what the user types. Choosing a command type
 * clears every child of gridActionParam after the first three. It then adds the labels, text
 * boxes, value-type combo box and "Skip for HKU" check box that the command needs, and wires them
 * to handlers in this file. Each input handler uses a shared focus flag set on GotFocus and
 * cleared on LostFocus, so that only edits the user makes in the focused control are acted on. An
 * edit is refused with a message while the step name box is empty; otherwise SetStepActionParams
 * is called. The chosen registry value type is kept in registryType, which decides how keystrokes
 * in the data box are filtered.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using GarsaNex.ViewModel;
using GarsaNex.Model;

namespace GarsaNex.View.Configuration
{
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Runs when the command type changes: removes the previous command's controls, then builds
        /// a fresh set of controls for the new one. Any exception, such as a selected item that is
        /// not a ComboBoxItem, is caught and shown in an error box rather than thrown.
        /// </summary>
        void cmbCmdType_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmb = (ComboBox)sender;
                ComboBoxItem seletedCmbItem = (ComboBoxItem)cmb.SelectedItem;

                // The first three children of gridActionParam are fixed and stay; everything added
                // by an earlier call sits after them and must go before the new controls are
                // added.
                if(gridActionParam.Children.Count != 3)
                {
                    // i is never changed, so each pass removes whatever child is currently at
                    // index 3 and the later ones shift down. With 9 children, six passes remove
                    // indexes 3 through 8 and the loop stops at 3.
                    for (int i = 3; gridActionParam.Children.Count != 3; )
                    {
                        gridActionParam.Children.Remove(gridActionParam.Children[i]);
                    }
                }

                // The switch matches on the item's displayed text, so the cases must match the
                // combo box items' Content strings exactly, including case.
                String cmdType = seletedCmbItem.Content.ToString();
                switch (cmdType)
                {
                    // ADD lays out Key Name, Value, Type and Expected Data in rows 2 to 5 with
                    // labels in column 0 and inputs in column 1, and places the check box in row
                    // 6.
                    case "ADD":
                        Label lblAddKeyName = new Label();
                        // Each case gives the same field the same Name ("lblKeyName", "txtKeyName"
                        // and so on), so the name stays the same whichever command built the
                        // field.
                        lblAddKeyName.Name = "lblKeyName";
                        lblAddKeyName.Content = "Key Name: ";
                        lblAddKeyName.VerticalAlignment = VerticalAlignment.Center;
                        lblAddKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                        lblAddKeyName.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblAddKeyName, 2); Grid.SetColumn(lblAddKeyName, 0);

                        // A large red asterisk in column 2 marks the field as required; in ADD
                        // only Key Name gets one.
                        Label lblAddKeyN = new Label();
                        lblAddKeyN.Content = "*";
                        lblAddKeyN.VerticalAlignment = VerticalAlignment.Center;
                        lblAddKeyN.HorizontalAlignment = HorizontalAlignment.Left;
                        lblAddKeyN.Margin = new Thickness(0, 0, 3, 0);
                        lblAddKeyN.Foreground = Brushes.Red;
                        lblAddKeyN.FontSize = 20;
                        Grid.SetRow(lblAddKeyN, 2); Grid.SetColumn(lblAddKeyN, 2);

                        Label lblAddValue = new Label();
                        lblAddValue.Name = "lblValue";
                        lblAddValue.Content = "Value: ";
                        lblAddValue.VerticalAlignment = VerticalAlignment.Center;
                        lblAddValue.HorizontalAlignment = HorizontalAlignment.Right;
                        lblAddValue.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblAddValue, 3); Grid.SetColumn(lblAddValue, 0);

                        Label lblAddType = new Label();
                        lblAddType.Name = "lblType";
                        lblAddType.Content = "Type: ";
                        lblAddType.VerticalAlignment = VerticalAlignment.Center;
                        lblAddType.HorizontalAlignment = HorizontalAlignment.Right;
                        lblAddType.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblAddType, 4); Grid.SetColumn(lblAddType, 0);

                        Label lblAddData = new Label();
                        lblAddData.Name = "lblData";
                        lblAddData.Content = "Expected Data: ";
                        lblAddData.VerticalAlignment = VerticalAlignment.Center;
                        lblAddData.HorizontalAlignment = HorizontalAlignment.Right;
                        lblAddData.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblAddData, 5); Grid.SetColumn(lblAddData, 0);

                        // Unlike the other controls, the check box is added to the grid before its
                        // handlers are attached and before the other fields are created.
                        CheckBox chbAddSkipForHku = new CheckBox();
                        chbAddSkipForHku.Content = "Skip for HKU";
                        Grid.SetRow(chbAddSkipForHku, 6); Grid.SetColumn(chbAddSkipForHku, 1);
                        chbAddSkipForHku.VerticalAlignment = VerticalAlignment.Center;


                        gridActionParam.Children.Add(chbAddSkipForHku);

                        chbAddSkipForHku.Checked += chbSkipForHku_Checked;
                        chbAddSkipForHku.Unchecked += chbSkipForHku_Unchecked;
                        // These lambdas keep bSkipForHkuFocus in line with the check box's focus,
                        // in the same way as the named focus handlers used by the text fields.
                        chbAddSkipForHku.GotFocus += new RoutedEventHandler((o, args) =>
                        {
                            bSkipForHkuFocus = true;
                        });
                        chbAddSkipForHku.LostFocus += new RoutedEventHandler((o, args) =>
                        {
                            bSkipForHkuFocus = false;
                        });

                        TextBox txtAddKeyName = new TextBox();
                        txtAddKeyName.Name = "txtKeyName";
                        txtAddKeyName.Height = 25;
                        Grid.SetRow(txtAddKeyName, 2); Grid.SetColumn(txtAddKeyName, 1);

                        TextBox txtAddValue = new TextBox();
                        txtAddValue.Name = "txtValue";
                        txtAddValue.Height = 25;
                        Grid.SetRow(txtAddValue, 3); Grid.SetColumn(txtAddValue, 1);



                        // Lists the registry value types that can be picked for the value; the
                        // text of the chosen item is what later ends up in registryType.
                        ComboBox cmbAddType = new ComboBox();
                        cmbAddType.Name = "cmbType";
                        cmbAddType.Height = 23;

                        // The blank first item stands for "nothing chosen". Picking it sets
                        // registryType to an empty string, which the key filter in
                        // txtData_PreviewKeyDown does not restrict.
                        ComboBoxItem cmbPleaseChoose = new ComboBoxItem();
                        cmbPleaseChoose.Content = "";
                        cmbAddType.Items.Add(cmbPleaseChoose);
                        ComboBoxItem cmbtypeBinary = new ComboBoxItem();
                        cmbtypeBinary.Content = "REG_BINARY";
                        cmbAddType.Items.Add(cmbtypeBinary);
                        ComboBoxItem cmbtypeDword = new ComboBoxItem();
                        cmbtypeDword.Content = "REG_DWORD";
                        cmbAddType.Items.Add(cmbtypeDword);
                        ComboBoxItem regSZ = new ComboBoxItem();
                        regSZ.Content = "REG_SZ";
                        cmbAddType.Items.Add(regSZ);
                        ComboBoxItem cmbMultiSZ = new ComboBoxItem();
                        cmbMultiSZ.Content = "REG_MULTI_SZ";
                        cmbAddType.Items.Add(cmbMultiSZ);
                        // The blank item is selected before the SelectionChanged handler is
                        // attached, so this initial selection does not run
                        // cmbTypeRegistry_SelectionChanged.
                        cmbAddType.SelectedIndex = 0;
               
                        Grid.SetRow(cmbAddType, 4); Grid.SetColumn(cmbAddType, 1);

                        TextBox txtData = new TextBox();
                        txtData.Name = "txtData";
                        txtData.Height = 25;
                        Grid.SetRow(txtData, 5); Grid.SetColumn(txtData, 1);

                        // Where each control appears comes from the Grid.SetRow/SetColumn calls
                        // above, not from the order of these Add calls.
                        gridActionParam.Children.Add(lblAddKeyName);
                        gridActionParam.Children.Add(lblAddKeyN);
                        gridActionParam.Children.Add(lblAddValue);
                        gridActionParam.Children.Add(lblAddType);
                        gridActionParam.Children.Add(lblAddData);
                        gridActionParam.Children.Add(txtAddKeyName);
                        gridActionParam.Children.Add(txtAddValue);
                        gridActionParam.Children.Add(cmbAddType);
                        gridActionParam.Children.Add(txtData);

                        // Key name events go to the shared txtKeyName handlers, which every
                        // command that has a key name reuses.
                        txtAddKeyName.GotFocus += txtKeyName_GotFocus;
                        txtAddKeyName.TextChanged += txtKeyName_TextChanged;
                        txtAddKeyName.LostFocus += txtKeyName_LostFocus;

                        txtAddValue.GotFocus += txtValue_GotFocus;
                        txtAddValue.TextChanged += txtValue_TextChanged;
                        txtAddValue.LostFocus += txtValue_LostFocus;

                        cmbAddType.GotFocus += cmbTypeRegistry_GotFocus;
                        cmbAddType.SelectionChanged += cmbTypeRegistry_SelectionChanged;
                        cmbAddType.LostFocus += cmbTypeRegistry_LostFocus;

                        txtData.GotFocus += txtData_GotFocus;
                        txtData.TextChanged += txtData_TextChanged;
                        // PreviewKeyDown runs before the key reaches the text box, so
                        // txtData_PreviewKeyDown can reject keys that do not fit the chosen value
                        // type.
                        txtData.PreviewKeyDown += txtData_PreviewKeyDown;
                        txtData.LostFocus += txtData_LostFocus;

                        break;
                    // LOAD needs a key name in row 2 and a file name in row 3, and both are marked
                    // required with asterisks.
                    case "LOAD":
                        Label lblLoadKeyName = new Label();
                        lblLoadKeyName.Name = "lblKeyName";
                        lblLoadKeyName.Content = "Key Name: ";
                        lblLoadKeyName.VerticalAlignment = VerticalAlignment.Center;
                        lblLoadKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                        lblLoadKeyName.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblLoadKeyName, 2); Grid.SetColumn(lblLoadKeyName, 0);

                        Label lblLoadKeyN = new Label();
                        lblLoadKeyN.Content = "*";
                        lblLoadKeyN.VerticalAlignment = VerticalAlignment.Center;
                        lblLoadKeyN.HorizontalAlignment = HorizontalAlignment.Left;
                        lblLoadKeyN.Margin = new Thickness(0, 0, 3, 0);
                        lblLoadKeyN.Foreground = Brushes.Red;
                        lblLoadKeyN.FontSize = 20;
                        Grid.SetRow(lblLoadKeyN, 2); Grid.SetColumn(lblLoadKeyN, 2);

                        Label lblLoadFileName = new Label();
                        lblLoadFileName.Name = "lblFileName";
                        lblLoadFileName.Content = "File Name: ";
                        lblLoadFileName.VerticalAlignment = VerticalAlignment.Center;
                        lblLoadFileName.HorizontalAlignment = HorizontalAlignment.Right;
                        lblLoadFileName.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblLoadFileName, 3); Grid.SetColumn(lblLoadFileName, 0);

                        Label lblLoadFileN = new Label();
                        lblLoadFileN.Content = "*";
                        lblLoadFileN.VerticalAlignment = VerticalAlignment.Center;
                        lblLoadFileN.HorizontalAlignment = HorizontalAlignment.Left;
                        lblLoadFileN.Margin = new Thickness(0, 0, 3, 0);
                        lblLoadFileN.Foreground = Brushes.Red;
                        lblLoadFileN.FontSize = 20;
                        Grid.SetRow(lblLoadFileN, 3); Grid.SetColumn(lblLoadFileN, 2);


                        TextBox txtLoadKeyName = new TextBox();
                        txtLoadKeyName.Name = "txtKeyName";
                        txtLoadKeyName.Height = 25;
                        Grid.SetRow(txtLoadKeyName, 2); Grid.SetColumn(txtLoadKeyName, 1);

                        TextBox txtLoadFileName = new TextBox();
                        // The file box is named "txtFile" although its label is "lblFileName"; its
                        // events go to the txtFile handlers.
                        txtLoadFileName.Name = "txtFile";
                        txtLoadFileName.Height = 25;
                        Grid.SetRow(txtLoadFileName, 3); Grid.SetColumn(txtLoadFileName, 1);



                        gridActionParam.Children.Add(lblLoadKeyName);
                        gridActionParam.Children.Add(lblLoadKeyN);
                        gridActionParam.Children.Add(lblLoadFileName);
                        gridActionParam.Children.Add(lblLoadFileN);
                        gridActionParam.Children.Add(txtLoadKeyName);
                        gridActionParam.Children.Add(txtLoadFileName);

                        txtLoadKeyName.GotFocus += txtKeyName_GotFocus;
                        txtLoadKeyName.TextChanged += txtKeyName_TextChanged;
                        txtLoadKeyName.LostFocus += txtKeyName_LostFocus;

                        txtLoadFileName.GotFocus += txtFile_GotFocus;
                        txtLoadFileName.TextChanged += txtFile_TextChanged;
                        txtLoadFileName.LostFocus += txtFile_LostFocus;

                        break;
                    // UNLOAD and DELETEKEY share one layout that has only the required Key Name
                    // field in row 2.
                    case "UNLOAD":
                    case "DELETEKEY":
                        Label lblUnloadKeyName = new Label();
                        lblUnloadKeyName.Name = "lblKeyName";
                        lblUnloadKeyName.Content = "Key Name: ";
                        lblUnloadKeyName.VerticalAlignment = VerticalAlignment.Center;
                        lblUnloadKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                        lblUnloadKeyName.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblUnloadKeyName, 2); Grid.SetColumn(lblUnloadKeyName, 0);

                        Label lblUnloadKeyN = new Label();
                        lblUnloadKeyN.Content = "*";
                        lblUnloadKeyN.VerticalAlignment = VerticalAlignment.Center;
                        lblUnloadKeyN.HorizontalAlignment = HorizontalAlignment.Left;
                        lblUnloadKeyN.Margin = new Thickness(0, 0, 3, 0);
                        lblUnloadKeyN.Foreground = Brushes.Red;
                        lblUnloadKeyN.FontSize = 20;
                        Grid.SetRow(lblUnloadKeyN, 2); Grid.SetColumn(lblUnloadKeyN, 2);

                        TextBox txtUnloadKeyName = new TextBox();
                        txtUnloadKeyName.Name = "txtKeyName";
                        txtUnloadKeyName.Height = 25;
                        Grid.SetRow(txtUnloadKeyName, 2); Grid.SetColumn(txtUnloadKeyName, 1);

                        gridActionParam.Children.Add(lblUnloadKeyName);
                        gridActionParam.Children.Add(lblUnloadKeyN);
                        gridActionParam.Children.Add(txtUnloadKeyName);

                        txtUnloadKeyName.GotFocus += txtKeyName_GotFocus;
                        txtUnloadKeyName.TextChanged += txtKeyName_TextChanged;
                        txtUnloadKeyName.LostFocus += txtKeyName_LostFocus;

                        break;
                    // DELETEVALUE needs a key name and a value name, both marked required, and
                    // puts the "Skip for HKU" check box in row 4 because there are no type or data
                    // rows.
                    case "DELETEVALUE":
                        Label lblDelValKeyName = new Label();
                        lblDelValKeyName.Name = "lblKeyName";
                        lblDelValKeyName.Content = "Key Name: ";
                        lblDelValKeyName.VerticalAlignment = VerticalAlignment.Center;
                        lblDelValKeyName.HorizontalAlignment = HorizontalAlignment.Right;
                        lblDelValKeyName.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblDelValKeyName, 2); Grid.SetColumn(lblDelValKeyName, 0);

                        Label lblDelValKeyN = new Label();
                        lblDelValKeyN.Content = "*";
                        lblDelValKeyN.VerticalAlignment = VerticalAlignment.Center;
                        lblDelValKeyN.HorizontalAlignment = HorizontalAlignment.Left;
                        lblDelValKeyN.Margin = new Thickness(0, 0, 3, 0);
                        lblDelValKeyN.Foreground = Brushes.Red;
                        lblDelValKeyN.FontSize = 20;
                        Grid.SetRow(lblDelValKeyN, 2); Grid.SetColumn(lblDelValKeyN, 2);

                        Label lblDelValValue = new Label();
                        lblDelValValue.Name = "lblValue";
                        lblDelValValue.Content = "Value: ";
                        lblDelValValue.VerticalAlignment = VerticalAlignment.Center;
                        lblDelValValue.HorizontalAlignment = HorizontalAlignment.Right;
                        lblDelValValue.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblDelValValue, 3); Grid.SetColumn(lblDelValValue, 0);

                        Label lblDelValV = new Label();
                        lblDelValV.Content = "*";
                        lblDelValV.VerticalAlignment = VerticalAlignment.Center;
                        lblDelValV.HorizontalAlignment = HorizontalAlignment.Left;
                        lblDelValV.Margin = new Thickness(0, 0, 3, 0);
                        lblDelValV.Foreground = Brushes.Red;
                        lblDelValV.FontSize = 20;
                        Grid.SetRow(lblDelValV, 3); Grid.SetColumn(lblDelValV, 2);

                        CheckBox chbDelValSkipForHku = new CheckBox();
                        chbDelValSkipForHku.Content = "Skip for HKU";
                        Grid.SetRow(chbDelValSkipForHku, 4); Grid.SetColumn(chbDelValSkipForHku, 1);
                        chbDelValSkipForHku.VerticalAlignment = VerticalAlignment.Center;

                        gridActionParam.Children.Add(chbDelValSkipForHku);

                        // Only the Checked and Unchecked handlers are attached here; there are no
                        // focus lambdas as in the ADD case.
                        chbDelValSkipForHku.Checked += chbSkipForHku_Checked;
                        chbDelValSkipForHku.Unchecked += chbSkipForHku_Unchecked;

                        TextBox txtDelValKeyName = new TextBox();
                        txtDelValKeyName.Name = "txtKeyName";
                        txtDelValKeyName.Height = 25;
                        Grid.SetRow(txtDelValKeyName, 2); Grid.SetColumn(txtDelValKeyName, 1);

                        TextBox txtDelValValue = new TextBox();
                        txtDelValValue.Name = "txtValue";
                        txtDelValValue.Height = 25;
                        Grid.SetRow(txtDelValValue, 3); Grid.SetColumn(txtDelValValue, 1);

                        gridActionParam.Children.Add(lblDelValKeyName);
                        gridActionParam.Children.Add(lblDelValKeyN);
                        gridActionParam.Children.Add(lblDelValValue);
                        gridActionParam.Children.Add(lblDelValV);
                        gridActionParam.Children.Add(txtDelValKeyName);
                        gridActionParam.Children.Add(txtDelValValue);

                        txtDelValKeyName.GotFocus += txtKeyName_GotFocus;
                        txtDelValKeyName.TextChanged += txtKeyName_TextChanged;
                        txtDelValKeyName.LostFocus += txtKeyName_LostFocus;

                        txtDelValValue.GotFocus += txtValue_GotFocus;
                        txtDelValValue.TextChanged += txtValue_TextChanged;
                        txtDelValValue.LostFocus += txtValue_LostFocus;

                        break;
                    // Any other command text adds nothing, so the grid is left with only its three
                    // fixed children.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // This is the WinForms message box, as used by the other error messages in this
                // file.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// GotFocus and LostFocus set and clear bKeyNameFocus, and txtKeyName_TextChanged reads it
        /// to tell user typing apart from text set by code.
        /// </summary>
        void txtKeyName_GotFocus(object sender, RoutedEventArgs e)
        {
            bKeyNameFocus = true;
        }

        void txtKeyName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both the flag and IsFocused must hold, so text assigned to this box while another
            // control has focus is ignored.
            if (bKeyNameFocus)
            {
                TextBox txtChange = (TextBox)sender;

                if (txtChange.IsFocused == true)
                {
                    // Typing into a field before the step has a name is refused: the text is
                    // cleared and focus moves to the name box. Clearing the text raises
                    // TextChanged again, but with empty text neither branch does anything, so this
                    // re-entry ends at once.
                    if (txtaddStepName.Text.Equals("") && !txtChange.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtChange.Text = "";
                        txtaddStepName.Focus();
                    }
                    else
                    {
                        // When the name and this field are both empty nothing happens; when a name
                        // exists, even a cleared field is passed on through SetStepActionParams.
                        if (!txtaddStepName.Text.Equals(""))
                        {
                            SetStepActionParams();
                        }
                    }
                }
            }
        }

        void txtKeyName_LostFocus(object sender, RoutedEventArgs e)
        {
            bKeyNameFocus = false;
        }

        /// <summary>
        /// bValueFocus gates txtValue_TextChanged in the same way as the key name flag.
        /// </summary>
        void txtValue_GotFocus(object sender, RoutedEventArgs e)
        {
            bValueFocus = true;
        }

        void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bValueFocus)
            {
                TextBox txtChange = (TextBox)sender;

                if (txtChange.IsFocused == true)
                {
                    if (txtaddStepName.Text.Equals("") && !txtChange.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtChange.Text = "";
                        txtaddStepName.Focus();
                    }
                    else
                    {
                        if (!txtaddStepName.Text.Equals(""))
                        {
                            // Emptying the value box also removes the "lblStarFlag" marker label
                            // from row 3, if one is there, and resets flagAddTypeStar, before the
                            // parameters are saved.
                            if(txtChange.Text.Equals(""))
                            {
                                // Only Labels in row 3 are checked, and the loop stops at the
                                // first one named "lblStarFlag", so at most one marker is removed
                                // per change.
                                IEnumerable<System.Windows.Controls.Label> collection = gridActionParam.Children.Cast<UIElement>().OfType<System.Windows.Controls.Label>().Where(c => Grid.GetRow(c) == 3);
                                Label toRemove = null;
                                foreach(System.Windows.Controls.Label itemLabel in collection)
                                {
                                    if(itemLabel.Name.Equals("lblStarFlag"))
                                    {
                                        toRemove = itemLabel;
                                        break;
                                    }
                                }
                                if(toRemove != null)
                                {
                                    gridActionParam.Children.Remove(toRemove);
                                }
                                
                                // flagAddTypeStar is set to false even when no marker label was
                                // found.
                                flagAddTypeStar = false;
                            }
                            SetStepActionParams();
                        }
                    }
                }
            }
        }

        void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            bValueFocus = false;
        }

        /// <summary>
        /// bTypeRegistryFocus gates cmbTypeRegistry_SelectionChanged, so the selection made while
        /// the box is built does not count as a user edit.
        /// </summary>
        void cmbTypeRegistry_GotFocus(object sender, RoutedEventArgs e)
        {
            bTypeRegistryFocus = true;
        }

        /// <summary>
        /// There is no IsFocused check here, only the focus flag, because a combo box's selection
        /// changes while its drop-down part has focus.
        /// </summary>
        void cmbTypeRegistry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bTypeRegistryFocus)
            {
                ComboBox cmbChange = (ComboBox)sender;

                // Unlike the text handlers, the selection is left as it is when the name is
                // missing; the user only gets the message and focus moves to the name box.
                if (txtaddStepName.Text.Equals("") && !cmbChange.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    txtaddStepName.Focus();
                }
                else
                {
                    if (!txtaddStepName.Text.Equals(""))
                    {
                        SetStepActionParams();
                    }
                }
                // registryType is updated whenever the flag is set, even when the name check
                // failed, so the data box's key filtering always follows the visible selection.
                ComboBoxItem typeChanged = (ComboBoxItem)cmbChange.SelectedItem;
                registryType = typeChanged.Content.ToString();
            }
        }

        void cmbTypeRegistry_LostFocus(object sender, RoutedEventArgs e)
        {
            bTypeRegistryFocus = false;
        }

        /// <summary>
        /// bDataFocus gates both key filtering and TextChanged handling for the data box.
        /// </summary>
        void txtData_GotFocus(object sender, RoutedEventArgs e)
        {
            bDataFocus = true;
        }

        /// <summary>
        /// Chooses a key filter from the last value type picked: REG_BINARY allows only 0 and 1,
        /// REG_DWORD allows only digits, and any other type, including the blank choice, allows
        /// every key.
        /// </summary>
        void txtData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (bDataFocus)
            {
                switch (registryType)
                {
                    case "REG_BINARY":
                        onlyBinary(e);
                        break;
                    case "REG_DWORD":
                        onlyNumber(e);
                        break;
                    case "REG_SZ":
                        break;
                    case "REG_MULTI_SZ":
                        break;
                }
            }
        }

        /// <summary>
        /// Lets a key through only if it is a digit from the main row or the keypad, Backspace,
        /// Left or Right; all other keys are swallowed by setting Handled.
        /// </summary>
        void onlyNumber(KeyEventArgs e)
        {
            // Key values for D0 to D9 and for NumPad0 to NumPad9 are consecutive, which is what
            // lets these ranges cover every digit.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ||
                e.Key >= Key.D0 && e.Key <= Key.D9 ||
                e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                // A paste with Ctrl+V is allowed only if the clipboard text is made of digits
                // alone. For example, "0042" is pasted, while "12a" shows a warning and is
                // blocked.
                string text = Clipboard.GetText();
                // The pattern uses *, so an empty clipboard string also matches and the paste goes
                // ahead.
                if (!System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9]*$"))
                {
                    MessageBox.Show("Past text format is error, must be number.",
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                // Every other key, including Delete, Tab and Ctrl+Shift+V, is blocked, because the
                // modifiers must equal Control alone.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same approach as onlyNumber, but only 0 and 1 from the main row or keypad are allowed,
        /// along with Backspace, Left and Right.
        /// </summary>
        void onlyBinary(KeyEventArgs e)
        {
            if (e.Key == Key.NumPad0 || e.Key == Key.NumPad1 || e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                string text = Clipboard.GetText();
                // For example, a clipboard holding "1010" is pasted, while "102" shows a warning
                // and the paste is blocked.
                if (!System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-1]*$"))
                {
                    MessageBox.Show("Past text format is error, must be binary.",
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Follows the same flag, focus and step-name rules as txtKeyName_TextChanged; text that
        /// gets past the key filter is saved through SetStepActionParams.
        /// </summary>
        void txtData_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bDataFocus)
            {
                TextBox txtChange = (TextBox)sender;

                if (txtChange.IsFocused == true)
                {
                    if (txtaddStepName.Text.Equals("") && !txtChange.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtChange.Text = "";
                        txtaddStepName.Focus();
                    }
                    else
                    {
                        if (!txtaddStepName.Text.Equals(""))
                        {
                            SetStepActionParams();
                        }
                    }
                }
            }
        }

        void txtData_LostFocus(object sender, RoutedEventArgs e)
        {
            bDataFocus = false;
        }

        /// <summary>
        /// bFileFocus gates txtFile_TextChanged for the LOAD file-name box.
        /// </summary>
        void txtFile_GotFocus(object sender, RoutedEventArgs e)
        {
            bFileFocus = true;
        }

        /// <summary>
        /// Follows the same flag, focus and step-name rules as the key name handler, and saves the
        /// file name through SetStepActionParams when a step name exists.
        /// </summary>
        void txtFile_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bFileFocus)
            {
                TextBox txtChange = (TextBox)sender;

                if (txtChange.IsFocused == true)
                {
                    if (txtaddStepName.Text.Equals("") && !txtChange.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txtChange.Text = "";
                        txtaddStepName.Focus();
                    }
                    else
                    {
                        if (!txtaddStepName.Text.Equals(""))
                        {
                            SetStepActionParams();
                        }
                    }
                }
            }
        }

        void txtFile_LostFocus(object sender, RoutedEventArgs e)
        {
            bFileFocus = false;
        }

        /// <summary>
        /// Handles a change in a different type combo box from the one built above: it passes the
        /// selected item's text to FillActionParamGridWithControl and then to fillParam, in that
        /// order.
        /// </summary>
        private void cmbType_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmb = (ComboBox)sender;
                Object seletedCmbItem = (Object)cmb.SelectedItem;
                ComboBoxItem typeContent = (ComboBoxItem)seletedCmbItem;

                // A missing selection makes typeContent null, and the NullReferenceException from
                // reading Content is caught below and shown in an error box.
                FillActionParamGridWithControl(typeContent.Content.ToString());
                fillParam(typeContent.Content.ToString());
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
