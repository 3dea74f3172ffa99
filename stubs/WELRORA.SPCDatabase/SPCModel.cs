// Stands in for the maker's SPC model library (WELRORA.SPCModel): the test screen an automation runs on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;

namespace WELRORA.SPCModel
{
    public static class SPCModel
    {
        public static IAutomationContainerControl GetTestScreenInAutomationMode(IAutomationModelServices automationModelServices)
        {
            return new TestScreenInAutomationMode();
        }

        /// <summary>
        /// Lets the operator pick one of the method types of the loaded assemblies; a new method of
        /// that type, or null when nothing is picked.
        /// </summary>
        public static IMethod ShowMethodTypeSelectionView()
        {
            List<Type> types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(IMethod).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name).ToList();
            var list = new ListBox { ItemsSource = types, DisplayMemberPath = "Name", MinHeight = 150 };
            if (ShowDialog("Method type", list) != true || list.SelectedItem == null)
            {
                return null;
            }
            return (IMethod)Activator.CreateInstance((Type)list.SelectedItem);
        }

        /// <summary>
        /// Shows the settings (public read-write properties of simple types) of the method for editing;
        /// only OK writes the edited values into the method. True when confirmed.
        /// </summary>
        public static bool? ShowMethodSettingsControl(IMethod method)
        {
            List<PropertyInfo> properties = method.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)).ToList();
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 200 });
            var boxes = new Dictionary<PropertyInfo, TextBox>();
            foreach (PropertyInfo property in properties)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new Label { Content = property.Name };
                Grid.SetRow(label, boxes.Count);
                var box = new TextBox { Text = Convert.ToString(property.GetValue(method, null), CultureInfo.CurrentCulture), Margin = new Thickness(2) };
                Grid.SetRow(box, boxes.Count);
                Grid.SetColumn(box, 1);
                grid.Children.Add(label);
                grid.Children.Add(box);
                boxes.Add(property, box);
            }
            if (ShowDialog(method.Name, new ScrollViewer { Content = grid, MaxHeight = 600 }) != true)
            {
                return false;
            }
            foreach (KeyValuePair<PropertyInfo, TextBox> pair in boxes)
            {
                Type type = Nullable.GetUnderlyingType(pair.Key.PropertyType) ?? pair.Key.PropertyType;
                object value = string.IsNullOrEmpty(pair.Value.Text) && type != typeof(string)
                    ? null
                    : TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.CurrentCulture, pair.Value.Text);
                pair.Key.SetValue(method, value, null);
            }
            return true;
        }

        /// <summary>
        /// Edits the settings of a stored method; when confirmed the method row gets the new settings and name.
        /// </summary>
        public static bool? ShowMethodSettingsControlForMethod(ISPCMethods spcmethod)
        {
            DataRepository repository = DataRepository.GetInstance();
            METH_Methods row = repository.TryGetMethodByNumber(spcmethod.MethodNr, true);
            IMethod method = repository.GetMethodSetting(row);
            if (method == null)
            {
                return false;
            }
            bool? result = ShowMethodSettingsControl(method);
            if (result == true)
            {
                repository.StoreMethodSetting(row, method);
            }
            return result;
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        private static bool? ShowDialog(string title, UIElement content)
        {
            var window = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                window.Owner = Application.Current.MainWindow;
            }
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            ok.Click += (s, e) => window.DialogResult = true;
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(content);
            window.Content = panel;
            return window.ShowDialog();
        }
    }

    /// <summary>
    /// Keeps the samples and measurements of a run; it draws no graphs or pictures.
    /// </summary>
    public class TestScreenInAutomationMode : UserControl, IAutomationContainerControl
    {
        private readonly Dictionary<int, List<IMeasurement>> _samples = new Dictionary<int, List<IMeasurement>>();
        private readonly List<IMeasurement> _measurements = new List<IMeasurement>();
        private int? _currentSampleNr;

        public UIElement GetBaseControl()
        {
            return this;
        }

        public int? NewCurrentSample(IMethod method, int? formNr, string formName, string sampleDefinitionInformation, IDictionary<string, string> formKeyValuePairs, Dictionary<int, int> prefilledFieldValues, IDictionary<string, string> cacheForFieldItems)
        {
            _currentSampleNr = _samples.Count + 1;
            _samples[_currentSampleNr.Value] = new List<IMeasurement>();
            return _currentSampleNr;
        }

        public void CloseCurrentSample(int sampleNr)
        {
            if (_currentSampleNr == sampleNr)
            {
                _currentSampleNr = null;
            }
        }

        /// <summary>
        /// Without an open sample nothing is saved.
        /// </summary>
        public Tuple<long, ENMeasurementSavedStates> AutomationMeasurementSave(IMeasurement measurement, double correlationFactor, int run, int runNr, bool export, string filterPostfix)
        {
            if (!_currentSampleNr.HasValue)
            {
                return Tuple.Create(0L, ENMeasurementSavedStates.NotSaved);
            }
            _samples[_currentSampleNr.Value].Add(measurement);
            _measurements.Add(measurement);
            return Tuple.Create((long)_measurements.Count, ENMeasurementSavedStates.IsSavedOrOutOfRange);
        }

        public Tuple<long, ENMeasurementSavedStates> AutomationMeasurementSave(List<IMeasurement> measurements, double correlationFactor, int run, int runNr, bool export, string filterPostfix)
        {
            Tuple<long, ENMeasurementSavedStates> saved = Tuple.Create(0L, ENMeasurementSavedStates.NotSaved);
            foreach (IMeasurement measurement in measurements)
            {
                saved = AutomationMeasurementSave(measurement, correlationFactor, run, runNr, export, filterPostfix);
            }
            return saved;
        }

        public void DisableMeasurement(Tuple<long, ENMeasurementSavedStates> savedMeasurement)
        {
            int index = (int)savedMeasurement.Item1 - 1;
            if (index >= 0 && index < _measurements.Count)
            {
                foreach (List<IMeasurement> sample in _samples.Values)
                {
                    sample.Remove(_measurements[index]);
                }
            }
        }

        public string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr)
        {
            return string.Format("{0}_{1}", sampleNr, measurementNr);
        }

        public void ResetRunStatistics()
        {
        }

        public void UpdatePicturesOnScreen(int sampleNr)
        {
        }

        public void PictureRun(List<Tuple<Position, string>> positionsWithFileNames, StagePosition cameraPosition, double safeZHeight)
        {
        }

        public void PictureRun(int sampleNr, StagePosition cameraPosition, Rectangle? focusArea, double safeZHeight)
        {
        }

        public void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings)
        {
        }

        public void PerformGradingOverview()
        {
        }
    }
}
