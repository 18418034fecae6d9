using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// A tree whose rows are TreeListViewItems at every level, so code can walk from a control in a
    /// row up to the row that holds it.
    /// </summary>
    public class TreeListView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }

    public class TreeListViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
