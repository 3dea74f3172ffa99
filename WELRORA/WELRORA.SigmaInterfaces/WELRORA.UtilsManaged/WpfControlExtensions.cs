using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Runs code on the UI thread (the thread of a control, or of the running WPF application) and
    /// waits for it.
    /// </summary>
    public static class WpfControlExtensions
    {
        /// <summary>
        /// Runs the action on the UI thread of the application and waits for it. It runs directly when
        /// already on that thread or when no WPF application runs (e.g. in tests).
        /// </summary>
        public static void Invoke(Action action)
        {
            InvokeOn(ApplicationDispatcher(), action);
        }

        /// <summary>
        /// Runs the action on the thread of the control (window, element) and waits for it.
        /// </summary>
        public static void Invoke(this DispatcherObject control, Action action)
        {
            InvokeOn(control.Dispatcher, action);
        }

        /// <summary>
        /// Runs the action on the UI thread of the application without waiting for it: directly
        /// when already on that thread (or when no WPF application runs), else queued.
        /// </summary>
        public static void QueueInvoke(Action action)
        {
            QueueOn(ApplicationDispatcher(), action);
        }

        /// <summary>
        /// Runs the action on the thread of the control without waiting for it: directly when
        /// already on that thread, else queued.
        /// </summary>
        public static void QueueInvoke(this DispatcherObject control, Action action)
        {
            QueueOn(control.Dispatcher, action);
        }

        /// <summary>
        /// A value WPF accepts as a component of a Thickness (a Margin): NaN and infinity, e.g. from a
        /// size divided by zero before the first layout, become 0.
        /// </summary>
        public static double ValidateThicknessComponent(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? 0d : value;
        }

        private static void InvokeOn(Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // The Delegate overload: Mono's WindowsBase lacks Invoke(Action).
                dispatcher.Invoke((Delegate)action);
            }
        }

        private static void QueueOn(Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke((Delegate)action);
            }
        }

        /// <summary>
        /// The dispatcher of the running WPF application; null when there is none, also where WPF
        /// itself is missing (Mono has WindowsBase but not PresentationFramework).
        /// </summary>
        internal static Dispatcher ApplicationDispatcher()
        {
            try
            {
                return CurrentApplicationDispatcher();
            }
            catch (Exception)
            {
                // Loading PresentationFramework failed: no WPF, so no application.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher CurrentApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }
    }
}
