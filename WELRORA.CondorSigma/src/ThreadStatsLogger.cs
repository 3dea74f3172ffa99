/*
 * Logs the process's thread count and how many thread-pool worker and completion-port threads are
 * busy, once at construction and then every minute on a timer callback, until Dispose stops the
 * timer.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Writes the thread figures of the program to the log once a minute, from construction until
    /// disposed.
    /// </summary>
    public sealed class ThreadStatsLogger : IDisposable
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
        private readonly Timer _timer;

        public ThreadStatsLogger()
        {
            // A due time of zero logs at once; holding the timer in a field keeps it referenced,
            // so it keeps firing.
            _timer = new Timer(_ => LogThreadStats(), null, TimeSpan.Zero, Interval);
        }

        private static void LogThreadStats()
        {
            try
            {
                ThreadPool.GetAvailableThreads(out int workers, out int completionPorts);
                ThreadPool.GetMaxThreads(out int maxWorkers, out int maxCompletionPorts);
                using (Process process = Process.GetCurrentProcess())
                {
                    // Busy is the maximum minus the available count: 100 workers at most with 96
                    // available gives 4.
                    Trace.WriteLine($"Threads: {process.Threads.Count} in process; thread pool busy {maxWorkers - workers} of {maxWorkers} workers, {maxCompletionPorts - completionPorts} of {maxCompletionPorts} completion ports");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
