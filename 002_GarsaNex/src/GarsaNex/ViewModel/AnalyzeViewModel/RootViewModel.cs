/*
 * Root node of the analysis inventory tree, built from a RootModel, with one child
 * DesktopPoolViewModel per pool that is not a linked-clone container. Credentials typed in the UI
 * are first staged in temporary fields and only written to the model, and pushed down to the
 * children, when the set/save toggle commits them. Template choices, template-list refreshes and
 * analysis check marks go down the same child tree through the base class's hierarchy methods, and
 * child check changes come back up through SetParentSelectionForAnalysis. SaveProfile walks the
 * whole tree through AddToProfile to build and save a profile.
 */
using System;
using System.Collections.Generic;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.ViewModel.Common;
using System.Windows.Input;
using GarsaNex.Common;
using System.Windows.Controls;
using GarsaNex.DataAccess;
using GarsaNex.View.AnalyzeView;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    public class RootViewModel : InventoryTreeViewModel
    {
        /// <summary>
        /// Backing model; every bound property except the staged credentials reads or writes it
        /// directly.
        /// </summary>
        public readonly RootModel _RootModel;
        /// <summary>
        /// Set true in the constructor so the first OnSelectionChanged call is ignored and later
        /// calls reinitialize the template tree.
        /// </summary>
        private bool _isFirstLoad;
        private string _mode;
        private bool _isEnabled;
        /// <summary>
        /// Staged user name and password: the UserName and Password setters write here, and the
        /// getters keep returning the committed model values until SetCredentialsCommand or
        /// SetStateOfCredentials copies these into the model.
        /// </summary>
        private string _tempUName;
        private string _tempPassword;
        private ICommand _setCommand;
        private ICommand _checkedCommand;
        private BitmapImage _img;
        private TemplateCollectionViewModel _actionTemplate;
        private ICommand saveProfileCommand;

        /// <summary>
        /// Children are loaded before the template event handlers are attached. The node then
        /// starts selected, expanded, and with credential editing off. The edit icon and "Edit
        /// Settings" mode are only set when the node uses its own settings (IsChecked false).
        /// </summary>
        public RootViewModel(RootModel objRootModel)
            :base(null)
        {
            _RootModel = objRootModel;
            _tempUName = _RootModel.UserName;
            _tempPassword = _RootModel.Password;
            _actionTemplate = new TemplateCollectionViewModel(_RootModel);

            //Add children
            LoadChildren();

            _actionTemplate.AnalyzeTemplateSelectionChanged
                += new EventHandler<TemplateSelectionEventArgs>(OnAnalyzeTemplateSelectionChanged);

            _actionTemplate.AnalyzeTemplateRefreshClick 
                += new EventHandler<TemplateSelectionEventArgs>(OnAnalyzeTemplateRefreshClick);

            _isFirstLoad = true;
            IsSelected = true;
            IsExpanded = true;
            IsEnabled = false;
            _actionTemplate.SelectedTemplate = _RootModel.Template;

            SetCommand = new RelayCommand(o => SetCredentialsCommand(o));
            CheckedCommand = new RelayCommand(o => SetStateOfCredentials(o));

            SelectionChanged = new RelayCommand(o => HandleSelectionChangeEvent(o));
            if (_RootModel.IsChecked == false)
            {
                _actionTemplate.IsTemplateEnabled = true;
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/edit.ico"));
                isSetState = false;
                Mode = "Edit Settings";
            }
        }


        /// <summary>
        /// Setting this cascades the value to every descendant through SetSelectionForAnalysis. It
        /// is not sent up the tree here, because the root is the top node.
        /// </summary>
        public override bool IsMachineChecked
        {
            get
            {
                return _RootModel.IsMachineChecked;
            }
            set
            {
                SetSelectionForAnalysis(value);
                OnPropertyChanged("IsMachineChecked");
            }
        }

        /// <summary>
        /// Holds the same list as RootModel.DesktopPools once LoadChildren has run.
        /// </summary>
        private List<DesktopPoolModel> _esxList = new List<DesktopPoolModel>();
        public List<DesktopPoolModel> ESXMachines
        {
            get
            {
                return _esxList;
            }
            set
            {
                _esxList = value;
            }
        }

        /// <summary>
        /// The template picker is enabled only while IsChecked is false, so true locks the template
        /// and false unlocks it.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _RootModel.IsChecked;
            }
            set
            {
                _RootModel.IsChecked = value;
                if (value.Equals(true))
                {
                    _actionTemplate.IsTemplateEnabled = false;
                }
                else
                {
                    _actionTemplate.IsTemplateEnabled = true;
                }
                OnPropertyChanged("IsChecked");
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

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// The getter shows the committed model value, while the setter only stages the typed text.
        /// The UI therefore keeps showing the saved name until the change is committed.
        /// </summary>
        public override string UserName
        {
            get { return _RootModel.UserName; }
            set
            {
                _tempUName = value;
                OnPropertyChanged("UserName");
            }
        }

        public override string Password
        {
            get { return _RootModel.Password; }
            set
            {
                _tempPassword = value;
                OnPropertyChanged("Password");
            }
        }

        public override string Template
        {
            get { return _RootModel.Template; }
            set
            {
                _RootModel.Template = value;
                OnPropertyChanged("Template");
            }
        }

        public override string Id
        {
            get { return _RootModel.Id; }
            set
            {
                _RootModel.Id = value;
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

        public BitmapImage Img
        {
            get { return _img; }
            set
            {
                _img = value;
                this.OnPropertyChanged("Img");
            }
        }
         
        public TemplateCollectionViewModel ActionTemplate
        {
            get { return _actionTemplate; }
        }

        private ICommand SelectionChanged { get; set; }

        /// <summary>
        /// Stores the selected ComboBoxItem's text as the template; any other argument type makes
        /// the cast throw.
        /// </summary>
        public void HandleSelectionChangeEvent(object value)
        {
            ComboBoxItem c = (ComboBoxItem)value;
            _RootModel.Template = c.Content.ToString();
        }

        public ICommand SaveProfileCommand
        {
            get
            {
                if (saveProfileCommand == null)
                {
                    saveProfileCommand = new RelayCommand(o => this.SaveProfile(), o => this.CanSaveProfile());
                }
                return saveProfileCommand;
            }
        }

        private bool CanSaveProfile()
        {
            return true;
        }

        /// <summary>
        /// Shows a wait cursor while a new ProfileManager is filled by walking the whole tree and
        /// then saved. Any exception is reported in a message box, and the cursor is reset in
        /// finally even when saving fails.
        /// </summary>
        private void SaveProfile()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ProfileManager profileMgr = new ProfileManager();
                AddToProfile(ref profileMgr);
                profileMgr.SaveProfile();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// A template picked on the root is pushed down to every child through
        /// SetHierarchyTemplate.
        /// </summary>
        private void OnAnalyzeTemplateSelectionChanged(object sender, TemplateSelectionEventArgs args)
        {
            SetHierarchyTemplate(args.TemplateName, false);
        }

        private void OnAnalyzeTemplateRefreshClick(object sender, TemplateSelectionEventArgs args)
        {
            SetHierarchyRefresh(_actionTemplate.TemplateCollection, false);
        }

        
        #region Override Virtual Methods

        /// <summary>
        /// Toggles between edit and save. The first call switches to "Save Settings" and enables
        /// the fields. The second call validates the input, commits it, and returns to "Edit
        /// Settings".
        /// </summary>
        public void SetCredentialsCommand(object obj)
        {
            if (isSetState)
            {
                // An empty user name is rejected and reverted to the committed one. A null name
                // passes this check.
                if (_tempUName != null && _tempUName.Equals(string.Empty))
                {
                    MessageBox.Show("Please enter User Name.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    _tempUName = _RootModel.UserName;
                    OnPropertyChanged("UserName");
                    return;
                }

                // The mode goes back to edit before the change check, so even an unchanged save
                // leaves edit mode.
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/edit.ico"));
                IsEnabled = false;
                isSetState = false;
                Mode = "Edit Settings";

                // The user name is compared case-insensitively and the password exactly. For
                // example, staged "Admin" against saved "admin" with the same password counts as
                // no change, so the different casing is not stored and nothing goes to the
                // children.
                if (string.Equals(_RootModel.UserName, _tempUName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(_RootModel.Password, _tempPassword))
                {
                    return;
                }
                _RootModel.UserName = _tempUName;
                OnPropertyChanged("UserName");
                // The committed password is kept encrypted, so a staged value equal to it means it
                // was never edited and must not be encrypted again. Only a new plain value is
                // encrypted.
                if (_tempPassword != null && _tempPassword.Equals(_RootModel.Password) == false)
                {
                    _tempPassword = CryptoProvider.Instance.Encrypt(_tempPassword);
                    _RootModel.Password = _tempPassword;
                    OnPropertyChanged("Password");
                }
                // Each child receives the committed credentials flagged as coming from the
                // hierarchy, and it decides whether to take them.
                foreach (InventoryTreeViewModel child in Children)
                {
                    child.SetHierarchyCredentials(_RootModel.UserName, _RootModel.Password, true);
                }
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
        /// Checked means the root takes the credentials held by BraneZa.Instance: they are written
        /// to both the model and the staging fields and passed down to all children. Unchecked only
        /// restores the edit mode and keeps the current credentials. The argument must be a boxed
        /// bool.
        /// </summary>
        public void SetStateOfCredentials(object IsCheck)
        {
            if ((bool)IsCheck)
            {
                Img = null;
                IsEnabled = false;
                string cSUserName = BraneZa.Instance.CSUserName;
                string cSPassword = BraneZa.Instance.CSPassword;
                _RootModel.UserName = _tempUName = cSUserName;
                _RootModel.Password = _tempPassword = cSPassword;
                OnPropertyChanged("UserName");
                OnPropertyChanged("Password");
                foreach (InventoryTreeViewModel child in Children)
                {
                    child.SetHierarchyCredentials(_RootModel.UserName, _RootModel.Password, true);
                }                
            }
            else
            {
                isSetState = false;
                IsEnabled = false;
                Img = new BitmapImage(new Uri("pack://application:,,,/GarsaNex;component/Images/edit.ico"));
                Mode = "Edit Settings";
            }                     
        }

        /// <summary>
        /// Writes the flag into the model and recurses into every child. The property change is
        /// raised by the IsMachineChecked setter, not here.
        /// </summary>
        public override void SetSelectionForAnalysis(bool state)
        {
            _RootModel.IsMachineChecked = state;
            foreach (InventoryTreeViewModel child in Children)
            {
                child.SetSelectionForAnalysis(state);
            }
        }
        

        /// <summary>
        /// Called by a child whose check mark changed. Unchecking always clears the root. Checking
        /// marks the root only if every child is a DesktopPoolViewModel or VMDetailsViewModel that
        /// is itself checked. With no children the root becomes checked.
        /// </summary>
        public override void SetParentSelectionForAnalysis(bool state)
        {
            if (state == false)
            {
                _RootModel.IsMachineChecked = false;
                OnPropertyChanged("IsMachineChecked");
            }
            else
            {
                foreach (InventoryTreeViewModel child in Children)
                {
                    if (child is DesktopPoolViewModel && (child as DesktopPoolViewModel).IsMachineChecked)
                    {
                        continue;
                    }
                    else if (child is VMDetailsViewModel && (child as VMDetailsViewModel).IsMachineChecked)
                    {
                        continue;
                    }
                    else
                    {
                        // One unchecked child, or a child of another type, leaves the root as it
                        // is and also skips the call to the parent below.
                        return;
                    }
                }
                _RootModel.IsMachineChecked = true;
                OnPropertyChanged("IsMachineChecked");
            }
            if (this.Parent != null)
            {
                this.Parent.SetParentSelectionForAnalysis(state);
            }
        }

        
        /// <summary>
        /// The root always takes the template. Children get it with isSetFromHierarchy true, so
        /// each child can ignore it according to its own rules.
        /// </summary>
        public override void SetHierarchyTemplate(string templateName, bool isSetFromHierarchy)
        {
            _RootModel.Template = templateName;

            if (base.Children != null)
            {
                foreach (InventoryTreeViewModel child in Children)
                {
                    child.SetHierarchyTemplate(templateName, true);
                }
            }
        }

        /// <summary>
        /// The root passes its own template list, not the argument, to each child.
        /// </summary>
        public override void SetHierarchyRefresh(ObservableCollection<string> templateCollection, bool isSetFromHierarchy)
        {
            if (base.Children != null)
            {
                foreach (InventoryTreeViewModel child in Children)
                {
                    child.SetHierarchyRefresh(_actionTemplate.TemplateCollection, true);
                }
            }
        }

        public override void OnSelectionChanged()
        {
            if (_isFirstLoad == false)
            {
                _actionTemplate.InitializeTreeView(); // call a public API to initialize the control   
            }
            else
            {
                _isFirstLoad = false;
            }

        }

        /// <summary>
        /// Only a node with its own settings (IsChecked false) writes an entry. As the top node its
        /// ParentId is empty. The walk always continues into the children, whatever this node's
        /// flag is.
        /// </summary>
        public override void AddToProfile(ref ProfileManager profileMgr)
        {
            if (_RootModel.IsChecked == false)
            {
                ProfileInventoryEntry inventoryEntry = new ProfileInventoryEntry();
                inventoryEntry.InventoryId = _RootModel.Id;
                inventoryEntry.UserName = _RootModel.UserName;
                inventoryEntry.Password = _RootModel.Password;
                inventoryEntry.Template = _RootModel.Template;
                inventoryEntry.ParentId = string.Empty;
                profileMgr.AddProfileEntry(inventoryEntry);
            }
            foreach (InventoryTreeViewModel child in Children)
            {
                child.AddToProfile(ref profileMgr);
            }
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Pools flagged as linked-clone containers get no child node and do not count toward the
        /// root's check state. The root is checked only if every remaining pool is checked, which
        /// includes the empty list. A null pool list leaves the model flag unchanged.
        /// </summary>
        private void LoadChildren()
        {
            _esxList = _RootModel.DesktopPools;
            if (_esxList != null)
            {
                bool isChecked = true;
                foreach (DesktopPoolModel _objPool in _esxList)
                {
                    if (_objPool.IsLinkedCloneContainer)
                    {
                        continue;
                    }
                    else
                    {
                        base.Children.Add(new DesktopPoolViewModel(_objPool, this));
                    }

                    if (_objPool.IsMachineChecked == false)
                    {
                        isChecked = false;
                    }
                }
                _RootModel.IsMachineChecked = isChecked;
            }
        }

        #endregion
        
    }
    
}
