namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A screen that shows values in the units the user prefers.
    /// </summary>
    public interface IHasUnitsThatDependOnUserPreferences
    {
        void ApplyUserUnits();
    }
}
