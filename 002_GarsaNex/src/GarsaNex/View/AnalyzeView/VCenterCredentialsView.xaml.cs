using System.Windows;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.AnalyzeView
{
    /// <summary>
    /// Interaction logic for VCenterCredentialsView.xaml
    /// </summary>
    public partial class VCenterCredentialsView : Window
    {
        #region Constructor
        /// <summary>
        /// Constructor for VCenterCredentialsView
        /// </summary>
        /// <param name="machineName">Specifies the name of machine.</param>
        /// <param name="vcenterServer">Specifies the name of centralized server.</param>
        public VCenterCredentialsView(string machineName,string vcenterServer)
        {
            InitializeComponent();

            //Create an instance of VCenterCredentialsViewModel.
            VCenterCredentialsViewModel objVCenterCredentialsViewModel = new VCenterCredentialsViewModel(machineName,vcenterServer);
            this.DataContext = objVCenterCredentialsViewModel;
            // Each window gets its own view model built from the machine and server names. Raising
            // ClosingRequest is how that view model closes this window.
            objVCenterCredentialsViewModel.ClosingRequest += (sender, e) => this.Close();
        }
        #endregion
    }
}
