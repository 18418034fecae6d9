/*
 * Options dialog that binds its controls to a CommonOptionsModel and opens on the requested tab.
 * When the caller passes null, it creates a fresh model and writes it back through the ref
 * parameter. On load it disables and clears the Cortana search checkbox unless either of two app
 * identifiers passes IsAppExisting. Any toggle check or uncheck sets ReenableAnalyzeButton, which
 * loading resets to false.
 */
using System.Windows;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.Configuration
{
    // Interaction logic for CommonOptions.xaml
    public partial class CommonOptions : Window
    {
        public bool ReenableAnalyzeButton { get; set; }
        public CommonOptionsModel CommonOptionCfg { get; set; }

        public CommonOptions(ref CommonOptionsModel commonOptionsCfg, int tabIndex)
        {
            InitializeComponent();

            // Assigning through the ref parameter lets the caller see the newly created model when
            // it passed null.
            commonOptionsCfg = commonOptionsCfg == null ? new CommonOptionsModel() : commonOptionsCfg;

            this.DataContext = this.CommonOptionCfg = commonOptionsCfg;

            CommonOptionsTabsCtl.SelectedIndex = tabIndex;
        }

        private void Confirm_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReenableAnalyzeButton = false;
            bool isCortanaSearchOK = CommonOptionsUtil.IsAppExisting("Microsoft.Windows.Cortana") || CommonOptionsUtil.IsAppExisting("Microsoft.549981C3F5F10");
            Ckb_KeepCortanaSearch.IsEnabled = isCortanaSearchOK;
            if (!isCortanaSearchOK)
            {
                Ckb_KeepCortanaSearch.IsChecked = false;
            }
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            this.ReenableAnalyzeButton = true;
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            this.ReenableAnalyzeButton = true;
        }
    }
}
