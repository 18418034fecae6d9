/*
 * Attached IsFocused property that calls Focus on its element when the value becomes true.
 */
using System.Windows;


namespace GarsaNex.ViewModel.Common
{
    public static class FocusExtension
    {
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached(
                "IsFocused",
                typeof(bool),
                typeof(FocusExtension),
                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = (UIElement)d;
            // The callback runs only on a value change, so refocusing needs a reset to false
            // first; setting false never removes focus, and a non-UIElement target fails the cast.
            if ((bool)e.NewValue)
            {
                uie.Focus();
            }
        }
    }
}
