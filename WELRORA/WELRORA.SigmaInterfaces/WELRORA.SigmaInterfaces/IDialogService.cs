using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Shows the dialogs the program and its components ask the operator.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>True when the operator answers Yes.</summary>
        bool ShowYesNoMessageBox(string title, string message);

        void ShowConfirmationMessageBox(string title, string message);

        /// <summary>
        /// Shows the view model (drawn by the data templates in resources) in a window with OK and
        /// Cancel: true on OK, false or null otherwise.
        /// </summary>
        bool? GetSimpleWindowOkCancel(string title, ResourceDictionary resources, object viewModel);
    }
}
