using System.Windows;
using System.Windows.Controls;
using GarsaNex.Common;
using _Logger;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for References.xaml
    /// </summary>
    public partial class References : Page
    {
        public References()
        {
            // Resources are loaded before InitializeComponent so that DynamicResource lookups can
            // resolve under UI tests.
            UnitTestHelper.LoadResources(this); //for UI Test
            this.InitializeComponent();
        }

        /// <summary>
        /// Opens the link to the OSOT Fling page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Fling_Click_Ref1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The URL opens in the shell's default handler, and any failure to start it is
                // ignored without a message.
                System.Diagnostics.Process.Start("https://labs.vendor.example/flings/os-optimization-tool");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the link to the OSOT Reference guide.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Fling_Click_Ref2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failures are swallowed here, the same as for the first link.
                System.Diagnostics.Process.Start("https://techzone.vendor.example/resource/operating-system-optimization-tool-guide");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the link to the OSOT How-to Guide.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Fling_Click_Ref3(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failures are swallowed here, the same as for the first link.
                System.Diagnostics.Process.Start("https://techzone.vendor.example/creating-optimized-windows-image-virtual-desktop");
            }
            catch
            {

            }
        }
    }
}
