/*
 * Entries with a Position: read and write it with its relative flag, and query calculability and
 * container status.
 */
using WELRORA.CondorSigma;

namespace AutomationModel
{
    public interface IAutomationEntryWithPosition
    {
        void GetPosition(out Position position, out bool isrelative);
        void SetPosition(Position position, bool isrelative);
        void SetIsRelative(bool isrelative);
        bool CanCalculatePosition();
        bool IsContainer();
    }
}
