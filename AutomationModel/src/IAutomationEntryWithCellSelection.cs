/*
 * Entries that accept an active cell as x and y coordinates.
 */
using WELRORA.CondorSigma;

namespace AutomationModel
{
    public interface IAutomationEntryWithCellSelection
    {
        void SetCurrentActiveCell(int x, int y);
    }
}
