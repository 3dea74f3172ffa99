/*
 * Holds the state of one automation run: motion and camera parameters, caches, cancellation state
 * and a chain of status messages, and it opens and closes three monitor windows. All window work
 * is sent to the UI dispatcher through TaskServices.PerformInvokeDispatcherAction with wait set,
 * so callers on worker threads block until it is done. The fiducial monitor is created or reused
 * by ShowFiducialMonitor and closed after a delay by CleanupFiducialMonitorWindow, and a show
 * counter lets a later show cancel a pending close. The manual correction window is opened by
 * ShowImageProcessingManualCorrection, driven by LoadTestImageProcessingPosition, polled through
 * the IsManualCorrection queries and closed by CleanupManualCorrection. Setting
 * RunAutomationMessage pushes the earlier texts down through RunAutomationMessage1 to 4, giving a
 * history of five.
 */
using System;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged45;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using System.Collections.Generic;
using AutomationModel.Entries;
using WELRORA.BridgeInterfaces;
using System.Drawing;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

namespace AutomationModel
{
    /// <summary>
    /// Change notification comes from the base class through OnPropertyChanged, which only the
    /// message, font and IsContinuous properties raise.
    /// </summary>
    public sealed class RunSettings : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        public bool OverruleCameraFocusSettings { get; set; }

        public bool AutoFocus { get; set; }

        public int NrOfPicturesPerTravelDistance { get; set; }
        /// <summary>
        /// The distance where pictures are taken while looking for the correct sharpness index. The pictures are evenly distributed over this distance.
        /// </summary>
        public double TravelDistanceFindFocus { get; set; }

        /// <summary>
        /// Set when the fiducial window starts closing, and ShowFiducialMonitor then does nothing.
        /// Only the delayed close in CleanupFiducialMonitorWindow clears it again.
        /// </summary>
        bool doNotShowFiducialMonitor;
        /// <summary>
        /// When true, ShowImageProcessingMonitor returns at once. CleanupImageProcessWindow resets
        /// it to false.
        /// </summary>
        bool doNotShowImageProcessingMonitor;

        private System.Windows.Window fiducialMonitorWindow;
        /// <summary>
        /// Raised on the UI thread by each ShowFiducialMonitor call. CleanupFiducialMonitorWindow
        /// compares it before and after its delay to see whether a show happened in between.
        /// </summary>
        private int fiducialMonitorShowCount;
        /// <summary>
        /// Saved by ShowFiducialMonitor so WrapAroundFiducialMonitorNotShown can reopen the window
        /// with the same content. CleanupImageProcessWindow sets it to null.
        /// </summary>
        private IFiducialRecognitionApi currentFiducialAPI;
        /// <summary>
        /// Cleared by CleanupImageProcessWindow and by Dispose.
        /// </summary>
        private Fiducial currentFiducial;

        private WindowMonitorTestImageProcessing imageProcessingWindow;
        private ViewModelTestImageProcessingManualCorrection vmTestImageProcessingManualCorrection;
        private ViewWindowTestImageProcessingManualCorrection viewImageProcessingManualCorrection;

        /// <summary>
        /// The last name passed to ShowFiducialMonitor that was not null. A show with a null name,
        /// as in the reopen from WrapAroundFiducialMonitorNotShown, keeps the earlier title suffix.
        /// </summary>
        private string latestName;

        /// <summary>
        /// Was an error (exception) thrown during this run
        /// </summary>
        public bool ErrorOccurred;

        /// <summary>
        /// The barcode is moved out of the static cache into this run's dictionary, and the static
        /// value is set to null. A RunSettings created later therefore gets null, not the same
        /// barcode.
        /// </summary>
        public RunSettings()
        {
            CacheForFieldItems = new Dictionary<string, string>();
            CacheForFieldItems["BarcodeUsedToStartAutomation"] = CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation;
            CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation = null;
        }

