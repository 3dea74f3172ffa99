/*
 * Joystick editing modes, from unlimited through several editor and maintenance contexts.
 */
namespace AutomationModel
{
    public enum JoystickEditMode
    {
        Unlimited,
        AutomationEditor,
        FiducialEditor,
        WireRecognition,
        TesterMaintenance
    }
}
