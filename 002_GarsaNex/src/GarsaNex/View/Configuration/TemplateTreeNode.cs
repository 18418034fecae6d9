using System.Collections.Generic;
using System.Collections.ObjectModel;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// A node of the template tree on the Templates page. Its Id is the "Id" attribute the page
    /// stamps on the matching XML element, so the two can be found from each other.
    /// </summary>
    public abstract class TemplateTreeNode : ViewModelBase
    {
        private bool isSelected;
        private bool isExpanded;

        public int Id { get; set; }
        public string Name { get; set; }
        public Group Parent { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
    }

    public class Group : TemplateTreeNode
    {
        private ObservableCollection<object> subNodes;

        /// <summary>
        /// Groups and steps under this group; null until the first one is added.
        /// </summary>
        public ObservableCollection<object> SubNodes
        {
            get { return subNodes; }
            set { subNodes = value; OnPropertyChanged("SubNodes"); OnPropertyChanged("Items"); }
        }

        public IEnumerable<object> Items
        {
            get { return (IEnumerable<object>)SubNodes ?? new object[0]; }
        }
    }

    public class Step : TemplateTreeNode
    {
        /// <summary>
        /// The step runs only when its conditions are met.
        /// </summary>
        public bool IsCondition { get; set; }

        /// <summary>
        /// Its properties were edited and not yet saved.
        /// </summary>
        public bool IsChanged { get; set; }
    }
}
