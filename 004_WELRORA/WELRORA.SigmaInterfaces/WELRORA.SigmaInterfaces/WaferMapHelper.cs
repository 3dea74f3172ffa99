namespace WELRORA.SigmaInterfaces
{
    public static class WaferMapHelper
    {
    }
}
