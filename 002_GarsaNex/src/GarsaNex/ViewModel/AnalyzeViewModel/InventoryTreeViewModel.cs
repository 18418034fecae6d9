/*
 * Abstract base for every node in the inventory tree. It holds the parent link, the child
 * collection and the expand and select state the tree view binds to. The virtual Set methods are
 * the hooks derived nodes use to push credentials, templates and selection down or up the tree.
 * Here they do nothing, so a node type that does not override one stops that propagation at
 * itself.
 */
using System;
using System.Collections.ObjectModel;
using GarsaNex.Common;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
	public abstract class InventoryTreeViewModel : ViewModelBase
	{
		readonly ObservableCollection<InventoryTreeViewModel> _children;
		protected InventoryTreeViewModel _parent;
		bool _isExpanded;
		bool _isSelected;

        public abstract string Id { get; set; }
		public abstract string UserName { get; set; }
		public abstract string Password { get; set; }
		public abstract string Template { get; set; }
		public abstract bool IsMachineChecked { get; set; }
		
		protected InventoryTreeViewModel(InventoryTreeViewModel parent) 
		{
			_parent = parent;

			if (_isExpanded && _parent != null)
				_parent.IsExpanded = true;

			_children = new ObservableCollection<InventoryTreeViewModel>();
		}
        
        private InventoryTreeViewModel()
        {
        }

		public ObservableCollection<InventoryTreeViewModel> Children
		{
			get { return _children; }
		}

		public InventoryTreeViewModel Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// Expanding a node also expands its parent, which recurses so that every ancestor ends up
		/// expanded; collapsing leaves ancestors alone.
		/// </summary>
		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (value != _isExpanded)
				{
					_isExpanded = value;
					OnPropertyChanged("IsExpanded");
				}

				if (_isExpanded && _parent != null)
					_parent.IsExpanded = true;
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			// OnSelectionChanged runs only when the value actually changes to selected, not on
			// deselection or when the same value is set again.
			set
			{
				if (value != _isSelected)
				{
					_isSelected = value;
					OnPropertyChanged("IsSelected");
					if (_isSelected)
						OnSelectionChanged();
				}
			}
		}

		/// <summary>
		/// Set by derived nodes: true while their settings inputs are open for editing, false in
		/// edit mode.
		/// </summary>
		public bool isSetState { get; set; }

		public virtual void OnSelectionChanged()
		{
		}

		public virtual void SetHierarchyCredentials(String userName, String Password, bool isSetFromHierarchy) 
		{
		}

		public virtual void SetHierarchyTemplate(String templateName, bool isSetFromHierarchy) 
		{
		}

		public virtual void SetHierarchyRefresh(ObservableCollection<string> templateCollection, bool isSetFromHierarchy) 
		{
		}

		public virtual void SetSelectionForAnalysis(bool state)
		{
		}

		public virtual void SetParentSelectionForAnalysis(bool state)
		{
		}

        public virtual void AddToProfile(ref ProfileManager profileMgr)
        {
        }
	}
}
