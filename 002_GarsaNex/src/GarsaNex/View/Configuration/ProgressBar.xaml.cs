/*
 * Shows a progress window while one template action runs on a background worker. The XmlDocument
 * constructor picks the title from the action and stores the document and the action. When the
 * window loads, the worker is wired up and started, and DoWork either runs a collector parser for
 * Analyse or runs an optimization manager for the other actions. Each of these is given a progress
 * handler built from the same worker whose ProgressChanged event updates the bar and labels. When
 * the worker finishes, the window fills the bar and closes itself, whatever the outcome was.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using GarsaNex.Common;
using GarsaNex.OptimizerMechanism;
using OSOT.Common;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using _Logger;

namespace GarsaNex.View.Configuration
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : Window
    {
        /// <summary>
        /// Template handed to the parser or optimization manager in DoWork.
        /// </summary>
        System.Xml.XmlDocument _templateDocumentNode;
        string _scriptConent;
        /// <summary>
        /// Chooses both the title set in the constructor and the branch taken in DoWork.
        /// </summary>
        ActionName _eActionName;
        /// <summary>
        /// Created as a field, so it exists before Loaded wires its events and starts it.
        /// </summary>
        BackgroundWorker WorkerThread = new BackgroundWorker();

        public ProgressBar(string scriptConent)
        {
            _scriptConent = scriptConent;
        }

        public ProgressBar(System.Xml.XmlDocument templateDoc, ActionName eActionName)
        {
            UnitTestHelper.LoadResources(this); //for UI Test
            InitializeComponent();
            // Each title ends in a trailing space.
            switch (eActionName)
            {
                //CSOFF: EmptyStatementCheck
                case ActionName.Analyse:
                    Title = "Analyzing ";
                    // Starts false, so it stays false unless collection later completes without
                    // throwing.
                    this.IsAnalysisDone = false;
                    break;
                case ActionName.Rollback:
                    Title = ActionName.Rollback.ToString() + " ";
                    break;
                case ActionName.Optimize:
                    Title = "Optimizing ";
                    break;
                case ActionName.Generalize:
                    Title = "Generalize ";
                    break;
                case ActionName.WindowsUpdate:
                    Title = "WindowsUpdate ";
                    break;
                case ActionName.Finalize:
                    Title = "Finalize ";
                    break;
                default:
                    // Appends the machine name and template path to the existing Title instead of
                    // replacing it.
                    Title = Title + Environment.MachineName + " for " + CAction.TemplateFullPath;
                    break;
                    //CSON: EmptyStatementCheck
            }

            this._templateDocumentNode = templateDoc;
            _eActionName = eActionName;
            // Skipped in unit test mode, so the window gets no owner when it runs without the main
            // application window.
            if (!Launcher.UnitTestMode) //Incase of Unit test Test Cases
            {
                Owner = System.Windows.Application.Current.MainWindow;
            }
        }

        /// <summary>
        /// Creating object for creating background worker and assigning values to events 
        /// </summary>
        void InitializeBackgroundWorker()
        {
            try
            {
                WorkerThread.WorkerSupportsCancellation = true;
                WorkerThread.WorkerReportsProgress = true;
                WorkerThread.DoWork += WorkerThread_DoWork;
                WorkerThread.ProgressChanged += WorkerThread_ProgressChanged;
                WorkerThread.RunWorkerCompleted += WorkerThread_RunWorkerCompleted;
                // Passes the window as the argument, but DoWork reads its inputs from fields
                // instead.
                WorkerThread.RunWorkerAsync(this);
            }
            catch (Exception ex)
            {
                // Rethrows with only the original message, so the caller sees a plain Exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Background Worker Event - Executed after completion of current thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WorkerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Runs even when DoWork returned early or threw, because e.Error is not checked. A
                // failed action therefore also ends with a full bar and a closed window.
                this.PBar.Value = this.PBar.Maximum;
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Background Worker Event - Changed for every instance in progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WorkerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // The value comes straight from the reported percentage, for example 42.
                this.PBar.Value = e.ProgressPercentage;
                // A null UserState gives just "Current Step: ".
                this.lblStepName.Content = "Current Step: " + e.UserState?.ToString();
                // With the invariant culture, a value of 42 shows as "42 % " whatever the machine
                // locale is.
                this.lblper.Content = this.PBar.Value.ToString(CultureInfo.InvariantCulture) + " % ";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only after Analyse finishes collection without an exception.
        /// </summary>
        public bool IsAnalysisDone { get; set; }
        /// <summary>
        /// Background Worker Event - Method for backgroundworkerevent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WorkerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so UI updates go only through progress reports and the
            // completion handler.
            switch (_eActionName)
            {
                //CSOFF:EmptyStatementCheck
                case ActionName.Analyse:
                    CollectorXMLParser collectorParder;
                    try
                    {
                        collectorParder = new CollectorXMLParser(this._templateDocumentNode, new WMICollectorFactory());
                        // Progress from the parser is tied to this worker, the same object that
                        // drives ProgressChanged.
                        collectorParder.SetProgressUpdateHandler(ProgressReporterUtil.wrap(this.WorkerThread));
                        collectorParder.SetCollectionValues();
                    }
                    catch (Exception)
                    {
                        this.IsAnalysisDone = false;
                        break;
                    }
                    this.IsAnalysisDone = true;
                    break;
                //CSON: EmptyStatementCheck
                case ActionName.Optimize:
                case ActionName.Generalize:
                case ActionName.Finalize:
                case ActionName.WindowsUpdate:
                    OptimizationManager OptManager = new OptimizationManager(this._templateDocumentNode);
                    Int32 iExitCode = 0;
                    String exitMessage = String.Empty;
                    OptManager.SetProgressUpdateHandler(ProgressReporterUtil.wrap(this.WorkerThread));
                    // Optimize, Generalize, Finalize and WindowsUpdate share this path with false
                    // as the first argument. Rollback differs only by passing true.
                    if (!OptManager.Optimize(false, out iExitCode, out exitMessage))
                    {
                        // For example, exit code 5 with the message "Access denied" becomes "5:
                        // Access denied".
                        exitMessage = iExitCode.ToString() + ": " + exitMessage;
                        // Shown from the worker thread and blocks it, so the window closes only
                        // after the user dismisses the box.
                        System.Windows.Forms.MessageBox.Show(exitMessage, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                    break;
                case ActionName.Rollback:
                    OptimizationManager rollbackManager = new OptimizationManager(this._templateDocumentNode);
                    Int32 iExitCode2;
                    String exitMessage2;
                    rollbackManager.SetProgressUpdateHandler(ProgressReporterUtil.wrap(this.WorkerThread));
                    if (!rollbackManager.Optimize(true, out iExitCode2, out exitMessage2))
                    {
                        exitMessage2 = iExitCode2.ToString() + ": " + exitMessage2;
                        System.Windows.Forms.MessageBox.Show(exitMessage2, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                    break;
                default:
                    // Any action that none of the listed cases handles is logged and reported, and
                    // nothing is run.
                    string message = _eActionName + " has not implemented.";
                    Logger.Write(LogLevel.Error, message);
                    System.Windows.Forms.MessageBox.Show(message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    break;
            }
        }

        private void windowProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeBackgroundWorker();
        }
    }
}
