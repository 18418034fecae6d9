/*
 * Builds the template tree and the template choice list for the analyze view. GroupTreeViewModel
 * recursively wraps a group's children taken from TemplateDataProvider.Instance, so building the
 * first-level groups builds the whole tree. TemplateCollectionViewModel keeps the template names,
 * with "Default Template" first and the embedded ones after it. It writes the chosen name into the
 * shared InventoryBaseModel and points the provider at it. It then rebuilds Groups and raises
 * AnalyzeTemplateSelectionChanged, and its RefreshCommand rebuilds the name list and selects the
 * first entry again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GarsaNex.DataAccess;
using GarsaNex.Model.Common;
using System;
using GarsaNex.Model.AnalyzeModel;
using System.Windows.Input;
using GarsaNex.ViewModel.Common;
using System.Windows;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class GroupTreeViewModel : TemplateTreeViewModel
    {
        public string _groupName = string.Empty;
        Group _group;
        public GroupTreeViewModel(Group group, GroupTreeViewModel parentGroupVM)
            : base(parentGroupVM)
        {
            _group = group;
            IsExpanded = true;
            // Children are fetched by group id, and each Group child becomes a nested group node
            // with this node as its parent, so the recursion depth follows the template's nesting.
            BaseTemplateEntity[] children = TemplateDataProvider.Instance.GetChildNodes(_group.Id);
            foreach (var child in children)
            {
                if (child is Group)
                {
                    Children.Add(new GroupTreeViewModel(child as Group, this));
                }
                else
                {
                    Children.Add(new StepTreeViewModel(child as Step, this));
                }
            }
        }
        
        public string GroupName
        {
            get
            {
                _groupName = _group.Name;
                return _group.Name;
            }
            set
            {
                _groupName = _group.Name;
                _groupName = value;
            }
        }
    }
    
    public class SequenceTreeViewModel
    {
        ObservableCollection<GroupTreeViewModel> _groups;
        public SequenceTreeViewModel(Group[] groups)
        {
            // Top-level groups get a null parent, which marks them as tree roots.
            _groups = new ObservableCollection<GroupTreeViewModel>(groups.Select(singleGroup => new GroupTreeViewModel(singleGroup, null)).ToList());
        }
        
        // Returns the first-level groups.
        public ObservableCollection<GroupTreeViewModel> Groups
        {
            get
            {
                return _groups;
            }
        }

        public TemplateTreeViewModel SelectedItem { get; set; }
    }
    
    public class StepTreeViewModel : TemplateTreeViewModel
    {
        Step _step;
        public StepTreeViewModel(Step step, GroupTreeViewModel parentViewModel) :
            base(parentViewModel)
        {
            _step = step;
        }
        
        public string StepName
        {
            get
            {
                return _step.Name;
            }
        }
    }

    public class TemplateSelectionEventArgs : EventArgs
    {
        public string TemplateName
        {
            get;
            set;
        }
        public bool IsTemplateRefresh
        {
            get;
            set;
        }
    }

    public class TemplateCollectionViewModel : ViewModelBase
    {
        InventoryBaseModel _targetModel;
        public ObservableCollection<GroupTreeViewModel> _groups;
        bool _isTemplateEnabled;
        int _selectedIndex;
        public event EventHandler<TemplateSelectionEventArgs> AnalyzeTemplateSelectionChanged;
        public event EventHandler<TemplateSelectionEventArgs> AnalyzeTemplateRefreshClick;
        public ObservableCollection<GroupTreeViewModel> Groups
        {
            get
            {
                return _groups;
            }
        }
        public string _selectedTemplate = string.Empty;
        public bool IsTemplateEnabled
        {
            get
            {
                return _isTemplateEnabled;
            }
            set
            {
                _isTemplateEnabled = value;
                OnPropertyChanged("IsTemplateEnabled");
            }
        }
        // Gets the index of the selected template in the template combo box.
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }
        // OnSelectedTemplateChanged.
        public string SelectedTemplate
        {
            get
            {
                // The selected name is read through to the shared model, so another view changing
                // the model's template changes this value too.
                return _targetModel.Template;
            }
            set
            {
                // A null value is ignored, so clearing the combo box selection leaves the model
                // and the tree unchanged.
                if (value != null)
                {
                    _targetModel.Template = value;
                    // The tree is rebuilt before the event fires, so handlers already see the new
                    // provider template and groups.
                    InitializeTreeView();
                    if (AnalyzeTemplateSelectionChanged != null)
                    {
                       TemplateSelectionEventArgs templateSelection = new TemplateSelectionEventArgs();
                        templateSelection.TemplateName = _targetModel.Template;
                        templateSelection.IsTemplateRefresh = false;
                        AnalyzeTemplateSelectionChanged(this, templateSelection);
                    }
                    OnPropertyChanged("SelectedTemplate");
                }
            }
        }
        public TemplateTreeViewModel SelectedItem { get; set; }
        public ObservableCollection<string> TemplateCollection { get; set; }
        /// <summary>
        /// Fills the list the same way RefreshTemplate does, but it raises no events and makes no
        /// selection.
        /// </summary>
        public TemplateCollectionViewModel(InventoryBaseModel TargetModel)
        {
            _targetModel = TargetModel;
            TemplateCollection = new ObservableCollection<string>();
            if (TemplateCollection != null)
            {
                TemplateCollection.Clear();
            }
            TemplateCollection.Add("Default Template");
            foreach (string item in TemplateCollectionManager.GetEmbeddedTemplateNames())
            {
                TemplateCollection.Add(item);
            }
            RefreshCommand = new RelayCommand(new Action<object>((o) => {
                RefreshTemplate(o);
            }));
        }
        
        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand;
            }
            set
            {
                _refreshCommand = value;
            }
        }
        
        public void InitializeTreeView()
        {            
            // The provider is switched first, and its IsLoaded flag is read afterwards. The error
            // box is only shown for templates other than "Default Template".
            TemplateDataProvider.Instance.CurrentTemplate = _targetModel.Template;           
            if (TemplateDataProvider.Instance.CurrentTemplate != "Default Template" && !TemplateDataProvider.Instance.IsLoaded)
            {
                System.Windows.MessageBox.Show(
                    "Error loading the template. Check if the selected template is a valid XML file.",
                    "Template Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
            // The tree is rebuilt only when at least one embedded template exists beyond the
            // default entry; otherwise Groups keeps its previous contents.
            if (this.TemplateCollection.Count > 1)
            {
                Group[] firstLevelGroups = TemplateDataProvider.Instance.GetFirstLevelGroup();
                // The old collection is emptied before it is replaced, so views still bound to the
                // old instance show no stale nodes.
                if (_groups != null)
                {
                    _groups.Clear();
                }
                _groups = new ObservableCollection<GroupTreeViewModel>(firstLevelGroups.Select(singleGroup => new GroupTreeViewModel(singleGroup, null)).ToList());
                this.OnPropertyChanged("Groups");
            }
        }
        
        /// <summary>
        /// Raises the given property, then re-points the provider. It empties the tree if the
        /// template failed to load and rebuilds it otherwise.
        /// </summary>
        public void NotifySelectionChanged(string property)
        {
            this.OnPropertyChanged(property);
            TemplateDataProvider.Instance.CurrentTemplate = _targetModel.Template;
            if (TemplateDataProvider.Instance.IsLoaded.Equals(false))
            {
                if (_groups != null)
                {
                    _groups.Clear();
                }
                OnPropertyChanged("Groups");
            }
            else
            {
                InitializeTreeView();
            }
        }
        
        /// <summary>
        /// The rebuilt list starts with "Default Template", followed by the embedded templates, and
        /// its first entry becomes selected.
        /// </summary>
        public void RefreshTemplate(object obj)
        {
            if (TemplateCollection != null)
            {
                TemplateCollection.Clear();
            }
            TemplateCollection.Add("Default Template");
            foreach (string item in TemplateCollectionManager.GetEmbeddedTemplateNames())
            {
                TemplateCollection.Add(item);
            }
            // This always holds, because "Default Template" was just added. The refresh event
            // therefore fires before the selection below raises AnalyzeTemplateSelectionChanged
            // with IsTemplateRefresh false.
            if (this.TemplateCollection.Count > 0)
            {
                if (AnalyzeTemplateRefreshClick != null)
                {
                    AnalyzeTemplateRefreshClick(this, null);
                }
                this.SelectedTemplate = this.TemplateCollection[0];
            }
        }
    }
}
