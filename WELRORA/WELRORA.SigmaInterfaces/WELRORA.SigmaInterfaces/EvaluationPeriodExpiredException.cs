using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The evaluation period of the software has ended.
    /// </summary>
    [Serializable]
    public class EvaluationPeriodExpiredException : WELRORAApplicationException
    {
        public EvaluationPeriodExpiredException(string message)
            : base(message, SigmaInterfaceApplicationErrors.EvaluationPeriodExpired)
        {
        }
    }
}
