namespace WELRORA.SigmaInterfaces
{
    public interface IDieClickHandler1
    {
    }
}
