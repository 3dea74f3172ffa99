namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The joystick buttons the software gives a function.
    /// </summary>
    public enum JoystickButtons
    {
        JoystickTest,
        Test,
        Move,
        Delete,
        Fiducial,
        Refresh
    }
}
