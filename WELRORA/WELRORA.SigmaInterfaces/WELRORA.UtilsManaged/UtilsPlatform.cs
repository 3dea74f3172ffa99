using System;
using System.Diagnostics;
using System.Management;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The main window's helpers that need System.Management and System.Windows.Forms.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// Lets the operator pick a directory; empty when cancelled.
        /// </summary>
        public static string FolderBrowserDialog(Window owner, string description)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : string.Empty;
            }
        }

        /// <summary>
        /// The serial number of this PC (its BIOS); empty when it cannot be read.
        /// </summary>
        public static string GetSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject bios in searcher.Get())
                    {
                        return bios["SerialNumber"]?.ToString().Trim() ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.DescribeException());
            }
            return string.Empty;
        }
    }
}
