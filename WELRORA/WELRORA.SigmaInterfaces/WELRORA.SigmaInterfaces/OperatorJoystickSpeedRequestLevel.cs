namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// How much joystick control (and speed) an operator action asks for, from low to high.
    /// </summary>
    public enum OperatorJoystickSpeedRequestLevel
    {
        Slow,
        Medium,
        Fast,
        High,
        ResolveSensorOverloadDialog
    }
}
