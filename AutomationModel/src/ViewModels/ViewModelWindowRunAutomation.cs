using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AutomationModel.Entries;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Runs an automation for the run window through AutomationServices, and offers start, pause,
    /// resume and stop.
    /// Progress and messages are read from the indexed automation and the run settings.
    /// </summary>
    public class ViewModelWindowRunAutomation : SimpleINotifyPropertyChangedImplementation
    {
        private readonly string _startIndex;
        private CancellationTokenSource _tokenSource;
        private Task _runTask = Task.CompletedTask;
        private bool _isRunning;

        /// <summary>
        /// Started from the automation editor: the run starts as soon as the window is shown.
        /// </summary>
        public ViewModelWindowRunAutomation(Automation automation, string startIndex)
            : this(automation, startIndex, true)
        {
        }

        /// <summary>
        /// With startWhenShown false the run waits for PerformAutomation.
        /// A null startIndex runs the whole automation.
        /// </summary>
        public ViewModelWindowRunAutomation(Automation automation, string startIndex, bool startWhenShown)
        {
            Automation = automation;
            Tester = automation.GetTester();
            RunSettings = automation.ActiveRunSettings;
            StartWhenShown = startWhenShown;
            _startIndex = startIndex;

            // The editor (or SetCurrentAutomation) already built the indexed tree of this
            // automation; it is reused so the editor shows the progress of this run too.
            var indexed = ViewModelAutomationCommands.Instance.GetIndexedAutomation();
            if (indexed?.Item != automation)
            {
                IndexedAutomationEntryContainer container;
                automation.AutomationTreeStructureToIndexedAutomationTreeStructure(out container);
                indexed = container as IndexedAutomation;
            }
            IndexedAutomation = indexed;

            StartCommand = new RelayCommand(() => PerformAutomation(), "ViewModelWindowRunAutomation.Start");
            PauseCommand = new RelayCommand(() => Automation.ShouldPause = true, "ViewModelWindowRunAutomation.Pause");
            ResumeCommand = new RelayCommand(Resume, "ViewModelWindowRunAutomation.Resume");
            StopCommand = new RelayCommand(() => Stop("Automation stopped by operator"), "ViewModelWindowRunAutomation.Stop");
        }

        #region properties

        public Automation Automation { get; }
        public IndexedAutomation IndexedAutomation { get; }
        public RunSettings RunSettings { get; }
        public ITester Tester { get; }
        public bool StartWhenShown { get; }

        public string Title => Resources.Run_automation_titlebartext + " - " + Automation.AutomationName;

        /// <summary>
        /// Set by a remote close; the automation is then not saved when the window closes.
        /// </summary>
        public bool CloseWithoutSave { get; set; }

        public bool IsRunning
        {
            get { return _isRunning; }
            private set
            {
                _isRunning = value;
                OnPropertyChanged("IsRunning");
                OnPropertyChanged("CanStart");
            }
        }

        public bool CanStart => !IsRunning;

        public ICommand StartCommand { get; }
        public ICommand PauseCommand { get; }
        public ICommand ResumeCommand { get; }
        public ICommand StopCommand { get; }

        #endregion properties

        /// <summary>
        /// Starts the run on a background task and returns that task; a second call while running
        /// does nothing.
        /// </summary>
        public Task PerformAutomation()
        {
            if (IsRunning)
            {
                return _runTask;
            }
            if (!Automation.MachineReadyToMove())
            {
                Utils.MessageBoxImpl.MessageBoxShow(Resources.MachineStalled_text, Resources.MachineStalled_title, MessageBoxButton.OK);
                return _runTask;
            }

            IsRunning = true;
            _tokenSource = new CancellationTokenSource();
            Automation.ShouldPause = false;
            if (IndexedAutomation != null)
            {
                IndexedAutomation.AutomationStartIndex = _startIndex;
            }

            var description = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "PerformAutomation");
            _runTask = AutomationServices.RunAutomation(Tester, IndexedAutomation, Automation.AutomationName, RunSettings, description, false, _tokenSource.Token)
                .ContinueWith(t =>
                {
                    // The editor's later runs start from the beginning again.
                    if (IndexedAutomation != null)
                    {
                        IndexedAutomation.AutomationStartIndex = null;
                    }
                    IsRunning = false;
                });
            return _runTask;
        }

        /// <summary>
        /// Resumes a paused run as Model.ResumeCurrentAutomation does: refused while the machine
        /// cannot move. Clearing ShouldPause also clears OperatorActionRequiredToResume.
        /// </summary>
        public void Resume()
        {
            if (!Automation.MachineReadyToMove())
            {
                throw new RunAutomationException(Resources.MachineStalled_text, AutomationApplicationErrors.ErrorWhileMoving);
            }
            Automation.ShouldPause = false;
        }

        /// <summary>
        /// Cancels the run and stops the tester.
        /// </summary>
        public Task Stop(string message)
        {
            _tokenSource?.Cancel();
            var description = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "Stop");
            return AutomationServices.StopAutomation(Automation, message, description);
        }

        /// <summary>
        /// Called when the window closes: a running automation is stopped, and once the run has
        /// ended the automation is saved unless CloseWithoutSave is set.
        /// </summary>
        public void WindowClosing()
        {
            if (IsRunning)
            {
                Stop("Automation stopped, run window closed");
            }
            bool save = !CloseWithoutSave;
            _runTask.ContinueWith(t =>
            {
                _tokenSource?.Dispose();
                if (save)
                {
                    Automation.SaveAutomation();
                }
            });
        }
    }
}
