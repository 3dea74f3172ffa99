namespace WELRORA.SigmaInterfaces
{
    public interface IDie
    {
    }
}
