/*
 * Engineering-time sub-states, passed as an Enum to ISystemStateManager.SetSystemState.
 */
namespace WELRORA.SigmaInterfaces
{
    public enum SystemStateSubStateEngineeringTime
    {
        None,
        Detailed
    }
}
