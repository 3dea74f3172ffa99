namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A tool cleaner with a heater and an air blower.
    /// </summary>
    public interface IHeatedCleaner
    {
        void ApplyHeater(bool on);

        void ApplyAir(bool on);
    }
}
