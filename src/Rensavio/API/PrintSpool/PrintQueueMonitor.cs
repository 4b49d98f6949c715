/*
 * Polls one printer's spooler queue and turns differences between snapshots into events. The
 * constructor opens the printer handle and starts Watch. Watch compares each EnumJobs snapshot
 * with the previous one kept in _jobs, then replaces it, and raises events on that watch thread.
 * Stop clears _running, waits for the thread, and only then closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using PrintService.Print;

namespace Rensavio.API.PrintSpool
{
    /// <summary>
    /// Watches one printer's queue on a background thread by asking the spooler for its jobs every
    /// few hundred milliseconds. OnJobStatusChange is raised when a job is first seen, whenever its
    /// status changes, and with JOB_STATUS_DELETED once it has left the queue. A printer that
    /// cannot be opened raises nothing.
    /// </summary>
    public class PrintQueueMonitor
    {
        public event PrintJobStatusChanged OnJobStatusChange;

        private IntPtr _handle;
        private Thread _thread;
        /// <summary>
        /// volatile so the watch thread sees the false that Stop writes.
        /// </summary>
        private volatile bool _running = true;
        /// <summary>
        /// Only the watch thread reads or replaces this snapshot, which is keyed by job id.
        /// </summary>
        private Dictionary<int, JOBSTATUS> _jobs = new Dictionary<int, JOBSTATUS>();

        public PrintQueueMonitor(string printerName)
        {
            if (!WinSpool.OpenPrinter(printerName, out _handle, IntPtr.Zero))
            {
                return;
            }
            _thread = new Thread(Watch) { IsBackground = true };
            _thread.Start();
        }

        private void Watch()
        {
            while (_running)
            {
                var current = new Dictionary<int, JOBSTATUS>();
                foreach (JOB_INFO_1 job in EnumJobs())
                {
                    int id = (int)job.JobId;
                    current[id] = (JOBSTATUS)job.Status;
                    JOBSTATUS old;
                    if (!_jobs.TryGetValue(id, out old) || old != current[id])
                    {
                        Raise(id, current[id]);
                    }
                }
                // A job in the old snapshot but not in the new one is reported once as deleted;
                // the snapshot swap below then forgets it.
                foreach (int id in _jobs.Keys)
                {
                    if (!current.ContainsKey(id))
                    {
                        Raise(id, JOBSTATUS.JOB_STATUS_DELETED);
                    }
                }
                _jobs = current;
                Thread.Sleep(250);
            }
        }

        private void Raise(int id, JOBSTATUS status)
        {
            // The local copy keeps a handler that is removed between the null check and the call
            // from causing a null call.
            PrintJobStatusChanged handler = OnJobStatusChange;
            if (handler != null)
            {
                handler(this, new PrintJobChangeEventArgs(id, status));
            }
        }

        private List<JOB_INFO_1> EnumJobs()
        {
            var jobs = new List<JOB_INFO_1>();
            int needed, count;
            // This first call passes no buffer, only to learn the byte size needed for the jobs
            // (first job 0, up to 999, level 1); zero means an empty queue.
            WinSpool.EnumJobs(_handle, 0, 999, 1, IntPtr.Zero, 0, out needed, out count);
            if (needed == 0)
            {
                return jobs;
            }
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (WinSpool.EnumJobs(_handle, 0, 999, 1, buffer, needed, out needed, out count))
                {
                    int size = Marshal.SizeOf(typeof(JOB_INFO_1));
                    for (int i = 0; i < count; i++)
                    {
                        // JOB_INFO_1 records lie back to back, Marshal.SizeOf bytes apart, so
                        // record i starts at i * size.
                        jobs.Add((JOB_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(JOB_INFO_1)));
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return jobs;
        }

        /// <summary>
        /// Ends the watching and closes the printer handle.
        /// </summary>
        public void Stop()
        {
            _running = false;
            if (_thread != null)
            {
                // Don't call Stop from an OnJobStatusChange handler: the handler runs on the watch
                // thread, which would then wait for itself.
                _thread.Join();
                WinSpool.ClosePrinter(_handle);
                _thread = null;
            }
        }
    }
}
