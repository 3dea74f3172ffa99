using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SemiE10SystemStateManager
{
    /// <summary>
    /// Maps the SEMI E10 system states to the states of the stack light.
    /// </summary>
    public interface ISemiE10ToStacklightStateMapper : ICloneable
    {
        /// <summary>
        /// The mapping in a form the user can edit.
        /// </summary>
        object ViewModel { get; }

        /// <summary>
        /// The stack light state for a system sub-state, or null when it has none.
        /// </summary>
        IStacklightState GetStacklightState(Enum subState);
    }
}
