/*
 * Builds this window's plug-in setup through MEF, reports on it, and saves or restores the
 * machine's configuration. InitializeMEF picks the fixed and optional assembly lists from
 * MachineParameters.Config, recomposes them when they are missing or the program was just updated,
 * and then fills this window's imports from a container that it also shares through Context.
 * MEFResults2String and the ReportConfiguration methods turn the imported parts and hardware into
 * a trace summary and an XML document, which GenerateReportFile turns into an HTML report.
 * MkSystemBackup writes that report, configuration files, data directories, database exports and
 * device configurations under a PC directory. RestoreFromSystemBackup copies the files and
 * directories back to the paths listed in SystemBackupFiles and SystemBackupDirectories, restores
 * the database when the backup holds one, and restarts the program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using AutomationModel;
using WELRORA.BridgeInterfaces;
using WELRORA.CommunicationsManaged;
using WELRORA.CondorSigma.Properties;
using WELRORA.QueryModel;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Application = System.Windows.Application;
using AssemblyCatalog = System.ComponentModel.Composition.Hosting.AssemblyCatalog;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Point = System.Windows.Point;

namespace WELRORA.CondorSigma
{
    using Stopwatch = System.Diagnostics.Stopwatch;

    /// <summary>
    /// MainWindow of Sigma Application
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IRecipeExecutionEngine, IUserRightsEvaluator, IMEFCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, INotifyPropertyChanged
    {
        #region methods

        /// <summary>
        /// Decides which add-on assemblies to load, composes them into this window's imports and
        /// publishes the container. The assembly lists must exist before the catalog is built, so a
        /// missing list, or a fresh update, first triggers ComposeMEFGraph under a modal wait
        /// window.
        /// </summary>
        private void InitializeMEF()
        {
            Utils45.LogFunctionCall(this, "InitializeMEF");

            // One stopwatch times both ComposeMEFGraph and SatisfyImportsOnce; Restart resets it
            // before each measurement.
            var stopWatch = new Stopwatch();
            var config = this.MachineParameters.Config;

            Trace.WriteLine($"{nameof(RunningFromDevelopmentEnvironment)} = {RunningFromDevelopmentEnvironment}");
            List<MEFAssemblyNameAndPath> assembliesFixed;
            List<SelectableMEFAssemblyNameAndPath> assembliesOptional;

            // The developer-machine lists and the normal lists are separate configuration entries,
            // and the same choice is made again after composing.
            if (RunningFromDevelopmentEnvironment)
            {
                assembliesOptional = config.MEFAssembliesOptionalDeveloperMachine;
                assembliesFixed = config.MEFAssembliesFixedDeveloperMachine;
            }
            else
            {
                assembliesOptional = config.MEFAssembliesOptional;
                assembliesFixed = config.MEFAssembliesFixed;
            }

            // Composition runs when either list is null or App.JustBeenUpdated is set; with both
            // lists present and no update, the stored lists are used as they are.
            if (assembliesFixed == null || assembliesOptional == null || App.JustBeenUpdated)
            {
                using (var localCts = new CancellationTokenSource())
                {
                    // The wait window gets the token source, and the same token is passed to
                    // ComposeMEFGraph. The source is disposed only after doAction returns.
                    WindowModalPleaseWait waitObj = new WindowModalPleaseWait(null, "Composing optional modules", localCts);

                    waitObj.doAction(() =>
                    {
                        Utils.ReportProgress("Composing optional modules ...");

                        stopWatch.Restart();
                        //If restart failed, sometimes several sigma modules are in one extended modules .cfg file
                        //In theory, it is save to call ComposeMEFGraph when we are in the middle of another
                        //InitializeMEF. Only a bit inefficient
                        ((IMEFCompositionRoot)this).ComposeMEFGraph(localCts.Token);

                        stopWatch.Stop();
                        Trace.WriteLine($"Duration ComposeGraph : {stopWatch.ElapsedMilliseconds} [ms]");
                    });
                }

                //MEF compositions have changed. Reassign. Similar to what happens in ComposeMEFGraph
                if (RunningFromDevelopmentEnvironment)
                {
                    // The locals still refer to the lists read before composing, so they are read
                    // from the configuration again before the catalog is built from them.
                    assembliesOptional = config.MEFAssembliesOptionalDeveloperMachine;
                    assembliesFixed = config.MEFAssembliesFixedDeveloperMachine;
                }
                else
                {
                    assembliesOptional = config.MEFAssembliesOptional;
                    assembliesFixed = config.MEFAssembliesFixed;
                }
            }

            // An aggregate catalog that combines multiple catalogs
            var catalog = new AggregateCatalog { Catalogs = { new AssemblyCatalog(Assembly.GetExecutingAssembly()) } };

            // Every fixed assembly goes into the catalog, next to the catalog of the executing
            // assembly added above.
            Utils.AddAssemblies(catalog.Catalogs, MEFAssemblyNameAndPath.GetAllRelativePaths(assembliesFixed));
            // Only the optional assemblies marked as selected are added; unselected ones never
            // reach the container.
            Utils.AddAssemblies(catalog.Catalogs, SelectableMEFAssemblyNameAndPath.GetSelectedRelativePaths(assembliesOptional));

            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue(container);  // Container must be its own export to be able to call container.GetExportedValue on it. Example: MEFLoadPortHandlingModule.
            try
            {
                stopWatch.Restart();
                // Fills this window's imports once; the container does not recompose them later
                // when its catalogs change.
                container.SatisfyImportsOnce(this);
                stopWatch.Stop();
                Trace.WriteLine($"Duration {nameof(CompositionContainer.SatisfyImportsOnce)} : {stopWatch.ElapsedMilliseconds} [ms]");

                // If composition produced no launchable assemblies, the list is created so the
                // automation model launcher can still be added.
                if (LaunchableAssemblies == null)
                {
                    LaunchableAssemblies = new List<ILaunchableAssembly>();
                }

                // This entry is appended only when SatisfyImportsOnce did not throw, so a failed
                // composition leaves LaunchableAssemblies as it was.
                LaunchableAssemblies.Add(new LaunchableAssemblyImplAutomationModel());
            }
            catch (CompositionException e)
            {
                // A composition failure whose message names that native DLL is reported as a
                // camera driver problem; every other composition failure gets the generic add-on
                // message. Both are wrapped as InternalError with the original exception inside.
                if (e.Message.Contains("Unable to load DLL 'ueye_api.dll'"))
                {
                    Utils.HandleException(new CondorSigmaException("Please update the IDS camera driver", ApplicationErrors.InternalError, e));
                }
                else
                {
                    Utils.HandleException(new CondorSigmaException("We could not initialize add-ons. Send a logfile to support@vendor.example", ApplicationErrors.InternalError, e));
                }
            }
            catch (Exception e)
            {
                // Failures other than CompositionException go to the general handler unchanged.
                Utils.HandleException(e);
            }
            try
            {
                // Writing the summary has its own try, so an error while describing the parts
                // cannot stop the container from being stored below.
                Trace.WriteLine($"MEF results ({GetType().Name})");
                Trace.WriteLine(MEFResults2String());
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            //Also export the container. On some other places, we need it (dynamic selection of logservice)
            Context.GetInstance().CompositionContainer = container;
        }

        /// <summary>
        /// Builds a multi-line text with one line per imported part or collection: presence and
        /// type for single imports, count and types for lists. As a side effect it can set
        /// WireDetect to null (see below).
        /// </summary>
        private string MEFResults2String()
        {
            var sb = new StringBuilder();
            // Name is padded on the right to 33 characters and the count is right-aligned in two;
            // an absent waferTable gives "  waferTable", padded to 33 characters, followed by ":
            // 0 (null)".
            string templateString = "  {0,-33}: {1,2} ({2})";

            sb.AppendLine(Types2a(templateString, "Peripherals", Peripherals));
            // Each entry casts its field to object so that all anonymous objects share one type
            // and fit in one array.
            var names = new[]
            {
                new {Name = "barcodeScanner", Interface = barcodeScanner as object},
                new {Name = "simpleInlineMachine", Interface = simpleInlineMachine as object},
                new {Name = "remoteHost", Interface = remoteHost as object},
                new {Name = "leadframeLoader", Interface = leadframeLoader as object},
                new {Name = "loadport", Interface = loadport as object},
                new {Name = "leadframeHandlingModule", Interface = leadframeHandlingModule as object},
                new {Name = "clampableChuck", Interface = clampableChuck as object},
                new {Name = "externalMotionPlatform", Interface = externalMotionPlatform as object},
                new {Name = "stackLight", Interface = stackLight as object},
                new {Name = "safetyControl", Interface = safetyControl as object},
                new {Name = "externalTouchdownProvider", Interface = externalTouchdownProvider as object},
                new {Name = "slowSpeedModeProvider", Interface = slowSpeedModeProvider as object},
                new {Name = "externalProgressIndicator", Interface = externalProgressIndicator as object},
                new {Name = "waferTable", Interface = waferTable as object},
                new {Name = "cleanDebris", Interface = cleanDebris as object},
                new {Name = "heatedCleaner", Interface = heatedCleaner as object},

                new {Name = "waferTableCleaner", Interface = waferTableCleaner as object},
                new {Name = "waferPusher", Interface = waferPusher as object},
                new {Name = "externalProgressIndicator", Interface = externalProgressIndicator as object},
                new {Name = "Buzzer", Interface = Buzzer as object},
                new {Name = "DynamicCalibrationEvaluator", Interface = DynamicCalibrationEvaluator as object},
                new {Name = "LookupMethodNameService", Interface = LookupMethodNameService as object},
                new {Name = "lookupRecipeNameService", Interface = lookupRecipeNameService as object},
                new {Name = "rotatingTable", Interface = rotatingTable as object},
                new {Name = "PostMeasurementAction", Interface = PostMeasurementAction as object},
                new {Name = "ExternalInputTrigger", Interface = ExternalInputTrigger as object},
                new {Name = "tweezerContainer", Interface = tweezerContainer as object},
                new {Name = "reportGenerator", Interface = reportGenerator as object},
                new {Name = "GraphEngine", Interface = GraphEngine as object},
                new {Name = "FocusAlgorithmTester", Interface = FocusAlgorithmTester as object},
                new {Name = "Evaluator", Interface = Evaluator as object}
            };
            foreach (var item in names)
            {
                // A single import counts as 1 when present and 0 when null; the third field is the
                // runtime type name, which can differ from the field's declared interface.
                sb.AppendLine(string.Format(templateString, item.Name, item.Interface == null ? 0 : 1, item.Interface == null ? "null" : item.Interface.GetType().Name));
            }

            try
            {
                // The WireDetect line is built separately because extra text may be appended to it
                // before it is added to the summary.
                var wireDetectLine = new StringBuilder();

                wireDetectLine.AppendFormat(templateString, "WireDetect", WireDetect == null ? 0 : 1, WireDetect == null ? "null" : WireDetect.GetType().Name);
                // When the imported WireDetect reports itself unavailable, the field is cleared
                // here, so later code sees no WireDetect and the line keeps its count of 1 with
                // the note added.
                if (WireDetect != null && !WireDetect.CheckIfAvailable())
                {
                    WireDetect = null;
                    wireDetectLine.Append(" (but no valid license available, or versioning error)");
                }

                // An exception from CheckIfAvailable is handled below, and the WireDetect line is
                // then left out of the summary.
                sb.AppendLine(wireDetectLine.ToString());
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            // Collection imports follow the single ones; Types2a gives 0 for a null list.
            sb.AppendLine(Types2a(templateString, "cameraContainers", cameraContainers));
            sb.AppendLine(Types2a(templateString, "digitalIOExtensions", digitalIOExtensions));
            sb.AppendLine(Types2a(templateString, "doTriggers", doTriggers));
            sb.AppendLine(Types2a(templateString, "ExportTypesList", ExportTypesList));
            sb.AppendLine(Types2a(templateString, "MethodTypesList", MethodTypesList));
            sb.AppendLine(Types2a(templateString, "focusAlgorithms", focusAlgorithms));
            sb.AppendLine(Types2a(templateString, "ComponentsWithStatusBar", ComponentsWithStatusBar));
            sb.AppendLine(Types2a(templateString, "LaunchableAssemblies", LaunchableAssemblies));
            sb.AppendLine(Types2a(templateString, "AnalogOutputConsumers", AnalogOutputConsumers));

            return sb.ToString();
        }

        /// <summary>
        /// Formats one summary line for a list: the name, the list's Count (0 when objects is
        /// null), and the result of Utils.Types2a with a ", " separator as the third field.
        /// </summary>
        public static string Types2a<T>(string formatString, string name, IList<T> objects)
        {
            return string.Format(formatString, name, objects == null ? 0 : objects.Count, Utils.Types2a(", ", objects));
        }

        /// <summary>
        /// Sanity checks for the tester, for each category of hw.
        /// Not required, but done to check for obvious errors
        /// </summary>
        private void SanityCheckOfAllTweezers()
        {
            // No tweezers, whether null or empty, means no checks; otherwise each tweezer checks
            // itself against FirmwareDir.
            if (!tweezers.IsNullOrEmpty())
            {
                foreach (ITweezer t in tweezers)
                {
                    t.SanityCheck(FirmwareDir);
                }
            }
        }

        /// <summary>
        /// Writes a Tweezers element whenever the list is non-empty, but only tweezers that are
        /// also IPeripheral add content, so the element can stay empty.
        /// </summary>
        private void ReportConfigurationOfAllTweezers(XmlWriter writer)
        {
            if (!tweezers.IsNullOrEmpty())
            {
                writer.WriteStartElement("Tweezers");
                foreach (ITweezer t in tweezers)
                {
                    if (t is IPeripheral p)
                    {
                        p.ReportConfiguration(writer);
                    }
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sanity checks for the tester, for each category of hw.
        /// Not required, but done to check for obvious errors
        /// </summary>
        /// <param name="parent"></param>
        private void SanityCheckOfCameras(Window parent)
        {
            // With a null camera list neither the checks nor the warning run.
            if (cameras != null)
            {
                foreach (ICameraApi c in cameras)
                {
                    c.SanityCheck();
                }

                // The warning comes after every camera's SanityCheck has returned.
                DisplayCameraWarning(parent);
            }
        }

        private void DisplayCameraWarning(Window parent)
        {
            // The warning is only for three or more cameras; two cameras show nothing.
            if (cameras.Count >= 3)
            {
                Settings settings = Settings.Default;
                // The flag lives in the user settings, so once it is saved below the message is
                // not shown again for that user.
                if (!settings.WarningPixelClockReductionHasBeenDisplayed)
                {
                    string msg = "You are using three or more cameras." + Environment.NewLine + Environment.NewLine
                        + "It is highly recommended that the microscope camera is directly connected to the PC into a Superspeed (blue) USB connection (not via a USB-hub)." + Environment.NewLine + Environment.NewLine
                        + "We cannot detect whether it is done correctly." + Environment.NewLine + Environment.NewLine
                        + "In case of more than 2 cameras, the software will automatically reduce the maximum pixel clocks of the various individual cameras, in order to ensure performance." + Environment.NewLine
                        + "This may reduce maximum frame rates. " + Environment.NewLine
                        + "It is possible to manually override these settings, but this may lead to the reoccurrence of performance issues.";
                    Utils.MessageBoxImpl.MessageBoxShow(parent, msg, "Cameras", MessageBoxButton.OK, MessageBoxImage.Information);

                    // The flag is set after the message box returns, so closing the box marks the
                    // warning as shown.
                    settings.WarningPixelClockReductionHasBeenDisplayed = true;
                    settings.Save();
                }
            }
        }

        /// <summary>
        /// Writes a Cameras element holding each camera's own configuration, in list order; nothing
        /// is written when the list is null.
        /// </summary>
        [UsedImplicitly]
        private void ReportConfigurationOfAllCameras(XmlWriter writer)
        {
            if (cameras != null)
            {
                writer.WriteStartElement("Cameras");

                foreach (ICameraApi c in cameras)
                {
                    c.ReportConfiguration(writer);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The scanner is cast to ISupportsReportConfiguration inside a BarcodeScanners element
        /// written only when a scanner was imported.
        /// </summary>
        private void ReportConfigurationOfBarcodeScanner(XmlWriter writer)
        {
            if (barcodeScanner != null)
            {
                writer.WriteStartElement("BarcodeScanners");
                ((ISupportsReportConfiguration)barcodeScanner).ReportConfiguration(writer);
                writer.WriteEndElement();
            }
        }

        private void ReportConfigurationOfWaferLoaders(XmlWriter writer)
        {
            // The remote host's configuration is reported under a WaferLoaders element, and only
            // when a remote host was imported.
            if (remoteHost != null)
            {
                writer.WriteStartElement("WaferLoaders");

                remoteHost.ReportConfiguration(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sanity checks for the tester, for each category of hw.
        /// Not required, but done to check for obvious errors
        /// </summary>
        /// <param name="parent"></param>
        private void SanityCheck(Window parent)
        {
            // Checks run in a fixed order: machine parameters, tester, tweezers, cameras (which
            // may show the camera warning over parent), then the barcode scanner. The tester and
            // scanner checks are skipped when those imports are null.
            this.MachineParameters.SanityCheck();
            ((ISupportsSanityCheck)Tester)?.SanityCheck();
            SanityCheckOfAllTweezers();
            SanityCheckOfCameras(parent);
            ((ISupportsSanityCheck)barcodeScanner)?.SanityCheck();
        }

        /// <summary>
        /// Writes one Configuration element. Inside it, a PC element holds the PC serial number,
        /// program and Windows versions, the machine parameters, and the tester, tweezer, camera,
        /// scanner, wafer loader and database sections. A SanityExceptions element with the stored
        /// errors follows after PC closes.
        /// </summary>
        private void ReportConfiguration(XmlWriter writer)
        {
            Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction()}");
            Trace.WriteLine(Utils.Separator2);
            writer.WriteStartElement("Configuration");

            writer.WriteStartElement("PC");
            writer.WriteElementString("SerialNumber", Utils.GetSerialNumber());
            // The version is taken from the assembly that defines this window's type.
            writer.WriteElementString("SoftwareVersion", Assembly.GetAssembly(GetType()).GetName().Version.ToString());
            writer.WriteElementString("WindowsVersion", Utils.GetSoftwareVersionEx());
            this.MachineParameters.ReportConfiguration(writer);

            // The tester section carries its full type name as an attribute so the report shows
            // which implementation was loaded.
            if (Tester != null)
            {
                writer.WriteStartElement("Tester");
                writer.WriteAttributeString("type", Tester.GetType().FullName);
                Trace.WriteLine("Sanity check of tester");
                Tester.ReportConfiguration(writer);
                writer.WriteEndElement();
            }

            ReportConfigurationOfAllTweezers(writer);
            ReportConfigurationOfAllCameras(writer);
            ReportConfigurationOfBarcodeScanner(writer);
            ReportConfigurationOfWaferLoaders(writer);

            // Database sections appear only when a repository exists; the SQL server version and
            // the SPC database version go in separate elements.
            if (_repository != null)
            {
                writer.WriteStartElement("SQLServer");
                writer.WriteElementString("SoftwareVersion", _repository.GetDatabaseManagerVersion());
                writer.WriteEndElement();

                writer.WriteStartElement("SPCDatabase");
                // The return value is not used; the element gets DatabaseVersion, which is read
                // right after this call.
                _repository.GetDatabaseVersionNumber();
                writer.WriteElementString("SoftwareVersion", _repository.DatabaseVersion.ToString());
                writer.WriteEndElement();
            }

            // Closes PC; the SanityExceptions element that follows sits directly under
            // Configuration.
            writer.WriteEndElement();
            Trace.WriteLine(Utils.Separator2);

            // Errors come first, followed by ResolvableErrors, and each becomes one
            // SanityException entry.
            var exceptions = new List<BaseError>(Errors);
            exceptions.AddRange(ResolvableErrors);

            writer.WriteStartElement("SanityExceptions");
            foreach (var e in exceptions)
            {
                writer.WriteStartElement("SanityException");
                // Each message holds the exception text down to two levels of inner exceptions.
                writer.WriteElementString("Message", e.Ex.ExceptionToString2Levels());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            // Closes Configuration; its start and end calls have to stay paired with those above,
            // or the XML will not be well formed.
            writer.WriteEndElement();
        }

        private void GenerateReportFile(string htmlOutputFile)
        {
            //Create the input file

            string intermediateXmlFile = Utils.GetTempFileName(".xml");

            // Disposing the writer at the end of the using block completes the temporary XML file
            // before the transform reads it.
            using (XmlWriter writer = XmlWriter.Create(intermediateXmlFile, Utils.MyXmlWriterSettings))
            {
                ReportConfiguration(writer);
            }
            // The XSLT and the stylesheet both come from Reports under the resource directory.
            string resourceDir = this.MachineParameters.ResourceDir;
            // Convert the input fie into a Html File using an XSLT Transform
            string xsltFile = Path.Combine(resourceDir, @"Reports\ConfigurationReport2Html.xslt");
            string cssFile = Path.Combine(resourceDir, @"Reports\ConfigurationReport.css");
            string outputDir = Path.GetDirectoryName(htmlOutputFile);
            // The stylesheet is copied next to the HTML output, replacing any earlier copy, so the
            // report finds it by file name in its own directory.
            File.Copy(cssFile, Path.Combine(outputDir, Path.GetFileName(cssFile)), true);
            // Turns the intermediate XML into the HTML file at htmlOutputFile.
            XsltTransform.ApplyTransform(xsltFile, intermediateXmlFile, htmlOutputFile);
        }

        #endregion methods

        /// <summary>
        /// Notify property changed
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // With CallerMemberName, a call from a property setter without arguments raises the
            // event with that property's name; with no subscribers nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        ///   Define a command that can always execute
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [UsedImplicitly]
        private void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command routed here is reported as executable, whatever the sender or
            // parameter.
            e.CanExecute = true;
        }

        /// <summary>
        /// Restore (and grow) the db
        /// </summary>
        /// <param name="sourceDirectory"></param>
        private void RestoreDatabase(string sourceDirectory)
        {
            // When the repository implements IDisposable it is disposed, and Restore is then
            // called on that same object with the source directory and the automatic backups
            // directory.
            if (_repository is IDisposable d)
            {
                d.Dispose();
            }

            _repository.Restore(sourceDirectory, MachineParameters.AutomaticBackupsDir);
        }

        /// <summary>
        /// The inverse of <see cref="MkSystemBackup"/>: puts the configuration files and data
        /// directories of the backup's PC directory back in their places and, when the backup holds
        /// a database backup, restores the database. Files and directories missing from the backup
        /// are left as they are.
        /// </summary>
        /// <param name="sourceDirectory">The directory MkSystemBackup wrote (holding PC).</param>
        private void RestoreFromSystemBackup(string sourceDirectory)
        {
            // The backup's content sits under PC, the directory MkSystemBackup creates inside its
            // destination.
            string workingDirectory = Path.Combine(sourceDirectory, "PC");
            if (!Directory.Exists(workingDirectory))
            {
                throw new DirectoryNotFoundException($"'{sourceDirectory}' holds no system backup (no 'PC' directory)");
            }

            // Every file goes back to where the backup took it from (exceptions are ignored).
            foreach (string fileName in new[]
                                            {
                                                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                                                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath
                                            }.Concat(SystemBackupFiles))
            {
                // A failed copy is handled and skipped so the remaining files are still restored.
                try
                {
                    // Backups are matched by file name alone, because MkSystemBackup copies every
                    // file straight into PC.
                    string backupFile = Path.Combine(workingDirectory, Path.GetFileName(fileName));
                    if (File.Exists(backupFile))
                    {
                        // The target directory is created first so a file can be restored to a
                        // location that no longer exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        File.Copy(backupFile, fileName, true);
                    }
                }
                catch (Exception exceptionCaught)
                {
                    Utils.HandleException(exceptionCaught, false);
                }
            }

            // The directories were stored under their last path segment (exceptions are ignored).
            foreach (string dir in SystemBackupDirectories)
            {
                try
                {
                    // Each data directory is looked up under PC by its last path segment, as
                    // MkSystemBackup stored it.
                    string backupDir = Path.Combine(workingDirectory, Path.GetFileName(dir));
                    if (Directory.Exists(backupDir))
                    {
                        foreach (string file in Directory.GetFiles(backupDir, "*", SearchOption.AllDirectories))
                        {
                            // Rebuilds each file's relative path: with backupDir X\PC\Cameras and
                            // file X\PC\Cameras\cam1\a.ini, the remainder is cam1\a.ini, which is
                            // combined with the original Cameras path. Files already in the target
                            // that are not in the backup stay.
                            string target = Path.Combine(dir, file.Substring(backupDir.Length).TrimStart(Path.DirectorySeparatorChar));
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            File.Copy(file, target, true);
                        }
                    }
                }
                catch (Exception exceptionCaught)
                {
                    Utils.HandleException(exceptionCaught, false);
                }
            }

            // The database backup lies directly in Database; its subdirectories only hold the XML
            // exports. A backup made without the database restores no database.
            string dirWithDbFiles = Path.Combine(workingDirectory, "Database");
            // GetFiles without a search option looks only at the top level, so the Methods, Users
            // and Automation subdirectories alone do not trigger a database restore.
            if (Directory.Exists(dirWithDbFiles) && Directory.GetFiles(dirWithDbFiles).Length > 0)
            {
                RestoreDatabase(dirWithDbFiles);
            }

            // Progress is reported before the restart, which is marshalled through Invoke.
            Utils.ReportProgress(string.Format("Restored system files from '{0}'", sourceDirectory));
            // The program restarts, as after a database change, so the cached configuration and
            // settings are not written back over the restored files and the database is reconnected.
            this.Invoke(() => RestartApplication());
        }

        /// <summary>
        /// The configuration files a system backup holds besides the program's configuration files
        /// (MkSystemBackup copies them into the backup, RestoreFromSystemBackup puts them back).
        /// </summary>
        private string[] SystemBackupFiles => new[]
            {
                MachineParameters.ConfigFile, Path.Combine(Utils.BaseDir, "dbEditMethods.xml"),
                Path.Combine(Utils.BaseDir, "dbEditUserGroups.xml"),
                Path.Combine(Utils.BaseDir, "dbEditUsers.xml"),
                Path.Combine(Utils.BaseDir, "dbSPCExportDefinitions.xml"),
                Path.Combine(Utils.BaseDir, "ErrorOverrides.xml"),
                Path.Combine(Utils.BaseDir, "GradingRunSettings.xml"),
                Path.Combine(Utils.BaseDir, "TriggerByCallingExternalApplication.xml")
            };

        /// <summary>
        /// The data directories a system backup holds, each under its last path segment.
        /// </summary>
        private string[] SystemBackupDirectories => new[]
            {
                MachineParameters.XYTableMapDataDir,
                MachineParameters.ResultcodeImagesDir,
                MachineParameters.ReportDir,
                MachineParameters.CalResultsDir,
                Path.Combine(Utils.BaseDir, "Cameras"),
                Path.Combine(Utils.BaseDir, "CameraCalibrationReports"),
                Path.Combine(Utils.BaseDir, "SecsGem"),
                MachineParameters.AutoPrintDir
            };

        /// <summary>
        /// Backup of the database.
        /// exceptions must be caught by calling functions
        /// </summary>
        /// <param name="destinationDirectory"></param>
        /// <exception cref="Exception"></exception>
        private void BackupDatabase(string destinationDirectory)
        {
            // Passes the destination straight to the repository; no exception is caught here.
            _repository.Backup(destinationDirectory);
        }

        /// <summary>
        /// Create a backup containing all information, that is:
        /// The configuration files and data directories
        /// All methods, users and automation code
        /// The database backup.
        /// </summary>
        /// <param name="destinationDirectory"></param>
        /// <param name="backupDatabase">Creating an SQL backup may be undesirable</param>
        private void MkSystemBackup(string destinationDirectory, bool backupDatabase)
        {
            // in case the entire sigma configuration has to be restored, all individual files are 
            // put in the working directory, nothing else.
            string workingDirectory = Path.Combine(destinationDirectory, "PC");
            // Everything is collected under a PC directory so RestoreFromSystemBackup can find the
            // files by name.
            Utils.CreateDirectories(workingDirectory);

            // The HTML configuration report goes next to PC, not inside it, so restoring never
            // copies it back.
            GenerateReportFile(Path.Combine(destinationDirectory, "configurationReport.html"));
            // Both the program configuration file and the per-user configuration file are copied
            // first; an exception here is not caught and stops the backup.
            Utils.CopyToDirectory(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, workingDirectory);
            Utils.CopyToDirectory(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath, workingDirectory);
            // Backup Condor stuff, copy simple files: (exceptions are ignored)
            foreach (string fileName in SystemBackupFiles)
            {
                // A file that cannot be copied is logged and skipped so the rest of the backup
                // continues; missing files are skipped silently.
                try
                {
                    if (File.Exists(fileName))
                    {
                        Utils.CopyToDirectory(fileName, workingDirectory);
                    }
                }
                catch (Exception exceptionCaught)
                {
                    Utils.HandleException(exceptionCaught, false);
                }
            }

            //Now copy directories. Exceptions are ignored
            foreach (string dir in SystemBackupDirectories)
            {
                try
                {
                    // Each existing directory is copied with its subdirectories under its last
                    // path segment, so two listed directories with the same final name would land
                    // in the same backup directory.
                    if (Directory.Exists(dir))
                    {
                        string dirName = Path.GetFileName(dir);
                        Utils.DirectoryCopy(dir, Path.Combine(workingDirectory, dirName), true);
                    }
                }
                catch (Exception exceptionCaught)
                {
                    Utils.HandleException(exceptionCaught, false);
                }
            }
            // Database exports and the database backup share this directory; restore checks its
            // top level for the database files.
            string dirWithDbFiles = Path.Combine(workingDirectory, "Database");
            try
            {
                // Once the database is updated, we cannot update 'old' files anymore.
                // Therefor, create Xml files with all information from the DB
                // methods
                string workDir = Path.Combine(dirWithDbFiles, "Methods");
                // Method, user and automation exports each get their own subdirectory under
                // Database.
                Utils.CreateDirectories(workDir);
                // Only IOException is caught per method; any other exception ends all remaining
                // exports and is handled by the outer catch.
                foreach (var methodSetting in _repository.GetAllMethodSettings())
                {
                    try
                    {
                        BaseMethod.SaveMethod(methodSetting, workDir);
                    }
                    catch (IOException eIo)
                    {
                        Utils.HandleException(eIo, false);
                    }
                }

                // Users
                workDir = Path.Combine(dirWithDbFiles, "Users");
                Utils.CreateDirectories(workDir);
                foreach (var user in _repository.GetAllUserSettings())
                {
                    try
                    {
                        // Each user file is named from the user's name turned into a valid file
                        // name, with an .xml extension.
                        string fileName = Utils.mkValidFileName(user.Name, ".xml");
                        XmlUtils.XmlWriteWithTypeInfoFile(Path.Combine(workDir, fileName), "User", user);
                    }
                    catch (IOException eIo)
                    {
                        Utils.HandleException(eIo, false);
                    }
                }

                workDir = Path.Combine(dirWithDbFiles, "Automation");
                Utils.CreateDirectories(workDir);
                // Export automation scripts, take last revision of all
                List<MACR_Automations> lmAutomations = this._repository.GetAllAutomations();
                // A null automation list skips the export but keeps the Automation directory that
                // was just created.
                if (lmAutomations != null)
                {
                    foreach (MACR_Automations automation in lmAutomations)
                    {
                        try
                        {
                            // The number is padded to three digits, so automation 7 gives a name
                            // starting with 007_, followed by the cleaned automation name and the
                            // script extension.
                            string fileName = Path.Combine(workDir, string.Format("{0:D3}_{1}",
                                                                  automation.MACR_AutomationNr,
                                                                  Utils.mkValidFileName(automation.MACR_AutomationName)))
                                         + AutomationHelper.extensionAutomationScript;
                            // Each automation is exported to its own file; the empty string and
                            // false are passed as given.
                            this._repository.ExportAutomation(fileName, automation, string.Empty, false);
                        }
                        catch (IOException eIo)
                        {
                            Utils.HandleException(eIo, false);
                        }
                    }
                }

            }
            catch (Exception exceptionCaught)
            {
                Utils.HandleException(exceptionCaught, false);
            }

            // The SQL backup is optional; when it is skipped, the Database directory holds only
            // the XML exports and restore will not touch the database.
            if (backupDatabase)
            {
                try
                {
                    // A failure here is logged and the tester, tweezer, camera and peripheral
                    // backups still run.
                    BackupDatabase(dirWithDbFiles);
                }
                catch (Exception exceptionCaught)
                {
                    Utils.HandleException(exceptionCaught, false);
                }
            }

            try
            {
                // Backup tester configuration.
                string workDir = Path.Combine(workingDirectory, "Sigma " + Utils.mkValidFileName(Tester.SerialNumber)); // does not need to start with PC
                // The tester's directory name includes its serial number; a null Tester fails
                // inside this try and is only logged.
                Utils.CreateDirectories(workDir);
                // The tester writes its complete configuration into its own directory.
                Tester.CompleteConfigurationBackup(workDir);
            }
            catch (Exception exceptionCaught)
            {
                Utils.HandleException(exceptionCaught, false);
            }

            //Backup all tweezers that support the interface
            if (!tweezers.IsNullOrEmpty())
            {
                // Backup tweezer configuration.
                string workDir = Path.Combine(workingDirectory, "Tweezers"); // does not need to start with PC
                // Only tweezers implementing ISupportsBackup are backed up, each into the shared
                // Tweezers directory. These calls have no try, so an exception leaves this method.
                foreach (ITweezer a in tweezers)
                {
                    if (a is ISupportsBackup s)
                    {
                        s.BackupConfigToDirectory(workDir);
                    }
                }
            }

            if (!cameras.IsNullOrEmpty())
            {
                // Backup camera configuration.
                string workDir = Path.Combine(workingDirectory, "Cameras"); // does not need to start with PC
                // Each camera backup has its own try so one failing camera does not stop the
                // others.
                foreach (ICameraApi a in cameras)
                {
                    try
                    {
                        a.Backup(workDir);
                    }
                    catch (Exception exceptionCaught)
                    {
                        Utils.HandleException(exceptionCaught, false);
                    }
                }
            }

            //backup (a copy) the content of the current log file to the directory in which receipts etc are created
            Utils.CopyCurrentLogFile(workingDirectory);

            //Backup info about connected hardware and Leadframeloader
            if (leadframeLoader != null)
            {
                // Every leadframe loader step is inside this try, so any error is logged and the
                // peripheral backup below still runs.
                try
                {
                    // Backup leadframe loader configuration.
                    string workDir = Path.Combine(workingDirectory, "Leadframe loader"); // does not need to start with PC
                    // When the loader exposes a serial number it is added to the directory name,
                    // for example "Leadframe loader" plus the cleaned serial.
                    if (leadframeLoader is IHasSerialNumber h)
                    {
                        workDir += " " + Utils.mkValidFileName(h.SerialNumber);
                    }

                    // A loader that backs itself up writes into the same directory that the file
                    // copies below use.
                    if (leadframeLoader is ISupportsBackup s)
                    {
                        try
                        {
                            s.BackupConfigToDirectory(workDir);
                        }
                        catch (Exception exceptionCaught)
                        {
                            Utils.HandleException(exceptionCaught, false);
                        }
                    }

                    // For a loader that stores files, the tester supplies the names of the config
                    // files to fetch; each is read from the loader and written under the same
                    // name.
                    if (leadframeLoader is IStoreFiles g)
                    {
                        Utils.CreateDirectories(workDir);

                        var lwConfigFilesInDeviceDirectory = Tester.GetConfigFilesLeadFrameLoader();
                        foreach (string configFileInDeviceDirectory in lwConfigFilesInDeviceDirectory)
                        {
                            try
                            {
                                // Each file has its own try, so one unreadable file does not stop
                                // the rest.
                                var configFile = g?.ReadAllBytes(configFileInDeviceDirectory);
                                var outputFileName = Path.Combine(workDir, configFileInDeviceDirectory);
                                File.WriteAllBytes(outputFileName, configFile);
                                Trace.WriteLine("Backed up to '" + outputFileName + "'");
                            }
                            catch (Exception exceptionCaught)
                            {
                                Utils.HandleException(exceptionCaught, false);
                            }
                        }
                    }
                }
                catch (Exception exceptionCaught)
                {
                    Utils.HandleException(exceptionCaught, false);
                }
            }

            //Backup peripherals if they support the interface
            List<IPeripheral> peripheralV = Peripherals;
            // With no peripheral list, no Peripherals directory is created.
            if (peripheralV != null)
            {
                // Configuration directories of all peripherals
                string workDir = Path.Combine(workingDirectory, "Peripherals"); // does not need to start with PC
                Directory.CreateDirectory(workDir);
                // Distinct removes repeated references to the same peripheral so each one is
                // backed up once.
                peripheralV = peripheralV.Distinct().ToList();
                foreach (IPeripheral p in peripheralV)
                {
                    // Only peripherals implementing IBackup are saved, as raw bytes from
                    // GetConfiguration.
                    if (p is IBackup b)
                    {
                        try
                        {
                            // Backup peripheral configuration.
                            var backuped = b.GetConfiguration();
                            // Names combine the peripheral name with the local time as
                            // year_month_day_hour_minute_second and a .bk extension, so repeated
                            // backups of the same peripheral do not overwrite each other unless
                            // made within the same second.
                            string fileName = Path.Combine(workDir, $"{p.Name}_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}.bk");
                            Utils.ReportProgress("Backing up to '" + fileName + "'");
                            // Progress is reported before and after the write, so a failure shows
                            // which file was being written.
                            File.WriteAllBytes(fileName, backuped);
                            Utils.ReportProgress("Backed up to '" + fileName + "'");
                        }
                        catch (Exception exceptionCaught)
                        {
                            Utils.HandleException(exceptionCaught, false);
                        }
                    }
                }
            }
        }
    }
}
