namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using AutomationModel.ViewModels;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Editor window of a test image processing entry. On closing, the operator is warned when the
    /// image processing program has not been analyzed.
    /// </summary>
    public partial class ViewTestImageProcessingEditor : Window
    {
        public ViewTestImageProcessingEditor(ViewModelTestImageProcessingEditor viewmodel)
        {
            this.InitializeComponent();
            this.DataContext = viewmodel;
            this.Closing += (s, e) => viewmodel.CheckAnalyzed(this);
            this.Closed += (s, e) => this.DataContext = null;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
