/*
 * Hosts the analysis-selection window: the constructor wraps the given root view models in an
 * AnalysisSelectionViewModel as DataContext and closes the window when it raises ClosingRequest.
 */
using System.Collections.Generic;
using GarsaNex.ViewModel.AnalyzeViewModel;
using System.Windows;
using System.Windows.Controls;
using GarsaNex.Common;

namespace GarsaNex.View.AnalyzeView
{
    public partial class AnalysisSelection : Window
    {
        public AnalysisSelection(List<RootViewModel> rootViewModel)
        {
            InitializeComponent();
            AnalysisSelectionViewModel m = new AnalysisSelectionViewModel(rootViewModel);
            DataContext = m;
            m.ClosingRequest += (sender, e) => this.Close();
        }

        private void winAnalysisSelection_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, keyboard focus goes to the container of the first item in treeViewTemplate,
            // so the tree needs at least one item by then.
            TreeViewItem treeViewItemCreateTemplate = (TreeViewItem)treeViewTemplate.ItemContainerGenerator.ContainerFromItem(treeViewTemplate.Items.GetItemAt(0));
            treeViewItemCreateTemplate.Focus();
        }
    }
}
