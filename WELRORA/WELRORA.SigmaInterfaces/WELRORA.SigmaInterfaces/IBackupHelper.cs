using System.Collections.Generic;
using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Applies backed-up configurations to the peripherals that support <see cref="IBackup"/>.
    /// </summary>
    public static class IBackupHelper
    {
        /// <summary>
        /// Sets on each peripheral the configuration stored under its name; peripherals without
        /// one are left as they are.
        /// </summary>
        public static void ConfigurePeripherals(IEnumerable<IPeripheral> peripherals, IDictionary<string, byte[]> configurations, CancellationToken cancellationToken)
        {
            foreach (IPeripheral peripheral in peripherals)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (peripheral is IBackup backup && peripheral.Name != null
                    && configurations.TryGetValue(peripheral.Name, out byte[] configuration) && configuration != null)
                {
                    backup.SetConfiguration(configuration);
                }
            }
        }
    }
}
