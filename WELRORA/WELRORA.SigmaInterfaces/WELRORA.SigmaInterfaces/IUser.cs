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

        string Name { get; }

        bool IsWELRORAUser { get; }

        bool IsSupervisor { get; }

        bool IsEngineer { get; }

        bool IsDeveloper { get; }
    }
}
