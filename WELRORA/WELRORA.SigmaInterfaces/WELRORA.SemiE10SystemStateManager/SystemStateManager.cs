using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SemiE10SystemStateManager
{
    /// <summary>
    /// Keeps the SEMI E10 state of the system and shows it on the stack light through the mapper.
    /// </summary>
    public class SystemStateManager : ISystemStateManager
    {
        private readonly IStacklight _stacklight;
        private readonly ISemiE10ToStacklightStateMapper _stacklightStateMapper;

        public Enum SystemState { get; private set; }

        public SystemStateManager(ref IStacklight stacklight, ref ISemiE10ToStacklightStateMapper stacklightStateMapper, ref IDialogService dialogService)
        {
            _stacklight = stacklight;
            _stacklightStateMapper = stacklightStateMapper;
        }

        /// <summary>
        /// Enters a sub-state; the stack light shows its mapped state (a sub-state without one
        /// leaves the stack light as it is).
        /// </summary>
        public void SetSystemState(Enum subState)
        {
            SystemState = subState;
            IStacklightState state = _stacklightStateMapper?.GetStacklightState(subState);
            if (state != null)
            {
                _stacklight?.SetState(state);
            }
        }
    }
}
