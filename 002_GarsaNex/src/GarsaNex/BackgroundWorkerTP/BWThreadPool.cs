/*
 * Runs ITask objects on BackgroundWorker threads, capping worker threads at a configurable maximum
 * and queuing tasks that arrive when no thread can be started. Run either starts a new worker
 * carrying the task, or enqueues it and pulses a waiting worker. Each worker loops: it runs its
 * task, then takes the next from the queue or blocks on the shared lock until one arrives or the
 * pool is disposed. The queue and every counter are guarded by _lock, and each change to the
 * running, queued or completed count is published through the Mediator under "AnalysisTaskStatus".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;

using GarsaNex.VMCommunication;

namespace GarsaNex.BackgroundWorkerTP
{
    /// <summary>
    /// Represent a thread pool object.
    /// <para>Run(ITask) to perform a task</para>
    /// </summary>
    public sealed class BWThreadPool: IDisposable
    {
        #region Private fields
        /// <summary>
        /// Single monitor for the queue, all counters and the _disposed flag; workers also Wait and
        /// Pulse on it.
        /// </summary>
        readonly object             _lock = new object();
        /// <summary>
        /// Holds tasks Run could not hand to a new thread; workers take them in FIFO order.
        /// </summary>
        readonly Queue<ITask>       _queue = new Queue<ITask>();
        private  int                _minThreadCount;
        private  int                _maxThreadCount;

        /// <summary>
        /// Counts live workers, including those blocked waiting for work; Run compares it with
        /// _maxThreadCount before starting another.
        /// </summary>
        private int                 _totalThreadCount;
        /// <summary>
        /// Workers blocked in Monitor.Wait; while above zero, Run queues instead of starting a
        /// thread and relies on the pulse to wake one.
        /// </summary>
        private int                 _waitingThreadCount;
        private bool                _disposed;

        private int                 _completedTaskCount;
        private int                 _runningTaskCount;
        #endregion
        #region Public properties
        public int RunningTaskCount
        {
            get
            {
                lock(_lock)
                {
                    return _runningTaskCount;
                }
            }
            private set
            {
            }
        }
        public int CompletedTaskCount
        {
            set
            {
                lock(_lock)
                {
                    _completedTaskCount = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Sends "taskId:count", for example "RUNNINGTASKS:3", so a listener gets the counter's
        /// name and new value in one string.
        /// </summary>
        private void UpdateTaskStatus(string messageKey, string taskId, int count)
        {
            string data = string.Format("{0}:{1}", taskId, count);
            Mediator.Instance.NotifyColleagues(messageKey, data);
        }
           
        #region Constructor
        /// <summary>
        /// minThreadCount must be zero or more, and maxThreadCount at least one and not below
        /// minThreadCount: (0, 4) is accepted, while (3, 2) throws for maxThreadCount.
        /// </summary>
        public BWThreadPool(int minThreadCount, int maxThreadCount)
        {
            if (minThreadCount < 0)
            {
                throw new ArgumentOutOfRangeException("minThreadCount");
            }

            if (maxThreadCount < 1 || maxThreadCount < minThreadCount)
            {
                throw new ArgumentOutOfRangeException("maxThreadCount");
            }

            _minThreadCount = minThreadCount;
            _maxThreadCount = maxThreadCount;
            _completedTaskCount = 0;
            _runningTaskCount = 0;
        }
        #endregion

        #region Interface implementation
        /// <summary>
        /// Wakes all waiting workers so they see _disposed; a worker returns only when the queue is
        /// empty, so queued tasks still run, while later Run calls throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                if (_waitingThreadCount > 0)
                {
                    Monitor.PulseAll(_lock);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets both limits to one value; when raising the limit while threads exist, exactly one
        /// extra worker is started with no task and goes straight to the queue.
        /// </summary>
        public void SetThreadMaxCount(int threadCount)
        {
            lock (_lock)
            {
                int oldValue = _maxThreadCount;
                _maxThreadCount = threadCount;
                _minThreadCount = threadCount;

                //lauch more THREADS
                if (threadCount > oldValue && _totalThreadCount>0)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(WorkerThread_DoWork);
                    worker.RunWorkerAsync();
                    _totalThreadCount++;
                }
            }
        }

        public void Run(ITask taskObj)
        {
            if (taskObj == null)
            {
                throw new ArgumentNullException("taskObj");
            }

            lock (_lock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                bool isRun = false;
                // A thread is started only when no worker is idle and the cap is not reached; the
                // task starts at once, so it counts as running here.
                if (_waitingThreadCount == 0 && _totalThreadCount < _maxThreadCount)
                {
                    _totalThreadCount++;
                    _runningTaskCount++;
                    UpdateTaskStatus("AnalysisTaskStatus", "RUNNINGTASKS", _runningTaskCount);
                    
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(WorkerThread_DoWork);
                    worker.RunWorkerAsync(taskObj);
                    isRun = true;
                }
                // Otherwise the task is queued and one waiting worker, if any, is pulsed; with
                // none waiting it stays queued until a busy worker finishes.
                if (!isRun)
                {
                    _queue.Enqueue(taskObj);
                    UpdateTaskStatus("AnalysisTaskStatus", "TASKSINQUEUE", _queue.Count);
                    Monitor.Pulse(_lock);
                }
            }
        }

        /// <summary>
        /// e.Argument is the first task, or null for a worker started by SetThreadMaxCount.
        /// </summary>
        private void WorkerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            ITask taskObj = e.Argument as ITask;
            while (true)
            {
                if (taskObj != null)
                {
                    //pass the sender - which is the background worker to opcollector
                    //to update percentage complete information for each UI
                    try
                    {
                        // The worker is handed to the task for progress reporting; a task's
                        // exception is logged and the thread keeps serving the queue.
                        taskObj.AttachBackgroundWorker(sender as BackgroundWorker);
                        taskObj.DoTask();
                    }
                    catch (Exception ex)
                    {
                        _Logger.Logger.Write(ex);
                    }
                    finally
                    {
                        taskObj.DettachBackgroundWorker();
                    }
                }

                lock (_lock)
                {
                    // Counters change only after a real task ran, so a worker started without one
                    // does not lower the running count.
                    if (taskObj != null)
                    {
                        _runningTaskCount--;
                        _completedTaskCount++;
                        UpdateTaskStatus("AnalysisTaskStatus", "COMPLETEDTASKS", _completedTaskCount);
                        UpdateTaskStatus("AnalysisTaskStatus", "RUNNINGTASKS", _runningTaskCount);
                    }
                    if (_queue.Count == 0)
                    {
                        _waitingThreadCount++;

                        // The queue is rechecked after each wake because a finishing worker may
                        // already have taken the task that caused the pulse.
                        while (_queue.Count == 0)
                        {
                            if (_disposed)
                            {
                                return;
                            }
                            taskObj = null;
                            Monitor.Wait(_lock);
                        }
                        _waitingThreadCount--;

                        // A thread beyond the current cap leaves the pool after waking, pulsing so
                        // another waiter takes the queued task; after the cap drops from 4 to 2
                        // with 4 threads, the next two to reach here exit.
                        if (_totalThreadCount > _maxThreadCount)
                        {
                            _totalThreadCount--;
                            Monitor.Pulse(_lock);
                            break;
                        }
                    }

                    // A dequeued task counts as running straight away, and the queue length is
                    // republished.
                    taskObj = _queue.Dequeue();
                    _runningTaskCount++;
                    UpdateTaskStatus("AnalysisTaskStatus", "TASKSINQUEUE", _queue.Count);
                    UpdateTaskStatus("AnalysisTaskStatus", "RUNNINGTASKS", _runningTaskCount);
                }
            }
        }

    }
}
