namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A method that calibrates a force sensor: each run lifts a known weight (or pushes a force
    /// gauge) and records the sensor's peak reading.
    /// </summary>
    public interface IMethodCalibration : IMethod
    {
        /// <summary>
        /// Puts the method in its starting state before and after a series of lifts.
        /// </summary>
        void Init();

        /// <summary>
        /// Sets up the next lift from a stored calibration row: its weight set, setpoint (N) and compensation.
        /// </summary>
        void Prepare(string weightset, double setpoint, double compensation);

        /// <summary>
        /// Asks (the operator) for the setpoint of the coming lifts (N; null: cancelled), the
        /// factor the reading is corrected with, and the weight set used.
        /// </summary>
        void GetSetPointValue(ITester tester, out double? setpointValue, out double factor, out string weightset);

        /// <summary>
        /// The reference force of the last lift (N), the weight set used, and its compensation.
        /// </summary>
        void GetComparerAndWeighset(out double comparer, out string weightset, out double compensation);

        /// <summary>
        /// The window the method's dialogs are shown over. It is taken as object, so a method type
        /// loads where there is no WPF.
        /// </summary>
        void SetParentWindow(object owner);
    }
}
