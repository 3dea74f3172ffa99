// Stands in for the maker's SPC model library (WELRORA.SPCModel): its settings, its screens (plain lists of the database rows), the test screen an automation runs on and the method dialogs.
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
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;

namespace WELRORA.SPCModel
{
    public static class SPCModel
    {
        private const string TestScreenName = "SPCTestScreen";
        private const string MethodsScreenName = "SPCMethodsOverview";

        private static List<UIAuthorisation> _testScreenAuthorisations = new List<UIAuthorisation>();
        private static List<UIAuthorisation> _methodsScreenAuthorisations = new List<UIAuthorisation>();
        private static FrameworkElement _testScreen;
        private static FrameworkElement _methodsScreen;

        public static ITester Tester { get; private set; }

        public static IMachineParameters MachineParameters { get; private set; }

        public static IDataRepository Repository { get; private set; }

        public static IGradingWindowServices GradingWindowServices { get; private set; }

        public static ISPCWarningWindowServices SPCWarningWindowServices { get; private set; }

        /// <summary>
        /// Set by SetUserRightsEvaluator; null until the model is set up.
        /// </summary>
        public static IUserRightsEvaluator UserRightsEvaluator { get; private set; }

        /// <summary>
        /// Gives the model the tester, the program's parameters (the program passes its one
        /// machine parameters object in each role), the repository and the program's windows.
        /// </summary>
        public static void Set(ITester tester, IMachineParameters machineParameters, IMachineParameters resultcodeParameters, IMachineParameters folderParameters, IDataRepository repository, IMachineParameters userParameters, IGradingWindowServices gradingWindowServices, ISPCWarningWindowServices spcWarningWindowServices)
        {
            Tester = tester;
            MachineParameters = machineParameters;
            Repository = repository;
            GradingWindowServices = gradingWindowServices;
            SPCWarningWindowServices = spcWarningWindowServices;
        }

        public static void SetUserRightsEvaluator(IUserRightsEvaluator userRightsEvaluator)
        {
            UserRightsEvaluator = userRightsEvaluator;
        }

        /// <summary>
        /// The result code groups, each with its codes.
        /// </summary>
        public static UIElement GetResultcodegroupsEditor()
        {
            var codes = new ListBox { MinHeight = 150 };
            var groups = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(RCGR_ResultcodeGroups.RCGR_ResultcodeGroupDescription), ItemsSource = Repository?.GetAllResultcodeGroups() };
            groups.SelectionChanged += (s, e) =>
            {
                var group = groups.SelectedItem as RCGR_ResultcodeGroups;
                codes.ItemsSource = group == null ? null : Repository.GetAllResultcodes().Where(c => c.RCOD_ResultcodeGroupNr == group.RCGR_ResultcodeGroupNr).ToList();
            };
            return TwoLists("Result code groups", groups, "Result codes", codes);
        }

