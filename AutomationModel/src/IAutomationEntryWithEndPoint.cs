/*
 * Entries that compute both start and end Positions from an indexed entry, optionally ignoring
 * fiducials.
 */
using WELRORA.CondorSigma;
using AutomationModel.Entries;

namespace AutomationModel
{
    public interface IAutomationEntryWithEndPoint
    {
        Position CalculateStartPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials);
        Position CalculateEndPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials);
    }
}
