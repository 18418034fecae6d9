/*
 * Shows a busy indicator: the Loading storyboard from the control's resources animates the element
 * named image. Start makes the control visible and begins the storyboard, and Stop pauses it and
 * hides the control. Both queue their work on the Dispatcher, so they can be called from any
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.UserControls
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl
    {
        System.Windows.Media.Animation.Storyboard story;

        public Loading()
        {
            InitializeComponent();
            story = Resources["Loading"] as System.Windows.Media.Animation.Storyboard;
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        public void Start()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Visibility = Visibility.Visible;
                // Beginning it as controllable is what lets Stop pause it later.
                story.Begin(image, true);
                
            }));
        }
        public void Stop()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                story.Pause(image);
                this.Visibility = Visibility.Hidden;
            }));
        }
    }
}
