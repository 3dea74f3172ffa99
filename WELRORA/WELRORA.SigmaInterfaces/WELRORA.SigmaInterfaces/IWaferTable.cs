namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A wafer table that holds wafers on the stage.
    /// </summary>
    public interface IWaferTable
    {
    }
}
