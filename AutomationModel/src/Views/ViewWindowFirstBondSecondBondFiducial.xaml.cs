namespace AutomationModel.Views
{
    using System.Windows;

    /// <summary>
    /// Dialog in which the fiducial of the second bond of a test is chosen; its DataContext is a
    /// ViewModelFirstBondSecondBondFiducial.
    /// </summary>
    public partial class ViewWindowFirstBondSecondBondFiducial : Window
    {
        public ViewWindowFirstBondSecondBondFiducial()
        {
            this.InitializeComponent();
        }
    }
}
