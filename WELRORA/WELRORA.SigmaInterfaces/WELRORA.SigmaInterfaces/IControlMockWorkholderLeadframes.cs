namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Control of a simulated leadframe work holder.
    /// </summary>
    public interface IControlMockWorkholderLeadframes
    {
    }
}
