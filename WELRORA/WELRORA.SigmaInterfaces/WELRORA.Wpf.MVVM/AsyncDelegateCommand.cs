using System;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A <see cref="DelegateCommand"/> whose action runs in a background task (named by the debug name),
    /// so the screen stays responsive.
    /// </summary>
    public class AsyncDelegateCommand : DelegateCommand
    {
        public AsyncDelegateCommand(Action<object> execute, string debugname = null, bool showwatch = false)
            : base(execute, debugname, showwatch)
        {
        }

        public override void Execute(object parameter)
        {
            TaskServices.RunTask(DebugName, () => Run(parameter));
        }
    }
}
