using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Tells which joystick button was pressed.
    /// </summary>
    public class BtnPressedEventArgs : EventArgs
    {
        public BtnPressedEventArgs(JoystickButtons btn)
        {
            Btn = btn;
        }

        public JoystickButtons Btn { get; }
    }
}
