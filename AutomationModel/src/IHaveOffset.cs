/*
 * Entries that supply an offset Position and a maximum offset Position.
 */
using WELRORA.CondorSigma;

namespace AutomationModel
{
    public interface IHaveOffset
    {
        Position GetOffset();
        Position GetMaxOffset();
    }
}
