// Stand-in for the remote host (e.g. SECS/GEM) that commands the tester: it writes the program's reports to the log, and its console (the tester's optional features) sends the host's commands to the program's recipe engine.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// A remote host without a connection: what the program reports is logged, and what the host
    /// commands is entered on its console.
    /// </summary>
    [Export(typeof(IWaferLoader))]
    public class SimulatedRemoteHost : IWaferLoader, IRemoteOnline
    {
        /// <summary>
        /// The substrate stays on the tester when processing has finished.
        /// </summary>
        public bool WhenProcessFinishedUnloadAutomatically
        {
            get { return false; }
        }

        public void ReportProcessStarted()
        {
            Trace.WriteLine("Remote host: process started.");
        }

        public void ReportProcessingCompleted()
        {
            Trace.WriteLine("Remote host: processing completed.");
        }

        public void ReportProcessingStopped()
        {
            Trace.WriteLine("Remote host: processing stopped.");
        }

        public void ReportStripIdFail()
        {
            Trace.WriteLine("Remote host: strip id failed.");
        }

        public void ReportException(Exception exception)
        {
            Trace.WriteLine($"Remote host: exception '{exception?.Message}'.");
        }

        public void ReportSelectedRecipe(string recipeName)
        {
            Trace.WriteLine($"Remote host: recipe '{recipeName}' selected.");
        }

        public void UnselectRecipe()
        {
            Trace.WriteLine("Remote host: recipe unselected.");
        }

        public void ReportMethodParameters(IMethodExport method)
        {
            Trace.WriteLine($"Remote host: method parameters {method}.");
        }

        public void ReportRecipeUpdated(string recipeName)
        {
            Trace.WriteLine($"Remote host: recipe '{recipeName}' updated.");
        }

        public void ReportRecipeDeleted(string recipeName)
        {
            Trace.WriteLine($"Remote host: recipe '{recipeName}' deleted.");
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("RemoteHost");
            writer.WriteAttributeString("Type", "Simulated");
            writer.WriteEndElement();
        }

        /// <summary>
        /// The host's console: puts the tester on line and sends the engine one command per button,
        /// showing its answer or the exception's message.
        /// </summary>
        public UIElement GetConsole(CoreCondorSigma tester, IRecipeExecutionEngine engine)
        {
            var recipe = new TextBox { MinWidth = 200, Margin = new Thickness(2) };
            var form = new TextBox { MinWidth = 200, Margin = new Thickness(2) };
            var lines = new TextBox { MinHeight = 60, AcceptsReturn = true, Margin = new Thickness(2) };
            var answer = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(2) };
            var buttons = new WrapPanel();
            Action<Func<string>> call = command =>
            {
                try
                {
                    answer.Text = command();
                }
                catch (Exception ex)
                {
                    answer.Text = ex.Message;
                }
            };
            Action<string, Func<string>> add = (text, command) => CoreCondorSigma.AddButton(buttons, text, () => call(command));
            Func<IDictionary<string, string>> keyValues = () => lines.Text
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0].Trim(), pair => pair.Length > 1 ? pair[1].Trim() : string.Empty);

            var online = new CheckBox { Content = "On line", IsChecked = tester.OnlineRemote, Margin = new Thickness(2) };
            online.Click += (s, e) => call(() =>
            {
                tester.OnlineRemote = online.IsChecked == true;
                engine.IndicateAutomationUnderRemoteControl(tester.OnlineRemote);
                return tester.OnlineRemote ? "On line" : "Off line";
            });
            add("Recipes", () => string.Join(Environment.NewLine, (engine.GetRecipes() ?? new List<AutomationRecipe>()).Select(r => $"{r.Name} ({r.Barcode})")));
            add("Select by name", () => { engine.SelectRecipeForExecution(SelectAutomationRecipyBy.Name, recipe.Text); return $"'{recipe.Text}' selected"; });
            add("Select by barcode", () => { engine.SelectRecipeForExecution(SelectAutomationRecipyBy.BarCode, recipe.Text); return $"'{recipe.Text}' selected"; });
            add("Key parameters", () => string.Join(Environment.NewLine, (engine.GetKeyParameters(recipe.Text) ?? new List<IMethodExport>()).Select(p => p?.ToString() ?? "(method without key parameters)")));
            add("Meta data", () => { engine.ExchangeMetaData(this, form.Text, keyValues()); return "Meta data sent"; });
            add("Start", () => { engine.ExecuteSelectedRecipe(this, keyValues()); return "Started"; });
            add("Pause", () => { engine.PauseSelectedRecipe(this); return "Paused"; });
            add("Resume", () => { engine.ResumeSelectedRecipe(this); return "Resumed"; });
            add("Result", engine.GetRecipeExecutionResult);
            add("Export", engine.ExportSelectedRecipe);
            add("Download", () =>
            {
                var dialog = new Microsoft.Win32.SaveFileDialog { FileName = recipe.Text, DefaultExt = ".autom", Filter = "Automations (.autom)|*.autom" };
                if (dialog.ShowDialog() != true) return "Not downloaded";
                byte[] bytes = engine.GetRecipeByName(recipe.Text);
                File.WriteAllBytes(dialog.FileName, bytes);
                return $"{bytes.Length} bytes written to '{dialog.FileName}'";
            });
            add("Upload", () =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Automations (.autom)|*.autom|All files|*.*" };
                if (dialog.ShowDialog() != true) return "Not uploaded";
                engine.UploadRecipeToImport(recipe.Text, File.ReadAllBytes(dialog.FileName));
                return $"'{dialog.FileName}' uploaded as '{recipe.Text}'";
            });
            add("Delete", () => { engine.DeleteRecipeByName(recipe.Text); return $"'{recipe.Text}' deleted"; });
            add("Clear all", () => { engine.ClearAllRecipes(); return "All recipes deleted"; });

            return new StackPanel
            {
                Children =
                {
                    new TextBlock { Text = "Simulated remote host", FontWeight = FontWeights.Bold, Margin = new Thickness(2) },
                    online,
                    new TextBlock { Text = "Recipe name or barcode" }, recipe,
                    new TextBlock { Text = "Form name (meta data)" }, form,
                    new TextBlock { Text = "key=value lines (meta data or start parameters)" }, lines,
                    buttons,
                    answer
                }
            };
        }
    }
}
