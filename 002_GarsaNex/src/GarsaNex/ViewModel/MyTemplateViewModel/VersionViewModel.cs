/*
 * View model for a template version bump: the current version, the proposed next version and a
 * change log.
 */
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.MyTemplateViewModel
{
    class VersionViewModel : ViewModelBase
    {
        #region 属性
        private string currentVersion;

        public string CurrentVersion
        {
            get { return currentVersion; }
            set { currentVersion = value;OnPropertyChanged("CurrentVersion"); }
        }


        private string newVersion;

        public string NewVersion
        {
            get { return newVersion; }
            set { newVersion = value ;OnPropertyChanged("NewVersion"); }
        }


        private string changeLog;

        public string ChangeLog
        {
            get { return changeLog; }
            set { changeLog = value;OnPropertyChanged("ChangeLog"); }
        }

        public LocalTemplate.ChangeLog CurrentChangeLog { get; set; }
        #endregion
        #region 构造函数
        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="currentVersion">当前版本</param>
        public VersionViewModel(string currentVersion,LocalTemplate.ChangeLog changeLog)
        {
            this.currentVersion = currentVersion;
            this.CurrentChangeLog = changeLog;
            // The next version comes from the trimmed text, while CurrentVersion keeps it as
            // given.
            string currentVersion1 = currentVersion.Trim();
            var loc = currentVersion1.IndexOf('.');
            if(loc != -1)
            {
                // Only the part after the first dot is incremented: "1.9" gives "1.10". Input must
                // be "N" or "N.M" integers, since "1.2.3" or "v1" makes int.Parse throw
                // FormatException.
                var lastVersionRight = int.Parse(currentVersion1.Substring(loc+1,currentVersion1.Length-loc-1)) + 1;
                var lastVersionRight1 = lastVersionRight.ToString();
                newVersion = currentVersion1.Substring(0,loc) + "." + lastVersionRight1;
            }
            else
            {
                // Without a dot the whole number is incremented: "3" gives "4".
                var lastVersionRight = (int.Parse(currentVersion1)+1).ToString();
                this.newVersion = lastVersionRight.ToString();
            }
        }
        #endregion
    }
}
