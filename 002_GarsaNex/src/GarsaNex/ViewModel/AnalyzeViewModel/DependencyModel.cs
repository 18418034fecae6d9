/*
 * A serializable base model that raises property-change notifications, flags itself as updated on
 * each one, and forwards template record updates to CommonOptionsUtil.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming", ApplyToMembers = false)]
    public class DependencyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Excluded from serialization, so it reads false after deserialization.
        /// </summary>
        [NonSerialized]
        public bool ValueUpdated;
        /// <summary>
        /// The field target keeps subscribers out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
            // Set even when nobody is subscribed.
            ValueUpdated = true;
        }

        //templateResSurfix : Please input scipt resource name like *.txt/*.sh/*.ps1/*.bat
        public void UpdateExecTemplateRecords(TabType type, string templateResSurfix, string extraMark = null)
        {
            CommonOptionsUtil.WriteToCommonOptionTemplateDictionary(type, templateResSurfix, extraMark);
        }
        public DependencyModel()
        {
            ValueUpdated = false;
        }
    }
}
