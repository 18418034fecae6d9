/*
 * Attached property for a TreeViewItem that, when true, makes the item scroll itself into view
 * whenever it becomes selected. Setting the property to true subscribes a static handler to the
 * item's Selected event, and setting it to false unsubscribes it. The handler ignores Selected
 * events bubbling up from child items and calls BringIntoView on the item that raised the event.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.View.Configuration
{
    public static class TreeViewItemBehavior
    {
        /// <summary>
        /// Defaults to false, so an item does nothing until the property is set in markup or code.
        /// </summary>
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached(
                "IsBroughtIntoViewWhenSelected",
                typeof(bool),
                typeof(TreeViewItemBehavior),
                new UIPropertyMetadata(false, OnIsBroughtIntoViewWhenSelectedChanged));

        public static bool GetIsBroughtIntoViewWhenSelected(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }

        public static void SetIsBroughtIntoViewWhenSelected(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        private static void OnIsBroughtIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = depObj as TreeViewItem;
            if (item == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // The change callback runs only when the value actually changes, so setting true twice
            // in a row does not subscribe the handler twice.
            if ((bool)e.NewValue)
            {
                item.Selected += OnTreeViewItemSelected;
            }
            else
            {
                item.Selected -= OnTreeViewItemSelected;
            }
        }

        private static void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            // Only react to the item that was actually selected, not to bubbling from children
            if (!object.ReferenceEquals(sender, e.OriginalSource))
            {
                return;
            }

            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
            }
        }
    }
}