        /// <summary>
        /// The forms, each with its fields; selectedForm (when given) is selected.
        /// </summary>
        public static UIElement GetSPCFormsEditor(FORM_Forms selectedForm)
        {
            DataRepository repository = DataRepository.GetInstance();
            var fields = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(FIELD_Fields.FIELD_FieldName) };
            var forms = new ListBox { MinHeight = 150, ItemsSource = repository.GetAllForms(null) };
            forms.SelectionChanged += (s, e) =>
            {
                var form = forms.SelectedItem as FORM_Forms;
                fields.ItemsSource = form == null ? null : repository.FIELD_Fields.Where(f => f.FIELD_FormNr == form.FORM_FormNr).OrderBy(f => f.FIELD_FieldNr).ToList();
            };
            forms.SelectedItem = selectedForm;
            return TwoLists("Forms", forms, "Fields", fields);
        }

        /// <summary>
        /// The methods (not those of automations); Edit (or a double click) edits the selected one's settings.
        /// </summary>
        public static UIElement GetMethodsOverview()
        {
            var methods = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(METH_Methods.METH_MethodName) };
            Action load = () => methods.ItemsSource = Repository?.GetAllMethods(false);
            Action edit = () =>
            {
                if (methods.SelectedItem is METH_Methods method && ShowMethodSettingsControlForMethod(method) == true)
                {
                    load();
                }
            };
            var buttonEdit = new Button { Name = "buttonEditMethod", Content = "Edit", HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 75, Margin = new Thickness(0, 4, 0, 0) };
            buttonEdit.Click += (s, e) => edit();
            methods.MouseDoubleClick += (s, e) => { if (buttonEdit.IsEnabled) edit(); };
            load();
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttonEdit, Dock.Bottom);
            panel.Children.Add(buttonEdit);
            panel.Children.Add(methods);
            NameScope.SetNameScope(panel, new NameScope());
            panel.RegisterName(buttonEdit.Name, buttonEdit);
            _methodsScreen = panel;
            UIAuthorisation.SetUIElementsWithAuthorisations(panel, _methodsScreenAuthorisations);
            return panel;
        }

        /// <summary>
        /// The elements of the methods screen that take authorisations.
        /// </summary>
        public static List<UIAuthorisation> GetMethodScreenAuthorisations()
        {
            return new List<UIAuthorisation> { new UIAuthorisation(MethodsScreenName, "buttonEditMethod", "Methods", nameof(Button), "Edit") };
        }

        public static void SetMethodsScreenAuthorisations(List<UIAuthorisation> authorisations)
        {
            _methodsScreenAuthorisations = (authorisations ?? new List<UIAuthorisation>()).Where(a => a?.UCName == MethodsScreenName).ToList();
            UIAuthorisation.SetUIElementsWithAuthorisations(_methodsScreen, _methodsScreenAuthorisations);
        }

        /// <summary>
        /// The samples measured, each with its measurements.
        /// </summary>
        public static UIElement GetTestScreen()
        {
            var measurements = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(MEAS_Measurements.MEAS_MeasurementNr) };
            var samples = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(SAMP_Samples.SAMP_SampNr), ItemsSource = DataRepository.GetInstance().SAMP_Samples.OrderBy(x => x.SAMP_SampNr).ToList() };
            samples.SelectionChanged += (s, e) =>
            {
                var sample = samples.SelectedItem as SAMP_Samples;
                measurements.ItemsSource = sample == null ? null : Repository?.GetMeasurementsForSampleNr(sample.SAMP_SampNr);
            };
            _testScreen = TwoLists("Samples", samples, "Measurements", measurements);
            UIAuthorisation.SetUIElementsWithAuthorisations(_testScreen, _testScreenAuthorisations);
            return _testScreen;
        }

        /// <summary>
        /// The test screen has no elements that take authorisations.
        /// </summary>
        public static List<UIAuthorisation> GetTestScreenAuthorisations()
        {
            return new List<UIAuthorisation>();
        }

        public static void SetTestScreenAuthorisations(List<UIAuthorisation> authorisations)
        {
            _testScreenAuthorisations = (authorisations ?? new List<UIAuthorisation>()).Where(a => a?.UCName == TestScreenName).ToList();
            UIAuthorisation.SetUIElementsWithAuthorisations(_testScreen, _testScreenAuthorisations);
        }

        /// <summary>
        /// The closed samples, from which a gauge R&amp;R study is made.
        /// </summary>
        public static UIElement GetGrrScreen()
        {
            var samples = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(SAMP_Samples.SAMP_SampNr), ItemsSource = DataRepository.GetInstance().SAMP_Samples.Where(x => x.SAMP_Closed).OrderBy(x => x.SAMP_SampNr).ToList() };
            var panel = new DockPanel { Margin = new Thickness(8) };
            var label = new Label { Content = "Closed samples" };
            DockPanel.SetDock(label, Dock.Top);
            panel.Children.Add(label);
            panel.Children.Add(samples);
            return panel;
        }

        private static FrameworkElement TwoLists(string firstTitle, ListBox first, string secondTitle, ListBox second)
        {
            var grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            var firstLabel = new Label { Content = firstTitle };
            var secondLabel = new Label { Content = secondTitle };
            Grid.SetColumn(secondLabel, 1);
            Grid.SetRow(first, 1);
            Grid.SetRow(second, 1);
            Grid.SetColumn(second, 1);
            grid.Children.Add(firstLabel);
            grid.Children.Add(secondLabel);
            grid.Children.Add(first);
            grid.Children.Add(second);
            return grid;
        }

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
