namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The joystick buttons the software gives a function: the functions of the automation
    /// editor, the programmable buttons by their hardware code (ButtonN), and the coloured top
    /// buttons and the start button of the operator's joystick.
    /// </summary>
    public enum JoystickButtons
    {
        JoystickTest,
        Test,
        Move,
        Delete,
        Fiducial,
        Refresh,
        Button1,
        Button2,
        Button8,
        Button32,
        Button64,
        Button128,
        Button256,
        Button8198,
        Button8199,
        Button8200,
        Button8201,
        Btn1_RedTop,
        Btn2_BlueTop,
        Btn3_YellowTop,
        Btn5_GreenTop,
        StartButton
    }
}
