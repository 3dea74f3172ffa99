namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A move target that also says how to move to it: whether the p axis moves along and whether
    /// the tool's concentricity correction is applied. Both are on unless switched off.
    /// </summary>
    public class PositionWithEnabledAxes : Position
    {
        public PositionWithEnabledAxes(Position position) : base(position)
        {
        }

        public bool MoveP { get; set; } = true;

        public bool ApplyConcentricityCorrection { get; set; } = true;
    }
}
