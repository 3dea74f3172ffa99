// Stand-in for Stimulsoft's report viewer and designer (not served by any registry here): a window showing the
// report's text with Print, or the template's text with Save.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StimulsoftReports;

namespace StimulsoftViewer
{
    /// <summary>
    /// Shows a report for printing, or its template for editing.
    /// </summary>
    public class ReportWindow : Window
    {
        private readonly Report report;
        private readonly TextBox text;
        private readonly bool designer;

        private ReportWindow(Window owner, Report report, bool designer)
        {
            this.report = report;
            this.designer = designer;
            Owner = owner;
            Title = System.IO.Path.GetFileName(report.TemplateFile);
            Width = 800;
            Height = 600;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            text = new TextBox
            {
                Text = designer ? report.Template : report.ToText(),
                IsReadOnly = !designer,
                AcceptsReturn = true,
                AcceptsTab = true,
                FontFamily = new FontFamily("Consolas"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };

            var button = new Button { Content = designer ? "Save" : "Print", MinWidth = 75, Margin = new Thickness(4) };
            button.Click += Button_Click;

            var panel = new DockPanel();
            DockPanel.SetDock(button, Dock.Bottom);
            button.HorizontalAlignment = HorizontalAlignment.Right;
            panel.Children.Add(button);
            panel.Children.Add(text);
            Content = panel;
        }

        /// <summary>
        /// Shows the report's data; Print sends it to a printer the user picks.
        /// </summary>
        public static void ShowPreview(Window owner, Report report)
        {
            new ReportWindow(owner, report, false).ShowDialog();
        }

        /// <summary>
        /// Shows the report's template for editing; Save writes it back to the template file.
        /// </summary>
        public static void ShowDesigner(Window owner, Report report)
        {
            new ReportWindow(owner, report, true).ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (designer)
            {
                report.SaveTemplate(text.Text);
                Close();
                return;
            }

            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(text, Title);
            }
        }
    }
}
