/*
 * Minimal view contract whose only operation is closing the view.
 */
namespace AutomationModel.Helpers
{
    public interface IView
    {
        void Close();
    }
}
