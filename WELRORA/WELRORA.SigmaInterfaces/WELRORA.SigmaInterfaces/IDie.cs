using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A die of a wafer map.
    /// </summary>
    public interface IDie
    {
        /// <summary>
        /// Column (X) and row (Y) of the die in the wafer map.
        /// </summary>
        System.Drawing.Point Index { get; }

        /// <summary>
        /// The defects (spots to test) within the die.
        /// </summary>
        IList<IDefect> Defects { get; }
    }
}
