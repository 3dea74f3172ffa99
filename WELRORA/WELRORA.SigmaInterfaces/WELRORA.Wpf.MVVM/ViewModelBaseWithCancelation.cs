using System;
using System.Diagnostics;
using System.Threading;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A view model whose long actions (moves, searches) can be cancelled by the operator: they take
    /// the token of <see cref="GetCancelationToken"/> and <see cref="Cancel"/> cancels it.
    /// </summary>
    public abstract class ViewModelBaseWithCancelation : ViewModelBase
    {
        private readonly object _lock = new object();
        private CancellationTokenSource _cancelationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The token for the next or running action; after a cancellation a new, not cancelled token
        /// is handed out.
        /// </summary>
        protected CancellationToken GetCancelationToken()
        {
            lock (_lock)
            {
                if (_cancelationTokenSource.IsCancellationRequested)
                {
                    _cancelationTokenSource = new CancellationTokenSource();
                }
                return _cancelationTokenSource.Token;
            }
        }

        /// <summary>
        /// Cancels the running actions.
        /// </summary>
        protected virtual void Cancel()
        {
            lock (_lock)
            {
                _cancelationTokenSource.Cancel();
            }
            Trace.WriteLine($"{GetType().Name}: cancel requested");
        }

        /// <summary>
        /// Runs the action; its cancellation ends it quietly.
        /// </summary>
        protected void WrapAroundCancelation(Action action)
        {
            try
            {
                action();
            }
            catch (OperationCanceledException)
            {
                Trace.WriteLine($"{GetType().Name}: action cancelled");
            }
        }
    }
}
