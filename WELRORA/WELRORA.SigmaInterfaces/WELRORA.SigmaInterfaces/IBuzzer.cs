namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The buzzer that draws attention to the machine.
    /// </summary>
    public interface IBuzzer
    {
        /// <summary>
        /// Sounds the buzzer for the given time; 0 stops it.
        /// </summary>
        void Buzz(double durationInSeconds);
    }
}
