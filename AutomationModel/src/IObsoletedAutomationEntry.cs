/*
 * Marks legacy entries that can convert themselves into a current AutomationEntry.
 */
using AutomationModel.Entries;

namespace AutomationModel
{
    public interface IObsoletedAutomationEntry
    {
        AutomationEntry Convert();
    }
}
