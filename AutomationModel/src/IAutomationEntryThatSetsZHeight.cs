/*
 * Entries that report a detect-surface Z height, which may be null.
 */
using WELRORA.CondorSigma;


namespace AutomationModel
{
    public interface IAutomationEntryThatSetsZHeight
    {
        void GetDetectSurfaceZHeight(out double? zheight);
    }
}
