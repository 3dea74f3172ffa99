using System;
using System.Runtime.InteropServices;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The Win32 calls the program makes, e.g. to grey out a window's close button.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The window's system menu; with bRevert the menu is reset to the default one.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Enables, disables or greys a menu item; returns the item's previous state, or -1 when it does not exist.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }
}
