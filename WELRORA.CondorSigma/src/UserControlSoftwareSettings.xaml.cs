/*
 * Backs a WPF settings panel that edits the shared MachineParameters object: the constructor takes
 * it from the Context singleton, makes it the DataContext and picks a concentricity-correction
 * algorithm from the list built by GetAvailableMethodsForGettingConcentricityCorrection. Button
 * handlers open file or folder dialogs and write the chosen paths into MachineParameters, or run
 * longer work such as storing Config, listing error codes or importing modules on a pool thread
 * through Task.Run. ImplementGrouping groups the optional module lists by GroupName and runs again
 * after the MEF graph is recomposed. WriteMefAssemblies and ReadMefAssemblies move the
 * developer-machine module list to and from an XML file. Every click handler logs the click first
 * and passes exceptions to Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Xml;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSoftwareSettings.xaml
    /// </summary>
    public partial class UserControlSoftwareSettings : WELRORA.Wpf.ControlLibrary.UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the parameterless constructor from the DataRepository singleton;
        /// btnAdditionalInfo_Click reads the SPC field list through it.
        /// </summary>
        private readonly IDataRepository repository;
        /// <summary>
        /// Two filter entries, module lists first and all files second; FilterIndex 1 in the export
        /// dialog selects the first, as the index is 1-based.
        /// </summary>
        private const string mefAssembliesFilter = "Mef Assemblies (*.mefAssemblies)|*.mefAssemblies|All files (*.*)|*.*";
        #region Propreties
        /// <summary>
        /// Filled once in the second constructor; it holds two or three entries in a fixed order,
        /// and its first entry is the default selection.
        /// </summary>
        public IEnumerable<IDetermineConcentricityCorrectionParameters> AvailableAlgorithmsToDetermineConcentricityCorrectionParameters { get; private set; }
        /// <summary>
        /// Registered as a dependency property so XAML can bind it; its default value is null until
        /// a caller or binding sets it.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
               DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator),
               typeof(UserControlSoftwareSettings),
               new FrameworkPropertyMetadata(
                 null));

        private MachineParameters _machineParameters;
        public MachineParameters MachineParameters
        {
            get
            {
                return _machineParameters;
            }

            set
            {
                // The change event fires only when a different value is assigned, so setting the
                // same object again does not refresh bindings.
                if (this._machineParameters != value)
                {
                    this._machineParameters = value;
                    this.OnPropertyChanged("MachineParameters");
                }
            }
        }
        private IMEFCompositionRoot _mefCompositionRoot;
        public IMEFCompositionRoot MEFCompositionRoot
        {
            get
            {
                return _mefCompositionRoot;
            }

            set
            {
                if (this._mefCompositionRoot != value)
                {
                    this._mefCompositionRoot = value;
                    this.OnPropertyChanged("MEFCompositionRoot");
                }
            }
        }
        private ITester _tester;
        public ITester Tester
        {
            get
            {
                return _tester;
            }

            set
            {
                if (this._tester != value)
                {
                    this._tester = value;
                    this.OnPropertyChanged("Tester");
                }
            }
        }
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
            set { SetValue(UserRightsEvaluatorProperty, value); }
        }
        #endregion Propreties
        /// <summary>
        /// Both fields are filled here, so the three-argument constructor, which chains to this
        /// one, can rely on MachineParameters and repository being set.
        /// </summary>
        public UserControlSoftwareSettings()
        {
            this.InitializeComponent();
            // The Context instance is cast to the concrete MachineParameters type, so a Context
            // holding another implementation makes this cast throw.
            MachineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = DataRepository.GetInstance();
        }
        public UserControlSoftwareSettings(IUserRightsEvaluator userRightsEvaluator, IMEFCompositionRoot mefCompositionRoot, ITester tester) : this()
        {
            this.UserRightsEvaluator = userRightsEvaluator;
            this.MEFCompositionRoot = mefCompositionRoot;
            this.Tester = tester;
            // DataContext is set before ImplementGrouping so the ItemsSource bindings have a
            // source when ImplementGrouping refreshes them.
            this.DataContext = MachineParameters;
            ImplementGrouping();

            try
            {
                // get a list with all the methods to determine concentricity correction parameters
                AvailableAlgorithmsToDetermineConcentricityCorrectionParameters = GetAvailableMethodsForGettingConcentricityCorrection(true, MachineParameters.WireDetect?.CheckIfAvailable() == true);
                // The stored algorithm name picks the matching entry; if no entry has that name,
                // FirstOrDefault leaves the selection null. The list is built with
                // camerasAvailable true, and the second argument is false when WireDetect is null
                // or CheckIfAvailable returns false, so the vision-based entry is then left out.
                if (!string.IsNullOrEmpty(MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameter))
                {
                    MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameters = AvailableAlgorithmsToDetermineConcentricityCorrectionParameters.Where(x => x.Name == MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameter).FirstOrDefault();
                }
                else
                {
                    // With no stored name the first list entry is chosen, which is the manual
                    // method; the null-conditional covers the null that the builder returns when
                    // no cameras are available.
                    MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameters = AvailableAlgorithmsToDetermineConcentricityCorrectionParameters?.FirstOrDefault();
                }
            }
            catch (System.Exception ex)
            {
                // A failure here leaves the constructor complete, with whatever selection was
                // already in place.
                Utils.HandleException(ex, false);
            }
        }
        #region Methods
        private void ImplementGrouping()
        {
            // Only views whose ItemsSource is set get grouping; a list of modules that have not been
            // located yet (null) is skipped. The source is read again, as locating replaces the lists.
            foreach (ListView lv in new ListView[] { lvMEFAssembliesOptional, lvMEFAssembliesOptionalDeveloperMachine })
            {
                lv.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
                if (null != lv.ItemsSource)
                {
                    // GetDefaultView returns the view shared by every control bound to the same
                    // collection, so grouping added here also applies to those other controls.
                    var view = (CollectionView)CollectionViewSource.GetDefaultView(lv.ItemsSource);
                    var groupDescription = new PropertyGroupDescription("GroupName");
                    // A group description is added only once per view, so repeated calls, as
                    // after locating modules, do not stack grouping on the same property.
                    if (!view.GroupDescriptions.OfType<PropertyGroupDescription>().Any(g => g.PropertyName == "GroupName"))
                    {
                        view.GroupDescriptions.Add(groupDescription);
                    }
                }
            }
        }
        /// <summary>
        /// Each report button follows the same steps: open a dialog in ReportDir filtered to .mrt
        /// files and store the chosen path only when one is returned.
        /// </summary>
        private void btnMeasurementsReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnMeasurementsReport_Click));
            try
            {
                string fileName = Utils.GetFileDialog(MachineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                // Only null is rejected here, while the GRR and calibration handlers also reject
                // an empty name.
                if (null != fileName)
                {
                    MachineParameters.MeasurementsReportName = fileName;
                    Trace.WriteLine(string.Format("Measurements report changed to {0}", fileName));
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private void btnGRRReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnGRRReport_Click));
            try
            {
                string fileName = Utils.GetFileDialog(MachineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                if (!string.IsNullOrEmpty(fileName))
                {
                    MachineParameters.GRRReportName = fileName;
                    Trace.WriteLine(string.Format("GRR report changed to {0}", fileName));
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private void btnCalibrationReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnCalibrationReport_Click));
            try
            {
                string fileName = Utils.GetFileDialog(MachineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                if (!string.IsNullOrEmpty(fileName))
                {
                    MachineParameters.CalibrationReportName = fileName;
                    Trace.WriteLine(string.Format("Calibration report changed to {0}", fileName));
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private void btnMEFComposeGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnMEFComposeGraph_Click));
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    // The token source is handed to the wait window, and ComposeMEFGraph receives
                    // its token, so cancelling from the window reaches the composition.
                    var wmpw = new WindowModalPleaseWait(Application.Current.MainWindow, "Please wait while locating new optional modules", cts);
                    wmpw.doAction(() =>
                    {
                        MEFCompositionRoot.ComposeMEFGraph(cts.Token);
                    });
                }
                // Runs after doAction returns and the token source is disposed; recomposition can
                // replace the bound lists, and grouping must be applied to the new views.
                ImplementGrouping();
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// Because the Task.Run is awaited inside the try, an exception thrown on the pool thread
        /// resurfaces at the await and reaches the catch below instead of being lost in the async
        /// void.
        /// </summary>
        private async void btnMEFSaveSelectedExtensions_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnMEFSaveSelectedExtensions_Click));
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(null, nameof(btnMEFSaveSelectedExtensions_Click));
                    // If MachineParameters or its Config is null, nothing is stored and no error
                    // is raised.
                    this.MachineParameters?.Config?.Store();
                });
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// The work runs on a pool thread, so the UI stays responsive while every loaded assembly
        /// is scanned.
        /// </summary>
        private async void btnGenerateErrorList_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnGenerateErrorList_Click));
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(null, nameof(btnGenerateErrorList_Click));

                    // get a list with assemblies being plugin
                    List<Assembly> assemblies = Utils.FilterAssemblyByCompanyName(AppDomain.CurrentDomain.GetAssemblies(), "WELRORA");

                    // print list
                    Trace.WriteLine(string.Format("Error list WELRORA Sigma as generated {0} by version {1}:", Utils.FormatDateTime(DateTime.Now), Utils.GetEntryAssemblyVersion()));
                    // The header line, with the current time and entry-assembly version, is traced
                    // first, so the error list follows it in the trace output.
                    Trace.WriteLine(ApplicationErrorByCategory.GetListWithAllPossibleErrorCodes(assemblies));
                });
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private void btnExportMEFGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnExportMEFGraph_Click));
            try
            {
                // get list with assemblies
                List<SelectableMEFAssemblyNameAndPath> assemblies = this.MachineParameters.Config.MEFAssembliesOptionalDeveloperMachine;
                if (null != assemblies)
                {
                    // get filename to export
                    SaveFileDialog dlg = new SaveFileDialog
                    {
                        Filter = mefAssembliesFilter, // Filter files by extension
                        FilterIndex = 1,
                        InitialDirectory = Utils.BaseDir,
                        FileName = "Config - " + DateTime.Now.ToString("yyyyMMdd") + " - "
                    };
                    // ShowDialog returns a nullable bool, so comparing with true treats both
                    // cancel and null as no action.
                    if (true == dlg.ShowDialog())
                    {
                        // The suggested name is a prefix with an eight-digit year-month-day stamp,
                        // which the user completes before saving.
                        WriteMefAssemblies(dlg.FileName, assemblies);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private async void btnImportMEFGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnImportMEFGraph_Click));
            try
            {
                // get filename to import
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Filter = mefAssembliesFilter, // Filter files by extension
                    InitialDirectory = Utils.BaseDir
                };
                if (true == dlg.ShowDialog())
                {
                    // The dialog runs on the UI thread, and only reading the file and storing run
                    // in the background; dlg.FileName is captured by the lambda.
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Reading '" + dlg.FileName+"' and storing new config", nameof(btnImportMEFGraph_Click));
                        // The imported list replaces the existing one before Store runs, so a read
                        // error thrown by ReadMefAssemblies leaves both the list and the stored
                        // config unchanged.
                        this.MachineParameters.Config.MEFAssembliesOptionalDeveloperMachine = ReadMefAssemblies(dlg.FileName);
                        this.MachineParameters?.Config?.Store();
                    });
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private void btnPicturePath_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnPicturePath_Click));
            try
            {
                // The WinForms dialog opens on the current PictureDir and is disposed by the using
                // block; only an OK result overwrites the directory.
                using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog()
                {
                    ShowNewFolderButton = true,
                    SelectedPath = MachineParameters.PictureDir
                })

                {
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        MachineParameters.PictureDir = folderBrowserDialog.SelectedPath;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        private void btnResultsPath_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnResultsPath_Click));
            try
            {
                // Works like the picture-folder handler, but for ResultsDir.
                using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog()
                {
                    ShowNewFolderButton = true,
                    SelectedPath = MachineParameters.ResultsDir
                })

                {
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        MachineParameters.ResultsDir = folderBrowserDialog.SelectedPath;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// Logic for btnAdditionalInfo_Click
        /// </summary>
        private void btnAdditionalInfo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnAdditionalInfo_Click));
            try
            {
                // first get existing additional info
                string additionalInfo = string.Empty;
                // A null byte array is read as an empty string, so an empty result from the dialog
                // below counts as unchanged and nothing is written.
                if (MachineParameters.Config.AdditionalPathInformation != null)
                {
                    additionalInfo = Utils.ByteArrayToString(MachineParameters.Config.AdditionalPathInformation);
                }

                // then get list from database of spc fields
                var spcFields = repository.GetAllSPCFields();

                // now show it to user
                // get result (could be new value)
                string result = WELRORA.SharedClasses.MeasurementPictureFileNameAdditionalInfo.AdditionalInfo(Window.GetWindow(this), additionalInfo, spcFields);

                // now see if anything changed, if so update
                if (result != additionalInfo)
                {
                    // The edited text is stored back as bytes only when it differs from the text
                    // shown, so an unchanged close leaves the Config property untouched.
                    MachineParameters.Config.AdditionalPathInformation = Utils.StringToByteArray(result);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// Define the list of available algorithms to get concentricity correction depending on the the hardware platform and the available licences for IP modules.
        /// </summary>
        private IEnumerable<IDetermineConcentricityCorrectionParameters> GetAvailableMethodsForGettingConcentricityCorrection(bool camerasAvailable, bool halconLicense)
        {
            // Stays null when camerasAvailable is false, so callers get null rather than an empty
            // list.
            List<IDetermineConcentricityCorrectionParameters> availableMethods = null;

            // first of all remember that if none camera is present the Concentricity correction doesn't have sense and cannot be determined.
            if (camerasAvailable)
            {
                availableMethods = new List<IDetermineConcentricityCorrectionParameters>
                {
                    new WELRORA.Test.DetermineConcentricityCorrectionParametersManually() // this has to be the fist
                };

                // With cameras, the imprint method is always second, so the list has two entries,
                // or three when halconLicense is true.
                availableMethods.Add(new WELRORA.Test.DetermineConcentricityCorrectionParametersWithImprint());

                // depending on the halcon license available, the alternatives will vary.
                if (halconLicense)
                {
                    // Added last, so it is never the default choice when no algorithm name is
                    // stored.
                    availableMethods.Add(new WELRORA.Test.DetermineConcentricityCorrectionParametersWithComputerVision());
                }
            }

            return availableMethods;
        }
        /// <summary>
        /// The variable named reader is an XmlWriter; each entry goes inside its own
        /// SelectableMEFAssemblyNameAndPath element under one mefAssemblies root, and WriteXml
        /// writes only that element's content.
        /// </summary>
        private static void WriteMefAssemblies(string path, IEnumerable<SelectableMEFAssemblyNameAndPath> mefAssemblies)
        {
            Trace.WriteLine(string.Format("Saving '{0}'", path));
            string root = "mefAssemblies";
            string node = "SelectableMEFAssemblyNameAndPath";

            // open it and store it as xml
            using (XmlWriter reader = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                // write starting element
                reader.WriteStartElement(root);
                // now iterate through using a foreach loop
                foreach (SelectableMEFAssemblyNameAndPath mefAssembly in mefAssemblies)
                {
                    // This wrapper element name must match the name that ReadMefAssemblies looks
                    // for, or imported files yield no entries.
                    reader.WriteStartElement(node);
                    mefAssembly.WriteXml(reader);
                    reader.WriteEndElement();
                }
                reader.WriteEndElement();
            }
        }
        /// <summary>
        /// Reads nodes in a flat loop: each element with the entry name is handed to ReadXml, and
        /// the first end tag that the loop itself meets, after ReadXml has consumed its own part,
        /// ends the read and returns the list.
        /// </summary>
        private static List<SelectableMEFAssemblyNameAndPath> ReadMefAssemblies(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                List<SelectableMEFAssemblyNameAndPath> mefAssemblies = new List<SelectableMEFAssemblyNameAndPath>();

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            // Other elements, such as the mefAssemblies root, fall through to
                            // break and are skipped.
                            if (reader.Name == "SelectableMEFAssemblyNameAndPath")
                            {
                                SelectableMEFAssemblyNameAndPath mefAssembly = new SelectableMEFAssemblyNameAndPath();
                                mefAssembly.ReadXml(reader);
                                mefAssemblies.Add(mefAssembly);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Reaching an end tag is treated as the end of the list, so any
                            // entries after it in the file are not read.
                            reader.ReadEndElement();
                            Trace.WriteLine(reader.Name);
                            return mefAssemblies;
                    }
                }
            }
            // Reached only when the reader runs out of nodes before the loop meets an end tag; the
            // error code is the sum of the Condor Sigma base code and the MEF extension load code.
            throw new CondorSigmaException("Error reading '" + path + "'", (ApplicationErrors)(WELRORAEquipmentException.ERROR_MEF_ASSEMBLY_LOAD_EXTENSIONS + WELRORAEquipmentException.ERROR_BASE_CONDOR_SIGMA));
        }
        #endregion Methods
    }
}
