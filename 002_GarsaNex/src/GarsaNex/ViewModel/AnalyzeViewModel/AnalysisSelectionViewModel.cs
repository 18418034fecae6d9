/*
 * Backs the dialog where the user picks virtual machines to analyze from the inventory trees
 * passed to the constructor. Running OK walks each root's subtree to collect the machine nodes
 * that are checked and gives each one a template name based on its guest OS name. The list is then
 * published through the Mediator under "AnalysisJobCollection". ClosingRequest is raised after a
 * successful publish, after the missing-inventory error, or on Close, so the view can shut the
 * window. An empty selection keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GarsaNex.Common;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.View.AnalyzeView;
using GarsaNex.ViewModel.Common;
using GarsaNex.VMCommunication;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class AnalysisSelectionViewModel : ViewModelBase
    {
        private ICommand _analyzeOKCommand;
        private ICommand _analyzeCloseCommand;
        private List<RootViewModel> _inventoryViewModel;
        public event EventHandler ClosingRequest;

        public ICommand AnalyzeOKCommand
        {
            get
            {
                if (_analyzeOKCommand == null)
                {
                    // Created on first read and reused afterwards; its can-execute check always
                    // returns true, so the command is never disabled.
                    _analyzeOKCommand = new RelayCommand(o => OnAnalyzeOkClick(), o => CanAnalyzeOkClick());
                }
                return _analyzeOKCommand;
            }
        }

        public ICommand AnalyzeCloseCommand
        {
            get { return _analyzeCloseCommand; }
            set { _analyzeCloseCommand = value; }
        }

        public AnalysisSelectionViewModel(List<RootViewModel> rootViewModel)
        {
            this._inventoryViewModel = rootViewModel;
            // Built here in the constructor, unlike the OK command, which is created on first
            // access.
            AnalyzeCloseCommand = new RelayCommand(o => OnAnalyzeCloseClick(o));
        }

        /// <summary>
        /// The null check means raising is a no-op when nothing has subscribed.
        /// </summary>
        protected void OnClosingRequest()
        {
            if (ClosingRequest != null)
            {
                ClosingRequest(this, EventArgs.Empty);
            }
        }

        public List<RootViewModel> InventoryList
        {
            get{return _inventoryViewModel;}
        }

        private bool CanAnalyzeOkClick()
        {
            return true;
        }

        public void OnAnalyzeOkClick()
        {
            // With no inventory list there is nothing to walk, so an error box is shown and the
            // dialog still closes.
            if (_inventoryViewModel != null)
            {
                List<VMModel> selectedVMList = new List<VMModel>();

                foreach (var items in _inventoryViewModel)
                {
                    GetVMList(items, ref selectedVMList);
                }

                // Publishing and closing happen only when at least one machine was collected;
                // otherwise the message box leaves the dialog open so the selection can be
                // changed.
                if (selectedVMList.Count > 0)
                {
                    Mediator.Instance.NotifyColleagues("AnalysisJobCollection", selectedVMList);
                    OnClosingRequest();
                }
                else
                {
                    System.Windows.MessageBox.Show("No virtual machines selected. Please select a virtual machine(s) and try again.", "Analysis Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Failed to retrieve the inventory list for analysis. Please try again.", "Analysis Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                OnClosingRequest();
            }
        }

        /// <summary>
        /// Depth-first walk. Any node with children is recursed into, and only leaves are tested,
        /// so a checked desktop pool contributes nothing itself, only its checked VM leaves do. A
        /// leaf is added when it is a VMDetailsViewModel with IsMachineChecked set; the template
        /// mapping runs only if its model's IsChecked is also true, otherwise the model is added
        /// with its current Template.
        /// </summary>
        public void GetVMList(InventoryTreeViewModel parentModel, ref List<VMModel> selectedVMList)
        {
            foreach (InventoryTreeViewModel items in parentModel.Children)
            {
                if (items.Children.Count > 0)
                {
                    GetVMList(items, ref selectedVMList);
                }
                else if (items is VMDetailsViewModel && items.IsMachineChecked)
                {
                    VMModel vmModel = (items as VMDetailsViewModel).ObjVMModel;

                    if (vmModel.IsChecked)
                    {
                        // Lookup table from guest OS display name to template name, rebuilt for
                        // each qualifying machine.
                        Dictionary<string, string> guestTemplates = new Dictionary<string, string>();
                        guestTemplates.Add("Microsoft Windows 7 (32-bit)", "Windows7");
                        guestTemplates.Add("Microsoft Windows 7 (64-bit)", "Windows7");
                        guestTemplates.Add("Microsoft Windows 8 (32-bit)", "Windows8");
                        guestTemplates.Add("Microsoft Windows 8 (64-bit)", "Windows8");
                        guestTemplates.Add("Microsoft Windows Server 2008 (32-bit)", "WindowsServer2008-2012");
                        guestTemplates.Add("Microsoft Windows Server 2008 (64-bit)", "WindowsServer2008-2012");
                        guestTemplates.Add("Microsoft Windows Server 2008 R2 (64-bit)", "WindowsServer2008-2012");
                        guestTemplates.Add("Microsoft Windows Server 2012 (64-bit)", "WindowsServer2008-2012");
                        guestTemplates.Add("Microsoft Windows 10 (32-bit)", "Windows10");
                        guestTemplates.Add("Microsoft Windows 10 (64-bit)", "Windows10");

                        // Matching is exact, so any name not listed, for example "Microsoft
                        // Windows Server 2016 (64-bit)", falls back to "Windows7".
                        if (guestTemplates.ContainsKey(vmModel.GuestName))
                        {
                            vmModel.Template = guestTemplates[vmModel.GuestName];
                        }
                        else
                        {
                            vmModel.Template = "Windows7";
                        }
                    }

                    selectedVMList.Add(vmModel);
                }
            }
        }

        private void OnAnalyzeCloseClick(object obj)
        {
            // Resets the shared static selection counter on RootModel before asking the view to
            // close.
            RootModel.machineSelectionCount = 0;
            OnClosingRequest();
        }
    }
}
