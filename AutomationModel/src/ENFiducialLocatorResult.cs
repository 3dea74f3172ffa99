/*
 * Four result states a fiducial locator can report, including waiting and cancelling.
 */
namespace AutomationModel
{
    public enum ENFiducialLocatorResult
    {
        Wait,
        Confirm,
        ConfirmVerify,
        Cancel
    }
}
