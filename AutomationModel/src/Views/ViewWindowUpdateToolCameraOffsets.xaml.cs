using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Wizard that updates the tool to camera offsets of the selected image-processing entries.
    /// </summary>
    public partial class ViewWindowUpdateToolCameraOffsets : Window
    {
        public ViewWindowUpdateToolCameraOffsets()
        {
            InitializeComponent();
        }
    }
}
