using WELRORA.SigmaInterfaces;

namespace WELRORA.SemiE10SystemStateManager
{
    /// <summary>
    /// One line of the mapping: the stack light state for one system sub-state.
    /// </summary>
    public class SemiE10StacklightMapping
    {
        /// <summary>
        /// The sub-state, as "EnumTypeName.Member".
        /// </summary>
        public string SystemState { get; set; }

        public StacklightState StacklightState { get; set; }

        public SemiE10StacklightMapping Clone()
        {
            return new SemiE10StacklightMapping { SystemState = SystemState, StacklightState = new StacklightState(StacklightState) };
        }
    }
}
