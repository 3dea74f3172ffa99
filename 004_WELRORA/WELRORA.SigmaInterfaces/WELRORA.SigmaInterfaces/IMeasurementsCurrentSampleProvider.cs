namespace WELRORA.SigmaInterfaces
{
    public interface IMeasurementsCurrentSampleProvider
    {
    }
}
