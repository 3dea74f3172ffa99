namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// What each lamp and the buzzer of the stack light do.
    /// </summary>
    public interface IStacklightState
    {
        StacklightLampMode Red { get; }

        StacklightLampMode Yellow { get; }

        StacklightLampMode Green { get; }

        StacklightLampMode Blue { get; }

        bool Buzzer { get; }
    }
}
