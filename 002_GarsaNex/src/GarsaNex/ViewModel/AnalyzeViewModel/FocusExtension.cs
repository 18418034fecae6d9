/*
 * Adds an attached boolean property that, whenever it changes to true on an element, moves
 * keyboard focus to that element. Changes to false do nothing. A bound flag can therefore pull
 * focus onto a text box.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Used for logic required to manipulate focus
    /// </summary>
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
            "IsFocused", typeof(bool), typeof(FocusExtension),
            new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        private static void OnIsFocusedPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything that is not a UIElement.
            var uie = (UIElement)d;
            // WPF calls this handler only when the value actually changes, so setting true twice
            // in a row focuses only once.
            if ((bool)e.NewValue)
            {
                uie.Focus();
            }
        }
    }
}
