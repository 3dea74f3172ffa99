using System;
using System.Diagnostics;
using System.Windows.Input;
using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A command that runs an action with the command parameter. An error in the action is reported
    /// (HandleException); with showwatch the time the action took is logged under the debug name.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly bool _showWatch;

        public DelegateCommand(Action<object> execute, string debugname = null, bool showwatch = false)
        {
            _execute = execute;
            DebugName = debugname;
            _showWatch = showwatch;
        }

        /// <summary>
        /// Asks WPF to query CanExecute again whenever it re-evaluates its commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        protected string DebugName { get; }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
            Run(parameter);
        }

        /// <summary>
        /// Runs the action on the calling thread, reporting errors and logging the time when asked.
        /// </summary>
        protected void Run(object parameter)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                _execute(parameter);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
            if (_showWatch)
            {
                Trace.WriteLine($"Command {DebugName} took {watch.ElapsedMilliseconds} ms");
            }
        }
    }
}
