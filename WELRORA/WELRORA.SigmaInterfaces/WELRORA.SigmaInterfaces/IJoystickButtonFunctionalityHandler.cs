using System;
using System.Windows.Input;
using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Binds commands to the programmable joystick buttons.
    /// </summary>
    public interface IJoystickButtonFunctionalityHandler
    {
        void ClearProgrammableCommands();

        /// <summary>
        /// Remembers the commands now bound to the buttons, so a screen can bind its own and
        /// RestoreCurrentProgrammableJoystickFunctionality brings the remembered ones back.
        /// </summary>
        void RememberCurrentProgrammableJoystickFunctionality();

        void RestoreCurrentProgrammableJoystickFunctionality();

        void AddOrAdjustProgrammableCommand(JoystickButtons button, ICommand command);

        void EnableJoystickButtons(bool enable);

        void DisableJoystickButtons(bool disable);

        /// <summary>
        /// Runs the action with the programmable buttons disabled and enables them again afterwards.
        /// </summary>
        void WrapAroundJoysticksButtonsDisabledForTestScreen(Action action);
    }
}
