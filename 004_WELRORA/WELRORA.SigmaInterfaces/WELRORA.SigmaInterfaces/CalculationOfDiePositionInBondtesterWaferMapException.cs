namespace WELRORA.SigmaInterfaces
{
    public class CalculationOfDiePositionInBondtesterWaferMapException
    {
    }
}
