namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Moves the stage in X and Y relative to where it is, in meters.
    /// </summary>
    public interface IMoveXY
    {
        void MoveXY(double offsetX, double offsetY);
    }
}
