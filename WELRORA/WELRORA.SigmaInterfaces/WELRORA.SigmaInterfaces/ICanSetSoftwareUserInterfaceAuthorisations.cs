using WELRORA.SharedClasses.Users;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device whose screens follow the user rights of the program.
    /// </summary>
    public interface ICanSetSoftwareUserInterfaceAuthorisations
    {
        void SetSoftwareUserInterfaceAuthorisations(SoftwareUserInterfaceAuthorisations softwareAuthorisations);
    }
}
