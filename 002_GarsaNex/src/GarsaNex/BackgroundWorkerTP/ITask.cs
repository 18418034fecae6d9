using System.ComponentModel;
using System.Threading.Tasks;

namespace GarsaNex.BackgroundWorkerTP
{
    public interface ITask
    {
        /// <summary>
        /// Task to do, the code to implement
        /// </summary>
        void DoTask();

        /// <summary>
        /// Allow to attach already a background worker to the task to have more communication between background work and main UI thread.
        /// </summary>
        /// <param name="workerObj"></param>
        void AttachBackgroundWorker(BackgroundWorker workerObj);

        /// <summary>
        /// Releases the worker attached by AttachBackgroundWorker.
        /// </summary>
        void DettachBackgroundWorker();

    }
}
