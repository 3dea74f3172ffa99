/*
 * Holds the root of an automation tree: a container of entries that is read from XML bytes, linked
 * to a tester and to host services, and written back to bytes for saving.
 * GetAutomationFromByteArray loads it and then calls ConvertLegacyEntries, attaches the tester,
 * rebuilds parent links and container lists, and fills the known-name store used for default entry
 * names. SetAutomationModelServices then fills ActiveRunSettings and the sample definitions from
 * the host. Execute prepares a run: it advances the run number, resets samples and matrix
 * locations, and can test every camera. The pause and operator flags raise property-change
 * notifications for bound views, and a second small container type adds a name and a description.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Root container that is also its own container reference. Entries reach the run settings,
    /// tester, choices and entry names through the overrides below.
    /// </summary>
    [Serializable]
    public class Automation : AutomationEntryContainer, IAmContainerReference
    {
        /// <summary>
        /// Runtime-only state. The public properties over these fields are marked XmlIgnore, so
        /// none of it is written to the automation XML.
        /// </summary>
        private bool _operatorActionRequiredToResume;
        private bool _waitingOnOperatorConfirmation;
        private bool _shouldPause;
        private bool _isPaused;
        /// <summary>
        /// If the operator needs to take any action to resume should be set to True
        /// </summary>
        [XmlIgnore]
        public bool OperatorActionRequiredToResume
        {
            get => _operatorActionRequiredToResume;
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value again
                // stays silent. The other flag setters in this class follow the same pattern.
                if (_operatorActionRequiredToResume != value)
                {
                    _operatorActionRequiredToResume = value;
                    OnPropertyChanged("OperatorActionRequiredToResume");
                }
            }
        }
        /// <summary>
        /// When set to True, waiting for user feedback to continue
        /// </summary>
        [XmlIgnore]
        public bool WaitingOnOperatorConfirmation
        {
            get => _waitingOnOperatorConfirmation;
            set
            {
                if (_waitingOnOperatorConfirmation != value)
                {
                    _waitingOnOperatorConfirmation = value;
                    OnPropertyChanged("WaitingOnOperatorConfirmation");
                }
            }
        }

        [XmlIgnore]
        public bool ShouldPause
        {
            get => _shouldPause;
            set
            {
                if (_shouldPause != value)
                {
                    _shouldPause = value;
                    OnPropertyChanged("ShouldPause");
                    // Clearing the pause request also clears OperatorActionRequiredToResume, which
                    // raises its own notification if it was set. Setting ShouldPause to true
                    // leaves that flag as it is.
                    if (!_shouldPause)
                    {
                        OperatorActionRequiredToResume = false;
                    }
                }
            }
        }

        [XmlIgnore]
        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    OnPropertyChanged("IsPaused");
                }
            }
        }
        /// <summary>
        /// Assigned only in SetAutomationModelServices and null until then. While it is null, the
        /// ?. calls make saving and name lookup do nothing.
        /// </summary>
        [XmlIgnore]
        public IAutomationModelServices AutomationModelServices { get; private set; }
        /// <summary>
        /// Created in the constructor and handed to entries through GetActiveRunSettings. Dispose
        /// disposes it and sets it to null.
        /// </summary>
        [XmlIgnore]
        public RunSettings ActiveRunSettings { get; set; }
        /// <summary>
        /// Maps each accepted sample definition number to its display name.
        /// SetAutomationModelServices rebuilds it together with SampleDefinitions, so its keys
        /// match the DefinitionNr values there.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> Choices = new Dictionary<int, string>();
        /// <summary>
        /// Contains samples of 'measure prober' 'Measure moving prober' or 'Measure Vision' entry's in the automation
        /// </summary>
        [XmlIgnore]
        public List<SampleDefinition> SampleDefinitions = new List<SampleDefinition>();
        /// <summary>
        /// bool to enable joystick button to create a test entry
        /// </summary>
        public bool TestJoystickButtonCreatesTestEntry
        {
            get => _testJoystickButtonCreatesTestEntry;
            set
            {
                if (_testJoystickButtonCreatesTestEntry != value)
                {
                    _testJoystickButtonCreatesTestEntry = value;
                    OnPropertyChanged("TestJoystickButtonCreatesTestEntry");
                }
            }
        }

        /// <summary>
        /// Unlike the other joystick flags, this one starts as true. XML that lacks the element
        /// leaves it true after deserialization.
        /// </summary>
        bool _testJoystickButtonCreatesTestAtPositionEntry = true;
        public bool TestJoystickButtonCreatesTestAtPositionEntry
        {
            get => _testJoystickButtonCreatesTestAtPositionEntry;
            set
            {
                if (_testJoystickButtonCreatesTestAtPositionEntry != value)
                {
                    _testJoystickButtonCreatesTestAtPositionEntry = value;
                    OnPropertyChanged("TestJoystickButtonCreatesTestAtPositionEntry");
                }
            }
        }        
        /// <summary>
        /// bool to enable joystick button to create an image processing entry
        /// </summary>
        public bool TestJoystickButtonCreatesTestImageProcessingEntry
        {
            get => _testJoystickButtonCreatesTestImageProcessingEntry;
            set
            {
                if (_testJoystickButtonCreatesTestImageProcessingEntry != value)
                {
                    _testJoystickButtonCreatesTestImageProcessingEntry = value;
                    OnPropertyChanged("TestJoystickButtonCreatesTestImageProcessingEntry");
                }
            }
        }
        /// <summary>
        /// use settings from the settings file will be overruled
        /// </summary>
        public bool UseTableMapping
        {
            get => _useTableMapping;
            set
            {
                if (_useTableMapping != value)
                {
                    _useTableMapping = value;
                    OnPropertyChanged("UseTableMapping");
                }
            }
        }
        /// <summary>
        /// use settings from the settings file will be overruled
        /// </summary>
        public bool UseConcentricityCorrection
        {
            get => _useConcentricityCorrection;
            set
            {
                if (_useConcentricityCorrection != value)
                {
                    _useConcentricityCorrection = value;
                    OnPropertyChanged("UseConcentricityCorrection");
                }
            }
        }

        /// <summary>
        /// The tester specific default settings are set: AutomationMixedDefaults, UseTableMapping, UseConcentricityCorrection.
        /// </summary>
        public bool TesterSpecificDefaultsSet
        {
            get => _testerSpecificDefaultsSet;
            set
            {
                if (_testerSpecificDefaultsSet != value)
                {
                    _testerSpecificDefaultsSet = value;
                    OnPropertyChanged("TesterSpecificDefaultsSet");
                }
            }
        }
        /// <summary>
        /// When starting an automation all available cameras should be verified to be still functional. If the verification of any camera fails, the automation will not start.
        /// </summary>
        public bool VerifyAllCameras
        {
            get => _verifyAllCameras;
            set
            {
                if (_verifyAllCameras != value)
                {
                    _verifyAllCameras = value;
                    OnPropertyChanged("VerifyAllCameras");
                }
            }
        }
        /// <summary>
        /// How and where run specific information (mostly setting information) is store on an active automation.
        /// </summary>
        public RunStorage RunAutomationStorage
        {
            get => _runAutomationStorage;
            set 
            {
                // A null assignment is ignored, so the storage is never null. ActiveRunSettings
                // keeps its own reference to the storage, which is why loading copies the new
                // instance across after deserialization.
                if (value != null)
                {
                    _runAutomationStorage = value;
                    OnPropertyChanged("RunAutomationStorage");
                }
            }
        }
        /// <summary>
        /// Contains all used shape models by name 
        /// </summary>
        public SerializableDictionary<string, byte[]> ShapeModelDictionary
        {
            // Can be null after deserialization when the XML has no models.
            // SetAutomationModelServices then creates an empty dictionary.
            get => _shapeModelDictionary;
            set => _shapeModelDictionary = value;
        }

        public bool AutoSaveAutomation
        {
            get => _autoSaveAutomation;
            set
            {
                if (_autoSaveAutomation != value)
                {
                    _autoSaveAutomation = value;
                    OnPropertyChanged("AutoSaveAutomation");
                }
            }
        }
        /// <summary>
        /// The backing field starts at 300. The value is only stored and notified here.
        /// </summary>
        public double AutomationSaveInterval
        {
            get => _automationSaveInterval;
            set
            {
                if (_automationSaveInterval != value)
                {
                    _automationSaveInterval = value;
                    OnPropertyChanged("AutomationSaveInterval");
                }
            }
        }
        /// <summary>
        /// EntryExecuted is raised with the finished entry as sender, not the automation.
        /// NumberOfEntriesDetermined carries a count, and AutomationChanged fires whenever a child
        /// reports a change.
        /// </summary>
        public event EventHandler EntryExecuted; 
        public event EventHandler<int> NumberOfEntriesDetermined;
        public event EventHandler AutomationChanged;

        /// <summary>
        /// Keeps track of the knownnames in order to create user friendly/descriptive default names for new entries...
        /// </summary>
        private List<string> _knownNameStore = new List<string>();
        /// <summary>
        /// A public field rather than a property so GetAutomationSettings can fill it as an out
        /// argument. Being public, it is also serialized.
        /// </summary>
        public string AutomationName;
        private bool _testJoystickButtonCreatesTestEntry;
        private bool _testJoystickButtonCreatesTestImageProcessingEntry;
        private bool _useTableMapping;
        private bool _useConcentricityCorrection;
        private bool _testerSpecificDefaultsSet;
        private bool _verifyAllCameras;
        private SerializableDictionary<string, byte[]> _shapeModelDictionary;
        private bool _autoSaveAutomation;
        private double _automationSaveInterval = 300d;
        /// <summary>
        /// Built once by GetSerializer and shared by all instances, so the assembly type scan and
        /// serializer construction run only once per process.
        /// </summary>
        private static XmlSerializer? _xmlSerializer;

        private RunStorage _runAutomationStorage = new RunStorage();
        private bool _disposed;

        /// <summary>
        /// Links the new run settings to the initial storage object. Deserialization can replace
        /// RunAutomationStorage afterwards, so loading links the two again.
        /// </summary>
        public Automation()
        {
            ActiveRunSettings = new RunSettings
            {
                RunAutomationStorage = RunAutomationStorage
            };
        }

        /// <summary>
        /// IAmContainerReference members that are trivial at the root: no preparation for a
        /// position, never a fiducial, always accepts added entries, and no repeat counter to
        /// track.
        /// </summary>
        public void PrepareContainer(Position position)
        {
        }
        public AutomationEntryContainer GetContainer() => this;
        public bool IsFiducial() => false;
        public bool SupportsAdd() => true;

        public void ResetRepeatNr() { }
        public string? SetCurrentRepeatNr(int repeatNr) { return null; }

        #region Interface IAmContainerReference : General
        /// <summary>
        /// The root never lets an exception be swallowed to continue with the next leadframe.
        /// </summary>
        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException a)
        {
            return false;
        }
        public static Automation GetAutomationFromByteArray(byte[] MACR_Automation, ITester tester)
        {
            // Null or empty input fails with AutomationFileIsEmpty before any deserialization is
            // attempted.
            if (MACR_Automation.IsNullOrEmpty())
            {
                throw new RunAutomationException($"Automation file is empty", AutomationApplicationErrors.AutomationFileIsEmpty);
            }
            XmlSerializer serializer = GetSerializer();
            using (MemoryStream memorystreamautomation = new MemoryStream(MACR_Automation))
            {
                Automation returnAutomation = serializer.Deserialize(memorystreamautomation) as Automation;
                // Post-load steps: ConvertLegacyEntries runs first, then the tester, parent links,
                // container lists and known names are set up. Last, the run settings are pointed
                // at the deserialized storage, because the constructor linked them to a storage
                // object the serializer has since replaced.
                returnAutomation.ConvertLegacyEntries();
                returnAutomation.SetTester(tester);
                returnAutomation.UpdateParents();
                returnAutomation.LoadContainerLists();
                returnAutomation.BuildKnownNamesList();
                returnAutomation.ActiveRunSettings.RunAutomationStorage = returnAutomation.RunAutomationStorage;
                return returnAutomation;
            }
        }

        /// <summary>
        /// Runs the bytes through a full load, resets the run storage, optionally converts
        /// leadframe load entries, and serializes again; the temporary automation is disposed at
        /// the end. The loaded copy has no services attached, so GetByteArray writes no temp file
        /// here.
        /// </summary>
        public static byte[] PrepareByteArrayForImportExport(byte[] MACR_Automation, ITester tester, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
        {
            using (var automation = GetAutomationFromByteArray(MACR_Automation, tester))
            {
                ImportExportServices.ResetRunStorage(automation);
                if (convertLeadframeLoadEntryToSetUseLeadframeEntries)
                {
                    ImportExportServices.ConvertAnyLeadframeLoadEntryToSetUseLeadframeEntries(automation);
                }
                return automation.GetByteArray();
            }
        }

        /// <summary>
        /// Sets WaitingOnOperatorConfirmation for the duration of the action and restores the
        /// previous value in finally, even if the action throws. Nested calls therefore leave an
        /// outer true value in place. A null action returns without touching the flag.
        /// </summary>
        internal void WrapAroundWaitingOnOperatorConfirmation(Action action)
        {
            if (action == null)
            {
                return;
            }
            bool oldState = WaitingOnOperatorConfirmation;
            WaitingOnOperatorConfirmation = true;
            try
            {
                action();
            }
            finally { WaitingOnOperatorConfirmation = oldState; }
        }

        #endregion

        /// <summary>
        /// Passes each finished entry on to the EntryExecuted event.
        /// </summary>
        public override void OnEntryExecutionFinished(AutomationEntry entry)
        {
            OnEntryExecuted(entry);
        }

        /// <summary>
        /// Puts automation in byte Array and calls SaveAutomation that is subscribed in the backupmanager to do the actual saving
        /// </summary>
        public override void SaveAutomation()
        {
            var automationstorage = GetByteArray();
            SaveAutomation(automationstorage);
        }
        /// <summary>
        /// Hands the bytes to the host services and does nothing when none are attached. An
        /// exception from the host goes to HandleException instead of propagating from here.
        /// </summary>
        internal void SaveAutomation(byte[] automationstorage)
        {
            try
            {
                AutomationModelServices?.SaveAutomation(automationstorage);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Serializes the whole tree with the shared serializer and traces its size and the time.
        /// When a name is known, it also writes a copy to the temp folder.
        /// </summary>
        public byte[] GetByteArray()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            XmlSerializer serializer = GetSerializer();
            using (MemoryStream memorystream = new MemoryStream())
            {
                try
                {
                    // A failed serialize is reported and then rethrown, so no partial XML
                    // document is returned or written to the temp file.
                    serializer.Serialize(memorystream, this);
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                    throw;
                }
                byte[] result = memorystream.ToArray();
                Trace.WriteLine($"Creating array {result.Length} [bytes] at: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");
                SaveXmlToFile(result, AutomationModelServices?.GetAutomationName());
                return result;
            }
        }

        /// <summary>
        /// Writes the file as &lt;temp&gt;/Automations/&lt;name&gt;.xml and creates the folder if
        /// needed. ChangeExtension replaces any existing extension, so "Run1.dat" becomes
        /// "Run1.xml" and "Run1" becomes "Run1.xml". A null name skips the write. Only
        /// UnauthorizedAccessException is caught; other IO errors reach the caller of GetByteArray.
        /// </summary>
        private static void SaveXmlToFile(byte[] bytestring, string? fileName)
        {
           
            if (fileName == null) return;
            fileName = Path.ChangeExtension(fileName, ".xml");
            var folder = Path.Combine(Utils.GetTempDirectory(), "Automations");
            Directory.CreateDirectory(folder);
            var completefilename = Path.Combine(folder, fileName);
            Trace.WriteLine("Saving automation to '" + completefilename + "'");
            try
            {
                File.WriteAllBytes(completefilename, bytestring);
                Trace.WriteLine("Automation saved to '" + completefilename + "'");
            }
            catch (UnauthorizedAccessException e)
            {
                e.HandleException();
            }
        }

        /// <summary>
        /// Lazily builds the serializer with Automation as the root type. Its extra known types are
        /// every exported type in this assembly with the Serializable flag, plus a fixed list, so
        /// derived entry types stored in lists can be written and read back.
        /// </summary>
        public static XmlSerializer GetSerializer()
        {
            if (_xmlSerializer == null)
            {
                // [Serializable] shows up as TypeAttributes.Serializable, so this picks up every
                // type marked like Automation itself.
                var serializableTypesInThisAssemby = Assembly.GetAssembly(typeof(Automation))
                    .GetExportedTypes()
                    .Where(t => (t.Attributes & TypeAttributes.Serializable)
                        .Equals(TypeAttributes.Serializable))
                    .ToList();
                var otherTypes = new List<Type>
                    {
                        // normal types
                        typeof(GradingRunSettings),
                        typeof(UseFiducialEntry),
                        typeof(Fiducial),
                        typeof(PatternEntry),
                        typeof(RepeatPatternEntry),
                        typeof(MatrixEntry),
                        typeof(MatrixElementEntry),
                        typeof(PatternReference),
                        typeof(SetFiducialEntry),
                        typeof(RunStorage),
                        typeof(AutoHookParameters)
                    };
                foreach (var type in otherTypes)
                {
                    serializableTypesInThisAssemby.Add(type);
                }
                _xmlSerializer = new XmlSerializer(typeof(Automation), serializableTypesInThisAssemby.ToArray());
            }
            return _xmlSerializer;
        }

        /// <summary>
        /// Builds the indexed mirror of the entry tree, depth first. Each child gets its position
        /// among its siblings (cnt) and its depth (level). Container children recurse with level +
        /// 1 and are added once their own children are filled; plain entries are added directly.
        /// Example: a root [A, Pattern{B, C}, D] yields A(0,0), Pattern(1,0) holding B(0,1) and
        /// C(1,1), then D(2,0).
        /// </summary>
        private static void RecurseContainers(IAmContainerReference? automation, int level, IndexedAutomationEntryContainer input, out IndexedAutomationEntryContainer output)
        {
            // output is the same object as input, so the two Add calls below fill the same list,
            // and the recursive call hands back the node it was given.
            output = input;
            // A null reference or a null entry list leaves the node empty.
            if (automation == null) return;
            var automationEntries = automation.AutomationEntries;
            if (automationEntries == null) return;
            var cnt = 0;
            foreach (var entry in automationEntries)
            {
                if (entry is IAmContainerReference childContainer)
                {
                    var newIndexedAutomationEntryContainer = new IndexedAutomationEntryContainer(cnt, level, childContainer) { Parent = input, };
                    RecurseContainers(childContainer, level + 1, newIndexedAutomationEntryContainer, out newIndexedAutomationEntryContainer);
                    output.ContainerItems.Add(newIndexedAutomationEntryContainer);
                }
                else
                {
                    var newIndexedAutomationEntry = new IndexedAutomationEntry(cnt, level, entry) { Parent = input, };
                    input.ContainerItems.Add(newIndexedAutomationEntry);
                }
                cnt++;
            }
        }
        /// <summary>
        /// Builds the indexed tree under an IndexedAutomation and registers it with the command
        /// view-model singleton before boundaries are calculated. The cast succeeds because
        /// RecurseContainers returns the root object it was given.
        /// </summary>
        public void AutomationTreeStructureToIndexedAutomationTreeStructure(out IndexedAutomationEntryContainer indexedautomation)
        {//Get the indexed automation used for joystick programming
            RecurseContainers(this, 0, new IndexedAutomation(this), out indexedautomation);
            ViewModels.ViewModelAutomationCommands.Instance.SetIndexedAutomation(indexedautomation as IndexedAutomation);

            //after loading these boundries need to be set.
            Helpers.CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(indexedautomation);
        }


        /// <summary>
        /// GetTester returns null once the run settings are gone, for example after Dispose.
        /// </summary>
        public override void ChildHasChanged() => AutomationChanged?.Invoke(this, EventArgs.Empty);
        public override Dictionary<int, string> GetChoices() => Choices;
        public override ITester? GetTester() => ActiveRunSettings?.Tester;
        /// <summary>
        /// Defaults to 0 and null when no services are attached; the number also stays 0 when the
        /// host returns none.
        /// </summary>
        public override void GetAutomationData(out int automationNr, out string automationName)
        {
            automationNr = 0;
            automationName = null;
            var servicesapi = AutomationModelServices;
            if (servicesapi != null)
            {
                var iAutomationNr = servicesapi.GetAutomationNr();
                if (iAutomationNr != null)
                {
                    automationNr = (int)iAutomationNr;
                }
                automationName = servicesapi.GetAutomationName();
            }
        }
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = false, bool error = false)
        {
            // Advances the run number before the other preparation steps. CorrectRunNumber is the
            // counterpart: it marks the run aborted and steps the number back.
            UpdateRunNumber();
            this.GetActiveRunSettings();

            // The move to safe Z height happens before the sample resets, the camera check and
            // location preparation.
            if (useSafeZHeight)
            {
                TesterServices.GotoSafeZHeight(ActiveRunSettings.Tester!, ActiveRunSettings, this.EasyAutomation);
            }

            ResetSampleDefinitions();
            ResetMatrixLocations();
            VerifyAllAvailableCameras();
            PrepareLocations(true);
        }

        internal override RunSettings? GetActiveRunSettings() => ActiveRunSettings;
        internal override RunStorage? GetRunStorage() => RunAutomationStorage;
        internal override void SetRunAutomationMessage(string message)
        {
            if (ActiveRunSettings != null)
            {
                ActiveRunSettings.RunAutomationMessage = message;
            }
        }
        internal override void SetLogAutomationMessage(string message)
        {
            if (ActiveRunSettings != null)
            {
                ActiveRunSettings.LogAutomationMessage = message;
            }
        }

        /// <summary>
        /// A null definition number matches nothing and yields null. Otherwise this returns the
        /// first definition with that number.
        /// </summary>
        internal override SampleDefinition? GetSampleDefinition(int? definitionNr) => SampleDefinitions.FirstOrDefault(s => definitionNr.HasValue && s.DefinitionNr == definitionNr.Value);
        internal override void SetUserActionRequiredMessage(string message)
        {
            if (ActiveRunSettings != null)
            {
                ActiveRunSettings.UserActionRequiredMessage = message;
            }
        }

        /// <summary>
        /// Moves the stage to the tool position only when enforce is set or the edit mode is not
        /// the automation editor. Even then, it moves only if the tester is not already there or
        /// its position is undefined, and a safe-Z move is passed as the error-restore action. The
        /// fiducial monitor and image process windows are cleaned up in every case.
        /// </summary>
        internal override void ToolPosition(bool enforce = false)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            if (enforce || runsettings.EditMode != JoystickEditMode.AutomationEditor)
            {
                //Safeguard to prevent moving toolpos, so not allowed in automationeditmode
                if (!tester.IsAtToolPosition || tester.CurrentStagePosition == StagePosition.Undefined)
                {
                    tester.SetStagePositionRestoreOnError(StagePosition.ToolPosition, () => { TesterServices.GotoSafeZHeight(tester, runsettings); });
                }
            }

            //Close fiducial monitor, 
            runsettings.CleanupFiducialMonitorWindow();
            runsettings.CleanupImageProcessWindow();
        }

        internal override string GetNextAvailableName(string prefix)
        {
            int i = 1;
            // Counts up from 1 and returns the first "prefix N" not in the known-name store; with
            // "Pattern 1" and "Pattern 2" taken this returns "Pattern 3". The store is finite, so
            // a free number is always found.
            while (_knownNameStore.Contains(prefix + " " + i.ToString()))
            {
                i++;
            }
            return prefix + " " + i.ToString();
        }

        /// <summary>
        /// Returns the live list, not a copy, so later additions and removals show through to
        /// callers.
        /// </summary>
        internal override IEnumerable<string> GetUnavailableNames()
        {
            return _knownNameStore;
        }

        /// <summary>
        /// Removes every matching entry. AddNameToKnownNames and BuildKnownNamesList keep the list
        /// free of duplicates anyway.
        /// </summary>
        internal override void RemoveNameFromKnownNames(string name)
        {
            _knownNameStore.RemoveAll((string n) => n == name);
        }
        internal override void AddNameToKnownNames(string name)
        {
            if (!_knownNameStore.Contains(name))
            {
                _knownNameStore.Add(name);
            }
        }

        #region PrepareForActiveRun

        /// <summary>
        /// Skipped in skip-test mode. Otherwise it starts a new run: RunNr goes up by one (7
        /// becomes 8), the aborted flag is cleared, and both measurement counters are zeroed.
        /// </summary>
        private void UpdateRunNumber()
        {
            if (ActiveRunSettings != null && !ActiveRunSettings.SkipTestMode && RunAutomationStorage != null)
            {
                RunAutomationStorage.RunNr++;
                RunAutomationStorage.AutomationAborted = false;
                RunAutomationStorage.TotalNrMeasurements = 0;
                RunAutomationStorage.TotalNrFailedMeasLastRun = 0;
            }
        }

        /// <summary>
        /// When VerifyAllCameras is set, takes a test picture with each computer-vision camera into
        /// test.png under PicturePath, deleting the file before and after each shot. The first
        /// failure stops the loop; if all succeed, the tool-position camera gets the same test. Any
        /// failure ends in RunAutomationException with CameraNotWorkingError, so the run does not
        /// start. Without a tester or run settings, nothing is checked.
        /// </summary>
        private void VerifyAllAvailableCameras()
        {
            if (VerifyAllCameras)
            {
                ITester tester = GetTester();
                RunSettings settings = GetActiveRunSettings();
                if (tester != null && settings != null)
                {
                    bool errors = false;
                    string failedcameras = null;
                    string temppath = Path.Combine(settings.PicturePath, "test.png");
                    var allCameras = tester.GetAllCamerasUsedForComputerVision();
                    if (allCameras != null && allCameras.Count() > 0)
                    {
                        foreach (var stagecamerapair in allCameras)
                        {
                            try
                            {
                                if (File.Exists(temppath))
                                {
                                    File.Delete(temppath);
                                }
                                // A pair without a camera is passed over by ?. and counts as a
                                // success.
                                stagecamerapair.Camera?.TakePicture(temppath);
                            }
                            catch (Exception e)
                            {
                                errors = true;
                                failedcameras = failedcameras == null ? string.Empty : failedcameras + ",";
                                e.HandleExpectedException();
                            }
                            finally
                            {
                                if (File.Exists(temppath))
                                {
                                    File.Delete(temppath);
                                }
                            }
                            // Stops at the first camera that fails; later cameras are not tested.
                            if (errors)
                            {
                                break;
                            }
                        }
                    }
                    // The tool-position camera is tested only when every vision camera passed.
                    if (!errors)
                    {
                        try
                        {
                            var camera = tester.CameraFromStagePosition(StagePosition.ToolPosition);
                            if (camera != null)
                            {
                                if (File.Exists(temppath)) File.Delete(temppath);
                                try
                                {
                                    camera.TakePicture(temppath);
                                }
                                catch (Exception e)
                                {
                                    errors = true;
                                    e.HandleExpectedException();
                                }
                                finally
                                {
                                    if (File.Exists(temppath)) File.Delete(temppath);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An error while looking up the tool-position camera is reported but
                            // does not fail the check; only a failed picture sets errors.
                            e.HandleExpectedException();
                        }
                    }
                    if (errors == true)
                    {
                        throw new RunAutomationException("Problem with camera('s) on the tester. Camera's with problems are: " + failedcameras, AutomationApplicationErrors.CameraNotWorkingError);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes UpdateRunNumber under the same skip-test-mode condition: it marks the run aborted
        /// and steps RunNr back, so 8 returns to 7.
        /// </summary>
        internal void CorrectRunNumber()
        {
            if (ActiveRunSettings == null)
            {
                return;
            }
            if (ActiveRunSettings != null && !ActiveRunSettings.SkipTestMode && RunAutomationStorage != null)
            {
                RunAutomationStorage.AutomationAborted = true;
                RunAutomationStorage.RunNr--;
            }
        }
        #endregion

        /// <summary>
        /// Resets only the last sequence numbers. ResetSampleDefinitions, used at run start, also
        /// restarts each method and clears the sample numbers.
        /// </summary>
        public void ResetSampleDefinitionCounters()
        {
            var sampledefinitions = SampleDefinitions;
            if ((sampledefinitions != null) && (sampledefinitions.Count > 0))
            {
                foreach (SampleDefinition sampledefinition in sampledefinitions)
                {
                    sampledefinition.ResetLastSequenceNumbers();
                }
            }
        }
        /// <summary>
        /// Stores the tester in the run settings, where GetTester reads it back.
        /// </summary>
        public void SetTester(ITester tester)
        {
            ActiveRunSettings.Tester = tester;
        }
        /// <summary>
        /// Attaches the host services and fills ActiveRunSettings from them: machine parameters
        /// when provided, remote host, automation and wire-detect settings, and base control, with
        /// the edit mode reset to Unlimited. It then rebuilds SampleDefinitions and Choices from
        /// the host's list. Finally it makes sure a shape model dictionary exists and shares that
        /// same instance with the run settings.
        /// </summary>
        public void SetAutomationModelServices(IAutomationModelServices automationModelServices)
        {
            this.AutomationModelServices = automationModelServices;
            if (automationModelServices.GetMachineParameters() is IMachineParameters machineParameters)
            {
                ActiveRunSettings.AdditionalInfoAdditionalInfoForMeasurement = machineParameters.AdditionalInfoForMeasurement;
                ActiveRunSettings.Evaluator = machineParameters.Evaluator;
                ActiveRunSettings.CurrentUser = machineParameters.CurrentUser;
            }

            ActiveRunSettings.RemoteHostParameters = automationModelServices.RemoteHostParameters;
            bool isContinuous;
            // Several run settings are public fields filled directly as out arguments. GetTester()
            // is read here, so a tester set earlier through SetTester is what the host receives.
            automationModelServices.GetAutomationSettings(GetTester(), out isContinuous, out ActiveRunSettings.SafeZHeight, out AutomationName, out ActiveRunSettings.LowSpeed, out ActiveRunSettings.MaxSpeed, out ActiveRunSettings.MeasurementPictureExtension);
            IWireDetect wireDetect;
            automationModelServices.GetWireDetectSettings(out wireDetect, out ActiveRunSettings.HalconPath, out ActiveRunSettings.PicturePath);
            ActiveRunSettings.WireDetect = wireDetect;
            ActiveRunSettings.IsContinuous = isContinuous;
            ActiveRunSettings.EditMode = JoystickEditMode.Unlimited;
            ActiveRunSettings.BaseControl = automationModelServices.GetBaseControl();
            int samplecount = automationModelServices.CountSampleDefinitions();
            // Both collections are cleared first, so calling this again replaces the samples
            // rather than adding to them.
            SampleDefinitions.Clear();
            Choices.Clear();//remove samples
            if (samplecount > 0)
            {
                for (int i = 0; i < samplecount; i++)
                {
                    SampleDefinition sampleDefinition = new SampleDefinition();
                    int definitionNr;
                    string definitionName;
                    IMethod method;
                    int? formNr;
                    long? defaultResultCodeNr;
                    double? forceRange;
                    automationModelServices.GetSampleDefinition(i, out definitionNr, out definitionName, out method, out formNr,out defaultResultCodeNr, out forceRange);
                    // Definitions numbered 0 or below, or without a method, are dropped.
                    // Dictionary.Add throws if a number is already present in Choices.
                    if (definitionNr > 0 && method != null)
                    {
                        sampleDefinition.DefinitionNr = definitionNr;
                        sampleDefinition.Method = method;
                        sampleDefinition.FormNr = formNr;
                        sampleDefinition.DefaultResultCodeNr = defaultResultCodeNr;
                        sampleDefinition.ForceRange = forceRange;
                        sampleDefinition.FixedSampleSize = method.FixedSampleSize;
                        sampleDefinition.SampleSize = method.SampleSize;
                        SampleDefinitions.Add(sampleDefinition);
                        Choices.Add(sampleDefinition.DefinitionNr, definitionName);
                    }
                }
            }
            // Handing the same instance to the run settings lets models added during a run end up
            // in the serialized automation.
            if (ShapeModelDictionary == null)
            {
                ShapeModelDictionary = new SerializableDictionary<string, byte[]>();
            }
            ActiveRunSettings.ShapeModelDictionary = ShapeModelDictionary;
        }

        /// <summary>
        /// Returns true only when a tester exists and is not stalled. Every other case returns
        /// false after writing a trace line.
        /// </summary>
        public bool MachineReadyToMove()
        {
            ITester tester = GetTester();
            if (tester != null)
            {
                if (!tester.MachineStalled)
                {
                    return true;
                }
                Trace.WriteLine("  -o-o- Machine stalled");
            }
            if (this.ActiveRunSettings == null)
            {
                Trace.WriteLine("  -o-o- No runsettings");
                return false;
            }
            Trace.WriteLine("  -o-o- No tester");
            return false;
        }

        protected override int GetAutomationDepth()
        => GetDepth();
        /// <summary>
        /// Entries ask the base container whether to pause, and the answer comes from ShouldPause.
        /// </summary>
        protected override bool IsPauseRequested() => ShouldPause;
        public virtual void OnNumberOfEntriesDetermined(int e) => NumberOfEntriesDetermined?.Invoke(this, e);
        protected virtual void OnEntryExecuted(AutomationEntry entry) => EntryExecuted?.Invoke(entry, EventArgs.Empty);
        #region Private Methods

        /// <summary>
        /// Called from Execute. For each definition, tells its method a new sample started, resets
        /// the method parameters, and clears the collected sample numbers.
        /// </summary>
        private void ResetSampleDefinitions()
        {
            if (SampleDefinitions != null)
            {
                if (SampleDefinitions.Count > 0)
                {
                    foreach (SampleDefinition sampleDefinition in SampleDefinitions)
                    {
                        sampleDefinition.Method.NewSampleStarted();
                        sampleDefinition.Method.ResetParameters();
                        sampleDefinition.ClearSampleNumbers();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the store from the names of the pattern, set-fiducial and matrix entries
        /// returned by GetEntriesOfType, without duplicates. After a load, GetNextAvailableName
        /// therefore skips names already in use.
        /// </summary>
        private void BuildKnownNamesList()
        {
            _knownNameStore = new List<string>();
            _knownNameStore.AddRange(this.GetEntriesOfType<PatternEntry>().Select((PatternEntry p) => p.Name));
            _knownNameStore.AddRange(this.GetEntriesOfType<SetFiducialEntry>().Select((SetFiducialEntry p) => p.Name));
            _knownNameStore.AddRange(this.GetEntriesOfType<MatrixEntry>().Select((MatrixEntry p) => p.Name));
            _knownNameStore = _knownNameStore.Distinct().ToList();
        }

        #region Dispose
        /// <summary>
        /// A second call returns at once. Managed disposal disposes the run settings and sets the
        /// reference to null, so members that read ActiveRunSettings see null afterwards; base
        /// disposal runs either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                this.ActiveRunSettings?.Dispose();
                ActiveRunSettings = null!;
            }
            _disposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }

    /// <summary>
    /// Container variant with a name and a description. Unlike the setters in Automation, these
    /// raise PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    [Serializable]
    public class AutomationContainerWithNameAndDescription
        : AutomationEntryContainer
    {
        private string _Name;
        private string _Description;
        public string Name
        {
            get => this._Name;
            set
            {
                this._Name = value;
                this.OnPropertyChanged("Name");
            }
        }
        public string Description
        {
            get => this._Description;
            set
            {
                this._Description = value;
                this.OnPropertyChanged("Description");
            }
        }
    }

}
