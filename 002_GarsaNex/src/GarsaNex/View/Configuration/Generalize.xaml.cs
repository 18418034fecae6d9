/*
 * Builds a sysprep answer file in memory from an embedded default, adjusts it to conditions at
 * construction, then merges the user's answer-file settings into that same XmlDocument before
 * previewing it or running sysprep. The page is its own DataContext, so XAML bindings reach
 * AnswerFileCfg, while the admin password is copied out of the PasswordBox by hand on each action.
 * A preview box can show the password as plain text and is kept synced into the PasswordBox, and
 * lost-focus handlers flag illegal usernames and passwords through Tag values and error text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using GarsaNex.Common;
using GarsaNex.DAL;
using GarsaNex.ViewModel.GeneralizeModel;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for Generalize.xaml
    /// </summary>
    public partial class Generalize : Page
    {
        private const string DefaultSysprepScript = "GarsaNex.Tools.default_unattend.xml";
        
        private GeneralizeControl _genCtl = new GeneralizeControl();

        /// <summary>
        /// ViewAnswerFile keeps this same instance and may reload it with edited XML, so a later
        /// Generalize click starts from whatever the preview left in it.
        /// </summary>
        private XmlDocument _answerFileDoc;

        private ViewAnswerFile vaf;

        public AnswerFileSetting AnswerFileCfg { get; set; }

        public Generalize()
        {
            UnitTestHelper.LoadResources(this);
            InitializeComponent();

            _genCtl.LoadDefaultSysprepToXmlDoc(DefaultSysprepScript, out _answerFileDoc, "source");
            _genCtl.UpdateSysprepByConditions(_answerFileDoc);
            AnswerFileCfg = new AnswerFileSetting();

            DataContext = this;
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            WarningInfo.Visibility = _genCtl.IsAuditMode() ? Visibility.Collapsed : Visibility.Visible;
        }

        private void GeneralizeBtn_Click(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so it cannot be bound and has to
            // be copied into the settings before they are merged.
            AnswerFileCfg.AdminPassword = adminPasswordTextBox.Password;
            _genCtl.UpdateSysprepByAnswerFileSetting(_answerFileDoc, AnswerFileCfg);
            _genCtl.ConfigExecutionStep(AnswerFileCfg, _answerFileDoc);
            // A null IsChecked counts as no automatic restart.
            _genCtl.ExecuteSysprep(_answerFileDoc.OuterXml, IsAutoRestart.IsChecked.GetValueOrDefault());
        }

        private void ViewAnswerFile_Click(object sender, RoutedEventArgs e)
        {
            AnswerFileCfg.AdminPassword = adminPasswordTextBox.Password;
            _genCtl.UpdateSysprepByAnswerFileSetting(_answerFileDoc, AnswerFileCfg);
            vaf = new ViewAnswerFile(_answerFileDoc);
            // Under unit tests the dialog is created but not shown, so a modal window does not
            // block the test run.
            if (!Launcher.UnitTestMode)
            {
                vaf.ShowDialog();
            }
        }

        private void pwPreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            if (passwordPreview.Visibility == Visibility.Hidden)
            {
                passwordPreview.Visibility = Visibility.Visible;
                // Setting the preview text fires TextChanged, which writes the same text back into
                // the PasswordBox.
                passwordPreview.Text = adminPasswordTextBox.Password;
                adminPasswordTextBox.PasswordChar = '\0';
                pwPreviewBtn.Tag = "ShowPd";
            }
            else
            {
                passwordPreview.Visibility = Visibility.Hidden;
                pwPreviewBtn.Tag = string.Empty;
                adminPasswordTextBox.PasswordChar = '•';
            }
        }

        private void passwordPreview_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the PasswordBox as the only source the click handlers read, so edits typed
            // into the visible preview still reach the answer file.
            adminPasswordTextBox.Password = passwordPreview.Text;
        }

        private void tb_username_LostFocus(object sender, RoutedEventArgs e)
        {
            var isLegal = GeneralizeHelper.IsLegalUsername((sender as TextBox).Text);
            tb_unErrInfo.Visibility = isLegal ? Visibility.Collapsed : Visibility.Visible;
            // An empty Tag marks a legal value and "error" an illegal one, the same pair the
            // password handlers use.
            tb_username.Tag = isLegal ? string.Empty : "error";
           
        }

        private void adminPasswordTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var isLegal = GeneralizeHelper.IsLegalPassword((sender as PasswordBox).Password);
            adminPasswordTextBox.Tag = isLegal ? string.Empty : "error";
            tb_pwErrInfo.Tag = isLegal ? string.Empty : "error";
            tb_pwErrInfo.Visibility = isLegal ? Visibility.Collapsed : Visibility.Visible;
        }

        private void passwordPreview_LostFocus(object sender, RoutedEventArgs e)
        {
            var isLegal = GeneralizeHelper.IsLegalPassword((sender as TextBox).Text);
            passwordPreview.Tag = isLegal ? string.Empty : "error";
            tb_pwErrInfo.Tag = isLegal ? string.Empty : "error";
            tb_pwErrInfo.Visibility = isLegal ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
