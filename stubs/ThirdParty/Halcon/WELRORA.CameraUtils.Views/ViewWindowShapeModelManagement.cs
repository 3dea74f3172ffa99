// Stands in for the shape model management window of the camera utilities library WELRORA.CameraUtils.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.HalconVersionIndependent;

namespace WELRORA.CameraUtils.Views
{
    /// <summary>
    /// Lists the names of the shape models in ShapeModelDictionarySingleton. The Close button runs
    /// the DataContext's CloseShapeModelManagementCommand with this window as parameter.
    /// </summary>
    public class ViewWindowShapeModelManagement : Window
    {
        public ViewWindowShapeModelManagement()
        {
            Title = "Shape models";
            Width = 400;
            Height = 300;
            var names = new ListBox { ItemsSource = ShapeModelDictionarySingleton.Instance.Dictionary?.Keys.ToList() };
            var close = new Button { Content = "Close", CommandParameter = this };
            close.SetBinding(Button.CommandProperty, new Binding("CloseShapeModelManagementCommand"));
            DockPanel.SetDock(close, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(close);
            panel.Children.Add(names);
            Content = panel;
        }
    }
}
