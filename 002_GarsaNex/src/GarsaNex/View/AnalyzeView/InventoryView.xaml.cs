/*
 * Builds the page's data context when it is constructed: it fetches the desktop pools from
 * BraneZa.Instance, attaches each pool's child list as its VirtualMachines, then wraps them in a
 * GlobalViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.ViewModel.AnalyzeViewModel;

namespace GarsaNex.View.AnalyzeView
{
    /// <summary>
    /// Interaction logic for InventoryView.xaml
    /// </summary>
    public partial class InventoryView : Page
    {
        public InventoryView()
        {
            this.InitializeComponent();

            DesktopPoolModel[] pools = BraneZa.Instance.GetDataPoolList();

            List<DesktopPoolModel> poolsContainVMs = new List<DesktopPoolModel>();

            // If the pool list is null, no DataContext is set and the page stays unbound.
            if(null != pools)
            {
                foreach (var pool in pools)
                {
                    // This makes one fetch per pool, so three pools mean three calls.
                    pool.VirtualMachines = BraneZa.Instance.GetChildListForDataPool(pool).ToList();
                    poolsContainVMs.Add(pool);
                }
                GlobalViewModel viewModel = new GlobalViewModel(poolsContainVMs.ToArray());
                this.DataContext = viewModel;
            }
        }
    }
}
