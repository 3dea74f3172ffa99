/*
 * Dialog for reading and moving to three stage heights: alignment, safe and sample. Each Refresh
 * handler first calls RefreshConfirmed, which warns with a Yes/No box unless the view model
 * reports the stage at the microscope position, then awaits the view model's refresh. Each GoTo
 * handler disables the whole window while the view model's move runs and re-enables it in finally.
 * Save asks the view model to save, then closes with a true result.
 */
namespace AutomationModel.Views
{
    using AutomationModel.ViewModels;
    using System;
    using System.IO.Ports;
    using System.Security.AccessControl;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class ViewWindowConfigureEasyAutomation : Window
    {
        /// <summary>
        /// Same object as DataContext, held typed so RefreshConfirmed can read the stage position
        /// without a cast.
        /// </summary>
        AutomationModel.ViewModels.ViewModelConfigureEasyAutomation _viewmodel;

		public ViewWindowConfigureEasyAutomation(AutomationModel.ViewModels.ViewModelConfigureEasyAutomation viewmodel)
		{
			InitializeComponent();
            _viewmodel = viewmodel;
            this.DataContext = viewmodel;
		}

        /// <summary>
        /// Returns true without prompting when the stage is at the microscope position. Otherwise
        /// it returns true only if the operator answers Yes to the warning; any other answer
        /// cancels the refresh.
        /// </summary>
        private bool RefreshConfirmed()
        {
            if (!_viewmodel.CurrentStagePositionIsMicroscope)
            {
                if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), AutomationModel.Resources.WarningRefreshUnderCamera, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, false))
                {
                    return false;
                }
            }
            return true;
        }

        private async void ButtonRefreshAlignmentHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRefreshAlignmentHeight_Click");
            // Confirmation runs before the try, so a declined prompt returns without calling the
            // view model. Unlike the GoTo handlers, the window stays enabled while the refresh is
            // awaited.
            if (!RefreshConfirmed())
                return;
			try
			{
                await (this.DataContext as ViewModelConfigureEasyAutomation).RefreshAlignmentHeight();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc, false);
			}
		}

        private async void ButtonGoToAlignmentHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGoToAlignmentHeight_Click");
            // Disabling the window blocks further clicks, including starting a second move, until
            // the awaited move finishes or throws.
            this.IsEnabled = false;
            try
            {
                await (this.DataContext as ViewModelConfigureEasyAutomation).GoToAlignmentHeight();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally
            {
                // In finally so the window is re-enabled even after the exception has been passed
                // to HandleException.
                this.IsEnabled = true;
            }
        }

        private async void ButtonRefreshSafeHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRefreshSafeHeight_Click");
            if (!RefreshConfirmed())
                return;
            try
            {
                await (this.DataContext as ViewModelConfigureEasyAutomation).RefreshSafeHeight();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void ButtonGoToSafeHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGoToSafeHeight_Click");
            this.IsEnabled = false;
            try
            {
                await (this.DataContext as ViewModelConfigureEasyAutomation).GoToSafeHeight();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private async void ButtonRefreshSampleHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRefreshSampleHeight_Click");
            if (!RefreshConfirmed())
                return;
            try
            {
                await (this.DataContext as ViewModelConfigureEasyAutomation).RefreshSampleHeight();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void ButtonGoToSampleHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGoToSampleHeight_Click");
            this.IsEnabled = false;
            try
            {
                await (this.DataContext as ViewModelConfigureEasyAutomation).GoToSampleHeight();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this, "ButtonCancel_Click");
			try
			{
                // Sets a true result just as Save does, but the view model's Save is not called.
                this.DialogResult = true;
                this.Close();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc, false);
			}
		}

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this, "ButtonSave_Click");
			try
			{
                (this.DataContext as ViewModelConfigureEasyAutomation).Save();
                // Reached only if Save does not throw; otherwise the exception goes to
                // HandleException and the window stays open.
                this.DialogResult = true;
                this.Close();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc, false);
			}
		}

	}
}
