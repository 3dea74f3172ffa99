using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Tells which sensor assembly became the active one (null: none).
    /// </summary>
    public class ActiveSensorAssemblyChangedEventArgs : EventArgs
    {
        public ActiveSensorAssemblyChangedEventArgs(ISensorAssembly sensorAssembly)
        {
            SensorAssembly = sensorAssembly;
        }

        public ISensorAssembly SensorAssembly { get; }
    }
}
