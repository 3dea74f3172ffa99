using System.ComponentModel;
using System.Windows.Controls;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// A user control whose code-behind properties can be bound: it raises PropertyChanged.
    /// </summary>
    public class UserControlNotifyPropertyChanged : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
