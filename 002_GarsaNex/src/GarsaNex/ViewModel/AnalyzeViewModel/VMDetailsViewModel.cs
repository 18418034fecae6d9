/*
 * Leaf node of the analysis inventory tree for one virtual machine under a DesktopPoolViewModel.
 * It formats the VMModel's details for display, with "--" for missing values. Like the root, it
 * stages typed credentials and commits them through SetHierarchyCredentials. When its IsChecked
 * flag is set it inherits credentials and template from the parent pool, and it ignores values
 * sent down the tree while that flag is false. Check-mark changes are sent up through the parent's
 * SetParentSelectionForAnalysis, and AddToProfile writes an entry only for machines with their own
 * settings.
 */
using System;
using System.Windows.Input;
using GarsaNex.ViewModel.Common;
using GarsaNex.Common;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.View.AnalyzeView;
using System.Windows.Media.Imaging;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class VMDetailsViewModel : InventoryTreeViewModel
    {
        #region Private Members

        private VMModel _VMModel;
        private AnalysisCollectionModel _analysisResultModel = new AnalysisCollectionModel();
        private ICommand powerCommand;
        private bool _isEnabled;
        private string _tempUName;
        private string _tempPassword;
        private string _mode;
        private ICommand _setCommand;
        private ICommand _checkedCommand;
        private BitmapImage _img;
        private TemplateCollectionViewModel _actionTemplate;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Marks the model's template as valid and takes over the model's analysis results. It only
        /// subscribes to template selection changes; template-list refreshes reach this node
        /// through SetHierarchyRefresh. The edit icon and mode are set only when the machine has
        /// its own settings.
        /// </summary>
        public VMDetailsViewModel(VMModel vmModel, DesktopPoolViewModel parent)
            : base(parent)
        {
            _parent = parent;
            _VMModel = vmModel;
            _VMModel.IsValidTemplate = true;
            this._analysisResultModel = vmModel.AnalysisResultModelList;
            _actionTemplate = new TemplateCollectionViewModel(_VMModel);
            _actionTemplate.AnalyzeTemplateSelectionChanged 
                += new EventHandler<TemplateSelectionEventArgs>(OnAnalyzeTemplateSelectionChanged);

            // check old credentials for current folder or desktop pool
            _tempUName = _VMModel.UserName;
            _tempPassword = _VMModel.Password;

            SetCommand = new RelayCommand(o => SetCredentialsCommand(o));
            CheckedCommand = new RelayCommand(o => SetStateOfCredentials(o));

            IsEnabled = false;

            if (_VMModel.IsChecked == false)
            {
                _actionTemplate.IsTemplateEnabled = true;
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/edit.ico"));
                isSetState = false;
                Mode = "Edit Settings";
            }
        }

        #endregion
        
        #region Public API

        public AnalysisCollectionModel AnalysisResultViewModelList
        {
            get { return _analysisResultModel; }
            set { _analysisResultModel = value; }
        }

        public VMModel ObjVMModel
        {
            get
            {
                return _VMModel;
            }
            set
            {
                _VMModel = value;
                OnPropertyChanged("ObjVMModel");
            }
        }

        /// <summary>
        /// Missing values show as "--", and otherwise only the first character is upper-cased, so
        /// "true" becomes "True".
        /// </summary>
        public string IsLinkedClone
        {
            get 
            {
                if (string.IsNullOrEmpty(_VMModel.IsLinkedClone))
                {
                    return "--";
                }
                else
                {
                    return (_VMModel.IsLinkedClone[0].ToString().ToUpper() + _VMModel.IsLinkedClone.Substring(1));
                }
            }
        }

        public bool IsParentImage
        {
            get { return _VMModel.IsParentImage; }
        }

        public string VMName
        {
            get { return _VMModel.Name; }
        }

        public bool IsChecked
        {
            get { return _VMModel.IsChecked; }
            set
            {
                _VMModel.IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public override string Id
        {
            get { return _VMModel.Id; }
            set
            {
                _VMModel.Id = value;
            }
        }

        public override string UserName
        {
            get { return _VMModel.UserName; }
            set
            {
                _tempUName = value;
                OnPropertyChanged("UserName");
            }
        }

        public override string Password
        {
            get { return _VMModel.Password; }
            set
            {
                _tempPassword = value;
                OnPropertyChanged("Password");
            }
        }

        public override string Template
        {
            get { return _VMModel.Template; }
            set
            {
                _VMModel.Template = value;
                OnPropertyChanged("Template");
            }
        }

        public string Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        public string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_VMModel.Path))
                {
                    return "--";
                }
                else
                {
                    return _VMModel.Path;
                }
            }
        }

        public string GuestName
        {
            get
            {
                if (string.IsNullOrEmpty(_VMModel.GuestName))
                {
                    return "--";
                }
                else
                {
                    return _VMModel.GuestName;
                }
            }
        }

        public string HostName
        {
            get
            {
                if (string.IsNullOrEmpty(_VMModel.HostName))
                {
                    return "--";
                }
                else
                {
                    return _VMModel.HostName;
                }
            }
        }

        public string IpAddress
        {
            get
            {
                if (string.IsNullOrEmpty(_VMModel.IpAddress))
                {
                    return "--";
                }
                else
                {
                    return _VMModel.IpAddress;
                }
            }
        }

        public string IsInPool
        {
            get
            {
                if (string.IsNullOrEmpty(_VMModel.IsInPool))
                {
                    return "--";
                }
                else
                {
                    return (_VMModel.IsInPool[0].ToString().ToUpper() + _VMModel.IsInPool.Substring(1));
                }
            }
        }

        /// <summary>
        /// Sets this machine's flag and then asks the parent to re-evaluate its own check state
        /// from all its children.
        /// </summary>
        public override bool IsMachineChecked
        {
            get
            {
                return _VMModel.IsMachineChecked;
            }
            set
            {
                SetSelectionForAnalysis(value);
                _parent.SetParentSelectionForAnalysis(value);
                OnPropertyChanged("IsMachineChecked");
            }
        }

        public ICommand SetCommand
        {
            get { return _setCommand; }
            set
            {
                _setCommand = value;
            }
        }

        public ICommand CheckedCommand
        {
            get { return _checkedCommand; }
            set
            {
                _checkedCommand = value;
            }
        }

        public ICommand PowerCommand
        {
            get
            {
                if (powerCommand == null)
                {
                    powerCommand = new RelayCommand(o => this.PoweredOptionsClick(), o => this.CanPoweredOptions());
                }
                return powerCommand;
            }
        }

        private bool CanPoweredOptions()
        {
            return true;
        }

        /// <summary>
        /// Opens the vCenter credentials dialog modally for this machine, but only when the parent
        /// is a DesktopPoolViewModel with a non-null vCenter address; otherwise nothing happens.
        /// </summary>
        private void PoweredOptionsClick()
        {
            if (this.Parent != null && this.Parent is DesktopPoolViewModel)
            {
                if (((this.Parent as DesktopPoolViewModel).VCenterServerIP != null))
                {
                    VCenterCredentialsView vCenterCredentials = new VCenterCredentialsView(this._VMModel.Name, (this.Parent as DesktopPoolViewModel).VCenterServerIP);
                    vCenterCredentials.ShowDialog();
                }
            }
        }

        public BitmapImage Img
        {
            get
            {
                return _img;
            }
            set
            {
                _img = value;
                OnPropertyChanged("Img");
            }
        }

        public TemplateCollectionViewModel ActionTemplate
        {
            get { return _actionTemplate; }
        }

        #endregion
        
        #region Overriden methods

        /// <summary>
        /// A template picked on the leaf is written straight to the model; there are no children to
        /// pass it to.
        /// </summary>
        private void OnAnalyzeTemplateSelectionChanged(object sender, TemplateSelectionEventArgs e)
        {
            this._VMModel.Template = e.TemplateName;
        }

        /// <summary>
        /// Same edit/save toggle as the root. The difference is that it commits through
        /// SetHierarchyCredentials with isSetFromHierarchy false, so the values are applied even
        /// when the node inherits. There is also no early return when nothing changed.
        /// </summary>
        public void SetCredentialsCommand(object obj)
        {
            if (isSetState)
            {
                // An empty name is rejected and reverted to the committed value. A null name
                // passes this check.
                if (_tempUName != null && _tempUName.Equals(string.Empty))
                {
                    System.Windows.MessageBox.Show("Please enter User Name.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    _tempUName = _VMModel.UserName;
                    OnPropertyChanged("UserName");
                    return;
                }
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/edit.ico"));
                // A password that was never staged stays empty. An unchanged value is already
                // encrypted and is kept as it is.
                if (_tempPassword != null && _tempPassword.Equals(_VMModel.Password) == false)
                {
                    _tempPassword = CryptoProvider.Instance.Encrypt(_tempPassword);
                }
                SetHierarchyCredentials(_tempUName, _tempPassword, false);
                IsEnabled = false;
                isSetState = false;
                Mode = "Edit Settings";
            }
            else
            {
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/Set.ico"));
                isSetState = true;
                IsEnabled = true;
                Mode = "Save Settings";
            }
        }

        /// <summary>
        /// Calls coming down the tree are ignored unless this machine inherits (IsChecked true). A
        /// null name or password leaves that model field unchanged. Both property changes are
        /// raised in either case.
        /// </summary>
        public override void SetHierarchyCredentials(string userName, string Password, bool isSetFromHierarchy)
        {
            if (isSetFromHierarchy == true && IsChecked == false)
            {
                return;
            }
            if (userName != null)
            {
                _VMModel.UserName = _tempUName = userName;
            }
            if (Password != null)
            {
                _VMModel.Password = _tempPassword = Password;
            }
            OnPropertyChanged("UserName");
            OnPropertyChanged("Password");
        }

        /// <summary>
        /// Checked means the machine inherits: the template picker is locked and the parent's
        /// committed credentials and template are copied. The credential copy goes through
        /// SetHierarchyCredentials as a hierarchy call, so it only applies if IsChecked is already
        /// true when this runs. Unchecked restores the edit mode and keeps the current values. The
        /// argument must be a boxed bool.
        /// </summary>
        public void SetStateOfCredentials(object obj)
        {
            if ((bool)obj)
            {
                Img = null;
                IsEnabled = false;
                _actionTemplate.IsTemplateEnabled = false;
                SetHierarchyCredentials(_parent.UserName, _parent.Password, true);
                _actionTemplate.SelectedTemplate = _parent.Template;
            }
            else
            {
                _actionTemplate.IsTemplateEnabled = true;
                isSetState = false;
                IsEnabled = false;
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/edit.ico"));
                Mode = "Edit Settings";
            }
        }

        /// <summary>
        /// A leaf has nothing to cascade to, so it only stores the flag and notifies.
        /// </summary>
        public override void SetSelectionForAnalysis(bool state)
        {
            _VMModel.IsMachineChecked = state;
            OnPropertyChanged("IsMachineChecked");
        }

        /// <summary>
        /// A leaf does not judge check state itself and forwards the request to its parent.
        /// </summary>
        public override void SetParentSelectionForAnalysis(bool state)
        {
            if (this.Parent != null)
            {
                this.Parent.SetParentSelectionForAnalysis(state);
            }
        }

        /// <summary>
        /// A template sent down the tree is ignored by a machine with its own settings. A direct
        /// call also raises SelectedTemplate so the picker shows the new value.
        /// </summary>
        public override void SetHierarchyTemplate(string templateName, bool isSetFromHierarchy)
        {
            if (isSetFromHierarchy == true && IsChecked == false)
            {
                return;
            }


            _VMModel.Template = templateName;
            if (isSetFromHierarchy == false)
            {
                _actionTemplate.NotifySelectionChanged("SelectedTemplate");
            }
        }

        /// <summary>
        /// Only lists sent down the tree are accepted; a direct call changes nothing.
        /// </summary>
        public override void SetHierarchyRefresh(System.Collections.ObjectModel.ObservableCollection<string> templateCollection, bool isSetFromHierarchy)
        {
            if (isSetFromHierarchy == true)
            {
                _actionTemplate.TemplateCollection = templateCollection;
            }
        }

        /// <summary>
        /// Unlike the root, this has no first-load skip: every selection reinitializes the template
        /// tree.
        /// </summary>
        public override void OnSelectionChanged()
        {
            _actionTemplate.InitializeTreeView();
        }

        /// <summary>
        /// Only machines with their own settings (IsChecked false) get an entry, linked to the
        /// parent's Id, so Parent must be set.
        /// </summary>
        public override void AddToProfile(ref GarsaNex.DataAccess.ProfileManager profileMgr)
        {
            if (_VMModel.IsChecked == false)
            {
                GarsaNex.DataAccess.ProfileInventoryEntry inventoryEntry = new GarsaNex.DataAccess.ProfileInventoryEntry();
                inventoryEntry.InventoryId = _VMModel.Id;
                inventoryEntry.UserName = _VMModel.UserName;
                inventoryEntry.Password = _VMModel.Password;
                inventoryEntry.Template = _VMModel.Template;
                inventoryEntry.ParentId = this.Parent.Id;
                profileMgr.AddProfileEntry(inventoryEntry);
            }
        }

        #endregion
        
    }

}
