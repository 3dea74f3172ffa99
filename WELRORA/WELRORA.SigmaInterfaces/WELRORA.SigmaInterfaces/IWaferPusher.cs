namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that pushes wafers onto the stage.
    /// </summary>
    public interface IWaferPusher
    {
    }
}
