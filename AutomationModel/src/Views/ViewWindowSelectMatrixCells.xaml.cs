/*
 * Code-behind of the cell selection dialog, which forwards each button to the view model passed to
 * the constructor, also set as DataContext. Each handler logs the click and passes exceptions to
 * Utils.HandleException. Randomise and Reset leave the window open, while OK and Cancel close it.
 */
using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Dialog to select matrix cells or lead frame slots on a MatrixSelectionCanvas, by hand or at
    /// random. OK marks the view model ClosedWithOk and stores the manual picks.
    /// </summary>
    public partial class ViewWindowSelectMatrixCells : Window
    {
        private readonly ViewModelSelectMatrixCells _viewModel;

        public ViewWindowSelectMatrixCells(ViewModelSelectMatrixCells viewModel)
        {
            InitializeComponent();
            // Kept in a field so the handlers reach the view model without casting DataContext.
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        /// <summary>
        /// Asks how many locations to draw; the required number of slots, when set, is offered.
        /// </summary>
        private void ButtonRandomise_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRandomise_Click");
            try
            {
                var chooseNumber = new ViewModelViewWindowChooseNumberRandomise();
                // Math.Max keeps the offered count at least 1, so a NumberOfSlots of 0 offers 1
                // and one of 8 offers 8.
                var window = new ViewWindowChooseNumberRandomise(chooseNumber, AutomationModel.Resources.Random, Math.Max(1, _viewModel.NumberOfSlots)) { Owner = this };
                // A cancelled count dialog leaves the selection unchanged.
                if (window.ShowDialog() == true)
                {
                    _viewModel.Randomise(chooseNumber.Number);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonReset_Click");
            try
            {
                // The window stays open so the operator can pick again.
                _viewModel.ResetSelectionInStorage();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            try
            {
                // ClosedWithOk is set before saving, so it is already true if saving throws and
                // the window stays open.
                _viewModel.ClosedWithOk = true;
                _viewModel.SaveSelectionInStorage();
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
                // Cancel closes without setting ClosedWithOk or saving the manual picks.
                Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
