namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A move target that also says how to move to it: which axes move along and whether the
    /// tool's concentricity correction is applied. All are on unless switched off.
    /// </summary>
    public class PositionWithEnabledAxes : Position
    {
        public PositionWithEnabledAxes()
        {
        }

        public PositionWithEnabledAxes(Position position) : base(position)
        {
        }

        public bool MoveX { get; set; } = true;

        public bool MoveY { get; set; } = true;

        public bool MoveZ { get; set; } = true;

        public bool MoveP { get; set; } = true;

        public bool ApplyConcentricityCorrection { get; set; } = true;
    }
}
