/*
 * Tree-node view model for a template directory that rebuilds its file view models on each read of
 * TemplateFiles.
 */
using System.Collections.ObjectModel;
using GarsaNex.LocalTemplate;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.TemplateManagementViewModel
{
    /// <summary>
    /// 对应的View：TemplateManagement
    /// 视图：模板管理
    /// </summary>
    class TemplateDirectoryViewModel : ViewModelBase
    {
        #region 字段
        
        /// <summary>
        /// One collection instance is kept and refilled, so bound views keep the same reference.
        /// </summary>
        private ObservableCollection<TemplateFileViewModel> templateFiles = new ObservableCollection<TemplateFileViewModel>();
        #endregion
        #region 属性

        /// <summary>
        /// 文件夹中的所有模板
        /// </summary>
        public TemplateDirectory TemplateDirectory { get; set; }

        /// <summary>
        /// 文件夹中的所有模板
        /// </summary>
        public ObservableCollection<TemplateFileViewModel> TemplateFiles
        {
            get
            {
                // Each read clears and recreates the wrappers, so IsSelected and IsExpanded on
                // earlier file view models are lost. TemplateDirectory must be set before the
                // first read. A collection assigned through the setter is the one the next read
                // clears and refills.
                templateFiles.Clear();
                foreach (var template in TemplateDirectory.TemplateFiles)
                {
                    var templateFileVM = new TemplateFileViewModel();
                    templateFileVM.TemplateFile = template;
                    templateFiles.Add(templateFileVM);
                }
                return templateFiles;
            }
            set { templateFiles = value;OnPropertyChanged("TemplateFiles"); }
        }

        /// <summary>
        /// 树形节点是否被选中
        /// </summary>
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set{isSelected = value;OnPropertyChanged("IsSelected");}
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
        public TemplateDirectoryViewModel() { }
        #endregion
    }
}
