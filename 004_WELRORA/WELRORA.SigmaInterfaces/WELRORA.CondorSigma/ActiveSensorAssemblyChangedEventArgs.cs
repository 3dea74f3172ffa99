namespace WELRORA.CondorSigma
{
    public class ActiveSensorAssemblyChangedEventArgs
    {
    }
}
