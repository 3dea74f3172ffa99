namespace WELRORA.SigmaInterfaces
{
    public interface INotifyDieSelected
    {
    }
}
