namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A rotating sample table.
    /// </summary>
    public interface IRotatingTable
    {
        void MoveTo(double positionInDegrees);
    }
}
