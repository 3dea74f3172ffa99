/*
 * Direction for moving an indexed automation entry: up or down.
 */
namespace AutomationModel
{
    public enum IndexedAutomationEntryMoveDirection
    {
        Up,
        Down
    }
}
