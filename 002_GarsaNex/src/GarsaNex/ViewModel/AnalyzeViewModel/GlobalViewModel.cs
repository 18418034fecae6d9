/*
 * Top-level view model for the analyze screen. It fetches the inventory from BraneZa.Instance,
 * replaces that inventory's desktop pools with the array it is given, and wraps the result in a
 * single RootViewModel. AnalyzeCommand opens the AnalysisSelection dialog modally over that
 * one-element root list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.View.AnalyzeView;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
	public class GlobalViewModel : ViewModelBase
	{
		private List<RootViewModel> _rootModelList;
		public string _machineName;
		private ICommand _analyzeCommand;

		public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; OnPropertyChanged("MachineName"); }
	    }
		
		public GlobalViewModel(DesktopPoolModel[] ESXModelList)
		{
            RootModel inventory = BraneZa.Instance.GetAllInformation();

            // The passed pools replace whatever DesktopPools the fetched inventory held.
            // ESXModelList must not be null, or ToList throws.
            inventory.DesktopPools = ESXModelList.ToList();

            RootViewModel es = new RootViewModel(inventory);

            _rootModelList = new List<RootViewModel>();
            _rootModelList.Add(es);
            _machineName = BraneZa.Instance.CSName;
			AnalyzeCommand = new RelayCommand(o => OnAnalyzeCommandClick(o));
		}

		/// <summary>
		/// Leaves the root list, machine name and AnalyzeCommand all null.
		/// </summary>
		public GlobalViewModel()
		{ }

		public List<RootViewModel> RootModelList
		{
			get { return _rootModelList; }
			set { _rootModelList = value; }
		}

		public ICommand AnalyzeCommand
		{
			get { return _analyzeCommand;}
			set { _analyzeCommand = value; }
		}

		public void OnAnalyzeCommandClick(object obj)
		{
            AnalysisSelection window = new AnalysisSelection(_rootModelList);
            window.ShowDialog();
		}
	}
}
