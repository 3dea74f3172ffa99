using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// What a screen that edits or grades tests needs from the tester besides ITester.
    /// </summary>
    public interface ITesterSupportForEditingMethods
    {
        IJoystickButtonFunctionalityHandler GetJoystickButtonFuctionalityHandler();
    }
}
