using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// What windows of the program ask of the main window.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Builds the main window's test screen anew; set by the main window, null before.
        /// </summary>
        public static Action ReloadMainTesterScreen { get; set; }
    }
}
