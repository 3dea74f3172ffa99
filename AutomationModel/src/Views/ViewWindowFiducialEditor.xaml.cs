namespace AutomationModel.Views
{
    using System.Windows;

    /// <summary>
    /// Editor window of a set fiducial entry; its DataContext is a ViewModelFiducialEditor, whose
    /// confirm and cancel commands close the window.
    /// </summary>
    public partial class ViewWindowFiducialEditor : Window
    {
        public ViewWindowFiducialEditor()
        {
            this.InitializeComponent();
        }
    }
}
