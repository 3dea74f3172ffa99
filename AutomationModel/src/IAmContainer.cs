/*
 * Contract for anything that can report a start Position as a container.
 */
using WELRORA.CondorSigma;

namespace AutomationModel
{
    public interface IAmContainer
    {
        Position GetStartPosition();
    }
}
