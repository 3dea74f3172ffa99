using System;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A <see cref="DelegateCommandBusyCheck"/> whose action takes no parameter.
    /// </summary>
    public class RelayCommandBusyCheck : DelegateCommandBusyCheck
    {
        public RelayCommandBusyCheck(Action execute, string debugname = null, bool showwatch = false)
            : base(parameter => execute(), debugname, showwatch)
        {
        }
    }
}
