using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The position of a wafer map die on the stage cannot be calculated (well enough), e.g. no
    /// reference point has been set.
    /// </summary>
    public class CalculationOfDiePositionInBondtesterWaferMapException : WELRORAApplicationException
    {
        public CalculationOfDiePositionInBondtesterWaferMapException(string message, SigmaInterfaceApplicationErrors error) : base(message, error)
        {
        }
    }
}
