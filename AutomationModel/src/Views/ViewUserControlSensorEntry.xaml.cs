/*
 * Code-behind for a WPF sensor-entry user control; it only builds the XAML content in its
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Views
{
/// <summary>
/// Interaction logic for ViewUserControlSensorEntry.xaml
/// </summary>
public partial class ViewUserControlSensorEntry : UserControl
{
    public ViewUserControlSensorEntry()
    {
        InitializeComponent();
    }
}
}
