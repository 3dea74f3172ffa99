/*
 * Shows the user control it is given, enlarged inside groupGraph, and closes on OK.
 */
namespace WELRORA.CondorSigma
{
	using System.Windows;
	using System.Windows.Controls;
    using System.Windows.Input;

	public partial class WindowLargeGraph : Window
	{
		public WindowLargeGraph()
		{
			InitializeComponent();
		}

		public WindowLargeGraph(UserControl ui)
			: this()
		{
            groupGraph.Content = ui;

            Loaded += (s, e) =>
            {
                // Clearing the application-wide cursor override once the window has loaded brings
                // back the normal cursor.
                Mouse.OverrideCursor = null;//Wait->Arrow Cursor
            };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
