namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The bincode map of a strip: one entry per unit, StripmapSizeX columns by StripmapSizeY rows,
    /// indexed [x, y].
    /// </summary>
    public interface IStripmapData
    {
        int StripmapSizeX { get; }

        int StripmapSizeY { get; }

        BincodeData[,] BincodeMatrix { get; }
    }
}
