using System;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A <see cref="DelegateCommand"/> whose action takes no parameter.
    /// </summary>
    public class RelayCommand : DelegateCommand
    {
        public RelayCommand(Action execute, string debugname = null, bool showwatch = false)
            : base(parameter => execute(), debugname, showwatch)
        {
        }
    }
}
