/*
 * Handles the OK and Cancel buttons of the matrix selection window. Both log the click and close
 * the window, and only OK first calls Confirm on the view model. Any exception goes to
 * Utils.HandleException instead of leaving the handler.
 */
using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Window of the matrix selector; its DataContext is a ViewModelMatrixSelector set by the
    /// caller. Only OK confirms the choice.
    /// </summary>
    public partial class ViewWindowMatrixSelection : Window
    {
        public ViewWindowMatrixSelection()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            try
            {
                (DataContext as ViewModelMatrixSelector)?.Confirm();
                // If Confirm throws, Close is skipped and the window stays open.
                Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCancel_Click");
            try
            {
                Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
