using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that reports maintenance that is due.
    /// </summary>
    public interface IHasMaintenanceTasks
    {
        /// <summary>
        /// Descriptions of the maintenance tasks that are due; empty when none.
        /// </summary>
        IEnumerable<string> GetMaintenanceTasks();
    }
}
