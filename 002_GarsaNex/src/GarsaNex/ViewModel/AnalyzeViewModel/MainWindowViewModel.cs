/*
 * Holds the main window's state: the Login/Logout label, the three task-count labels and the list
 * of analysis jobs. Through Mediator it receives new job lists, wraps and runs each job on a
 * BWThreadPool created on first use, and receives "NAME:value" updates for the count labels.
 * ButtonCommand with "Login" opens the LoginView dialog and, on success, navigates the frame to
 * InventoryView. Any other parameter logs out, which is refused while tasks are still running.
 * SetFrame must be called before anything navigates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarsaNex.BackgroundWorkerTP;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.View.AnalyzeView;
using GarsaNex.VMCommunication;
using System.ComponentModel;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// ViewModel for handling Main Window operations
    /// </summary>
    public class MainWindowViewModel : DataTemplateSelector, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as both the minimum and maximum thread count when the pool is created.
        /// SetMaxThreadCount also pushes a new value to a pool that already exists.
        /// </summary>
        int _maxThreadCount = 5;  
        
        private Frame _frame;
        private SpinnerControlViewModel _objSpinnerControlViewModel;
        private string _state;
        private bool _isTemplateSelected;
        private string _tasksInQueue;
        private string _runningTasks;
        private string _completedTasks;
        
        public SpinnerControlViewModel ObjSpinnerControlViewModel
        {
            get { return _objSpinnerControlViewModel; }
            set
            {
                _objSpinnerControlViewModel = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ObjSpinnerControlViewModel"));
            }
        }

        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged(new PropertyChangedEventArgs("State"));
            }
        }

        /// <summary>
        /// Setting true clears TemplateDataProvider's _IsFirstLoaded flag and reloads the template.
        /// A load error is shown in a message box, and the property is still stored and announced.
        /// Setting false only stores and announces.
        /// </summary>
        public bool IsTemplateSelected
        {
            get { return _isTemplateSelected; }
            set
            {
                _isTemplateSelected = value;
                if (value)
                {
                    TemplateDataProvider.Instance._IsFirstLoaded = false;
                    try
                    {
                        TemplateDataProvider.Instance.LoadTemplate();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error loading the template. Check if the selected template is a valid XML file.", "Template Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                OnPropertyChanged(new PropertyChangedEventArgs("IsTemplateSelected"));
            }
        }

        public string TasksInQueue
        {
            get { return _tasksInQueue; }
            set
            {
                _tasksInQueue = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TasksInQueue"));
            }
        }

        public string RunningTasks
        {
            get { return _runningTasks; }
            set
            {
                _runningTasks = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RunningTasks"));
            }
        }

        public string CompletedTasks
        {
            get { return _completedTasks; }
            set
            {
                _completedTasks = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CompletedTasks"));
            }
        }

        private ObservableCollection<AnalysisJobViewModel> _analysisCollectionList = new ObservableCollection<AnalysisJobViewModel>();
        public ObservableCollection<AnalysisJobViewModel> AnalysisCollectionlist 
        {
            get { return _analysisCollectionList; }
          
        }

        /// <summary>
        /// Null until the first job batch arrives. It is disposed and set back to null on logout.
        /// </summary>
        BWThreadPool taskExecutionPool;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

               private ICommand m_ButtonCommand;
                public ICommand ButtonCommand
           {
                     get
                      {
                            return m_ButtonCommand;
                            }
                    set
                       {
                            m_ButtonCommand = value;
                            }
         }
               
               

        /// <summary>
        /// Initializes a new instance of the MainWindowViewModel class.
        /// </summary>
               public MainWindowViewModel(string state)
        {
            ButtonCommand = new RelayCommand(o => ShowMessage(o));

            State = state;
            _objSpinnerControlViewModel = new SpinnerControlViewModel(this);
            // The payload is cast to List<VMModel>, so any other type throws inside the callback.
            Mediator.Instance.Register("AnalysisJobCollection", (param) => FillAnalysisCollection((List<VMModel>)param));

            Mediator.Instance.Register("AnalysisTaskStatus", (param) => UpdateAnalysisTaskStatus((string)param));

            TasksInQueue = "Tasks In Queue (0)";
            RunningTasks = "Running Tasks (0)";
            CompletedTasks = "Completed Tasks (0)";
        }

        public void SetMaxThreadCount(int threadCount)
        {
            _maxThreadCount = threadCount;
            if (taskExecutionPool != null)
            {
                taskExecutionPool.SetThreadMaxCount(_maxThreadCount);
            }
        }

        /// <summary>
        /// Expects "NAME:value", with NAME matched case-insensitively. For example,
        /// "runningtasks:3" sets RunningTasks to "Running Tasks (3)", and "TasksInQueue:4:x" gives
        /// "Tasks in Queue (4)". Unknown names are ignored. Input with no colon makes the [1] index
        /// throw, which the empty catch swallows, leaving every label unchanged.
        /// </summary>
        public void UpdateAnalysisTaskStatus(string statusForUpdate)
        {
            try
            {
                string param = statusForUpdate.Split(':')[0];
                switch (param.ToUpper())
                {
                    case "TASKSINQUEUE":
                        TasksInQueue = "Tasks in Queue (" + statusForUpdate.Split(':')[1] + ")";
                        break;

                    case "RUNNINGTASKS":
                        RunningTasks = "Running Tasks (" + statusForUpdate.Split(':')[1] + ")";
                        break;

                    case "COMPLETEDTASKS":
                        CompletedTasks = "Completed Tasks (" + statusForUpdate.Split(':')[1] + ")";
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Each VMModel is wrapped in an AnalysisJobViewModel, added to the visible list and handed
        /// straight to the pool. The pool is created at the first job if none exists. A null list
        /// throws.
        /// </summary>
        public void FillAnalysisCollection(List<VMModel> objVMDetailsViewModelList)
        {
                AnalysisJobViewModel objAnalysisJobViewModel;
                foreach (VMModel objVMDetailsViewModel in objVMDetailsViewModelList)
                {
                    objAnalysisJobViewModel = new AnalysisJobViewModel(objVMDetailsViewModel);
                    AnalysisCollectionlist.Add(objAnalysisJobViewModel);
                    if(taskExecutionPool == null)
                    {
                        taskExecutionPool = new BWThreadPool(_maxThreadCount, _maxThreadCount);
                    }

                    taskExecutionPool.Run(objAnalysisJobViewModel);
                }                                
                
                OnPropertyChanged(new PropertyChangedEventArgs("AnalysisCollectionlist"));
        }

        /// <summary>
        /// Opens the login dialog through the same "Login" branch of ShowMessage.
        /// </summary>
        private void _objMainwindow_Loaded(object sender, RoutedEventArgs e)
        {
            ShowMessage("Login");

        }

        /// <summary>
        /// obj.ToString() throws on a null parameter. Only the exact text "Login" opens the dialog;
        /// anything else is handled as a logout.
        /// </summary>
        public void ShowMessage(object obj)
        {
            if (obj.ToString().Equals("Login"))
            {
                ShowLoginDialog();
            }
            
            else
            {
                if (taskExecutionPool != null)
                {
                    if (taskExecutionPool.RunningTaskCount > 0)
                    {
                        MessageBox.Show("Active tasks still running in the Task Manager. Logging out allowed only after completion", "Logout Error",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    else
                    {
                        // The pool is disposed only when nothing is running. The next job batch
                        // creates a fresh one.
                        taskExecutionPool.Dispose();
                        taskExecutionPool = null;
                    }
                }

                State = "Login";
                _analysisCollectionList.Clear();
                TasksInQueue = "Tasks In Queue (0)";
                RunningTasks = "Running Tasks (0)";
                CompletedTasks = "Completed Tasks (0)";
                // Clears the frame before the login dialog opens.
                Navigate(null);
                ShowLoginDialog();  
 
                
            }
        }

        /// <summary>
        /// ShowDialog returns bool?. Convert.ToBoolean turns a null result into false, so only an
        /// explicit true logs in, which LoginViewModel sets on success.
        /// </summary>
        public void ShowLoginDialog()
        {
            LoginView objLogin = new LoginView();

            bool dlgStatus = Convert.ToBoolean(objLogin.ShowDialog());
            if (dlgStatus)
            {
                objLogin.SetCredentials();
                Navigate(new InventoryView());
                State = "Logout";
            }
            else
                State = "Login";
        }

        public void SetFrame(Frame frm)
        {
            _frame = frm;
        }

        /// <summary>
        /// _frame comes from SetFrame, and navigating before SetFrame throws a
        /// NullReferenceException.
        /// </summary>
        private void Navigate(Object root)
        {
            _frame.NavigationService.Navigate(root);
        }

        public ICommand clearTasksCommand;
        public ICommand ClearTasksCommand
        {
            get
            {
                if (clearTasksCommand == null)
                {
                    clearTasksCommand = new RelayCommand(o => ClearAnalysisTaskList(), o => CanClearAnalysisTaskList());
                }

                return clearTasksCommand;

            }
        }

        /// <summary>
        /// Clearing is offered only when the list has entries and no task is running.
        /// </summary>
        private bool CanClearAnalysisTaskList()
        {
            if (_analysisCollectionList.Count <= 0)
            {
                return false;
            }
            else if (taskExecutionPool != null && taskExecutionPool.RunningTaskCount > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// After a Yes answer, it removes only jobs whose Result is non-null and non-empty, leaving
        /// any job without a result in the list.
        /// </summary>
        private void ClearAnalysisTaskList()
        {
            try
            {
                MessageBoxResult msgBoxResult = MessageBox.Show("Are you sure you want to clear all Analysis Tasks ?", "Analysis Task Manager", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (msgBoxResult == MessageBoxResult.Yes)
                {
                    // Walks backwards so RemoveAt never shifts an index not yet visited. For
                    // example, with [A done, B pending, C done], i=2 removes C, i=1 keeps B and
                    // i=0 removes A, leaving [B].
                    for (int i = _analysisCollectionList.Count - 1; i >= 0; i--)
                    {
                        if (_analysisCollectionList[i].Result != string.Empty && _analysisCollectionList[i].Result != null)
                        {
                            _analysisCollectionList.RemoveAt(i);
                        }
                    }

                    if (taskExecutionPool != null)
                    {
                        // The pool's completed count and its label are reset together only when a
                        // pool exists.
                        taskExecutionPool.CompletedTaskCount = 0;
                        CompletedTasks = "Completed Tasks (0)";
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
