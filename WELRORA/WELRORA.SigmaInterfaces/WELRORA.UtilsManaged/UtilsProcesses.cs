using System.Diagnostics;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Facts about the processes running on this PC.
    /// </summary>
    public static class UtilsProcesses
    {
        /// <summary>
        /// True when another process of the same program (same process name) runs.
        /// </summary>
        public static bool IsAnotherInstanceOfThisApplicationRunning()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                Process[] others = Process.GetProcessesByName(current.ProcessName);
                try
                {
                    return others.Any(p => p.Id != current.Id);
                }
                finally
                {
                    foreach (Process p in others)
                    {
                        p.Dispose();
                    }
                }
            }
        }
    }
}
