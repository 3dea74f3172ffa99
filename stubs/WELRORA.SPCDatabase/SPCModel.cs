// Stands in for the maker's SPC model library (WELRORA.SPCModel): its settings, its screens (plain lists of the database rows), the test screen an automation runs on (saving through the repository, opening the program's grading and SPC warning windows) and the method dialogs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DialogServiceProvider;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;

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
            _methodsScreen = ScreenWithAuthorisedButton(buttonEdit, Dock.Bottom, methods, _methodsScreenAuthorisations);
            return _methodsScreen;
        }

        /// <summary>
        /// A screen of its content and one button, named in the screen's name scope so that the
        /// authorisations find it, and the authorisations applied.
        /// </summary>
        internal static DockPanel ScreenWithAuthorisedButton(Button button, Dock dock, UIElement content, List<UIAuthorisation> authorisations)
        {
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(button, dock);
            panel.Children.Add(button);
            panel.Children.Add(content);
            NameScope.SetNameScope(panel, new NameScope());
            panel.RegisterName(button.Name, button);
            UIAuthorisation.SetUIElementsWithAuthorisations(panel, authorisations);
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
        /// The samples measured (read again each time the screen is shown), each with its
        /// measurements; a double click on a measurement opens the grading window for it. It gives
        /// the wafer map the measurements of the selected sample.
        /// </summary>
        public static UIElement GetTestScreen()
        {
            var measurements = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(MEAS_Measurements.MEAS_MeasurementNr) };
            var samples = new ListBox { MinHeight = 150, DisplayMemberPath = nameof(SAMP_Samples.SAMP_SampNr) };
            samples.SelectionChanged += (s, e) =>
            {
                var sample = samples.SelectedItem as SAMP_Samples;
                measurements.ItemsSource = sample == null ? null : Repository?.GetMeasurementsForSampleNr(sample.SAMP_SampNr);
            };
            measurements.MouseDoubleClick += (s, e) =>
            {
                try
                {
                    if (measurements.SelectedItem is MEAS_Measurements measurement)
                    {
                        ShowGradingWindow(Window.GetWindow(measurements), measurement);
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };
            _testScreen = new TestScreen(samples) { Content = TwoLists("Samples", samples, "Measurements", measurements) };
            _testScreen.Loaded += (s, e) => samples.ItemsSource = DataRepository.GetInstance().SAMP_Samples.OrderBy(x => x.SAMP_SampNr).ToList();
            UIAuthorisation.SetUIElementsWithAuthorisations(_testScreen, _testScreenAuthorisations);
            return _testScreen;
        }

        /// <summary>
        /// The test screen: it gives the start positions of the measurements of its selected sample.
        /// </summary>
        private class TestScreen : ContentControl, IMeasurementsCurrentSampleProvider
        {
            private readonly ListBox _samples;

            public TestScreen(ListBox samples)
            {
                _samples = samples;
            }

            public IList<Position> GetStartMeasurementPositionsCurrentSample()
            {
                if (!(_samples.SelectedItem is SAMP_Samples sample))
                {
                    throw new InvalidOperationException("No sample selected");
                }
                return Repository.GetMeasurementsForSampleNr(sample.SAMP_SampNr).Select(m => ReadDetails(m).StartPosition).ToList();
            }
        }

        /// <summary>
        /// The details of a measurement from its file in the results folder.
        /// </summary>
        internal static IMeasurement ReadDetails(MEAS_Measurements measurement)
        {
            return Repository.MeasurementReadDetails(MachineParameters.ResultsDir, measurement);
        }

        /// <summary>
        /// Opens the program's grading window for the measurement of the sample's method.
        /// </summary>
        internal static void ShowGradingWindow(Window owner, MEAS_Measurements measurement)
        {
            IMethod method = GetSampleMethod(measurement.MEAS_SampleNr);
            GradingWindowServices.ShowGradingWindow(owner, GetResultcodeGroup(measurement.MEAS_SampleNr), new ObservableCollection<RCOD_Resultcodes>(Repository.GetAllResultcodes()), Tester, measurement, ReadDetails(measurement), method, GetResultType(method), false);
        }

        /// <summary>
        /// The method stored for the sample; null when it has none.
        /// </summary>
        internal static IMethod GetSampleMethod(int sampleNr)
        {
            int? methodNr = Repository.TryGetSampleFromNr(sampleNr)?.SAMP_MethodNr;
            return methodNr.HasValue ? Repository.GetMethodSetting(Repository.TryGetMethodByNumber(methodNr.Value, true)) : null;
        }

        /// <summary>
        /// The group of the result code of the sample's method; the first group when it has none.
        /// </summary>
        internal static RCGR_ResultcodeGroups GetResultcodeGroup(int? sampleNr)
        {
            int? methodNr = sampleNr.HasValue ? Repository.TryGetSampleFromNr(sampleNr.Value)?.SAMP_MethodNr : null;
            long? index = methodNr.HasValue ? Repository.TryGetMethodByNumber(methodNr.Value, true)?.METH_ResultcodeIndex : null;
            RCOD_Resultcodes code = index.HasValue ? Repository.GetResultcodeByIndex(index.Value) : null;
            List<RCGR_ResultcodeGroups> groups = Repository.GetAllResultcodeGroups();
            return groups.FirstOrDefault(g => code != null && g.RCGR_ResultcodeGroupNr == code.RCOD_ResultcodeGroupNr) ?? groups.FirstOrDefault();
        }

        /// <summary>
        /// The first result type of the method (Raw without a method or results).
        /// </summary>
        internal static TestResultType GetResultType(IMethod method)
        {
            return method?.TestResultDefinitions?.Select(d => d.TestResultType).FirstOrDefault() ?? TestResultType.Raw;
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
        /// Edits the settings of a stored method; when confirmed the method row gets the new settings and name,
        /// written to the database at once.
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
                repository.SavePendingChanges();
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
            Window owner = Application.Current?.MainWindow;
            return new DialogServiceProviderImpl(owner != null && owner.IsLoaded ? owner : null).GetSimpleWindowOkCancel(title, null, content);
        }
    }

    /// <summary>
    /// The screen a run saves on: its samples and measurements go to the repository (numbered
    /// there, each measurement with its file in the results folder); it takes the pictures of a
    /// sample through the tester and opens the program's grading and SPC warning windows. It shows
    /// the run's counts and the pictures of the last sample updated; it draws no graphs.
    /// </summary>
    public class TestScreenInAutomationMode : UserControl, IAutomationContainerControl
    {
        /// <summary>
        /// The method of each sample opened here.
        /// </summary>
        private readonly Dictionary<int, IMethod> _methods = new Dictionary<int, IMethod>();
        private readonly TextBlock _statistics = new TextBlock { Margin = new Thickness(4) };
        private readonly WrapPanel _pictures = new WrapPanel();
        private int? _currentSampleNr;
        private int _lastSavedSampleNr;
        private int _runMeasurements;
        private int _runFailed;

        public TestScreenInAutomationMode()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_statistics, Dock.Top);
            panel.Children.Add(_statistics);
            panel.Children.Add(new ScrollViewer { Content = _pictures });
            Content = panel;
            ResetRunStatistics();
        }

        public UIElement GetBaseControl()
        {
            return this;
        }

        /// <summary>
        /// Opens a new sample in the repository; the form is not asked.
        /// </summary>
        public int? NewCurrentSample(IMethod method, int? formNr, string formName, string sampleDefinitionInformation, IDictionary<string, string> formKeyValuePairs, Dictionary<int, int> prefilledFieldValues, IDictionary<string, string> cacheForFieldItems)
        {
            _currentSampleNr = SPCModel.Repository.InsertSample(method).SAMP_SampNr;
            _methods[_currentSampleNr.Value] = method;
            return _currentSampleNr;
        }

        public void CloseCurrentSample(int sampleNr)
        {
            SAMP_Samples sample = SPCModel.Repository.TryGetSampleFromNr(sampleNr);
            if (sample != null)
            {
                SPCModel.Repository.CloseSample(sample);
            }
            if (_currentSampleNr == sampleNr)
            {
                _currentSampleNr = null;
            }
        }

        /// <summary>
        /// Saves the measurement in its sample (measurement.SampleNr) with the limits of the
        /// sample's method, and shows the SPC warning when its values fail. A sample not open
        /// here saves nothing.
        /// </summary>
        public Tuple<long, ENMeasurementSavedStates> AutomationMeasurementSave(IMeasurement measurement, double correlationFactor, int run, int runNr, bool export, string filterPostfix)
        {
            IMethod method;
            SAMP_Samples sample = SPCModel.Repository.TryGetSampleFromNr(measurement.SampleNr);
            if (sample == null || sample.SAMP_Closed || !_methods.TryGetValue(sample.SAMP_SampNr, out method))
            {
                return Tuple.Create(0L, ENMeasurementSavedStates.NotSaved);
            }
            SPCWarnings limits = method?.SPCWarnings;
            MEAS_Measurements row = SPCModel.Repository.AddMeasurement(SPCModel.MachineParameters.ResultsDir, sample.SAMP_SampNr, measurement, correlationFactor, limits);
            _lastSavedSampleNr = row.MEAS_SampleNr;
            _runMeasurements++;
            bool failed = limits != null && limits.CheckIfValuesAreFail(measurement.TestResults, correlationFactor);
            _runFailed += failed ? 1 : 0;
            ShowRunStatistics();
            if (failed)
            {
                string warning = string.Format(CultureInfo.CurrentCulture, "Sample {0}, measurement {1}: a value is outside the limits of method '{2}'.", row.MEAS_SampleNr, row.MEAS_MeasurementNr, method.Name);
                Dispatcher.Invoke(() => SPCModel.SPCWarningWindowServices.ShowSPCWarning(OwnerWindow(), warning));
            }
            return Tuple.Create((long)row.MEAS_MeasurementNr, ENMeasurementSavedStates.IsSavedOrOutOfRange);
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

        /// <summary>
        /// Removes the measurement just saved, with its results.
        /// </summary>
        public void DisableMeasurement(Tuple<long, ENMeasurementSavedStates> savedMeasurement)
        {
            if (savedMeasurement.Item2 == ENMeasurementSavedStates.NotSaved)
            {
                return;
            }
            int sampleNr = _lastSavedSampleNr, measurementNr = (int)savedMeasurement.Item1;
            foreach (TestResultType type in Enum.GetValues(typeof(TestResultType)))
            {
                MRES_MeasurementResults result = SPCModel.Repository.GetMeasurementResult(sampleNr, measurementNr, (byte)type);
                if (result != null)
                {
                    SPCModel.Repository.DeleteObject(result);
                }
            }
            MEAS_Measurements measurement = SPCModel.Repository.GetMeasurementsForSampleNr(sampleNr).FirstOrDefault(m => m.MEAS_MeasurementNr == measurementNr);
            if (measurement != null)
            {
                SPCModel.Repository.DeleteObject(measurement);
            }
        }

        /// <summary>
        /// A free path in the picture folder for a picture of the measurement.
        /// </summary>
        public string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr)
        {
            IMachineParameters parameters = SPCModel.MachineParameters;
            return BaseMeasurement.SuggestFileName(parameters.PictureDir, sampleNr, measurementNr, parameters.GetPictureExtension(), parameters.AdditionalInfoForMeasurement);
        }

        /// <summary>
        /// Starts the counts of measurements and failed measurements of a run again.
        /// </summary>
        public void ResetRunStatistics()
        {
            _runMeasurements = 0;
            _runFailed = 0;
            ShowRunStatistics();
        }

        private void ShowRunStatistics()
        {
            string text = string.Format(CultureInfo.CurrentCulture, "Measurements this run: {0}, failed: {1}", _runMeasurements, _runFailed);
            Dispatcher.BeginInvoke(new Action(() => _statistics.Text = text));
        }

        /// <summary>
        /// Shows the pictures of the sample's measurements (from the picture folder).
        /// </summary>
        public void UpdatePicturesOnScreen(int sampleNr)
        {
            IMachineParameters parameters = SPCModel.MachineParameters;
            string pattern = string.Format(CultureInfo.InvariantCulture, "S{0}_M*.{1}", sampleNr, parameters.GetPictureExtension());
            string[] files = Directory.Exists(parameters.PictureDir) ? Directory.GetFiles(parameters.PictureDir, pattern) : new string[0];
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _pictures.Children.Clear();
                foreach (string file in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(file);
                    bitmap.EndInit();
                    _pictures.Children.Add(new System.Windows.Controls.Image { Source = bitmap, Width = 160, Margin = new Thickness(2), ToolTip = Path.GetFileName(file) });
                }
            }));
        }

        /// <summary>
        /// Takes a picture at each position through the tester, saved under its file name.
        /// </summary>
        public void PictureRun(List<Tuple<Position, string>> positionsWithFileNames, StagePosition cameraPosition, double safeZHeight)
        {
            SPCModel.Tester.TakePictureAtToolPosition(cameraPosition, positionsWithFileNames.Select(p => new PositionAndFilename { Position = p.Item1, Filename = p.Item2 }).ToList(), out double _, out double _);
        }

        /// <summary>
        /// Takes a picture of every measurement of the sample that has a start position, there,
        /// through the tester; the camera's focus area is set when one is given.
        /// </summary>
        public void PictureRun(int sampleNr, StagePosition cameraPosition, Rectangle? focusArea, double safeZHeight)
        {
            ICameraApi camera = SPCModel.Tester.CameraFromStagePosition(cameraPosition);
            if (focusArea.HasValue && camera != null)
            {
                camera.FocusArea = focusArea;
            }
            PictureRun(SPCModel.Repository.GetMeasurementsForSampleNr(sampleNr)
                .Select(m => Tuple.Create(SPCModel.ReadDetails(m).StartPosition, GetMeasurementFileNameWithAdditionalInfo(sampleNr, m.MEAS_MeasurementNr)))
                .Where(p => p.Item1 != null).ToList(), cameraPosition, safeZHeight);
        }

        /// <summary>
        /// Opens the program's grading window for a grading run over the sample.
        /// </summary>
        public void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings)
        {
            IMethod method;
            _methods.TryGetValue(sampleNr, out method);
            Dispatcher.Invoke(() => SPCModel.GradingWindowServices.ShowGradingRunWindow(OwnerWindow(), SPCModel.GetResultcodeGroup(sampleNr), new ObservableCollection<RCOD_Resultcodes>(SPCModel.Repository.GetAllResultcodes()), SPCModel.Tester, sampleNr, gradingRunSettings, method, SPCModel.GetResultType(method)));
        }

        /// <summary>
        /// Opens the program's grading window for the current sample's method.
        /// </summary>
        public void PerformGradingOverview()
        {
            IMethod method = null;
            if (_currentSampleNr.HasValue)
            {
                _methods.TryGetValue(_currentSampleNr.Value, out method);
            }
            Dispatcher.Invoke(() => SPCModel.GradingWindowServices.ShowGradingWindow(OwnerWindow(), SPCModel.GetResultcodeGroup(_currentSampleNr), new ObservableCollection<RCOD_Resultcodes>(SPCModel.Repository.GetAllResultcodes()), SPCModel.Tester, method, SPCModel.GetResultType(method)));
        }

        private Window OwnerWindow()
        {
            return Window.GetWindow(this) ?? Application.Current?.MainWindow;
        }
    }
}
