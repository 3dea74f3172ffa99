/*
 * Holds the four lamp modes and the buzzer flag of one stack light state as settable properties,
 * copies them from any IStacklightState, and formats them as text.
 */
namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A state of the stack light; read from and written to configuration files as XML.
    /// </summary>
    public class StacklightState : IStacklightState
    {
        public StacklightLampMode Red { get; set; }

        public StacklightLampMode Yellow { get; set; }

        public StacklightLampMode Green { get; set; }

        public StacklightLampMode Blue { get; set; }

        public bool Buzzer { get; set; }

        public StacklightState()
        {
        }

        /// <summary>
        /// Copies each value, so later changes to the source do not reach this copy; a null state
        /// throws.
        /// </summary>
        public StacklightState(IStacklightState state)
        {
            Red = state.Red;
            Yellow = state.Yellow;
            Green = state.Green;
            Blue = state.Blue;
            Buzzer = state.Buzzer;
        }

        public override string ToString()
        {
            // Lamps print by enum name, e.g. "Red Blinking"; the buzzer prints as on or off.
            return $"Red {Red}, Yellow {Yellow}, Green {Green}, Blue {Blue}, Buzzer {(Buzzer ? "on" : "off")}";
        }
    }
}
