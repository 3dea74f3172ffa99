namespace WELRORA.SigmaInterfaces
{
    public class Matrix2D
    {
    }
}
