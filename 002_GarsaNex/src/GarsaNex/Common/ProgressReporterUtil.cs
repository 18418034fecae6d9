/*
 * Supplies three IProgressReporter implementations: an adapter that forwards to a
 * BackgroundWorker, one that prints to the console, and one that discards every report. The
 * console and null reporters are shared static instances, while wrap builds a new adapter on each
 * call.
 */
using System.ComponentModel;

namespace GarsaNex.Common
{
    public class ProgressReporterUtil
    {    

        public static IProgressReporter CONSOLE_REPORTER = new ConsoleReporter();

        public static IProgressReporter NULL_REPORTER = new NullReporter();

        public static IProgressReporter wrap(BackgroundWorker impl)
        {
            return new BackgroundWorkerReporter(impl);
        }
    }

    class BackgroundWorkerReporter : IProgressReporter
    {
        private BackgroundWorker impl;
        public BackgroundWorkerReporter(BackgroundWorker impl)
        {
            this.impl = impl;
        }

        public void ReportProgress(int percentProgress)
        {
            // BackgroundWorker.ReportProgress throws InvalidOperationException unless
            // WorkerReportsProgress is true on the wrapped worker.
            impl.ReportProgress(percentProgress);
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            impl.ReportProgress(percentProgress, userState);
        }

        public void ReportProgress(string message)
        {
            // A plain message is sent as 0 percent with the message as userState, so
            // ProgressChanged handlers must read UserState to get it.
            impl.ReportProgress(0, message);
        }
    }

    class ConsoleReporter : IProgressReporter
    {
        public void ReportProgress(int percentProgress)
        {
            System.Console.WriteLine(percentProgress);
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            // Prints only userState, which must be non-null for ToString; the percentage is
            // dropped.
            string msg = userState.ToString();

            System.Console.WriteLine(msg);
        }

        public void ReportProgress(string message)
        {
            System.Console.WriteLine(message);
        }
    }

    class NullReporter : IProgressReporter
    {
        public void ReportProgress(int percentProgress)
        {
            
        }
        public void ReportProgress(int percentProgress, object userState)
        {
            
        }

        public void ReportProgress(string message)
        {
            
        }
    }
}
