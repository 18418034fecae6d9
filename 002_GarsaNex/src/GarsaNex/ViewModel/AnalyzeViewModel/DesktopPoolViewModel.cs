/*
 * Tree node for a desktop pool that wraps a DesktopPoolModel and builds child nodes from its
 * VirtualMachines list: VMModel entries become VMDetailsViewModel leaves, and other entries become
 * nested pools. Credentials, templates and template lists flow downward through the SetHierarchy
 * methods. Analysis selection flows down via SetSelectionForAnalysis and back up via
 * SetParentSelectionForAnalysis. The model's IsChecked flag decides whether values pushed from
 * above overwrite this node and whether the node is written to a profile. An edit/save toggle held
 * in isSetState stages user name and password in temporary fields until saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GarsaNex.Common;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
	public class DesktopPoolViewModel : InventoryTreeViewModel
	{
		private List<InventoryBaseModel> _vmList = new List<InventoryBaseModel>();
		/// <summary>
		/// Backing model; the display properties read from it and several setters write straight
		/// through to it.
		/// </summary>
		private readonly DesktopPoolModel _dpModel;
		private bool _isEnabled;
		private string _mode;
		private string _tempUName;
		private string _tempPassword;
		private BitmapImage _img;
		private bool _isAutomated;
		private TemplateCollectionViewModel _actionTemplate;
		private ICommand _setCommand;
		private ICommand _checkedCommand;

		/// <summary>
		/// A null or empty model value is shown as "--"; the same rule applies to the three
		/// properties below.
		/// </summary>
		public string DesktopPoolName
		{
			get 
			{ 
				if (string.IsNullOrEmpty(_dpModel.DisplayName))
				{
					return "--";
				}

				return _dpModel.DisplayName; 
			}
		}

		public string VCenterServerName
		{
			get 
			{ 
				if (string.IsNullOrEmpty(_dpModel.VCenterServerName))
				{
					return "--";
				}

				return _dpModel.VCenterServerName; 
			}
		}

		public string PoolType
		{
			get 
			{ 
				if (string.IsNullOrEmpty(_dpModel.PoolType))
				{
					return "--";
				}

				return _dpModel.PoolType; 
			}
		}

		public string ParentVMPath
		{
			get 
			{ 
				if (string.IsNullOrEmpty(_dpModel.ParentVMPath))
				{
					return "--";
				}

				return _dpModel.ParentVMPath; 
			}
		}

		/// <summary>
		/// Also flips the template picker: checking disables it and unchecking enables it.
		/// </summary>
		public bool IsChecked
		{
			get { return _dpModel.IsChecked; }
			set 
			{ 
				_dpModel.IsChecked = value;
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

		/// <summary>
		/// A pool with three entries shows "Sub-node Count:3"; entries may be VMs or nested pools.
		/// "Empty" is shown when the model or its list is null.
		/// </summary>
		public string ChildrenCount
		{
			get
			{
				if (_dpModel != null)
				{
					if (_dpModel.VirtualMachines != null)
					{
						return "Sub-node Count:" + _dpModel.VirtualMachines.Count;
					}

					return "Empty";
				}

				return "Empty";
			}
		}

		public bool IsEnabled
		{
			get {return _isEnabled;}
			set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
		}

		public string Mode
		{
			get { return _mode; }
			set { _mode = value; OnPropertyChanged("Mode"); }
		}

		/// <summary>
		/// A null vCenter name is resolved recursively through DesktopPoolViewModel ancestors. A
		/// non-pool parent yields an empty string, while a node with no parent returns the null
		/// name unchanged.
		/// </summary>
		public string VCenterServerIP
		{
			get
			{
				if (_dpModel.VCenterServerName == null && Parent != null)
				{
					if (Parent is DesktopPoolViewModel)
					{
						if ((Parent as DesktopPoolViewModel).VCenterServerIP != null)
						{
							return (Parent as DesktopPoolViewModel).VCenterServerIP;
						}

						return string.Empty;
					}

					return string.Empty;
				}

				return _dpModel.VCenterServerName;
			}

			private set { }
		}

		/// <summary>
		/// The getter returns the saved model value, but the setter only stages input in
		/// _tempUName. The model changes when SetCredentialsCommand saves or a hierarchy push
		/// arrives; Password below works the same way.
		/// </summary>
		public override string UserName
		{
			get { return _dpModel.UserName; }
			set { _tempUName = value; OnPropertyChanged("UserName"); }
		}

		public override string Password
		{
			get { return _dpModel.Password; }
			set { _tempPassword = value; OnPropertyChanged("Password"); }
		}

		public override string Template
		{
			get
			{
				return _dpModel.Template;
			}
			set
			{
				_dpModel.Template = value;
				OnPropertyChanged("Template");
			}
		}

		public override string Id
		{
			get
			{
				return _dpModel.Id;
			}
			set
			{
				_dpModel.Id = value;
			}
		}

		public BitmapImage Img
		{
			get { return _img; }
			set { _img = value; OnPropertyChanged("Img"); }
		}

		public ICommand SelectionChanged { get; set; }

		public List<InventoryBaseModel> VMMachines
		{
			get { return _vmList; }
			set { _vmList = value; }
		}

		/// <summary>
		/// Cascades the new state to every descendant, then asks the parent to recompute its own
		/// state from its children, which continues up the tree.
		/// </summary>
		public override bool IsMachineChecked
		{
			get
			{
				return _dpModel.IsMachineChecked;
			}
			set
			{
				SetSelectionForAnalysis(value);
				_parent.SetParentSelectionForAnalysis(value);
				OnPropertyChanged("IsMachineChecked");
			}
		}

		public bool IsAutomated
		{
			get { return _isAutomated; }
			set { _isAutomated = value; OnPropertyChanged("IsAutomated"); }
		}

		public TemplateCollectionViewModel ActionTemplate
		{
			get { return _actionTemplate; }
		}

		public ICommand SetCommand
		{
			get { return _setCommand; }
			set { _setCommand = value;}
		}

		public ICommand CheckedCommand
		{
			get { return _checkedCommand; }
			set { _checkedCommand = value; }
		}

		public DesktopPoolViewModel(DesktopPoolModel dpModel, InventoryTreeViewModel parent)
            : base(parent)
        {
			_parent = parent;
			_dpModel = dpModel;
			_dpModel.IsEnabled = false;
			_actionTemplate = new TemplateCollectionViewModel(_dpModel);
			_actionTemplate.AnalyzeTemplateSelectionChanged += new System.EventHandler<TemplateSelectionEventArgs>(OnAnalyzeTemplateSelectionChanged);
            _actionTemplate.AnalyzeTemplateRefreshClick += new EventHandler<TemplateSelectionEventArgs>(OnAnalyzeTemplateRefreshClick);

            _tempUName = _dpModel.UserName;
            _tempPassword = _dpModel.Password;
            _isAutomated = _dpModel.IsAutomated;
            IsExpanded = false;

            SetCommand = new RelayCommand(o => SetCredentialsCommand(o));
			CheckedCommand = new RelayCommand(o => SetStateOfCredentials(o));

			this.IsEnabled = false;

			// Only pools not following their parent get the edit icon, an enabled template picker
			// and the "Edit Settings" mode here; checked pools get no icon or mode text.
			if (_dpModel.IsChecked == false)
			{
				_actionTemplate.IsTemplateEnabled = true;
				this.Img = new BitmapImage(new Uri(@"pack://application:,,,/GarsaNex;component/Images/edit.ico"));
				isSetState = false;
				this.Mode = "Edit Settings";
			}

			LoadChildren();
		}

        /// <summary>
        /// Raises the analyze template selection changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GarsaNex.ViewModel.AnalyzeViewModel.TemplateSelectionEventArgs"/> instance containing the event data.</param>
        private void OnAnalyzeTemplateSelectionChanged(object sender, TemplateSelectionEventArgs e)
        {
            // Applies the chosen template to this node unconditionally (false marks it as the
            // origin) and pushes it to descendants whose IsChecked is set.
            SetHierarchyTemplate(e.TemplateName,false);
        }

        private void OnAnalyzeTemplateRefreshClick(object senmder, TemplateSelectionEventArgs args)
        {
            // Passing false keeps this node's own collection as is, while every descendant
            // receives it.
            SetHierarchyRefresh(_actionTemplate.TemplateCollection, false);
        }

		/// <summary>
		/// Two-state toggle. In edit mode (isSetState false) it switches to save mode with the Set
		/// icon, enabled inputs and picker, and "Save Settings". In save mode it rejects an empty
		/// user name by restoring the model value; a null name is not rejected. Otherwise it
		/// encrypts the staged password only if it differs from the stored one, so an unchanged
		/// value is passed on as stored rather than encrypted again. It then pushes the credentials
		/// down and returns to edit mode.
		/// </summary>
		public void SetCredentialsCommand(object obj)
		{
			if (isSetState)
			{
				if (_tempUName != null && _tempUName.Equals(string.Empty))
				{
					System.Windows.MessageBox.Show("Please enter User Name.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
					_tempUName = _dpModel.UserName;
					OnPropertyChanged("UserName");
					return;
				}

				this.Img = new BitmapImage(new Uri(@"pack://application:,,,/GarsaNex;component/Images/edit.ico"));

				if (_tempPassword != null && !_tempPassword.Equals(_dpModel.Password))
				{
					_tempPassword = CryptoProvider.Instance.Encrypt(_tempPassword);
				}

				SetHierarchyCredentials(_tempUName, _tempPassword, false);
				this.IsEnabled = false;
				isSetState = false;
				_actionTemplate.IsTemplateEnabled = false;
				// After saving, the picker is disabled and reset to its first entry.
				_actionTemplate.SelectedIndex = 0;
				this.Mode = "Edit Settings";
			}
			else
			{
				this.Img = new BitmapImage(new Uri(@"pack://application:,,,/GarsaNex;component/Images/Set.ico"));
				isSetState = true;
				this.IsEnabled = true;
				_actionTemplate.IsTemplateEnabled = true;
				this.Mode = "Save Settings";
			}
		}

		/// <summary>
		/// On a push from above, an unchecked pool keeps its own credentials and also shields its
		/// whole subtree, because it returns before the loop over children. Null arguments leave
		/// the matching field unchanged, yet the model's current values are always forwarded.
		/// </summary>
		public override void SetHierarchyCredentials(string userName, string Password, bool isSetFromHierarchy)
		{
			if (isSetFromHierarchy && !IsChecked)
			{
				return;
			}

			if (userName != null) 
			{
				_dpModel.UserName = _tempUName = userName; 
			}

			if (Password != null) 
			{
				_dpModel.Password = _tempPassword = Password; 
			}

			OnPropertyChanged("UserName");
			OnPropertyChanged("Password");

			foreach (InventoryTreeViewModel items in Children)
			{
				items.SetHierarchyCredentials(_dpModel.UserName, _dpModel.Password, true);
			}
		}

		/// <summary>
		/// obj is the checkbox state and must be a boxed bool, or the cast throws. True copies the
		/// parent's credentials and template into this node. False returns the node to edit mode
		/// without changing its credentials.
		/// </summary>
		public void SetStateOfCredentials(object obj)
		{
			if ((bool)obj)
			{
				this.Img = null;
				this.IsEnabled = false;
				SetHierarchyCredentials(_parent.UserName, _parent.Password, true);
				_actionTemplate.SelectedTemplate = _parent.Template;
			}
			else
			{
				isSetState = false;
				this.IsEnabled = false;
				this.Img = new BitmapImage(new Uri(@"pack://application:,,,/GarsaNex;component/Images/edit.ico"));
				this.Mode = "Edit Settings";
			}
		}

		public override void SetSelectionForAnalysis(bool state)
		{
			_dpModel.IsMachineChecked = state;
			this.OnPropertyChanged("IsMachineChecked");

			if (Children != null)
			{
				foreach (var items in Children)
				{
					items.SetSelectionForAnalysis(state);
				}
			}
		}

		/// <summary>
		/// Unchecking clears this pool's flag at once. Checking sets it only when every child is
		/// checked, and a pool with no children becomes checked. The first unchecked child returns
		/// early, which also stops the call up to the parent, so ancestors keep their state.
		/// Example: with child A checked and child B unchecked, checking A leaves this pool and all
		/// its ancestors unchanged.
		/// </summary>
		public override void SetParentSelectionForAnalysis(bool state)
		{
			if (state == false)
			{
				_dpModel.IsMachineChecked = false;
				this.OnPropertyChanged("IsMachineChecked");
			}
			else
			{
				foreach (var items in Children)
				{
					if (items is DesktopPoolViewModel)
					{
						if ((items as DesktopPoolViewModel).IsMachineChecked)
						{
							continue;
						}

						return;
					}
					else
					{
						if ((items as VMDetailsViewModel).IsMachineChecked)
						{
							continue;
						}

						return;
					}
				}

				_dpModel.IsMachineChecked = true;
				this.OnPropertyChanged("IsMachineChecked");
			}


			if (Parent != null)
			{
				Parent.SetParentSelectionForAnalysis(state);
			}
		}

        /// <summary>
        /// Same guard as for credentials: an unchecked descendant keeps its template and blocks the
        /// push into its own subtree.
        /// </summary>
        public override void SetHierarchyTemplate(string templateName, bool isSetFromHierarchy)
        {
            if (isSetFromHierarchy && !IsChecked)
            {
                return;
            }

            _dpModel.Template = templateName;

            if (Children != null)
            {
                foreach (InventoryTreeViewModel items in Children)
                {
                    items.SetHierarchyTemplate(templateName, true);
                }
            }
        }

        /// <summary>
        /// Unlike credentials and templates, the refresh reaches every descendant whatever its
        /// IsChecked value.
        /// </summary>
        public override void SetHierarchyRefresh(ObservableCollection<string> templateCollection, bool isSetFromHierarchy)
        {
            if (isSetFromHierarchy)
            {
                _actionTemplate.TemplateCollection = templateCollection;
            }

            if (Children != null)
            {
                foreach (InventoryTreeViewModel items in Children)
                {
                    items.SetHierarchyRefresh(templateCollection, true);
                }
            }
        }

		/// <summary>
		/// Called from the base IsSelected setter when this node becomes selected.
		/// </summary>
		public override void OnSelectionChanged()
		{
			_actionTemplate.InitializeTreeView();
		}

		/// <summary>
		/// Only pools that are not checked write an entry, with their own credentials, their
		/// template and the parent's Id, so Parent must be non-null here. Children are visited
		/// either way, so a checked pool can still have profiled descendants.
		/// </summary>
		public override void AddToProfile(ref ProfileManager profileMgr)
		{
			if (!(_dpModel.IsChecked))
			{
				ProfileInventoryEntry pie = new ProfileInventoryEntry();
				pie.InventoryId = _dpModel.Id;
				pie.UserName = _dpModel.UserName;
				pie.Password = _dpModel.Password;
				pie.Template = _dpModel.Template;
				pie.ParentId = Parent.Id;
				profileMgr.AddProfileEntry(pie);
			}

			foreach (InventoryTreeViewModel items in Children)
			{
				items.AddToProfile(ref profileMgr);
			}
		}

		/// <summary>
		/// _vmList is replaced by the model's own list, so VMMachines exposes that same instance.
		/// The pool starts checked only when every entry is checked, and an empty list also gives
		/// checked. A null list creates no children and leaves the flag as loaded.
		/// </summary>
		private void LoadChildren()
		{
			_vmList = _dpModel.VirtualMachines;

			if (_vmList != null)
			{
				bool selectionState = true;

				foreach (InventoryBaseModel model in _vmList)
				{
					if (model is VMModel)
					{
						Children.Add(new VMDetailsViewModel(model as VMModel, this));
					}
					else
					{
						Children.Add(new DesktopPoolViewModel(model as DesktopPoolModel, this));
					}

					if (model.IsMachineChecked == false)
					{
						selectionState = false;
					}
				}

				_dpModel.IsMachineChecked = selectionState;
			}
		}
	}
}