        /// <summary>
        /// Blocks the caller for 500 ms and then schedules the close on a background task. Example:
        /// the count is 3 at cleanup, and a show within the next 2 s raises it to 4, so the delayed
        /// check fails and the window stays open with its content.
        /// </summary>
        public void CleanupFiducialMonitorWindow()
        {
            string callerName = nameof(CleanupFiducialMonitorWindow);
            if (fiducialMonitorWindow != null)
            {
                Thread.Sleep(500); //show for very short period, because the window was not visible for some reason
                if (fiducialMonitorWindow != null) // multiple cleanup calls could be received in the meantime
                {
                    // The close happens in the background after a further 2 s, so this method
                    // returns while the window is still open. A show call in that interval reuses
                    // the same window, and the delayed close is then skipped.
                    int showCountAtCleanup = fiducialMonitorShowCount;
                    // Windows must be closed on their own UI thread, so after the delay the close
                    // is sent to the dispatcher. The background task waits for it to finish.
                    TaskServices.RunTask(callerName, async () =>
                    {
                        await Task.Delay(2000);

                        // perform the actual close in the UI thread
                        WELRORA.Wpf.MVVM.TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            if (fiducialMonitorWindow != null && showCountAtCleanup == fiducialMonitorShowCount)
                            {
                                // Detaches the monitor control from this window before the window
                                // closes.
                                fiducialMonitorWindow.Content = null;
                                fiducialMonitorWindow?.Close();
                                doNotShowFiducialMonitor = false;
                                // With the field set to null, the next ShowFiducialMonitor builds
                                // a new window. Clearing the flag lets that show go ahead even if
                                // the user had closed this one.
                                fiducialMonitorWindow = null;
                            }
                        }, callerName, wait: true);

                    });
                }
            }
        }

        /// <summary>
        /// Runs the action with the fiducial monitor scheduled to close, and reopens it afterwards
        /// if it was open before. The close is delayed 2 s, so if the action ends sooner, the
        /// reopen raises the show count and the window simply stays. If the user had closed the
        /// window, the reopen does nothing because the flag is still set.
        /// </summary>
        public void WrapAroundFiducialMonitorNotShown(ITester tester, Action action)
        {
            bool fiducialMonitorWasOpen = false;
            if (fiducialMonitorWindow != null)
            {
                fiducialMonitorWasOpen = true;
            }

            CleanupFiducialMonitorWindow();

            action();

            if (fiducialMonitorWasOpen)
            {
                // A null name makes ShowFiducialMonitor reuse latestName. The api and fiducial are
                // the ones saved by the last show.
                ShowFiducialMonitor(tester, null, currentFiducialAPI, currentFiducial);
            }
        }

        public void ShowFiducialMonitor(ITester tester, string name, IFiducialRecognitionApi api, Fiducial fiducial)
        {
            if (doNotShowFiducialMonitor)
                return;

            // The name is recorded before the storage check, so latestName changes even while the
            // monitor is turned off in the run storage.
            if (name != null)
                latestName = name;
            else
                name = latestName;

            // When there is no RunAutomationStorage, the monitor is shown. The api and fiducial
            // are saved only when the window will be shown.
            if (RunAutomationStorage != null && !RunAutomationStorage.ShowFiducialMonitor)
            {
                return;
            }
            currentFiducialAPI = api;
            currentFiducial = fiducial;

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // Counting happens on the UI thread, so it is ordered with the check in the
                // delayed close, which also runs there.
                fiducialMonitorShowCount++;
                if (fiducialMonitorWindow == null)
                {
                    fiducialMonitorWindow = new System.Windows.Window();
                    fiducialMonitorWindow.Owner = null;
                    fiducialMonitorWindow.Title = Resources.Fiducial_recognition_progress;
                    fiducialMonitorWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    fiducialMonitorWindow.ShowInTaskbar = true;
                    fiducialMonitorWindow.Width = 800;
                    fiducialMonitorWindow.Height = 600;
                    fiducialMonitorWindow.Loaded += (s, e) =>
                    {
                        Trace.WriteLine("Fiducial window loaded");
                    };
                    fiducialMonitorWindow.Unloaded += (s, e) =>
                    {
                        Trace.WriteLine("Fiducial window unloaded");
                    };
                }


                // With an api, the content comes from the api for this fiducial's result, and a
                // null control keeps whatever the window showed before. Without an api, the tester
                // must implement IFindFiducialAPI or the cast throws. Its default control is used
                // only while the window is empty.
                if (api != null)
                {
                    UIElement userControlFiducialRecognitionProgress = api.GetImageProcessMonitorControl(fiducial.FiducialResult);
                    if (userControlFiducialRecognitionProgress != null)
                        fiducialMonitorWindow.Content = userControlFiducialRecognitionProgress;
                }
                else
                {
                    if (fiducialMonitorWindow.Content == null) // only apply the default if there is no user control
                    {
                        var ucFiducialRecognitionProgress = ((IFindFiducialAPI)tester).GetUserControlFiducialRecognitionProgress();
                        fiducialMonitorWindow.Content = ucFiducialRecognitionProgress;
                    }
                }
                // When the user closes the window, further shows are stopped until the delayed
                // cleanup resets the flag.
                fiducialMonitorWindow.Closing += (s, e) =>
                {
                    doNotShowFiducialMonitor = true;
                };
                fiducialMonitorWindow.Show();
                // The title is set after Show, with the name in brackets. Example: the name "F1"
                // gives the progress title followed by " [F1]", and a null name leaves the plain
                // title.
                fiducialMonitorWindow.Title = Resources.Fiducial_recognition_progress + (name == null ? null : " [" + name + "]");

                doNotShowFiducialMonitor = false;
            }, nameof(ShowFiducialMonitor), wait: true);
        }

        /// <summary>
        /// True means the run should stop. That happens when there is no tester, the tester is no
        /// longer running an automation, the token is None or cancellation was requested. A run
        /// must therefore set both Tester and a real token, or it counts as cancelled at once.
        /// </summary>
        public bool CancelAutomation()
        {
            // test for cancel button click, via ITester
            if (Tester == null || Tester.RunningAutomation == false)
                return true;

            // test for cancel button click, via cancellation token
            if (CancellationToken == CancellationToken.None || CancellationToken.IsCancellationRequested)
                return true;

            return false;
        }


        /// <summary>
        /// Also forgets the saved fiducial api and fiducial. A later reopen through
        /// WrapAroundFiducialMonitorNotShown then passes a null api and falls back to the tester's
        /// default control.
        /// </summary>
        public void CleanupImageProcessWindow()
        {
            currentFiducial = null;
            currentFiducialAPI = null;

            if (imageProcessingWindow != null)
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    imageProcessingWindow.Close();
                }, nameof(CleanupImageProcessWindow), wait: true);
            }
            imageProcessingWindow = null;
            doNotShowImageProcessingMonitor = false;
        }

        /// <summary>
        /// The window is created only once. Each call then loads the camera preview for the given
        /// api, which may be null, and the current WireDetect into it.
        /// </summary>
        public void ShowImageProcessingMonitor(ICameraApi cameraApi = null)
        {
            if (doNotShowImageProcessingMonitor)
                return;

            if (RunAutomationStorage != null && !RunAutomationStorage.ShowTestImageProcessingMonitor)
            {
                return;
            }

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                if (imageProcessingWindow == null)
                {
                    imageProcessingWindow = new WindowMonitorTestImageProcessing();
                    imageProcessingWindow.Show();
                }
                imageProcessingWindow.LoadCameraPreview(cameraApi);
                imageProcessingWindow.LoadWireDetect(WireDetect);
            }, nameof(ShowImageProcessingMonitor), wait: true);
        }


        /// <summary>
        /// After this the view model is gone, so IsManualCorrectionConfirmed and
        /// IsManualCorrectionSkipped return false and IsManualCorrectionCanceled returns true.
        /// </summary>
        public void CleanupManualCorrection()
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                viewImageProcessingManualCorrection.Close();
            }, nameof(CleanupManualCorrection), wait: true);
            viewImageProcessingManualCorrection = null;
            vmTestImageProcessingManualCorrection = null;         
        }

        /// <summary>
        /// Each call builds a new view model and window and replaces the references held here.
        /// </summary>
        public void ShowImageProcessingManualCorrection(ITester tester, IndexedAutomation indexedAutomation)
        {         
            // lossless transfer using vmTestImageProcessingManualCorrection
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // The view model is kept in a field because the IsManualCorrection queries and
                // LoadTestImageProcessingPosition read its state after this method returns.
                vmTestImageProcessingManualCorrection = new ViewModelTestImageProcessingManualCorrection(tester, indexedAutomation);                
                viewImageProcessingManualCorrection = new ViewWindowTestImageProcessingManualCorrection
                {
                    DataContext = vmTestImageProcessingManualCorrection
                };
          
                viewImageProcessingManualCorrection.Show();
            }, nameof(ShowImageProcessingManualCorrection), wait: true);
        }

        public bool IsManualCorrectionConfirmed()
        {
            if (vmTestImageProcessingManualCorrection == null)
            {
                return false;
            }
            return vmTestImageProcessingManualCorrection.IsConfirmed();
        }

        /// <summary>
        /// With no view model, the correction counts as cancelled, while the confirmed and skipped
        /// queries report false.
        /// </summary>
        public bool IsManualCorrectionCanceled()
        {
            if (vmTestImageProcessingManualCorrection == null)
            {
                return true;
            }
            return vmTestImageProcessingManualCorrection.IsCanceled();
        }

        /// <summary>
        /// Needs an open manual correction, because the view model is used without a null check.
        /// </summary>
        public void ClearSkip()
        {
            vmTestImageProcessingManualCorrection.ClearSkip();
        }

        public bool IsManualCorrectionSkipped()
        {
            if (vmTestImageProcessingManualCorrection == null)
            {
                return false;
            }
            return vmTestImageProcessingManualCorrection.IsSkipped();
        }

        /// <summary>
        /// The order matters: the position is set first, then the camera and overlay are set up for
        /// it, then correction starts. Without an open manual correction, the call does nothing.
        /// </summary>
        public void LoadTestImageProcessingPosition(TestImageProcessingPosition tip)
        {
            if (vmTestImageProcessingManualCorrection != null)
            {
                vmTestImageProcessingManualCorrection.TIP = tip;
                vmTestImageProcessingManualCorrection.InitializeCameraAndOverlay();
                vmTestImageProcessingManualCorrection.StartManualCorrection();
            }
        }

        /// <summary>
        /// If no image processing monitor is open, nothing is shown.
        /// </summary>
        public void ShowImageProcessingResultInMonitorWindow(TestImageProcessingPosition tip)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                imageProcessingWindow?.LoadWireDetectPosition(tip);
            }, nameof(ShowImageProcessingResultInMonitorWindow), wait: true);
        }

        /// <summary>
        /// This flag exists for the purpose of being able to switch the tool-to-camera difference use on and off, especially for test image processing work.
        /// </summary>
        public bool UseToolToCameraDifference { get; private set; } = true;

        /// <summary>
        /// See <see cref="UseToolToCameraDifference"/>.
        /// </summary>
        internal void TemporarilyDisableUseToolToCameraDifference(Action action)
        {
            // The finally block sets the flag back to true even if the action throws. It restores
            // true, not the earlier value, so a nested call turns it back on when its inner action
            // ends.
            this.UseToolToCameraDifference = false;
            try
            {
                action();
            }
            finally
            {
                this.UseToolToCameraDifference = true;
            }
        }

        bool _isContinuous;

        private IRemoteHost _remoteHost;
        private SerializableFontSettings _userActionRequiredFontSettings = new SerializableFontSettings();

        private CancellationToken _cancellationToken = CancellationToken.None;
        public bool StartedUnderRemoteControl;

        public ITester Tester;
        public IRemoteHost RemoteHost
        {
            get
            {
                // Cached on the first read that finds an IRemoteHost. While RemoteOnline is null
                // or of another type, the result stays null and is looked up again on the next
                // read.
                _remoteHost ??= RemoteHostParameters?.RemoteOnline as IRemoteHost;
                return _remoteHost;
            }
        }
        public User CurrentUser { get; set; }
        public RemoteHostParameters RemoteHostParameters;
        public Position CurrentOffset;
        public AutoHookParameters ActiveAutohookParameters;

        // Above fields are for old automation:

        //below fields for new automation

        public StagePosition CurrentStagePosition = StagePosition.Camera;//in most cases StagePosition.Camera, for some touch sensor other StagePosition
        public StagePosition CameraPosition;

        public byte[] CameraExposure;
        public Rectangle? CameraFocusArea;
        public Velocity MaxSpeed;
        public Velocity LowSpeed;
        public double SafeZHeight;
        public IWireDetect WireDetect { get; set; }
        public string HalconPath;
        public string Remark;
        public string PicturePath;

        /// <summary>
        /// Filled in the constructor with the barcode that started the automation.
        /// </summary>
        public IDictionary<string, string> CacheForFieldItems { get; private set; }

        public bool SkipTestMode;
        public bool Spread;//wire spreading should not be confused with lead frame spreading;
        public double? LowerLimitBeforeRun;

        public double TimeToWaitBetweenTwoTests; //built in when somebody is watching the machine and reporting on the unknown problems

        public double LeadFrameCurrentIndexX;
        public Position LeadFrameStartPosition;
        public IEvaluator Evaluator { get; set; }

        public JoystickEditMode EditMode;

        public string MeasurementPictureExtension;

        /// <summary>
        /// used for extra info which is showed next to the picture in the gallery (only used for saving in xml)
        /// </summary>
        public string AdditionalInfoAdditionalInfoForMeasurement { get; set; }
        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }
        public StripmapToAutomationMapping StripmapToAutomation { get; set; }

        public RunStorage RunAutomationStorage { get; set; }

        /// <summary>
        /// Oldest step of the message history. Each newer property pushes its old value here before
        /// taking a new one.
        /// </summary>
        private string _runAutomationMessage4;
        public string RunAutomationMessage4
        {
            get => _runAutomationMessage4;
            set
            {
                if (_runAutomationMessage4 != value)
                {
                    _runAutomationMessage4 = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _runAutomationMessage3;
        public string RunAutomationMessage3
        {
            get => _runAutomationMessage3;
            set
            {
                if (_runAutomationMessage3 != value)
                {
                    // The old value moves down before the new one is stored. If the lower level
                    // already holds that text, it does not change and the chain stops there.
                    RunAutomationMessage4 = _runAutomationMessage3;
                    _runAutomationMessage3 = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _runAutomationMessage2;
        public string RunAutomationMessage2
        {
            get => _runAutomationMessage2;
            set
            {
                if (_runAutomationMessage2 != value)
                {
                    RunAutomationMessage3 = _runAutomationMessage2;
                    _runAutomationMessage2 = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _runAutomationMessage1;
        public string RunAutomationMessage1
        {
            get => _runAutomationMessage1;
            set
            {
                if (_runAutomationMessage1 != value)
                {
                    RunAutomationMessage2 = _runAutomationMessage1;
                    _runAutomationMessage1 = value;
                    OnPropertyChanged();
                }
            }
        }

        string _runAutomationMessage;
        /// <summary>
        /// Example: setting "A" and then "B" leaves RunAutomationMessage at "B" and
        /// RunAutomationMessage1 at "A", while the lower levels take the values pushed down from
        /// above. Setting the same text again shifts nothing.
        /// </summary>
        public string RunAutomationMessage
        {
            get { return _runAutomationMessage; }
            set
            {
                if (_runAutomationMessage != value)
                {
                    RunAutomationMessage1 = _runAutomationMessage;
                    _runAutomationMessage = value;
                    OnPropertyChanged();
                }

                // Every non-empty assignment is logged, even when the value did not change.
                if (!string.IsNullOrEmpty(value))
                {
                    AutomationLogging.LogAutomation("Run => " + value);
                }
            }
        }

        private string _logAutomationMessage;
        public string LogAutomationMessage
        {
            get { return _logAutomationMessage; }
            set
            {
                if (_logAutomationMessage != value)
                {
                    _logAutomationMessage = value;
                    OnPropertyChanged();
                }

                // Unlike the other messages, every assignment is logged, including null or empty
                // values.
                AutomationLogging.LogAutomation("Log => " + value);
            }
        }

        string _userActionRequiredMessage;
        public string UserActionRequiredMessage
        {
            get { return _userActionRequiredMessage; }
            set
            {
                if (_userActionRequiredMessage != value)
                {
                    _userActionRequiredMessage = value;
                    OnPropertyChanged();
                }

                // Logged on every non-empty assignment, whether or not the value changed.
                if (!string.IsNullOrEmpty(value))
                {
                    AutomationLogging.LogAutomation("Action => " + value);
                }
            }
        }

        public SerializableFontSettings UserActionRequiredFontSettings
        {
            get { return _userActionRequiredFontSettings; }
            // Notifies on every assignment, even when the same settings object is set again.
            set { _userActionRequiredFontSettings = value; OnPropertyChanged(); }
        }

        public bool IsContinuous
        {
            get { return _isContinuous; }
            set
            {
                if (_isContinuous != value)
                {
                    _isContinuous = value;
                    OnPropertyChanged();
                }
            }
        }

        public IAutomationContainerControl BaseControl { get; set; }

        /// <summary>
        /// Changing the token raises no property change. CancelAutomation reads it on each call.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get { return _cancellationToken; }
            set
            {
                if (_cancellationToken != value)
                {
                    _cancellationToken = value;
                }
            }
        }
        /// <summary>
        /// Only the saved fiducial is released here. Windows are closed by the cleanup methods, not
        /// by Dispose.
        /// </summary>
        public void Dispose()
        {
            currentFiducial = null;
        }
    }
}
