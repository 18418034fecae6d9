using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security;

namespace GarsaNex.View.AnalyzeView
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor for SettingsView
        /// </summary>
        public SettingsView()
        {
            // Only the markup is loaded here. No data context is set, so it is inherited from the
            // parent element.
            InitializeComponent();
        }
        #endregion
    }
}
