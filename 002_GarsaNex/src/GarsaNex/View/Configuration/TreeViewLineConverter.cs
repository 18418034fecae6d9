/*
 * Value converter that returns true when a TreeViewItem is the last container of its parent
 * ItemsControl.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace GarsaNex.View.Configuration
{
	public class TreeViewLineConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The cast throws if the bound value is not a TreeViewItem.
			var item = (TreeViewItem)value;
			var ic = ItemsControl.ItemsControlFromItemContainer(item);
			// With three items, the container at index 2 gives true and indices 0 and 1 give
			// false.
			return ic.ItemContainerGenerator.IndexFromContainer(item) == ic.Items.Count - 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new Exception("The method or operation is not implemented.");

	}
}
