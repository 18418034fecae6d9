/*
 * Holds two search options, keeping Cortana search and showing the search box as an icon. Each
 * setter raises its event and records one of two names for the WindowsSearch tab. Both start
 * false, and ValueUpdated is cleared afterwards, so the comparisons report no change until an
 * update.
 */
using System;
using System.ComponentModel;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    [Serializable]
    public class WindowsSearch : DependencyModel
    {
        private bool _keepCortanaSearch;
        private bool _searchBoxAsIcon;

        public bool KeepCortanaSearch
        {
            get { return _keepCortanaSearch; }
            set
            {
                _keepCortanaSearch = value;
                OnPropertyChanged(new PropertyChangedEventArgs("KeepCortanaSearch"));
                // Unlike the tab argument, the last argument names a separate entry for each
                // option: "_" joined with TabType.CortanaSearch here and with
                // TabType.SearchFuncInTaskbar below.
                UpdateExecTemplateRecords(TabType.WindowsSearch, value ? "KeepCortanaSearch" : "DisableCortanaSearch", "_" + TabType.CortanaSearch);
            }
        }

        public bool SearchBoxAsIcon
        {
            get { return _searchBoxAsIcon; }
            set
            {
                _searchBoxAsIcon = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SearchBoxAsIcon"));
                UpdateExecTemplateRecords(TabType.WindowsSearch, value ? "SearchBoxAsIcon" : "SearchBoxAsInputBox", "_" + TabType.SearchFuncInTaskbar);
            }
        }

        public WindowsSearch()
        {
            // Setting both false records "DisableCortanaSearch" and "SearchBoxAsInputBox" as the
            // starting names.
            this.KeepCortanaSearch = false;
            this.SearchBoxAsIcon = false;
            base.ValueUpdated = false;
        }

        /// <summary>
        /// Compare current setting value with latest setting value in analyze window
        /// </summary>
        /// <returns>true - modification; false - no modification</returns>
        public bool CompareCortanaSearch(WindowsSearch lastRecord)
        {
            if (!ValueUpdated) return false;
            return KeepCortanaSearch != lastRecord.KeepCortanaSearch;
        }

        public bool CompareSearchBoxAsIcon(WindowsSearch lastRecord)
        {
            if (!ValueUpdated) return false;
            return SearchBoxAsIcon != lastRecord.SearchBoxAsIcon;
        }
    }
}
