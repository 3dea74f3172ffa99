namespace WELRORA.SigmaInterfaces
{
    public enum SigmaInterfaceApplicationErrors
    {
    }
}
