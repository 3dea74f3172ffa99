using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A defect (a spot to test) within a die of a wafer map.
    /// </summary>
    public interface IDefect
    {
        /// <summary>
        /// Column (X) and row (Y) of the die the defect is in.
        /// </summary>
        System.Drawing.Point Index { get; }

        /// <summary>
        /// The defect's location relative to the die's origin, in meters, unrotated.
        /// </summary>
        Point RelativeLocation { get; }
    }
}
