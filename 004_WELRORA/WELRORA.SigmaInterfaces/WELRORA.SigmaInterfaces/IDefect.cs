namespace WELRORA.SigmaInterfaces
{
    public interface IDefect
    {
    }
}
