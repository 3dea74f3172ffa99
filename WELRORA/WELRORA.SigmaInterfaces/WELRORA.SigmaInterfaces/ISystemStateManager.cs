using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Keeps the SEMI E10 state of the system and shows it on the stack light.
    /// </summary>
    public interface ISystemStateManager
    {
        /// <summary>
        /// The sub-state the system is in now (a SystemStateSubState... value), or null before the first.
        /// </summary>
        Enum SystemState { get; }

        void SetSystemState(Enum subState);
    }
}
