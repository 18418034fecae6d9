/*
 * Runs one remote analysis of a virtual machine as a background task and exposes its progress as
 * bindable properties. The constructor fixes Target and Template and marks the job Queued. DoTask
 * then stamps the start, collects the template's values from the target over WMI with the
 * machine's credentials, counts the settings still to optimize, and ends as Completed or Failed.
 * Notify raises the change events twice, once when the job starts running and once when it ends.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using GarsaNex.BackgroundWorkerTP;
using GarsaNex.DAL;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.ViewModel.Common;
using OSOT.CollectorMechanism;

namespace GarsaNex.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// One queued remote analysis: the virtual machine is analyzed against its template through
    /// the remote collectors, and the outcome is kept in the shape of AnalysisJobModel.
    /// </summary>
    public class AnalysisJobViewModel : ViewModelBase, ITask
    {
        private readonly VMModel _vm;
        private readonly AnalysisJobModel _job = new AnalysisJobModel();
        private BackgroundWorker _worker;

        public AnalysisJobViewModel(VMModel vm)
        {
            _vm = vm;
            // A machine with a null or empty IpAddress is reached by its name: IpAddress "" and
            // Name "vm01" give Target "vm01".
            _job.Target = string.IsNullOrEmpty(vm.IpAddress) ? vm.Name : vm.IpAddress;
            _job.Template = vm.Template;
            _job.Status = "Queued";
            _job.Result = string.Empty;
        }

        public string Target { get { return _job.Target; } }
        public string Template { get { return _job.Template; } }
        public string StartTime { get { return _job.StartTime; } }
        public string EndTime { get { return _job.EndTime; } }
        public string Status { get { return _job.Status; } }
        public string ErrorCode { get { return _job.ErrorCode; } }
        public string ErrorDiscription { get { return _job.ErrorDiscription; } }
        public XmlDocument XMLAnalysisResult { get { return _job.XMLAnalysisResult; } }

        /// <summary>
        /// How many settings of the template the machine does not have yet; empty when none.
        /// </summary>
        public string Result { get { return _job.Result; } }

        public void AttachBackgroundWorker(BackgroundWorker workerObj)
        {
            _worker = workerObj;
        }

        public void DettachBackgroundWorker()
        {
            _worker = null;
        }

        public void DoTask()
        {
            // The start is stamped before any remote work, so a job that fails still has a start
            // time.
            _job.StartTime = DateTime.Now.ToString(CultureInfo.CurrentCulture);
            _job.Status = "Running";
            // This is raised before the slow collection, so a bound view shows Running while it
            // goes on.
            Notify();
            try
            {
                XmlDocument template = TemplateCollectionManager.LoadTemplate(_vm.Template);
                var factory = new OSOT.CollectorMechanism.Remote.WMICollectorFactory(_job.Target, _vm.UserName, _vm.Password, null);
                _job.XMLAnalysisResult = new CollectorXMLParser(template, factory).SetCollectionValues();
                // The collected XML is also kept on the machine model.
                _vm.XMLDocResult = _job.XMLAnalysisResult;
                int toOptimize = new AnalyzeCollectionDAL().getAnalyzeCollection(_job.XMLAnalysisResult).Count(row => row.IsShouldOptimize);
                // Zero settings to optimize leave Result empty, the same as a queued job; three
                // rows flagged IsShouldOptimize give "3".
                _job.Result = toOptimize == 0 ? string.Empty : toOptimize.ToString(CultureInfo.InvariantCulture);
                _job.ErrorCode = "0";
                _job.Status = "Completed";
            }
            catch (Exception e)
            {
                // A failure while counting rows leaves the collected XML in place with Status
                // Failed.
                _job.ErrorCode = GarsaNex.Common.CommonHelper.GetErrorCode(e).ToString(CultureInfo.InvariantCulture);
                _job.ErrorDiscription = e.Message;
                _job.Status = "Failed";
            }
            _job.EndTime = DateTime.Now.ToString(CultureInfo.CurrentCulture);
            Notify();
        }

        private void Notify()
        {
            // Target and Template are fixed at construction and are left out; a new field written
            // by DoTask must be added here to reach the view.
            foreach (string property in new[] { "StartTime", "EndTime", "Status", "Result", "ErrorCode", "ErrorDiscription", "XMLAnalysisResult" })
            {
                OnPropertyChanged(property);
            }
        }
    }
}
