using System;
using System.Diagnostics;
using System.Threading;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A <see cref="DelegateCommand"/> that cannot run again while it runs (e.g. a joystick button
    /// pressed twice): a second Execute meanwhile is ignored.
    /// </summary>
    public class DelegateCommandBusyCheck : DelegateCommand
    {
        private int _busy;

        public DelegateCommandBusyCheck(Action<object> execute, string debugname = null, bool showwatch = false)
            : base(execute, debugname, showwatch)
        {
        }

        public override bool CanExecute(object parameter)
        {
            return _busy == 0;
        }

        public override void Execute(object parameter)
        {
            if (Interlocked.Exchange(ref _busy, 1) == 1)
            {
                Trace.WriteLine($"Command {DebugName} ignored: still busy");
                return;
            }
            try
            {
                Run(parameter);
            }
            finally
            {
                _busy = 0;
            }
        }
    }
}
