namespace WELRORA.CondorSigma
{
    public class BtnPressedEventArgs
    {
    }
}
