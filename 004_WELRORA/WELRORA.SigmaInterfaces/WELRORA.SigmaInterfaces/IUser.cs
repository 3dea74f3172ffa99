using System.Globalization;
using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A user of the program, as the parts see it.
    /// </summary>
    public interface IUser
    {
        CultureInfo Culture { get; }

        User.OperatorLevels OperatorLevel { get; }
    }
}
