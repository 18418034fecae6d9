using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// A tree whose rows are TreeListViewItems at every level, so code can walk from a control in a
    /// row up to the row that holds it. Each row takes the template of its item's data type as its
    /// own header template, so the row's header presenter holds it in ContentTemplate, where the
    /// pages look up the named parts of a row.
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

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((TreeListViewItem)element).UseTemplateOfItemType(item);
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

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((TreeListViewItem)element).UseTemplateOfItemType(item);
        }

        internal void UseTemplateOfItemType(object item)
        {
            if (HeaderTemplate == null && item != null)
            {
                HeaderTemplate = TryFindResource(new DataTemplateKey(item.GetType())) as DataTemplate;
            }
        }
    }
}
