using System;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// An <see cref="AsyncDelegateCommand"/> whose action takes no parameter.
    /// </summary>
    public class AsyncRelayCommand : AsyncDelegateCommand
    {
        public AsyncRelayCommand(Action execute, string debugname = null, bool showwatch = false)
            : base(parameter => execute(), debugname, showwatch)
        {
        }
    }
}
