using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The lockdown of the software at the end of its evaluation period.
    /// </summary>
    public interface ILockdown
    {
        /// <summary>
        /// True when the lockdown applies to this machine.
        /// </summary>
        bool LockdownEffective { get; }

        /// <summary>
        /// True when the evaluation period has ended.
        /// </summary>
        bool HasExpired { get; }

        /// <summary>
        /// True when an error is added each time an expired lockdown is checked.
        /// </summary>
        bool NagAddError { get; }

        bool IndicateDueDateInTitle { get; }

        bool IndicateDueDateWithPopupEachTimePCStarts { get; }

        /// <summary>
        /// The due date or expiry, as told to the user.
        /// </summary>
        string LockdownMessage { get; }

        void ShowMessageBox(Window owner, bool onlyWhenExpired);
    }
}
