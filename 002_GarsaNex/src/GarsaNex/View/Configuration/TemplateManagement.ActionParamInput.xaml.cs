/*
 * Builds and drives the step action-parameter area of the TemplateManagement page. When the target
 * combo box changes, everything past the first two children of gridActionParam is removed and
 * rebuilt for the chosen target, and each generated text box is wired to handlers in this file.
 * Every input has a focus flag that its GotFocus handler sets and its LostFocus handler clears,
 * and its change handler acts only while that flag is set. The change handlers then usually
 * require a non-empty txtaddStepName before calling SetStepActionParams. The two bound boxes share
 * the less and greater fields, which their LostFocus handlers check against each other.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.View.Configuration
{
    ///
    ///  Interaction logic for TemplateManagement.xaml
    /// 
    public partial class TemplateManagement : Page
    {
        #region define combobox selection change event for switch action param area
        /// <summary>
        /// Rebuilds the parameter rows each time the target selection changes: it first trims the
        /// grid back to its first two children, then adds labels and text boxes for "Disk Count",
        /// "Disk Space" or "Installed Program". Any other target leaves only those first two
        /// children.
        /// </summary>
        private void cmbTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception raised here, including a failed cast of sender or of the selected
            // item, is caught and shown in the error box at the end instead of propagating.
            try
            {
                //define selected combobox item
                ComboBox combobox = (ComboBox)sender;
                ComboBoxItem comboBoxItem = (ComboBoxItem)combobox.SelectedItem;
                
                //clear action param gird
                if (gridActionParam.Children.Count != 2)
                {
                    // The index stays at 2 because each removal shifts the later children down one
                    // place, so the first two children are always kept.
                    int iIndex = 2;
                    while (gridActionParam.Children.Count != 2)
                    {
                        //remove from index 2 until only the first two remain
                        gridActionParam.Children.Remove(gridActionParam.Children[iIndex]);
                    }
                }
                                                                   
                // The item's display text chooses the layout, so the case strings must match the
                // combo box item contents exactly.
                string stemplateName = comboBoxItem.Content.ToString();
                switch (stemplateName)
                {
                    //add controls for Disk Count
                    case "Disk Count":

                        //create grid row controls
                        Label lblGreater = new Label();
                        // Row 1 holds the lower bound (">=") and row 2 the upper bound ("<="),
                        // with labels in column 0 and text boxes in column 1.
                        lblGreater.Name = "lblGreater";
                        lblGreater.Content = ">= ";
                        lblGreater.VerticalAlignment = VerticalAlignment.Center;
                        lblGreater.HorizontalAlignment = HorizontalAlignment.Right;
                        lblGreater.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblGreater, 1);
                        Grid.SetColumn(lblGreater, 0);

                        Label lblLess = new Label();
                        lblLess.Name = "lblLess";
                        lblLess.Content = "<= ";
                        lblLess.VerticalAlignment = VerticalAlignment.Center;
                        lblLess.HorizontalAlignment = HorizontalAlignment.Right;
                        lblLess.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblLess, 2);
                        Grid.SetColumn(lblLess, 0);


                      

                        // Both boxes get a fixed height of 25 and fill column 1 of their rows.
                        TextBox txtGreater = new TextBox();
                        txtGreater.Name = "txtGreater";
                        txtGreater.Height = 25;
                        Grid.SetRow(txtGreater, 1);
                        Grid.SetColumn(txtGreater, 1);

                        TextBox txtLess = new TextBox();
                        txtLess.Name = "txtLess";
                        txtLess.Height = 25;
                        Grid.SetRow(txtLess, 2);
                        Grid.SetColumn(txtLess, 1);
                        
                        //add controls
                        gridActionParam.Children.Add(lblGreater);
                        gridActionParam.Children.Add(lblLess);
                        gridActionParam.Children.Add(txtGreater);
                        gridActionParam.Children.Add(txtLess);

                        // GotFocus arms the box, TextChanged stores and pushes the value,
                        // LostFocus checks it against the other bound, and PreviewKeyDown passes
                        // each key to onlyNumber.
                        txtGreater.GotFocus += new RoutedEventHandler(txtGreater_GotFocus);
                        txtGreater.TextChanged += new TextChangedEventHandler(txtGreater_TextChanged);
                        txtGreater.LostFocus += new RoutedEventHandler(txtGreater_LostFocus);
                        txtGreater.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(txtGreater_PreviewKeyDown);

                        txtLess.GotFocus += new RoutedEventHandler(txtLess_GotFocus);
                        txtLess.TextChanged += new TextChangedEventHandler(txtLess_TextChanged);
                        txtLess.LostFocus += new RoutedEventHandler(txtLess_LostFocus);
                        txtLess.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(txtLess_PreviewKeyDown);
                        break;

                    // Builds the same two bound rows as "Disk Count" and adds a "GB" label beside
                    // each box; the unit appears only in those labels, and the numbers go through
                    // the same less and greater fields.
                    case "Disk Space":
                        //create grid row controls
                        Label lblGreater1 = new Label();
                        // These controls reuse the Name values from the "Disk Count" case, so both
                        // layouts produce boxes named txtGreater and txtLess.
                        lblGreater1.Name = "lblGreater";
                        lblGreater1.Content = ">= ";
                        lblGreater1.VerticalAlignment = VerticalAlignment.Center;
                        lblGreater1.HorizontalAlignment = HorizontalAlignment.Right;
                        lblGreater1.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblGreater1, 1);
                        Grid.SetColumn(lblGreater1, 0);

                        Label lblLess1 = new Label();
                        lblLess1.Name = "lblLess";
                        lblLess1.Content = "<= ";
                        lblLess1.VerticalAlignment = VerticalAlignment.Center;
                        lblLess1.HorizontalAlignment = HorizontalAlignment.Right;
                        lblLess1.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblLess1, 2);
                        Grid.SetColumn(lblLess1, 0);




                        TextBox txtGreater1 = new TextBox();
                        txtGreater1.Name = "txtGreater";
                        txtGreater1.Height = 25;
                        Grid.SetRow(txtGreater1, 1);
                        Grid.SetColumn(txtGreater1, 1);

                        TextBox txtLess1 = new TextBox();
                        txtLess1.Name = "txtLess";
                        txtLess1.Height = 25;
                        Grid.SetRow(txtLess1, 2);
                        Grid.SetColumn(txtLess1, 1);

                        // The "GB" labels sit in column 2 of rows 1 and 2, beside their boxes.
                        Label lbl1 = new Label();
                        lbl1.Name = "lbl1";
                        lbl1.Content = "GB";
                        lbl1.VerticalAlignment = VerticalAlignment.Center;
                        lbl1.HorizontalAlignment = HorizontalAlignment.Right;
                        lbl1.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lbl1, 1);
                        Grid.SetColumn(lbl1, 2);

                        Label lbl2 = new Label();
                        lbl2.Name = "lbl2";
                        lbl2.Content = "GB";
                        lbl2.VerticalAlignment = VerticalAlignment.Center;
                        lbl2.HorizontalAlignment = HorizontalAlignment.Right;
                        lbl2.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lbl2, 2);
                        Grid.SetColumn(lbl2, 2);

                        //add controls
                        gridActionParam.Children.Add(lblGreater1);
                        gridActionParam.Children.Add(lblLess1);
                        gridActionParam.Children.Add(txtGreater1);
                        gridActionParam.Children.Add(txtLess1);
                        gridActionParam.Children.Add(lbl1);
                        gridActionParam.Children.Add(lbl2);

                        // The same handlers as in "Disk Count" are attached, so the focus flags
                        // and bound checks behave the same way for both targets.
                        txtGreater1.GotFocus += new RoutedEventHandler(txtGreater_GotFocus);
                        txtGreater1.TextChanged += new TextChangedEventHandler(txtGreater_TextChanged);                        
                        txtGreater1.LostFocus += new RoutedEventHandler(txtGreater_LostFocus);
                        txtGreater1.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(txtGreater_PreviewKeyDown);

                        txtLess1.GotFocus += new RoutedEventHandler(txtLess_GotFocus);
                        txtLess1.TextChanged += new TextChangedEventHandler(txtLess_TextChanged);                        
                        txtLess1.LostFocus += new RoutedEventHandler(txtLess_LostFocus);
                        txtLess1.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(txtLess_PreviewKeyDown);
                        break;


                    // Builds a single row 1 with a program-name label, its text box, and a red
                    // asterisk in column 2.
                    case "Installed Program":

                        Label lblProgramName = new Label();
                        lblProgramName.Name = "lblProgramName";
                        lblProgramName.Content = "Program Name: ";
                        lblProgramName.VerticalAlignment = VerticalAlignment.Center;
                        lblProgramName.HorizontalAlignment = HorizontalAlignment.Right;
                        lblProgramName.Margin = new Thickness(0, 0, 3, 0);
                        Grid.SetRow(lblProgramName, 1);
                        Grid.SetColumn(lblProgramName, 0);


                        Label lbl3 = new Label();
                        // The asterisk is only a visual marker; nothing in this file reads it.
                        lbl3.Content = "*"; lbl3.VerticalAlignment = VerticalAlignment.Center;
                        lbl3.HorizontalAlignment = HorizontalAlignment.Left;
                        lbl3.Margin = new Thickness(0, 0, 3, 0);
                        lbl3.Foreground = System.Windows.Media.Brushes.Red;
                        lbl3.FontSize = 20;
                        Grid.SetRow(lbl3, 1);
                        Grid.SetColumn(lbl3, 2);


                        // The local variable is txtKeyName, but the control's Name is
                        // "txtProgramName".
                        TextBox txtKeyName = new TextBox();
                        txtKeyName.Name = "txtProgramName";
                        txtKeyName.Height = 25;
                        Grid.SetRow(txtKeyName, 1);
                        Grid.SetColumn(txtKeyName, 1);

                        //add controls
                        gridActionParam.Children.Add(lblProgramName);
                        gridActionParam.Children.Add(lbl3);
                        gridActionParam.Children.Add(txtKeyName);

                        // No PreviewKeyDown handler is attached here, so keys typed into this box
                        // are not passed to onlyNumber.
                        txtKeyName.GotFocus += new RoutedEventHandler(txtKeyName_GotFocus);
                        txtKeyName.TextChanged += new TextChangedEventHandler(txtKeyName_TextChanged);                        
                        txtKeyName.LostFocus += new RoutedEventHandler(txtKeyName_LostFocus);

                        break;                        
                }                
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, in a Windows Forms error box.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        #endregion


        #region Event - only number
        /// <summary>
        /// PreviewKeyDown tunnels, so onlyNumber receives the key event before the text box applies
        /// the key.
        /// </summary>
        private void txtLess_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            onlyNumber(e);
        }

        private void txtGreater_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            onlyNumber(e);
        }
        #endregion



        #region Event - related to Disk Count or Disk Space
        /// <summary>
        /// Stores the upper bound from the "&lt;=" box into less and then pushes the step
        /// parameters.
        /// </summary>
        private void txtLess_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag and the IsFocused check together limit this handler to edits made while the
            // box holds focus.
            if (bLessFocus == true)
            {
                TextBox txtless = (TextBox)sender;

                if (txtless.IsFocused == true)
                {
                    if (!txtless.Text.Equals(""))
                    {
                        // Text that is not a whole number within the Int64 range is ignored.
                        // The value is stored before the name check,
                        // so it is kept even when the box is then cleared.
                        long lLessValue;
                        if (!Int64.TryParse(txtless.Text, out lLessValue))
                            return;
                        less = lLessValue;

                        // A bound cannot be entered before a step name exists: the box is emptied
                        // and focus is sent to the name box without pushing any parameters.
                        if (this.txtaddStepName.Text.Equals(""))
                        {
                            System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            txtless.Text = "";
                            this.txtaddStepName.Focus();
                            return;
                        }
                    }
                    else
                        less = Int64.MaxValue;

                    // This point is reached for a parsed value when the step name is present, or
                    // for an empty box whatever the name.
                    SetStepActionParams();
                }
            }
        }

        /// <summary>
        /// Clears the focus flag, then requires less to exceed greater by at least 2. For example,
        /// greater 5 with less 6 fails because 6 &lt;= 6, while less 7 passes.
        /// </summary>
        private void txtLess_LostFocus(object sender, RoutedEventArgs e)
        {
            bLessFocus = false;
            TextBox txtless = (TextBox)sender;

            if (less <= (greater + 1))
            {
                System.Windows.Forms.MessageBox.Show("Less than number can't min than Greater than number", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // The box is refocused and emptied so the user must enter the upper bound again;
                // less itself is not reset here.
                txtless.Focus();
                txtless.Text = "";
                return;
            }
        }

        private void txtLess_GotFocus(object sender, RoutedEventArgs e)
        {
            bLessFocus = true;
        }

        /// <summary>
        /// Mirrors txtLess_TextChanged for the lower bound, storing the parsed value into greater.
        /// </summary>
        private void txtGreater_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(bGreaterFocus == true)
            {
                TextBox txtgreater = (TextBox)sender;

                if (txtgreater.IsFocused == true)
                {
                    if (!txtgreater.Text.Equals(""))
                    {
                        long lGreaterValue;
                        if (!Int64.TryParse(txtgreater.Text, out lGreaterValue))
                            return;
                        greater = lGreaterValue;

                        if (this.txtaddStepName.Text.Equals(""))
                        {
                            System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            txtgreater.Text = "";
                            this.txtaddStepName.Focus();
                            return;
                        }
                    }
                    else
                        greater = Int64.MinValue;

                    SetStepActionParams();
                }
            }
        }

        /// <summary>
        /// Clears the focus flag, then applies the same gap rule from this side. For example, less
        /// 10 with greater 9 fails because 9 &gt;= 9, while greater 8 passes.
        /// </summary>
        private void txtGreater_LostFocus(object sender, RoutedEventArgs e)
        {
            bGreaterFocus = false;
            TextBox txtgreater = (TextBox)sender;

            if (greater >= (less - 1))
            {
                System.Windows.Forms.MessageBox.Show("Greater than number can't max than less than number", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // The box is refocused and emptied so the user must enter the lower bound again;
                // greater keeps its last value.
                txtgreater.Focus();
                txtgreater.Text = "";
                return;
            }
        }

        private void txtGreater_GotFocus(object sender, RoutedEventArgs e)
        {
            bGreaterFocus = true;
        }
        #endregion
        
    
       
        #region Event Handlers - related to Show Message Only       
        /// <summary>
        /// The focus flag means Checked and Unchecked react only while the checkbox has focus, so
        /// IsChecked changes made while it is unfocused push nothing.
        /// </summary>
        private void chbShowMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            bMessageOnlyFocus = false;
        }

        private void chbShowMessage_GotFocus(object sender, RoutedEventArgs e)
        {
            bMessageOnlyFocus = true;
        }
        #endregion

        #region Event Handler - related to Skip For Horizon Client      
        /// <summary>
        /// Same focus gating as the Show Message checkbox, used by the Skip For Hku handlers.
        /// </summary>
        private void chbSkipForHku_LostFocus(object sender, RoutedEventArgs e)
        {
            bSkipForHkuFocus = false;
        }

        private void chbSkipForHku_GotFocus(object sender, RoutedEventArgs e)
        {
            bSkipForHkuFocus = true;
        }
        #endregion
        #region Function to show command on show message grid

        /// <summary>
        /// Shows or hides the command row, that is, the first Label and first ComboBox in row 1 of
        /// gridActionParam, taken in child order. It acts only when that label's content contains
        /// "Command".
        /// </summary>
        private void showCommandRow(bool show)
        {
            // First() throws when row 1 holds no Label, so a label must be in row 1 whenever this
            // is called.
            var Labels = gridActionParam.Children.Cast<UIElement>().OfType<Label>().Where(c => Grid.GetRow(c) == 1);
            Label labelCommand = Labels.First();

            // For the generated layouts the first row-1 label reads ">= " or "Program Name: ", so
            // neither passes this test and nothing changes.
            if (labelCommand.Content.ToString().Contains("Command"))
            {
                if (show == true)
                {
                    labelCommand.Visibility = Visibility.Visible;
                }
                else
                {
                    labelCommand.Visibility = Visibility.Collapsed;
                }

                // The combo box is found the same way, as the first ComboBox in row 1, and it must
                // exist once the "Command" label has matched.
                var ComboBoxes = gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 1);
                ComboBox comboboxCommand = ComboBoxes.First();

                if (show == true)
                {
                    comboboxCommand.Visibility = Visibility.Visible;
                }
                else
                {
                    comboboxCommand.Visibility = Visibility.Collapsed;
                    comboboxCommand.SelectedIndex = 0;//reset to default "False"
                }
            }
        }
        #endregion
        #region Event Handlers - related to Show Message Only
        /// <summary>
        /// The command row is hidden before the name check, so its visibility follows the checkbox
        /// even when the missing name blocks SetStepActionParams.
        /// </summary>
        private void chbShowMessage_Checked(object sender, RoutedEventArgs e)
        {
            if (bMessageOnlyFocus == true)
            {
                showCommandRow(false);

                if (this.txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    this.txtaddStepName.Focus();
                    return;
                }

                SetStepActionParams();
            }
        }

        /// <summary>
        /// Shows the command row again, then applies the same name check before pushing the
        /// parameters.
        /// </summary>
        private void chbShowMessage_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bMessageOnlyFocus == true)
            {
                showCommandRow(true);

                if (this.txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    this.txtaddStepName.Focus();
                    return;
                }

                SetStepActionParams();
            }
        }
        #endregion

        #region Event Handlers - related to Skip For Horizon Client
        /// <summary>
        /// Unlike most handlers here, both Skip For Hku handlers push the parameters without
        /// checking the step name.
        /// </summary>
        private void chbSkipForHku_Checked(object sender, RoutedEventArgs e)
        {
            if (bSkipForHkuFocus == true)
            {
                SetStepActionParams();
            }
        }

        private void chbSkipForHku_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bSkipForHkuFocus == true)
            {
                SetStepActionParams();
            }
        }
        #endregion

        #region Event Handlers - related to Service Startup

        /// <summary>
        /// bSatusFocus gates combStatus_SelectionChanged the same way the other focus flags gate
        /// their handlers.
        /// </summary>
        private void combStatus_GotFocus(object sender, RoutedEventArgs e)
        {
            bSatusFocus = true;
        }

        /// <summary>
        /// A status change pushes the parameters without any step-name check; the cast combobox is
        /// not used further.
        /// </summary>
        private void combStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bSatusFocus == true)
            {
                ComboBox combobox = (ComboBox)sender;
                SetStepActionParams();
            }
        }

        private void combStatus_LostFocus(object sender, RoutedEventArgs e)
        {
            bSatusFocus = false;
        }

        #endregion

        #region Event Handlers - related to Schedule Task

        private void txtTaskName_GotFocus(object sender, RoutedEventArgs e)
        {
            bTaskNameFocus = true;
        }

        /// <summary>
        /// Pushes the task name as it is typed, but only while the box is focused and a step name
        /// exists.
        /// </summary>
        private void txtTaskName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bTaskNameFocus == true)
            {
                TextBox txt = (TextBox)sender;

                if (txt.IsFocused == true)
                {
                    // Because the check also requires non-empty text, an empty box with no step
                    // name does nothing. That includes the empty box left by the clearing just
                    // below, so only one message is shown.
                    if (this.txtaddStepName.Text.Equals("") && !txt.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txt.Text = "";
                        this.txtaddStepName.Focus();
                        return;
                    }

                    // When the step name is empty and the box is empty too, neither branch runs
                    // and nothing is pushed.
                    if (!this.txtaddStepName.Text.Equals(""))
                        SetStepActionParams();
                }
            }
        }

        private void txtTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            bTaskNameFocus = false;
        }

        #endregion


        #region Event Handlers - related to Shell Execute

        private void txtShellExecutecmd_GotFocus(object sender, RoutedEventArgs e)
        {
            bShellExecCmdFocus = true;
        }

        /// <summary>
        /// Uses the same pattern as the task-name box: text typed with no step name is rejected and
        /// cleared; otherwise each edit pushes the parameters.
        /// </summary>
        private void txtShellExecutecmd_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bShellExecCmdFocus == true)
            {
                TextBox txt = (TextBox)sender;

                if (txt.IsFocused == true)
                {
                    if (this.txtaddStepName.Text.Equals("") && !txt.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txt.Text = "";
                        this.txtaddStepName.Focus();
                        return;
                    }

                    if (!this.txtaddStepName.Text.Equals(""))
                        SetStepActionParams();
                }
            }
        }

        private void txtShellExecutecmd_LostFocus(object sender, RoutedEventArgs e)
        {
            bShellExecCmdFocus = false;
        }

        #endregion

        #region Event Handlers - related to Service Startup

        private void cmbStartMode_GotFocus(object sender, RoutedEventArgs e)
        {
            bStartModeFocus = true;
        }

        /// <summary>
        /// Every focused selection change checks the step name; unlike the text boxes, the new
        /// selection is not undone when the name is missing.
        /// </summary>
        private void cmbStartMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bStartModeFocus == true)
            {
                if (this.txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    this.txtaddStepName.Focus();
                    return;
                }

                if (!this.txtaddStepName.Text.Equals(""))
                    SetStepActionParams();
            }
        }

        private void cmbStartMode_LostFocus(object sender, RoutedEventArgs e)
        {
            bStartModeFocus = false;
        }

        #endregion

        #region Event Handlers - related to Edit Service Startup

        private void txtServiceName_GotFocus(object sender, RoutedEventArgs e)
        {
            bServiceNameFocus = true;
        }

        /// <summary>
        /// Uses the same pattern as the task-name box for the service name: text is cleared when
        /// there is no step name, and each edit is pushed otherwise.
        /// </summary>
        private void txtServiceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(bServiceNameFocus == true)
            {
                TextBox txt = (TextBox)sender;

                if (txt.IsFocused == true)
                {
                    if (this.txtaddStepName.Text.Equals("") && !txt.Text.Equals(""))
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter Name.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        txt.Text = "";
                        this.txtaddStepName.Focus();
                        return;
                    }

                    if (!this.txtaddStepName.Text.Equals(""))
                        SetStepActionParams();
                }
            }
        }

        private void txtServiceName_LostFocus(object sender, RoutedEventArgs e)
        {
            bServiceNameFocus = false;
        }

        #endregion
    }

}
