using System;
using System.Windows.Input;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Binds commands to the programmable joystick buttons.
    /// </summary>
    public interface IJoystickButtonFunctionalityHandler
    {
        void ClearProgrammableCommands();

        void AddOrAdjustProgrammableCommand(JoystickButtons button, ICommand command);

        void EnableJoystickButtons(bool enable);

        void DisableJoystickButtons(bool disable);

        /// <summary>
        /// Runs the action with the programmable buttons disabled and enables them again afterwards.
        /// </summary>
        void WrapAroundJoysticksButtonsDisabledForTestScreen(Action action);
    }
}
