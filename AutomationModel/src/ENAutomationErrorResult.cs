/*
 * Three outcomes for a failed automation step: retry, skip or stop.
 */
namespace AutomationModel
{
    public enum ENAutomationErrorResult
    {
        Retry,
        Skip,
        Stop
    }
}
