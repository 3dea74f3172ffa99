/*
 * Works out where a move step should go, starting from the current position and the step's own
 * position. When a valid fiducial and an offset are supplied, it returns an absolute,
 * fiducial-corrected position instead.
 */
using AutomationModel.Entries;
using WELRORA.CondorSigma;

namespace AutomationModel.Helpers
{
    public static class CalculateMoveHelpersForAutomationEntries
    {
        public static PositionWithIsRelative ReturnSamePositionForCalculation(PositionWithIsRelative poswithisrelative)
        {
            // Returns a new PositionWithIsRelative built from the argument rather than the
            // argument itself, or null for null.
            return (poswithisrelative != null) ? new PositionWithIsRelative(poswithisrelative) : null;
        }

        public static PositionWithIsRelative CalculateMovementPosition(PositionWithIsRelative curpos, PositionWithIsRelative movepos, FiducialPosition fiducialposition = null, Position calculatedoffset = null)
        {
            if ((curpos != null) && (movepos != null))
            {
                // The fiducial branch needs all three: a fiducial, its FiducialOk flag and an
                // offset. The offset is passed through the rotation correction and added to the
                // fiducial's StartPosition. The result is marked not relative, and curpos and
                // movepos do not affect its value.
                if ((fiducialposition != null) && fiducialposition.FiducialOk && (calculatedoffset != null))
                {
                    var offsettoapply = fiducialposition.RotationCorrection.CalculateOriginalToFiducialPosition(calculatedoffset);
                    return new PositionWithIsRelative(Position.Add(fiducialposition.StartPosition, offsettoapply), false);
                }
                else
                {
                    return PositionWithIsRelative.Add(curpos, movepos, true);
                }
            }
            // A missing curpos or movepos gives null, even when a usable fiducial is supplied.
            return null;
        }
    }
}
