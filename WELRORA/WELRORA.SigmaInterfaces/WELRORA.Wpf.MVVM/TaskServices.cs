using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Runs work in named background tasks and on the UI thread. Without a WPF application (e.g. in
    /// tests) UI-thread work runs directly on the calling thread.
    /// </summary>
    public static class TaskServices
    {
        /// <summary>
        /// Runs the action in a background task. An error in it is reported (HandleException) and
        /// ends the task normally; a cancellation is only logged.
        /// </summary>
        public static Task RunTask(string name, Action action)
        {
            return RunTask(name, () =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Runs the asynchronous function in a background task, reporting errors like <see cref="RunTask(string, Action)"/>.
        /// </summary>
        public static Task RunTask(string name, Func<Task> function)
        {
            return Task.Run(async () =>
            {
                Utils45.LogStartBackgroundTask(name);
                try
                {
                    await function();
                }
                catch (OperationCanceledException)
                {
                    Trace.WriteLine($"Background task {name} cancelled");
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            });
        }

        /// <summary>
        /// Runs the action on the UI thread: waiting for it (errors reach the caller) or, when wait is
        /// false, queued (errors are reported). Runs directly when already on the UI thread or when no
        /// WPF application runs.
        /// </summary>
        public static void PerformInvokeDispatcherAction(Action action, string callerName = null, bool wait = true)
        {
            Dispatcher dispatcher = WpfControlExtensions.ApplicationDispatcher();
            if (wait || dispatcher == null)
            {
                WpfControlExtensions.Invoke(action);
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"UI action of {callerName} failed");
                        ex.HandleException();
                    }
                }));
            }
        }
    }
}
