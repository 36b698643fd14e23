using System;
using System.Collections.Generic;
using System.Threading;

namespace SharePointConnector
{
    /// <summary>
    /// Runs jobs on up to maxThreads threads in the order they are added (n) and tells the
    /// listener how each ended; G() waits for the jobs added so far and stops the threads.
    /// </summary>
    internal class ConcurrentTransferQueue
    {
        private readonly IJobListener listener;
        private readonly Queue<IJob> pending = new Queue<IJob>();
        private readonly List<Thread> workers = new List<Thread>();
        private readonly int maxThreads;
        private int running;
        private bool stopped;

        public ConcurrentTransferQueue(IJobListener listener, int maxThreads)
        {
            this.listener = listener;
            this.maxThreads = Math.Max(1, maxThreads);
        }

        public void n(IJob job)
        {
            lock (pending)
            {
                if (stopped)
                {
                    throw new InvalidOperationException("The transfer queue is stopped.");
                }
                pending.Enqueue(job);
                if (workers.Count < maxThreads && running + pending.Count > workers.Count)
                {
                    Thread worker = new Thread(Work);
                    worker.IsBackground = true;
                    workers.Add(worker);
                    worker.Start();
                }
                Monitor.PulseAll(pending);
            }
        }

        /// <summary>
        /// Waits until every job added has run, then stops the threads.
        /// </summary>
        public void WaitForAll()
        {
            lock (pending)
            {
                while (pending.Count > 0 || running > 0)
                {
                    Monitor.Wait(pending);
                }
                stopped = true;
                Monitor.PulseAll(pending);
            }
        }

        private void Work()
        {
            JobContext context = new JobContext();
            while (true)
            {
                IJob job;
                lock (pending)
                {
                    while (pending.Count == 0 && !stopped)
                    {
                        Monitor.Wait(pending);
                    }
                    if (pending.Count == 0)
                    {
                        return;
                    }
                    job = pending.Dequeue();
                    running++;
                }
                try
                {
                    job.Execute(context);
                    listener.OnJobCompleted(context, job);
                }
                catch (Exception ex)
                {
                    listener.OnJobFailed(context, job, ex);
                }
                finally
                {
                    lock (pending)
                    {
                        running--;
                        Monitor.PulseAll(pending);
                    }
                }
            }
        }
    }
}
