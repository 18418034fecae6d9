/*
 * Builds filter predicates that hide tree items by step name; each predicate returns true, so the
 * filtered item itself always stays in the view. FilterStep collapses every TreeViewItem under the
 * item, then shows again each leaf whose header contains NameKeywords, along with that leaf's
 * ancestors. FilterTreeListStep works on realized containers of a TreeListView through GroupItem,
 * which must be set before it is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GarsaNex.ViewModel.AnalyzeViewModel;
using GarsaNex.ViewModel;
using MessageBox = System.Windows.MessageBox;

namespace GarsaNex.View.Configuration
{
    public class StepByNameFilter
    {
        /// <summary>
        /// Compared against the lowercased header, so keywords must be lowercase to match; "Disk"
        /// would never match.
        /// </summary>
        public string NameKeywords { get; set; }

        public StepByNameFilter(string keywords)
        {
            NameKeywords = keywords;
        }

        /// <summary>
        /// The container whose generator resolves children during RecursionFind_New; it is swapped
        /// while descending and restored afterwards.
        /// </summary>
        public TreeViewItem StepItem { get; set; }

        public TreeListView GroupItem { get; set; }

        public bool FilterStep(object item)
        {
            TreeViewItem stepItem = item as TreeViewItem;
            if (stepItem != null)
            {
                RecursionFind(stepItem.Items);
            }
            return true;
        }

        public bool FilterTreeListStep(object item)
        {
            // ContainerFromItem returns null for items without a generated container, and those
            // are skipped.
            TreeViewItem stepItem = GroupItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (stepItem != null)
            {
                StepItem = stepItem;
                RecursionFind_New(stepItem.Items);
            }
            return true;
        }

        private int RecursionFind_New(ItemCollection collection)
        {
            int iCount = 0;
            // The parent is restored after each descent so siblings resolve through the correct
            // generator.
            TreeViewItem parentItem = StepItem;
            foreach (var treeViewItem in collection)
            {
                if (StepItem.ItemContainerGenerator.ContainerFromItem(treeViewItem) is TreeViewItem subItem)
                {
                    if (subItem.HasItems)
                    {
                        StepItem = subItem;
                        // Only containers with children are collapsed; leaves keep their
                        // visibility.
                        subItem.Visibility = Visibility.Collapsed;
                        iCount = RecursionFind_New(subItem.Items);
                        StepItem = parentItem;
                    }
                }
            }
            return iCount;
        }

        private int RecursionFind(ItemCollection collection)
        {
            int iCount = 0;
            // The loop casts each element to TreeViewItem, so the items must be TreeViewItem
            // objects themselves.
            foreach (TreeViewItem treeViewItem in collection)
            {
                treeViewItem.Visibility = Visibility.Collapsed;
                if (treeViewItem.HasItems)
                {
                    iCount = RecursionFind(treeViewItem.Items);
                }
                else
                {
                    object headerValue = treeViewItem.Header;
                    if (headerValue.ToString().ToLower().Contains(NameKeywords))
                    {
                        treeViewItem.Visibility = Visibility.Visible;
                        // Each logical parent that is a TreeViewItem is made visible, so a
                        // matching leaf is not hidden inside a collapsed branch.
                        TreeViewItem parentTreeViewItem = (TreeViewItem)treeViewItem.Parent;
                        while(parentTreeViewItem != null)
                        {
                            parentTreeViewItem.Visibility = Visibility.Visible;
                            // The walk stops at the first parent that is not a TreeViewItem, such
                            // as the TreeView itself.
                            if(!(parentTreeViewItem.Parent is TreeViewItem))
                                break;
                            parentTreeViewItem = (TreeViewItem)parentTreeViewItem.Parent;
                        }
                    }
                }
            }

            return iCount;
        }
    }
}
