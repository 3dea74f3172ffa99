using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Keeps track of the dialogs shown one over the other, so a new dialog or message box gets the
    /// topmost of them as owner. Used on the UI thread.
    /// </summary>
    public static class UtilsParentWindowTracking
    {
        private static readonly Stack<Window> Dialogs = new Stack<Window>();

        /// <summary>
        /// The last dialog shown through <see cref="WrapAroundShowDialogWindow"/> that is still open,
        /// else the active window of the application, else its main window (null without application).
        /// </summary>
        public static Window GetCurrentParent()
        {
            if (Dialogs.Count > 0)
            {
                return Dialogs.Peek();
            }
            Application application = Application.Current;
            return application?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application?.MainWindow;
        }

        /// <summary>
        /// Shows the window as a dialog owned by the current parent (unless it has an owner already)
        /// and returns its result.
        /// </summary>
        public static bool? WrapAroundShowDialogWindow(Window window)
        {
            if (window.Owner == null)
            {
                Window parent = GetCurrentParent();
                if (parent != window && parent != null && parent.IsLoaded)
                {
                    window.Owner = parent;
                }
            }
            Dialogs.Push(window);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                Dialogs.Pop();
            }
        }
    }
}
