using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Reads wafer map files with whichever of the known formats understands them.
    /// </summary>
    public static class WaferMapHelper
    {
        /// <summary>
        /// The map read by the first format that can read the file; null when the file does not
        /// exist or no format reads it.
        /// </summary>
        public static IWaferMapFormat WaferMapFromFile(IList<IWaferMapFormat> waferMapFormats, string path)
        {
            if (waferMapFormats == null || !File.Exists(path))
            {
                return null;
            }
            var format = waferMapFormats.FirstOrDefault(f => f != null && f.CanRead(path));
            return format?.ReadFromFile(path);
        }
    }
}
