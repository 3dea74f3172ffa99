/*
 * Returns a tool-to-camera XYZ offset for a given calculated position.
 */
using WELRORA.CondorSigma;

namespace AutomationModel
{
    public interface IToolToCameraProvider
    {
        BaseXYZVector GetToolToCameraOffset(Position calcpos);
    }
}
