using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lists the errors of the application, newest first, as the main window collects them; a
    /// double click shows the details of one. The main window creates it once: closing it only
    /// hides it, so it keeps its place and selection until it is shown again.
    /// </summary>
    public partial class WindowMessages : Window
    {
        /// <param name="errors">The main window's error list; the view follows its changes.</param>
        /// <param name="systemStateManager">The state manager of the machine whose errors these are; its state is shown each time the window is shown.</param>
        public WindowMessages(IList<BaseError> errors, ISystemStateManager systemStateManager)
        {
            InitializeComponent();
            listMessages.ItemsSource = errors;
            _systemStateManager = systemStateManager;
            IsVisibleChanged += (s, e) => ShowSystemState();
            ShowSystemState();
        }

        private readonly ISystemStateManager _systemStateManager;

        private void ShowSystemState()
        {
            Enum state = _systemStateManager?.SystemState;
            textSystemState.Text = state == null ? string.Empty : "System state: " + state;
        }

        /// <summary>
        /// True once the owner is closing for good; then this window closes with it.
        /// </summary>
        private bool _ownerClosing;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The owner is set by the caller after construction, before the window is shown.
            if (Owner != null)
                Owner.Closing += (s, ce) => _ownerClosing = !ce.Cancel;
        }

        private void ListMessages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                (listMessages.SelectedItem as BaseError)?.MessageBoxShow(this);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The window is hidden instead of closed, unless its owner is closing.
            if (!_ownerClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
