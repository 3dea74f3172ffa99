using System.Windows;
using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A wafer map file format, and a wafer map read in that format: its dies, their bin codes and
    /// defects, and how map positions turn into stage positions (meters) from reference dies.
    /// </summary>
    public interface IWaferMapFormat
    {
        /// <summary>
        /// The distance between neighbouring dies in X and Y, in meters.
        /// </summary>
        Point DiePitch { get; }

        int NCols { get; }

        int NRows { get; }

        /// <summary>
        /// True when the file is a wafer map of this format.
        /// </summary>
        bool CanRead(string path);

        /// <summary>
        /// A new wafer map of this format with the contents of the file.
        /// </summary>
        IWaferMapFormat ReadFromFile(string path);

        /// <summary>
        /// Writes the map (with the tested dies marked) to the file; the tester's serial number
        /// is written as the equipment that tested it.
        /// </summary>
        void WriteToFile(string path, string testerSerialNumber);

        /// <summary>
        /// The map as a control on which the operator selects dies and defects; the reference
        /// dies given are shown as already marked.
        /// </summary>
        UIElement GetUserControlWafer(IDieClickHandler1 dieClickHandler, IAxisLinear axisX, IAxisLinear axisY,
                                      System.Drawing.Point? indexReferencePoint1 = null, System.Drawing.Point? indexReferencePoint2 = null);

        /// <summary>
        /// The table of bin codes and their display properties, for editing.
        /// </summary>
        UIElement GetUserControlBinCodeDisplay();

        /// <summary>
        /// Reads the bin code display properties again (after they were edited).
        /// </summary>
        void ReloadBinCodeProperties();

        /// <summary>
        /// Marks the defect (and so its die) as tested; nothing happens for null.
        /// </summary>
        void MarkAsTested(IDefect defect);

        /// <summary>
        /// The rotation of the wafer on the stage from two reference dies and the stage positions
        /// found for them; actualRotationAngle is that rotation in radians.
        /// </summary>
        Matrix2D GetRotationMatrix(System.Drawing.Point indexReferencePoint1, Point referencePoint1,
                                   System.Drawing.Point indexReferencePoint2, Point referencePoint2,
                                   out double actualRotationAngle, bool reverseX, bool reverseY);

        /// <summary>
        /// The stage position of the die's origin from reference die 1 and the rotation (null: none);
        /// absolutePosition1RefPoint is the position from reference die 1 alone, unrotated.
        /// </summary>
        Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1,
                                       Matrix2D rotationMatrix, bool reverseX, bool reverseY,
                                       out Point absolutePosition1RefPoint);
    }
}
