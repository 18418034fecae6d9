/*
 * Asks the user to confirm a download and reports the answer through the public bDownload field,
 * which the caller reads after the window closes.
 */
using System.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.PublicTemplateViewModel;

namespace GarsaNex.View.Configuration.PublicTemplate
{
    /// <summary>
    /// DownloadWarning.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadWarning : Window
    {
        /// <summary>
        /// Starts false, so closing by any other means counts as declining.
        /// </summary>
        public bool bDownload = false;
        public DownloadWarning()
        {
            InitializeComponent();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the flag already holds the answer when the caller resumes.
            this.bDownload = true;
            this.Close();
        }
    }
}
