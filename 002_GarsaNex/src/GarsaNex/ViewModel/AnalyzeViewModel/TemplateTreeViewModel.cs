using System.Collections.ObjectModel;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
	/// <summary>
	/// A node of the template tree shown for remote analysis: a group or a step.
	/// </summary>
	public abstract class TemplateTreeViewModel : ViewModelBase
	{
		readonly ObservableCollection<TemplateTreeViewModel> _children = new ObservableCollection<TemplateTreeViewModel>();
		readonly TemplateTreeViewModel _parent;
		bool _isExpanded;
		bool _isSelected;

		protected TemplateTreeViewModel(TemplateTreeViewModel parent)
		{
			_parent = parent;
		}

		public ObservableCollection<TemplateTreeViewModel> Children
		{
			get { return _children; }
		}

		public TemplateTreeViewModel Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// Expanding a node opens its ancestors too.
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
			set
			{
				if (value != _isSelected)
				{
					_isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}
	}
}
