namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// The offset of a test point from the object the image processing finds: X and Y in meters,
    /// the angle in degrees.
    /// </summary>
    public interface IImageProsessingTestOffsets
    {
        double OffsetX { get; set; }

        double OffsetY { get; set; }

        double OffsetAngle { get; set; }
    }
}
