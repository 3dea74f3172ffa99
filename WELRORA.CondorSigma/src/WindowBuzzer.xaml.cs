using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The alert shown while the buzzer sounds for an error; the operator acknowledges it with OK.
    /// The caller stops the buzzer when the window closes.
    /// </summary>
    public partial class WindowBuzzer : Window
    {
        public WindowBuzzer(string message, Window owner)
        {
            InitializeComponent();
            // An owner that is not shown (e.g. during start-up) cannot own a window.
            if (owner != null && owner.IsLoaded)
                Owner = owner;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = CondorSigma.Resources.Warning;
            textMessage.Text = message;
        }
    }
}
