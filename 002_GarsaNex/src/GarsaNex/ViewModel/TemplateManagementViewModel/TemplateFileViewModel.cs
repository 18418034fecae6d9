/*
 * Tree-node view model wrapping one TemplateFile, with selection and expansion state.
 */
using System;
using GarsaNex.LocalTemplate;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.TemplateManagementViewModel
{
    /// <summary>
    /// 对应的View：TemplateManagement
    /// 视图：模板管理
    /// </summary>
    public class TemplateFileViewModel : ViewModelBase, IEquatable<TemplateFileViewModel>
    {
        #region 属性
        private TemplateFile templateFile;
        public TemplateFile TemplateFile
        {
            get {
                // Lazily creates an empty TemplateFile so the property and equality checks always
                // see an instance.
                if (templateFile == null)
                {
                    templateFile = new TemplateFile();
                }
                return templateFile; }
            set { templateFile = value; }
        }

        public string NameWithPreFix
        {
            get
            {
                // Name and NameWithPreFix read the backing field, so TemplateFile must have been
                // assigned or read first.
                return templateFile.NameWithPreFix;
            }
        }

        public string Name
        {
            get { return templateFile.Name; }
            // Only Name is announced; bindings to NameWithPreFix are not told it may have changed.
            set { templateFile.Name = value;OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// 树形节点是否被选中
        /// </summary>
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// 树形节点是否被展开
        /// </summary>
        private bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        #endregion
        #region 构造函数
        public TemplateFileViewModel() { }
        #endregion

        public bool Equals(TemplateFileViewModel other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality goes to the wrapped TemplateFile, so two wrappers of equal files are equal
            // whatever their IsSelected or IsExpanded.
            return TemplateFile.Equals(other.TemplateFile);
        }

        public override bool Equals(object obj)
        {
            // A null or another type gives false.
            if (!(obj is TemplateFileViewModel))
            {
                return false;
            }
            return Equals((TemplateFileViewModel)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same TemplateFile that Equals compares, so equal wrappers share a hash
            // code in dictionaries and sets.
            return TemplateFile.GetHashCode();
        }
    }
}
