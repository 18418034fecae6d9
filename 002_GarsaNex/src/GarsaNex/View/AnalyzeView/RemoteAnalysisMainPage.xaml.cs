using System.Windows;
using System.Windows.Controls;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.AnalyzeView
{
    /// <summary>
    /// Interaction logic for RemoteAnalysisMainPage.xaml
    /// </summary>
    public partial class RemoteAnalysisMainPage : Page
    {
        #region Constructor
        /// <summary>
        /// Constructor for RemoteAnalysisMainPage.
        /// </summary>
        public RemoteAnalysisMainPage()
        {
            InitializeComponent();
            // The page starts in the "Login" state, so the first selection of the tab opens the
            // sign-in dialog.
            MainWindowViewModel mainWindow = new MainWindowViewModel("Login");
            this.DataContext = mainWindow;

            //register OnSelected event of Remote Analysis Tab to an Action. 
            GarsaNex.VMCommunication.Mediator.Instance.Register("OnSelected_RemoteAnalysisTab", (param) => 
            { 
                OnTabSelected(); 
            });
        }
        #endregion

        #region Action handlers
        /// <summary>
        /// Perform necessary actions on OnSelected event of RemoteAnalysisTab.
        /// </summary>
        private void OnTabSelected()
        {
            MainWindowViewModel mainWindow = this.DataContext as MainWindowViewModel;
            // Once State is no longer "Login", selecting the tab again does nothing. DataContext
            // must still be a MainWindowViewModel, or this line throws.
            if (mainWindow.State.Equals("Login"))
            {
                // The frame is looked up by name; if "frameAnalyze" is absent, null is passed on.
                mainWindow.SetFrame(this.FindName("frameAnalyze") as Frame);
                mainWindow.ShowLoginDialog();
            }
        }
        #endregion
    }
}
