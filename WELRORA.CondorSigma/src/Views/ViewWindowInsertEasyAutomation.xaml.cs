/*
 * Dialog code for teaching an easy automation. Each button logs the operator action and runs a
 * refresh or move of the view model through RunStep, which disables the whole window until that
 * step ends and then updates the stage position warning. The moves to the tool and camera
 * positions get the token of a cancellation source owned by the window, and closing the window
 * cancels it; the other steps get no token. The heights themselves are kept in the view model
 * bound as data context, and the tester's joystick window is shown modally for manual moves.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma.Views
{
    /// <summary>
    /// Teaches the heights of an easy automation step by step; the view model keeps them and moves
    /// the stage. OK ends the dialog, after which the caller inserts the automation with the heights.
    /// Closing the window cancels a move that is still running.
    /// </summary>
    public partial class ViewWindowInsertEasyAutomation : Window
    {
        private readonly ViewModelInsertEasyAutomation _viewModel;
        private readonly ITester _tester;
        /// <summary>
        /// Shared by all moves of this window; once OnClosed has cancelled it, it stays cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public ViewWindowInsertEasyAutomation(ViewModelInsertEasyAutomation viewModel, ITester tester)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _tester = tester;
            DataContext = viewModel;
            // The warning is shown once the window has loaded and after every step, not while a
            // step runs.
            Loaded += (s, e) => ShowStagePositionWarning();
        }

        /// <summary>
        /// Runs one step of the view model; a failure is reported and the dialog stays open.
        /// </summary>
        private async Task RunStep(Func<Task> step)
        {
            try
            {
                // Disabling the window blocks a second step, or OK, from starting while this one
                // awaits; the finally block enables it again whatever the outcome.
                IsEnabled = false;
                await step();
            }
            catch (OperationCanceledException ex)
            {
                // A cancelled move, such as one stopped by closing the window, counts as expected
                // rather than as an error.
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                IsEnabled = true;
                // A step may have moved the stage, so the kind of position is checked again.
                ShowStagePositionWarning();
            }
        }

        /// <summary>
        /// Heights are taken relative to the tool, so the operator is told at which kind of position
        /// the stage stands.
        /// </summary>
        private void ShowStagePositionWarning()
        {
            try
            {
                // The microscope check comes first, so a position that is both a microscope
                // position and valid shows the microscope warning; a position that is neither
                // clears the text.
                if (_viewModel.CurrentStagePositionIsMicroscope)
                    textStagePositionWarning.Text = CondorSigma.Resources.WarningCurrentStagePositionMicroscope;
                else if (_viewModel.CurrentStagePositionIsValid)
                    textStagePositionWarning.Text = CondorSigma.Resources.WarningCurrentStagePositionCamera;
                else
                    textStagePositionWarning.Text = string.Empty;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void ButtonGoToToolPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(() => _viewModel.GoToToolPosition(_cancellationTokenSource.Token));
        }

        private async void ButtonGoToCameraPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(() => _viewModel.GoToDefaultCameraPosition(_cancellationTokenSource.Token));
        }

        private async void ButtonRefreshSafeHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // The method group is passed directly, because these view model steps take no
            // cancellation token, so closing the window does not stop them.
            await RunStep(_viewModel.RefreshSafeHeight);
        }

        private async void ButtonGoToSafeHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.GoToSafeHeight);
        }

        private async void ButtonRefreshAlignmentHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.RefreshAlignmentHeight);
        }

        private async void ButtonGoToAlignmentHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.GoToAlignmentHeight);
        }

        private async void ButtonRefreshLowerLimit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.RefreshLowerLimit);
        }

        private async void ButtonGoToLowerLimit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.GoToLowerLimit);
        }

        private async void ButtonRefreshSampleHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.RefreshSampleHeight);
        }

        private async void ButtonGoToSampleHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await RunStep(_viewModel.GoToSampleHeight);
        }

        /// <summary>
        /// The tester's joystick control, to move the stage to the height to be taught.
        /// </summary>
        private void ButtonJoysticks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Utils.GetSimpleWindowClose("Move stage by pressing arrow keys", _tester.UserControlJoySticks, this, true).ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Setting DialogResult closes the dialog and makes ShowDialog return true; no heights
            // are checked here.
            DialogResult = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Cancelling before base.OnClosed stops a running tool or camera move as the window
            // goes away.
            _cancellationTokenSource.Cancel();
            base.OnClosed(e);
        }
    }
}
