namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using AutomationModel.ViewModels;

    /// <summary>
    /// Lets the operator correct the image processing result of a test position by hand during a
    /// run; its DataContext is a ViewModelTestImageProcessingManualCorrection. The run closes it
    /// when done; an operator closing it cancels the correction, so the waiting run stops.
    /// </summary>
    public partial class ViewWindowTestImageProcessingManualCorrection : Window
    {
        public ViewWindowTestImageProcessingManualCorrection()
        {
            this.InitializeComponent();
            this.Closed += ViewWindowTestImageProcessingManualCorrection_Closed;
        }

        private void ViewWindowTestImageProcessingManualCorrection_Closed(object sender, EventArgs e)
        {
            var viewmodel = this.DataContext as ViewModelTestImageProcessingManualCorrection;
            if (viewmodel != null)
            {
                if (!viewmodel.IsConfirmed() && !viewmodel.IsSkipped())
                {
                    viewmodel.Cancel();
                }
                viewmodel.GraphicalOverlay?.Dispose();
            }
            this.DataContext = null;
        }
    }
}
