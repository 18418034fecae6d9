/*
 * View model for copying a template under a new name. The constructor fills Name with a copy name
 * generated from every existing template name, then wires CopyCommand. Copy checks the name,
 * copies the template file into My Templates, registers the copy with TemplateManagement and sets
 * Configuration.FlagNewTemplateAdd. When given a window, it then closes it.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using GarsaNex.LocalTemplate;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.Common;
using TemplateFileViewModels = GarsaNex.ViewModel.TemplateManagementViewModel.TemplateFileViewModel;

namespace GarsaNex.ViewModel.MyTemplateViewModel
{
    class CopyEditViewModel : ViewModelBase
    {
        #region 属性
        private TemplateFileViewModels templateFileViewModel;
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value;OnPropertyChanged("Name"); }
        }

        public ICommand CopyCommand { get; set; }
        private TemplateManagement objTempManage;
        #endregion
        #region 构造函数
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public CopyEditViewModel(TemplateFileViewModels templateFileViewModel,TemplateManagement objTemp)
        {
            this.templateFileViewModel = templateFileViewModel;
            if(objTemp != null)
            {
                this.objTempManage = objTemp;
            }

            // InitContent reads objTempManage, so it must run after the fields are assigned.
            InitContent();
            InitCommand();
        }

        /// <summary>
        /// 初始化内容
        /// </summary>
        private void InitContent()
        {
            var allTemplateNames = objTempManage.GetAllTemplateNames();
            Name = LocalTemplateManager.GenerateCopyedTemplateName(templateFileViewModel.TemplateFile,allTemplateNames);
        }

        /// <summary>
        /// 初始化绑定事件
        /// </summary>
        private void InitCommand()
        {
            //绑定Copy按钮事件
            CopyCommand = new RelayCommand(x=>Copy(x));
        }
        #endregion

        /// <summary>
        /// Copy当前模板到我的模板中
        /// <param name="obj">当前窗体</param>
        /// </summary>
        public void Copy(object obj)
        {
            // Only the exact empty string is caught here.
            if (Name == "")
            {
                MessageBox.Show("Can not be empty","Warning",MessageBoxButton.OK,MessageBoxImage.Exclamation);
                return;
            }

            // ASCII letters, digits, '-', '_', '.', whitespace and parentheses, then optionally
            // CJK ideographs U+4E00–U+9FA5 at the end only: "Copy (1)模板" matches, "模板Copy" does
            // not.
            string pattern = @"^[a-zA-Z0-9-_\.\s\(\)]*[\u4e00-\u9fa5]*$";
            if (!Regex.IsMatch(Name, pattern))
            {
                MessageBox.Show("Can not contains special characters", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The file copy comes first because its destination path is needed to register the
            // copy with TemplateManagement.
            string destPath = LocalTemplateManager.Copy2MyTemplate(templateFileViewModel.TemplateFile.Path, name);
            objTempManage.Copy2MyTemplate(templateFileViewModel, name, destPath);
            Configuration.FlagNewTemplateAdd = true;
            // A null or non-Window parameter skips closing.
            if (obj is Window )
            {
                var currentWin = obj as Window;
                currentWin.Close();
            }
        }
    }
}
