/*
 * Provides the WPF view model behind a fiducial editor dialog, which edits a working copy of a
 * fiducial set entry and copies it back to the caller's entry only when the user confirms and
 * validation passes. The constructor picks a camera stage position, copies the entry, chooses a
 * recognition API, and subscribes to entry and tester changes before building the commands.
 * Selecting or loading a fiducial applies its stored exposure, hands its image to the recognition
 * API, and moves the machine to it. Motion and camera work run inside the tester's automation
 * actions with a shared cancellation token. Teach results arrive through capture commands,
 * image-processing edits or the host control's save callback, and all of them end in the same
 * relative-offset calculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Services;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf;
using WELRORA.Wpf.MVVM;
using static WELRORA.UtilsManaged.Utils;
using static WELRORA.UtilsManaged45.Utils45;

namespace AutomationModel.ViewModels
{
  /// <summary>
  /// Edits four fiducial lists on a working copy: base and rotational operator fiducials, plus base
  /// and rotational recognition fiducials. It also acts as the data holder for the image-processing
  /// editor and as the callback target for the camera control.
  /// </summary>
  public sealed class ViewModelFiducialEditor : ViewModelBaseWithCancelation, IMustBeNotifiedWhenFiducialParametersSaved, IContainsImagingProcessData
  {
    #region Fields
    /// <summary>
    /// File name of the snapshot that is written under the run settings' HalconPath and later
    /// opened by the image-processing editor.
    /// </summary>
    private const string constHalconFileName = "halcon.png";
    private readonly ITester _tester;
    /// <summary>
    /// The caller's entry. It is read once in the constructor and written only by ConfirmEditor, so
    /// a cancelled dialog leaves it unchanged.
    /// </summary>
    private readonly SetFiducialEntry _fiducialEntry;
    private readonly IndexedAutomationEntry _indexedentry;
    private readonly RunSettings _runsettings;
    /// <summary>
    /// Set by ConfirmEditor even when validation then fails, so a true value means a confirm
    /// attempt was made, not that the copy-back happened.
    /// </summary>
    private bool _settingsConfirmed;
    private bool _showBaseOperatorFiducial;
    private bool _showRotationalOperatorFiducial;
    private bool _showBaseFiducial;
    private bool _showRotationalFiducial;
    private bool _showToolToCameraOffsetSettings;
    private bool _notBusy = true;
    private bool _showFiducialSettings = true;
    private IFiducialRecognitionApi _selectedFiducialApi;
    private bool _enableFiducialTracking;
    /// <summary>
    /// Serial number of the camera whose control was last returned by SelectedCameraControl, or
    /// null when no control was built. CameraChanged compares against it.
    /// </summary>
    private string _cameracontrolserialnumber;
    /// <summary>
    /// Holds the last built camera control when it implements the host interface. Tracking is
    /// switched on and off through it, and each null check makes those calls skip when no such
    /// control exists.
    /// </summary>
    private IFiducialRecognitionHostWindow _fiducialhost;
    private ICameraApi _selectedCamera;
    /// <summary>
    /// Starts at ToolPosition, so the constructor's call to UpdateSelectedStagePosition sees a
    /// change whenever the entry's camera position is anything else.
    /// </summary>
    private StagePosition _selectedStagePosition = StagePosition.ToolPosition;
    private string _halconPicturePathName;
    /// <summary>
    /// Backing store that the image-processing editor reads and writes through
    /// ImageProcessingProgram.
    /// </summary>
    private byte[] _imageProcessingData;
    #endregion
    #region Properties

    public bool NotBusy
    {
      get
      {
        return _notBusy;
      }
      set
      {
        if (_notBusy != value)
        {
          _notBusy = value;
          OnPropertyChanged();
        }
      }
    }

    public bool SettingsConfirmed
    {
      get
      {
        return _settingsConfirmed;
      }
      set
      {
        if (_settingsConfirmed != value)
        {
          _settingsConfirmed = value;
          OnPropertyChanged();
        }
      }
    }

    public bool ShowFiducialSettings
    {
      get
      {
        return _showFiducialSettings;
      }
      set
      {
        if (_showFiducialSettings != value)
        {
          _showFiducialSettings = value;
          OnPropertyChanged();
          // ShowCamera is computed from this flag and the other visibility flags, so every one of
          // those setters raises it as well.
          OnPropertyChanged("ShowCamera");
        }
      }
    }

    public bool ShowBaseOperatorFiducial
    {
      get
      {
        return _showBaseOperatorFiducial;
      }
      set
      {
        if (_showBaseOperatorFiducial != value)
        {
          _showBaseOperatorFiducial = value;
          OnPropertyChanged();
          OnPropertyChanged("ShowCamera");
        }
      }
    }

    public bool ShowRotationalOperatorFiducial
    {
      get
      {
        return _showRotationalOperatorFiducial;
      }
      set
      {
        if (_showRotationalOperatorFiducial != value)
        {
          _showRotationalOperatorFiducial = value;
          OnPropertyChanged();
          OnPropertyChanged("ShowCamera");
        }
      }
    }

    public bool ShowBaseFiducial
    {
      get
      {
        return _showBaseFiducial;
      }
      set
      {
        if (_showBaseFiducial != value)
        {
          _showBaseFiducial = value;
          OnPropertyChanged();
          OnPropertyChanged("ShowCamera");
        }
      }
    }

    public bool ShowRotationalFiducial
    {
      get
      {
        return _showRotationalFiducial;
      }
      set
      {
        if (_showRotationalFiducial != value)
        {
          _showRotationalFiducial = value;
          OnPropertyChanged();
          OnPropertyChanged("ShowCamera");
        }
      }
    }

    public bool ShowCamera
    {
      get
      {
        // True only when at least one fiducial section is shown and the entry uses a camera.
        // Changes to UseCamera reach this property through the entry handler set up in the
        // constructor.
        return (ShowBaseOperatorFiducial || ShowRotationalOperatorFiducial || ShowBaseFiducial || ShowRotationalFiducial) && FiducialEntry.UseCamera;
      }
    }

    public bool ShowReteachForBaseOperatorFiducial
    {
      get
      {
        // Reteach is offered only once the selected base operator fiducial holds a captured image,
        // which SaveBaseOperatorFiducial stores when a camera is used.
        if (SelectedBaseOperatorFiducial?.FiducialImage == null)
          return false;
        return true;
      }
    }

    public BaseFiducial SelectedBaseOperatorFiducial
    {
      get
      {
        return FiducialEntry.GetCurrentBaseOperatorFiducial();
      }
      set
      {
        // Values that are not in the list are ignored, which also covers the null a list control
        // may push while it refreshes. The entry stores only the index of the selected item.
        if (value != null && FiducialEntry.BaseOperatorFiducials.Contains(value))
        {
          FiducialEntry.SelectedBaseOperatorFiducial = FiducialEntry.BaseOperatorFiducials.IndexOf(value);
          OnPropertyChanged();
          OnPropertyChanged("ShowReteachForBaseOperatorFiducial");
          // Applying exposure and moving the machine can take a while, so they run on a background
          // task after the selection notifications have been raised.
          TaskServices.RunTask("ViewModelFiducialEditor.SelectedBaseOperatorFiducial", () =>
          {
            LoadFiducial(FiducialEntry.GetCurrentBaseOperatorFiducial());
            MoveToFiducial(FiducialEntry.FiducialCameraPosition, FiducialEntry.GetCurrentBaseOperatorFiducial());
          });
        }
      }
    }

    public BaseFiducial SelectedRotationalOperatorFiducial
    {
      get
      {
        return FiducialEntry.GetCurrentRotationalOperatorFiducial();
      }
      set
      {
        if (value != null && FiducialEntry.RotationalOperatorFiducials.Contains(value))
        {
          FiducialEntry.SelectedRotationalOperatorFiducial = FiducialEntry.RotationalOperatorFiducials.IndexOf(value);

          // Unlike the other selection setters, this one starts the background load and move
          // before raising its own change notification.
          TaskServices.RunTask("ViewModelFiducialEditor.SelectedRotationalOperatorFiducial", () =>
          {
            var currentFiducial = FiducialEntry.GetCurrentRotationalOperatorFiducial();
            LoadFiducial(currentFiducial);
            MoveToFiducial(FiducialEntry.FiducialCameraPosition, currentFiducial);
          });
          OnPropertyChanged();
        }
      }
    }

    public Fiducial SelectedBaseFiducial
    {
      get
      {
        return FiducialEntry.GetCurrentBaseFiducial();
      }
      set
      {
        if (value != null && FiducialEntry.BaseFiducials.Contains(value))
        {
          FiducialEntry.SelectedBaseFiducial = FiducialEntry.BaseFiducials.IndexOf(value);
          OnPropertyChanged();
          TaskServices.RunTask("ViewModelFiducialEditor.SelectedBaseFiducial", () =>
          {
            var currentFiducial = FiducialEntry.GetCurrentBaseFiducial();
            LoadFiducial(currentFiducial);
            MoveToFiducial(FiducialEntry.FiducialCameraPosition, currentFiducial);
          });
        }
      }
    }

    public Fiducial SelectedRotationalFiducial
    {
      get
      {
        return FiducialEntry.GetCurrentRotationalFiducial();
      }
      set
      {
        if (value != null && FiducialEntry.RotationalFiducials.Contains(value))
        {
          FiducialEntry.SelectedRotationalFiducial = FiducialEntry.RotationalFiducials.IndexOf(value);
          OnPropertyChanged();
          TaskServices.RunTask("ViewModelFiducialEditor.SelectedRotationalFiducial", () =>
          {
            var currentFiducial = FiducialEntry.GetCurrentRotationalFiducial();
            LoadFiducial(currentFiducial);
            MoveToFiducial(FiducialEntry.FiducialCameraPosition, currentFiducial);
          });
        }
      }
    }

    public bool ShowToolToCameraOffsetSettings
    {
      get
      {
        return _showToolToCameraOffsetSettings;
      }
      set
      {
        if (_showToolToCameraOffsetSettings != value)
        {
          _showToolToCameraOffsetSettings = value;
          OnPropertyChanged();
        }
      }
    }

    public IFiducialRecognitionApi SelectedFiducialApi
    {
      get
      {
        return _selectedFiducialApi;
      }
      set
      {
        bool performValidation = false;
        if (value != null)
        {
          // Compares the current API's FiducialTypeName with the new value's TypeName. A match
          // means nothing is reassigned or raised, but tracking is still recalculated below.
          if (_selectedFiducialApi?.FiducialTypeName != value.TypeName)
          {
            // Validation is done only when switching from one API to another. The first assignment
            // from FillFiducialApis finds the field null, so the stored fiducial data survive
            // opening the editor.
            if (_selectedFiducialApi != null)
              performValidation = true;
            else
              performValidation = false;
            _selectedFiducialApi = value;
            FiducialEntry.FiducialType = _selectedFiducialApi.TypeName;
            OnPropertyChanged();
          }
        }

        // APIs whose fiducial type name contains "Halcon" are used through the image-processing
        // editor, so live tracking is switched off for them. Switching to one also clears the
        // stored images as well as the parameters.
        if (_selectedFiducialApi?.FiducialTypeName?.Contains("Halcon") == true)
        {
          EnableFiducialTracking = false;
          if (performValidation)
            SetBaseAndRotationalFiducialsForFiducialApiImageProcessing();
        }
        else
        {
          EnableFiducialTracking = true;
          if (performValidation)
            SetBaseAndRotationalFiducialsForFiducialApiStandard();
        }
      }
    }

    public bool EnableFiducialTracking
    {
      get
      {
        return _enableFiducialTracking;
      }
      set
      {
        if (_enableFiducialTracking != value)
        {
          _enableFiducialTracking = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Enum.GetValues returns every StagePosition member, so the list also holds ToolPosition and
    /// Undefined.
    /// </summary>
    public Array AvailableStagePositions { get { return Enum.GetValues(typeof(StagePosition)); } }

    public StagePosition SelectedStagePosition
    {
      get
      {
        return _selectedStagePosition;
      }
      set
      {
        // A confirmation dialog is shown only when the entry already has a programmed
        // tool-to-camera offset, because only then can changing the camera position make that
        // offset stale.
        UpdateSelectedStagePosition(value, FiducialEntry?.ProgrammedToolToCameraOffset != null);
      }
    }

    /// <summary>
    /// Changes the stage position, and for any position other than ToolPosition also the entry's
    /// FiducialCameraPosition and the selected camera. Choosing ToolPosition changes only the local
    /// field and leaves the camera and the entry untouched.
    /// </summary>
    private void UpdateSelectedStagePosition(StagePosition value, bool giveWarning)
    {
      if (_selectedStagePosition != value)
      {
        StagePosition previousValue = _selectedStagePosition;
        _selectedStagePosition = value;
        if (_selectedStagePosition != StagePosition.ToolPosition)
        {
          // Kept so the entry can be restored when the user rejects the offset update in the
          // dialog.
          StagePosition previousFiducialCameraPosition = FiducialEntry.FiducialCameraPosition;
          FiducialEntry.FiducialCameraPosition = value;

          bool giveBack = false;
          // With giveWarning false the change is always accepted. This is how the constructor
          // applies the entry's stored position without prompting.
          if (giveWarning)
            giveBack = FiducialEntry.UpdateProgrammedToolToCameraOffsetWithDialog();
          else
            giveBack = true;

          if (giveBack)
          {
            try
            {
              // The camera is looked up from the new stage position. If the lookup throws, which
              // includes having no tester, the error is handled without rethrowing and the camera
              // is cleared, so the camera control then shows nothing.
              SelectedCamera = _tester.CameraFromStagePosition(_selectedStagePosition);
            }
            catch (Exception ex)
            {
              Utils.HandleExpectedException(ex, false, false);
              SelectedCamera = null;
            }
          }
          else
          {
            // On rejection both the local value and the entry go back to their previous values.
            // The notification is posted to the dispatcher so that it fires after the current
            // setter call returns, which lets a bound selector re-read the restored value.
            _selectedStagePosition = previousValue;
            FiducialEntry.FiducialCameraPosition = previousFiducialCameraPosition;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
              OnPropertyChanged(nameof(SelectedStagePosition));
            }));
          }
        }
        // Raised for every change, accepted or rejected.
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Builds a new camera and recognition-parameter control on each read, so each change
    /// notification for this property replaces the control shown in the view.
    /// </summary>
    public UIElement SelectedCameraControl
    {
      get
      {
        // No control is offered when there is no camera, when the tool is at the stage, or when
        // the stage is not at the entry's fiducial camera position. Clearing the serial number
        // makes CameraChanged report a change once a control can be built again.
        if (SelectedCamera == null || _tester.IsAtToolPosition || _tester.CurrentStagePosition != FiducialEntry.FiducialCameraPosition)
        {
          _cameracontrolserialnumber = null;
          return null;
        }
        var currentWindow = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
        // The control gets an evaluator that allows nothing for the active window, and this view
        // model as its data and save callback. The offset X/Y option follows the same tracking
        // flag.
        UIElement userControlCameraAndFiducialRecognitionParameters = _tester.GetUserControlCameraAndFiducialRecognitionParameters(UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(currentWindow), this, enableFiducialTracking: EnableFiducialTracking, useOffsetXY: EnableFiducialTracking, showUseDepthOfField: false);
        _fiducialhost = userControlCameraAndFiducialRecognitionParameters as IFiducialRecognitionHostWindow;
        if (_fiducialhost != null)
        {
          // Tracking is switched on only for the two recognition-fiducial sections.
          // Operator-fiducial sections always get it switched off.
          if (EnableFiducialTracking && (ShowBaseFiducial || ShowRotationalFiducial))
            _fiducialhost.EnableFiducialTracking();
          else
            _fiducialhost?.DisableFiducialTracking();
        }
        _cameracontrolserialnumber = SelectedCamera.SerialNumber;
        return userControlCameraAndFiducialRecognitionParameters;
      }
    }

    public ICameraApi SelectedCamera
    {
      get
      {
        return _selectedCamera;
      }
      set
      {
        // When no camera is set, any assignment is taken and raised, null included. Otherwise only
        // a different serial number counts as a change, so another object for the same camera is
        // ignored.
        if (_selectedCamera == null || _selectedCamera.SerialNumber != value?.SerialNumber)
        {
          _selectedCamera = value;
          OnPropertyChanged();
          OnPropertyChanged("SelectedCameraControl");
        }
      }
    }

    public string HalconPicturePathName
    {
      get
      {
        return _halconPicturePathName;
      }
      private set
      {
        _halconPicturePathName = value;
      }
    }

    /// <summary>
    /// The working copy bound by the view. It is filled from the caller's entry in the constructor
    /// and copied back by ConfirmEditor.
    /// </summary>
    public SetFiducialEntry FiducialEntry { get; } = new SetFiducialEntry();

    public List<IFiducialRecognitionApi> FiducialRecognitionApis { get; } = new List<IFiducialRecognitionApi>();

    public string FiducialEditorTitle
    {
      get
      {
        return Resources.ViewModelFiducialEditor_Title + " " + FiducialEntry.Name;
      }
    }

    /// <summary>
    /// Assigned from the run settings just before the image-processing editor opens. This class
    /// does not read it itself.
    /// </summary>
    public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

    public byte[] ImageProcessingProgram
    {
      get
      {
        return _imageProcessingData;
      }
      set
      {
        _imageProcessingData = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Always null. No direction is supplied to the image-processing editor.
    /// </summary>
    public bool? BlueDirection { get { return null; } }

    /// <summary>
    /// Plain stored values for the image-processing data contract. This class neither sets nor
    /// reads them.
    /// </summary>
    public double PixelDist { get; set; }

    public double TeachedAngle { get; set; }

    public bool IgnoreRotation { get; set; }

    public ICommand ConfirmEditorCommand { get; private set; }

    public ICommand StopCommand { get; private set; }

    public ICommand CancelEditorCommand { get; private set; }

    public ICommand ConfirmSensorSelectionCommand { get; private set; }

    public ICommand LoadBaseOperatorFiducialCommand { get; private set; }

    public ICommand InsertBaseOperatorFiducialCommand { get; private set; }

    public ICommand DeleteBaseOperatorFiducialCommand { get; private set; }

    public ICommand SaveBaseOperatorFiducialCommand { get; private set; }

    public ICommand ReteachFromBaseOperatorFiducialCommand { get; private set; }

    public ICommand LoadRotationalOperatorFiducialCommand { get; private set; }

    public ICommand InsertRotationalOperatorFiducialCommand { get; private set; }

    public ICommand DeleteRotationalOperatorFiducialCommand { get; private set; }

    public ICommand SaveRotationalOperatorFiducialCommand { get; set; }

    public ICommand LoadBaseFiducialCommand { get; private set; }

    public ICommand InsertBaseFiducialCommand { get; private set; }

    public ICommand DeleteBaseFiducialCommand { get; private set; }

    public ICommand InsertRotationalFiducialCommand { get; private set; }

    public ICommand DeleteRotationalFiducialCommand { get; private set; }

    public ICommand LoadRotationalFiducialCommand { get; private set; }

    public ICommand GotoFiducialCommand { get; private set; }

    public ICommand EditBaseImageProcessingFiducialCommand { get; private set; }
    public ICommand UpdateBaseImageProcessingFiducialCommand { get; private set; }

    public ICommand EditRotationalImageProcessingFiducialCommand { get; private set; }
    public ICommand UpdateRotationalImageProcessingFiducialCommand { get; private set; }

    public ICommand ImportBaseFiducialCommand { get; private set; }

    public ICommand ExportBaseFiducialCommand { get; private set; }

    public ICommand ImportRotationalFiducialCommand { get; private set; }

    public ICommand ExportRotationalFiducialCommand { get; private set; }

    public ICommand ZeroRelativePositionsInStatusBarCommand { get; private set; }
    #endregion Properties
    #region constructors

    public ViewModelFiducialEditor(SetFiducialEntry fiducialEntry, IndexedAutomationEntry indexedentry)
    {
      _fiducialEntry = fiducialEntry;
      _indexedentry = indexedentry;
      _tester = fiducialEntry.GetTester();
      _runsettings = fiducialEntry.GetActiveRunSettings();
      // An undefined camera position gets a default. Load is used when there is no tester or the
      // tester is at the tool position, otherwise the tester's current stage position, so the
      // editor opens where the stage already is.
      if (_fiducialEntry.FiducialCameraPosition == StagePosition.Undefined)
      {
        if (_tester == null || _tester.CurrentStagePosition == StagePosition.ToolPosition)
        {
          _fiducialEntry.FiducialCameraPosition = StagePosition.Load;
        }
        else
        {
          _fiducialEntry.FiducialCameraPosition = _tester.CurrentStagePosition;
        }
      }
      _fiducialEntry.VerifyBaseOperatorFiducials();
      _fiducialEntry.VerifyRotationalOperatorFiducials();
      // Attached before the copy below, so any notifications raised by that copy already reach
      // this handler.
      FiducialEntry.PropertyChanged += (s, e) =>
      {
        if (e.PropertyName == nameof(SetFiducialEntry.UseCamera))
          OnPropertyChanged(nameof(ShowCamera));
        if (e.PropertyName == nameof(SetFiducialEntry.PreferredSensorSerialNumber))
        {
          // A sensor change sets a tool-to-camera offset only when none is programmed yet, and
          // never overwrites an existing one.
          if (FiducialEntry.ProgrammedToolToCameraOffset == null)
            FiducialEntry.VerifyProgrammedToolToCameraoffsetAndSetIfNull();
        }
      };
      // Copies the caller's entry into the working copy. All later edits go to the copy, so the
      // original changes only on confirm.
      SetFiducialEntry.GetCopy(_fiducialEntry, FiducialEntry);
      // The APIs must be chosen before the stage position is applied, because SelectedFiducialApi
      // sets EnableFiducialTracking and the camera control built after the camera change reads
      // that flag.
      FillFiducialApis();
      UpdateSelectedStagePosition(fiducialEntry.FiducialCameraPosition, giveWarning: false);
      if (_tester != null)
      {
        _tester.PropertyChanged += (s, e) =>
        {
          // NotBusy is recomputed from both flags whenever either of them changes, so it is false
          // while the machine is busy or automation is running.
          if (e.PropertyName == nameof(ICameraControlBasic.MachineBusy) || e.PropertyName == nameof(IGeneralControlApi.RunningAutomation))
            NotBusy = !_tester.MachineBusy && !_tester.RunningAutomation;
        };
      }
      // Assumes the run settings are present. The snapshot path is fixed for the lifetime of the
      // editor.
      HalconPicturePathName = Path.Combine(_runsettings.HalconPath, constHalconFileName);
      InitCommands();
    }


    #endregion constructors

    #region Commands

    /// <summary>
    /// Confirm, cancel and go-to are built from factory methods that return the action, and most
    /// other commands bind private methods directly. Edit, import, export, zero and reteach use
    /// RelayCommand, and the rest use the async command wrappers.
    /// </summary>
    public override void InitCommands()
    {
      var ancestorName = nameof(ViewModelFiducialEditor);
      ConfirmEditorCommand = new DelegateCommand(ConfirmEditor(), debugname: $"{ancestorName}.{nameof(ConfirmEditor)}", showwatch: true);
      CancelEditorCommand = new DelegateCommand(CancelEditor(), debugname: $"{ancestorName}.{nameof(CancelEditor)}", showwatch: true);
      StopCommand = new RelayCommand(Cancel, debugname: $"{ancestorName}.{nameof(Cancel)}", showwatch: true);
      GotoFiducialCommand = new AsyncDelegateCommand(GotoFiducial(), debugname: $"{ancestorName}.{nameof(GotoFiducial)}");

      LoadBaseOperatorFiducialCommand = new AsyncRelayCommand(LoadBaseOperatorFiducial, debugname: $"{ancestorName}.{nameof(LoadBaseOperatorFiducial)}");
      InsertBaseOperatorFiducialCommand = new AsyncRelayCommand(InsertBaseOperatorFiducial, debugname: $"{ancestorName}.{nameof(InsertBaseOperatorFiducial)}");
      DeleteBaseOperatorFiducialCommand = new AsyncRelayCommand(DeleteBaseOperatorFiducial, debugname: $"{ancestorName}.{nameof(DeleteBaseOperatorFiducial)}");
      SaveBaseOperatorFiducialCommand = new AsyncRelayCommand(SaveBaseOperatorFiducial, debugname: $"{ancestorName}.{nameof(SaveBaseOperatorFiducial)}");
      ReteachFromBaseOperatorFiducialCommand = new RelayCommand(ReteachfromBaseOperatorFiducial, debugname: $"{ancestorName}.{nameof(ReteachFromBaseOperatorFiducialCommand)}");

      LoadRotationalOperatorFiducialCommand = new AsyncRelayCommand(LoadRotationalOperatorFiducial, debugname: $"{ancestorName}.{nameof(LoadRotationalOperatorFiducial)}");
      InsertRotationalOperatorFiducialCommand = new AsyncRelayCommand(InsertRotationalOperatorFiducial, debugname: $"{ancestorName}.{nameof(InsertRotationalOperatorFiducial)}");
      DeleteRotationalOperatorFiducialCommand = new AsyncRelayCommand(DeleteRotationalOperatorFiducial, debugname: $"{ancestorName}.{nameof(DeleteRotationalOperatorFiducial)}");
      SaveRotationalOperatorFiducialCommand = new AsyncRelayCommand(SaveRotationalOperatorFiducial, debugname: $"{ancestorName}.{nameof(SaveRotationalOperatorFiducial)}");

      LoadBaseFiducialCommand = new AsyncRelayCommand(LoadBaseFiducial, debugname: $"{ancestorName}.{nameof(LoadBaseFiducial)}");
      InsertBaseFiducialCommand = new AsyncRelayCommand(InsertBaseFiducial, debugname: $"{ancestorName}.{nameof(InsertBaseFiducial)}");
      DeleteBaseFiducialCommand = new AsyncRelayCommand(DeleteBaseFiducial, debugname: $"{ancestorName}.{nameof(DeleteBaseFiducial)}");

      LoadRotationalFiducialCommand = new AsyncRelayCommand(LoadRotationalFiducial, debugname: $"{ancestorName}.{nameof(LoadRotationalFiducial)}");
      InsertRotationalFiducialCommand = new AsyncRelayCommand(InsertRotationalFiducial, debugname: $"{ancestorName}.{nameof(InsertRotationalFiducial)}");
      DeleteRotationalFiducialCommand = new AsyncRelayCommand(DeleteRotationalFiducial, debugname: $"{ancestorName}.{nameof(DeleteRotationalFiducial)}");
      ConfirmSensorSelectionCommand = new AsyncRelayCommand(ConfirmSensorSelection, debugname: $"{ancestorName}.{nameof(ConfirmSensorSelection)}");

      EditBaseImageProcessingFiducialCommand = new RelayCommand(EditBaseImageProcessingFiducial, debugname: $"{ancestorName}.{nameof(EditBaseImageProcessingFiducial)}");
      UpdateBaseImageProcessingFiducialCommand = new AsyncRelayCommand(UpdateBaseImageProcessingFiducial, debugname: $"{ancestorName}.{nameof(UpdateBaseImageProcessingFiducial)}");
      EditRotationalImageProcessingFiducialCommand = new RelayCommand(EditRotationalImageProcessingFiducial, debugname: $"{ancestorName}.{nameof(EditRotationalImageProcessingFiducial)}");
      UpdateRotationalImageProcessingFiducialCommand = new AsyncRelayCommand(UpdateRotationalImageProcessingFiducial, debugname: $"{ancestorName}.{nameof(UpdateRotationalImageProcessingFiducial)}");

      ImportBaseFiducialCommand = new RelayCommand(ImportBaseFiducial, debugname: $"{ancestorName}.{nameof(ImportBaseFiducial)}");
      ExportBaseFiducialCommand = new RelayCommand(ExportBaseFiducial, debugname: $"{ancestorName}.{nameof(ExportBaseFiducial)}");

      ImportRotationalFiducialCommand = new RelayCommand(ImportRotationalFiducial, debugname: $"{ancestorName}.{nameof(ImportRotationalFiducial)}");
      ExportRotationalFiducialCommand = new RelayCommand(ExportRotationalFiducial, debugname: $"{ancestorName}.{nameof(ExportRotationalFiducial)}");
      ZeroRelativePositionsInStatusBarCommand = new RelayCommand(ZeroRelativePositionsInStatusBar, debugname: $"{ancestorName}.{nameof(ZeroRelativePositionsInStatusBar)}");
    }

    private Action<object> ConfirmEditor()
    {
      return (x) =>
      {
        // The command parameter is expected to be the dialog window. Any other parameter makes the
        // command do nothing.
        Window window = x as Window;
        if (window != null)
        {
          SettingsConfirmed = true;
          // Only a valid working copy is written back to the caller's entry and closes the window.
          // Otherwise the validation text is shown and the dialog stays open.
          if (FiducialEntry.FiducialParameterIsCorrect(out string validationresult))
          {
            SetFiducialEntry.GetCopy(FiducialEntry, _fiducialEntry);
            window.Close();
          }
          else
          {
            Utils.MessageBoxImpl.MessageBoxShow(window, validationresult, false);
          }
        }
      };
    }

    private Action<object> CancelEditor()
    {
      return (x) =>
      {
        Window window = x as Window;
        if (window != null)
        {
          window.Close();
        }
      };
    }

    private Action<object> GotoFiducial()
    {
      return (x) =>
      {
        var fid = x as BaseFiducial;
        if (fid != null)
        {
          // The move runs as a tester automation action with the editor's cancellation token, so
          // StopCommand can interrupt it.
          _tester.PerformAutomationAction(new Action(() =>
          {
            WrapAroundCancelation(() =>
            {
              FiducialEntry.MovetoFiducial(_indexedentry, fid, true, true);
            });
          }), true, GetCancelationToken());
        }
      };
    }
    /// <summary>
    /// Besides cancelling the token, stops motion and clears both busy flags, which also drives
    /// NotBusy back to true through the tester handler.
    /// </summary>
    protected override void Cancel()
    {
      base.Cancel();
      if (_tester.MachineBusy || _tester.RunningAutomation)
      {
        _tester.StopMotion();
        if (_tester.MachineBusy)
          _tester.MachineBusy = false;
        if (_tester.RunningAutomation)
          _tester.RunningAutomation = false;
      }
    }

    private void ConfirmSensorSelection()
    {
      WrapAroundCancelation(() =>
      {
        _tester.PerformAutomationAction(new Action(() =>
        {
          // The result of this call is not used here. Sensor selection and parameter checking then
          // run inside the automation action.
          FiducialEntry.GetActiveRunSettings();
          FiducialEntry.SelectSensor();
          FiducialEntry.CheckFiducialParameters();
          // Without a programmed offset one is set directly. An existing offset is updated through
          // a dialog, which is invoked on the UI thread, and any error it raises is handled
          // without rethrowing.
          if (FiducialEntry.ProgrammedToolToCameraOffset == null)
          {
            FiducialEntry.UpdateProgrammedToolToCameraOffset();
          }
          else
          {
            WpfControlExtensions.Invoke(new Action(() =>
            {
              try
              {
                FiducialEntry.UpdateProgrammedToolToCameraOffsetWithDialog();
              }
              catch (Exception ex)
              {
                Utils.HandleException(ex, false);
              }
            }));
          }
        }), true, GetCancelationToken());
      });
    }

    /// <summary>
    /// Marshalled to the UI thread because the host is a WPF control and callers run on background
    /// tasks. Errors are handled so that a load can continue.
    /// </summary>
    private void DisableFiducialEditor()
    {
      WpfControlExtensions.Invoke(new Action(() =>
      {
        try
        {
          _fiducialhost?.DisableFiducialTracking();
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex, false);
        }
      }));
    }

    private void EnableFiducialEditor()
    {
      WpfControlExtensions.Invoke(new Action(() =>
      {
        try
        {
          _fiducialhost?.EnableFiducialTracking();
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex, false);
        }
      }));
    }

    private void LoadBaseOperatorFiducial()
    {
      // Without a camera, loading an operator fiducial does nothing. Tracking is switched off
      // first because operator fiducials are taught by capture, not by recognition.
      if (FiducialEntry.UseCamera)
      {
        DisableFiducialEditor();
        var currentFiducial = FiducialEntry.GetCurrentBaseOperatorFiducial();
        LoadFiducial(currentFiducial);
        MoveToFiducial(FiducialEntry.FiducialCameraPosition, currentFiducial);
      }
    }

    private void InsertBaseOperatorFiducial()
    {
      // Numbered from the current count, so with two fiducials in the list the new one gets 3 and
      // becomes selected at index 2.
      var fiducial = new BaseFiducial($"{Resources.Base_Operator_Fiducial_Name}", (FiducialEntry.BaseOperatorFiducials.Count + 1));
      FiducialEntry.BaseOperatorFiducials.Add(fiducial);
      FiducialEntry.SelectedBaseOperatorFiducial = FiducialEntry.BaseOperatorFiducials.Count - 1;
      OnPropertyChanged("SelectedBaseOperatorFiducial");
    }

    private void DeleteBaseOperatorFiducial()
    {
      // Index 0 is never deleted, so at least one operator fiducial always remains. With index 2
      // selected, the selected item is removed and index 1 becomes selected.
      if (FiducialEntry.SelectedBaseOperatorFiducial > 0)
      {
        var idx = FiducialEntry.SelectedBaseOperatorFiducial - 1;
        FiducialEntry.BaseOperatorFiducials.Remove(FiducialEntry.GetCurrentBaseOperatorFiducial());
        FiducialEntry.SelectedBaseOperatorFiducial = idx;
        OnPropertyChanged("SelectedBaseOperatorFiducial");
      }
    }

    /// <summary>
    /// Stores the selected fiducial's position relative to the entry's start position. The result
    /// is start minus the current position plus the recognition offset in X and Y, start minus
    /// current in Z, and always 0 in P.
    /// </summary>
    private void SaveFiducialRelativeOffet(BaseFiducial operatorfiducial, double xoffset, double yoffset, bool isReverse = false)
    {
      Position current = _tester.GetPosition(true, true);
      Position start;
      // The parent's recorded fiducial result is preferred. If it did not succeed, the start comes
      // from the calculated move for the indexed item, with fiducials taken into account.
      var fiducialPosition = FiducialEntry.GetParent()?.GetFiducialPosition(_fiducialEntry.Name);
      if (fiducialPosition?.FiducialOk == true)
      {
        start = fiducialPosition.StartPosition;
      }
      else
      {
        start = CalculateMoveHelpersForIndexedItems.CalculateMove(_indexedentry, ignorefiducials: false);
      }
      Position offset = new Position();
      // Example: start (10, 20, 5), current (12, 18, 5) and xoffset 0.5 give the offset (-1.5, 2,
      // 0, 0).
      offset.x = start.x - current.x + xoffset;
      offset.y = start.y - current.y + yoffset;
      offset.z = start.z - current.z;
      offset.p = 0;
      Position translationtorawmachine = offset;
      // When the parent's fiducial result succeeded, the offset is mapped back to the uncorrected
      // machine frame with that result's rotation correction, leaving the P axis as it is.
      if (fiducialPosition?.FiducialOk == true)
      {
        translationtorawmachine = fiducialPosition.RotationCorrection.CalculateFiducialToOriginalPosition(translationtorawmachine, correctpAxis: false);
      }
      if (FiducialEntry.ProgrammedToolToCameraOffset == null)
      {
        operatorfiducial.RelativePositionOffset = translationtorawmachine;
      }
      else
      {
        // With a programmed tool-to-camera offset, it is added so that the stored value refers to
        // the tool and not the camera.
        operatorfiducial.RelativePositionOffset = Position.AddOffset(translationtorawmachine, FiducialEntry.ProgrammedToolToCameraOffset);
      }
      if (isReverse == true)
      {
        // The reverse flag negates every axis by subtracting the offset from an empty position.
        operatorfiducial.RelativePositionOffset = Position.SubtractOffset(new Position(), operatorfiducial.RelativePositionOffset);
      }
    }

    private async void ReteachfromBaseOperatorFiducial()
    {
      // Asks first, with No as the default, and does nothing unless the user answers Yes.
      if (MessageBoxResult.Yes == MessageBoxImpl.MessageBoxShow(Resources.ViewModelFiducialEditor_ReteachWarning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
      {
        await FiducialEntry.ReteachFromBaseOperatorFiducial(_indexedentry);
      }
    }

    private void SaveBaseOperatorFiducial()
    {
      var currentFiduical = FiducialEntry.GetCurrentBaseOperatorFiducial();
      if (currentFiduical != null)
      {
        // With a camera in use and available, the exposure and a PNG snapshot are stored.
        // Otherwise both are cleared, which also hides reteach for this fiducial.
        if (FiducialEntry.UseCamera && SelectedCamera != null)
        {
          currentFiduical.ExposureParameters = SelectedCamera.GetExposureParameters();
          currentFiduical.FiducialImage = BitmapToByteArray(SelectedCamera.TakePicture());
        }
        else
        {
          currentFiduical.ExposureParameters = null;
          currentFiduical.FiducialImage = null;
        }
        // The position is always recorded, with zero recognition offsets, because operator
        // fiducials are positioned by hand.
        SaveFiducialRelativeOffet(currentFiduical, 0, 0);
        OnPropertyChanged("SelectedBaseOperatorFiducial");
      }
    }

    private void LoadRotationalOperatorFiducial()
    {
      if (FiducialEntry.UseCamera)
      {
        DisableFiducialEditor();
        LoadFiducial(FiducialEntry.GetCurrentRotationalOperatorFiducial());
        MoveToFiducial(FiducialEntry.FiducialCameraPosition, FiducialEntry.GetCurrentRotationalOperatorFiducial());
      }
    }

    private void InsertRotationalOperatorFiducial()
    {
      var fiducial = new BaseFiducial($"{Resources.Rotational_Operator_Fiducial_Name}", (FiducialEntry.RotationalOperatorFiducials.Count + 1));
      FiducialEntry.RotationalOperatorFiducials.Add(fiducial);
      FiducialEntry.SelectedRotationalOperatorFiducial = FiducialEntry.RotationalOperatorFiducials.Count - 1;
      OnPropertyChanged("SelectedRotationalOperatorFiducial");
    }

    private void DeleteRotationalOperatorFiducial()
    {
      if (FiducialEntry.SelectedRotationalOperatorFiducial > 0)
      {
        var idx = FiducialEntry.SelectedRotationalOperatorFiducial - 1;
        FiducialEntry.RotationalOperatorFiducials.Remove(FiducialEntry.GetCurrentRotationalOperatorFiducial());
        FiducialEntry.SelectedRotationalOperatorFiducial = idx;
        OnPropertyChanged("SelectedRotationalOperatorFiducial");
      }
    }

    private void SaveRotationalOperatorFiducial()
    {
      var currentFiduical = FiducialEntry.GetCurrentRotationalOperatorFiducial();
      if (currentFiduical != null)
      {
        if (FiducialEntry.UseCamera && SelectedCamera != null)
        {
          currentFiduical.ExposureParameters = SelectedCamera.GetExposureParameters();
          currentFiduical.FiducialImage = BitmapToByteArray(SelectedCamera.TakePicture());
        }
        else
        {
          currentFiduical.ExposureParameters = null;
          currentFiduical.FiducialImage = null;
        }
        // The offset is stored negated only when no camera is used.
        SaveFiducialRelativeOffet(currentFiduical, 0, 0, isReverse: !FiducialEntry.UseCamera);
        OnPropertyChanged("SelectedRotationalOperatorFiducial");
      }
    }

    private void LoadBaseFiducial()
    {
      if (FiducialEntry.UseCamera)
      {
        // Tracking follows the flag chosen from the API type, and the host is updated before the
        // machine moves.
        if (EnableFiducialTracking)
          EnableFiducialEditor();
        else
          DisableFiducialEditor();
        // Ensures that at least one base fiducial exists, so the load and move below have a
        // target.
        VerifyBaseFiducials();
        LoadFiducial(FiducialEntry.GetCurrentBaseFiducial());
        MoveToFiducial(FiducialEntry.FiducialCameraPosition, FiducialEntry.GetCurrentBaseFiducial());
      }
    }

    private void InsertBaseFiducial()
    {
      AddBaseFiducial(new Fiducial($"{Resources.Base_Fiducial_Name}", (FiducialEntry.BaseFiducials.Count + 1)));
    }

    private void DeleteBaseFiducial()
    {
      if (FiducialEntry.SelectedBaseFiducial > 0)
      {
        var idx = FiducialEntry.SelectedBaseFiducial - 1;
        FiducialEntry.BaseFiducials.Remove(FiducialEntry.GetCurrentBaseFiducial());
        FiducialEntry.SelectedBaseFiducial = idx;
        // Assigned through the property, so the new selection is also loaded and moved to on a
        // background task.
        SelectedBaseFiducial = FiducialEntry.GetCurrentBaseFiducial();
      }
    }

    private void LoadRotationalFiducial()
    {
      if (FiducialEntry.UseCamera)
      {
        if (EnableFiducialTracking)
          EnableFiducialEditor();
        else
          DisableFiducialEditor();
        // A rotational fiducial is created only when rotational correction is enabled and the list
        // is empty. Otherwise the current one may be null, in which case LoadFiducial does
        // nothing.
        VerifyRotationalFiducials();
        var currentFiducial = FiducialEntry.GetCurrentRotationalFiducial();
        LoadFiducial(currentFiducial);
        MoveToFiducial(FiducialEntry.FiducialCameraPosition, currentFiducial);
      }
    }

    private void InsertRotationalFiducial()
    {
      AddRotationalFiducial(new Fiducial($"{Resources.Rotational_Fiducial_Name}", (FiducialEntry.RotationalFiducials.Count + 1)));
    }

    private void DeleteRotationalFiducial()
    {
      if (FiducialEntry.SelectedRotationalFiducial > 0)
      {
        var idx = FiducialEntry.SelectedRotationalFiducial - 1;
        FiducialEntry.RotationalFiducials.Remove(FiducialEntry.GetCurrentRotationalFiducial());
        FiducialEntry.SelectedRotationalFiducial = idx;
        SelectedRotationalFiducial = FiducialEntry.GetCurrentRotationalFiducial();
      }
    }

    /// <summary>
    /// Autofocus, when enabled for the base, and the snapshot run one after the other on background
    /// tasks. The editor opens only after the snapshot file has been written.
    /// </summary>
    private async void EditBaseImageProcessingFiducial()
    {
      if (FiducialEntry.UseCameraAutoFocusForBase)
      {
        await PerformAutoFocus();
      }
      await PerformMakePictureForImageProcessing();
      EditImageProcessingFiducial(FiducialEntry.GetCurrentBaseFiducial());
      OnPropertyChanged("SelectedBaseFiducial");
    }

    private void UpdateBaseImageProcessingFiducial()
    {
      WrapAroundCancelation(() =>
      {
        // Searches for the base fiducial with the stored program and, when it is found, updates
        // the offsets and moves to it. The change notification is raised after that attempt, found
        // or not.
        UpdateImageProcessingFiducial(FiducialEntry.GetCurrentBaseFiducial(), FiducialEntry.UseCameraAutoFocusForBase);
        OnPropertyChanged("SelectedBaseFiducial");
      });
    }


    private async void EditRotationalImageProcessingFiducial()
    {
      if (FiducialEntry.UseCameraAutoFocusForRotation)
      {
        await PerformAutoFocus();
      }
      await PerformMakePictureForImageProcessing();
      EditImageProcessingFiducial(FiducialEntry.GetCurrentRotationalFiducial());
      OnPropertyChanged("SelectedRotationalFiducial");
    }

    private void UpdateRotationalImageProcessingFiducial()
    {
      WrapAroundCancelation(() =>
      {
        UpdateImageProcessingFiducial(FiducialEntry.GetCurrentRotationalFiducial(), FiducialEntry.UseCameraAutoFocusForRotation);
        OnPropertyChanged("SelectedRotationalFiducial");
      });
    }

    private void ImportBaseFiducial()
    {
      // A fresh fiducial is filled from the chosen XML file. Cancelling the file dialog returns
      // null and leaves the selection unchanged.
      var fiducial = ImportFiducial(new Fiducial()) as Fiducial;
      if (fiducial != null)
      {
        ImportBaseFiducial(fiducial);
      }
    }

    private void ExportBaseFiducial()
    {
      ExportFiducial(SelectedBaseFiducial);
    }

    private void ImportRotationalFiducial()
    {
      var fiducial = ImportFiducial(new Fiducial()) as Fiducial;
      if (fiducial != null)
      {
        ImportRotationalFiducial(fiducial);
      }
    }

    private void ExportRotationalFiducial()
    {
      ExportFiducial(SelectedRotationalFiducial);
    }

    private void ZeroRelativePositionsInStatusBar()
    {
      _tester.ResetRelativePositions();
    }
    #endregion

    #region private
    /// <summary>
    /// Lists the tester's fiducial APIs whose availability check passes. A stored type name picks
    /// the matching API, or none if there is no match, and without a stored type the tester's
    /// preferred API is used, else the first in the list.
    /// </summary>
    private void FillFiducialApis()
    {
      if (_tester != null)
      {
        List<IFiducialRecognitionApi> validapis = _tester.FiducialRecognitionApis.FindAll(t => t.CheckIfAvailable());
        if (validapis?.Count > 0)
        {
          IFiducialRecognitionApi standardapi = _tester.PreferredFiducialRecognitionApi;
          FiducialRecognitionApis.AddRange(validapis);
          if (FiducialEntry.FiducialType == null)
          {
            if (standardapi == null)
              SelectedFiducialApi = FiducialRecognitionApis.FirstOrDefault();
            else SelectedFiducialApi = standardapi;
          }
          else SelectedFiducialApi = FiducialRecognitionApis.FirstOrDefault((a) => a.TypeName == FiducialEntry.FiducialType);
        }
      }
    }

    /// <summary>
    /// Used when switching to an API that is not of the "Halcon" type. Recognition parameters from
    /// the previous API are dropped, and images are kept.
    /// </summary>
    private void SetBaseAndRotationalFiducialsForFiducialApiStandard()
    {
      foreach (var fid in FiducialEntry.BaseFiducials)
      {
        fid.TheFiducialParameters = null;
      }
      foreach (var fid in FiducialEntry.RotationalFiducials)
      {
        fid.TheFiducialParameters = null;
      }
    }

    /// <summary>
    /// Used when switching to a "Halcon" type API. Both parameters and images are dropped, so
    /// nothing from the previous API is reused.
    /// </summary>
    private void SetBaseAndRotationalFiducialsForFiducialApiImageProcessing()
    {
      foreach (var fid in FiducialEntry.BaseFiducials)
      {
        fid.TheFiducialParameters = null;
        fid.FiducialImage = null;
      }
      foreach (var fid in FiducialEntry.RotationalFiducials)
      {
        fid.TheFiducialParameters = null;
        fid.FiducialImage = null;
      }
    }

    private void AddBaseFiducial(Fiducial fiducial)
    {
      FiducialEntry.BaseFiducials.Add(fiducial);
      FiducialEntry.SelectedBaseFiducial = FiducialEntry.BaseFiducials.Count - 1;
      OnPropertyChanged("SelectedBaseFiducial");
    }

    private void ImportBaseFiducial(Fiducial fiducial)
    {
      var index = FiducialEntry.SelectedBaseFiducial;
      // Imports only into an existing selected fiducial. An index out of range or an empty slot
      // ignores the import.
      if (index >= 0 && index < FiducialEntry.BaseFiducials.Count)
      {
        var targetFiducial = FiducialEntry.BaseFiducials[index];
        if (targetFiducial != null)
        {
          CloneFiducial(fiducial, targetFiducial);
        }
      }
    }

    /// <summary>
    /// Copies parameters, exposure, offsets, result and order. Name, image and relative position
    /// offset are not among them, so the target keeps its own values for those.
    /// </summary>
    private void CloneFiducial(Fiducial source, Fiducial target)
    {
      target.TheFiducialParameters = source.TheFiducialParameters;
      target.ExposureParameters = source.ExposureParameters;
      target.OffsetX = source.OffsetX;
      target.OffsetY = source.OffsetY;
      target.FiducialResult = source.FiducialResult;
      target.Order = source.Order;
    }

    private void AddRotationalFiducial(Fiducial fiducial)
    {
      FiducialEntry.RotationalFiducials.Add(fiducial);
      FiducialEntry.SelectedRotationalFiducial = FiducialEntry.RotationalFiducials.Count - 1;
      OnPropertyChanged("SelectedRotationalFiducial");
    }

    private void ImportRotationalFiducial(Fiducial fiducial)
    {
      var index = FiducialEntry.SelectedRotationalFiducial;
      if (index >= 0 && index < FiducialEntry.RotationalFiducials.Count)
      {
        var targetFiducial = FiducialEntry.RotationalFiducials[index];
        if (targetFiducial != null)
        {
          CloneFiducial(fiducial, targetFiducial);
        }
      }
    }

    private void VerifyBaseFiducials()
    {
      if (FiducialEntry.BaseFiducials.Count == 0)
      {
        var fiducial = new Fiducial($"{Resources.Base_Fiducial_Name}", 1);
        AddBaseFiducial(fiducial);
      }
    }

    private void VerifyRotationalFiducials()
    {
      if (FiducialEntry.EnableRotationalCorrection && FiducialEntry.RotationalFiducials.Count == 0)
      {
        var fiducial = new Fiducial($"{Resources.Rotational_Fiducial_Name}", FiducialEntry.RotationalFiducials.Count + 1);
        AddRotationalFiducial(fiducial);
      }
    }

    /// <summary>
    /// Three cases. For the tool position it records whether the stage was already there before
    /// moving. For another camera position not yet reached it moves the stage first and then moves
    /// with the flag false. Already at the position it only moves to the fiducial.
    /// </summary>
    private void MoveToFiducial(StagePosition stagePosition, BaseFiducial fiducial)
    {
      WrapAroundCancelation(() =>
      {
        // Captured before the action, so a stage change made by the move can be detected
        // afterwards.
        var startingStagePosition = _tester.CurrentStagePosition;
        _tester.PerformAutomationAction(new Action(() =>
        {
          if (stagePosition == StagePosition.ToolPosition)
          {
            var oldcamerasame = _tester.CurrentStagePosition == stagePosition;
            FiducialEntry.MoveToStagePosition(stagePosition, _indexedentry);
            FiducialEntry.MovetoFiducial(_indexedentry, fiducial, oldcamerasame, true);
          }
          else if (_tester.CurrentStagePosition != stagePosition)
          {
            FiducialEntry.MoveToStagePosition(_indexedentry);
            FiducialEntry.MovetoFiducial(_indexedentry, fiducial, false, true);
          }
          else
          {
            FiducialEntry.MovetoFiducial(_indexedentry, fiducial, true, true);
          }
        }), true, GetCancelationToken());
        // The control is rebuilt only when the move changed the stage, the tool is not at the
        // stage, and the camera differs from the one behind the last built control.
        if (startingStagePosition != _tester.CurrentStagePosition && !_tester.IsAtToolPosition && CameraChanged())
        {
          OnPropertyChanged(nameof(SelectedCameraControl));
        }
      });
    }

    private void LoadFiducial(BaseFiducial fiducial)
    {
      if (fiducial == null)
        return;
      if (SelectedCamera != null)
      {
        // Applies the fiducial's stored exposure and waits WaitForExposure through Thread.Sleep,
        // only when the exposure was applied and the wait is positive. This blocks the calling
        // thread, which here is a background task.
        if (TesterServices.AppliedCameraExposure(SelectedCamera, fiducial.ExposureParameters, $"Applying fiducial exposure parameters to camera with serial number: {SelectedCamera?.SerialNumber}") && FiducialEntry.WaitForExposure > 0)
        {
          System.Threading.Thread.Sleep(FiducialEntry.WaitForExposure);
        }
      }
      var realFid = fiducial as Fiducial;
      // Only recognition fiducials pass an image to the API. Operator fiducials, which are base
      // fiducials only, get their exposure applied but no image.
      if (realFid != null && realFid.FiducialImage != null)
      {
        var bm = Utils.ImageFromByteArray(fiducial.FiducialImage) as System.Drawing.Bitmap;
        if (bm != null)
          SelectedFiducialApi.SetFiducial(bm);
      }
    }

    private bool CameraChanged()
    {
      if (_cameracontrolserialnumber != SelectedCamera?.SerialNumber)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Encodes the image as PNG and returns null for a null image.
    /// </summary>
    private byte[] BitmapToByteArray(System.Drawing.Bitmap bmp)
    {
      if (bmp == null)
        return null;
      using (var ms = new System.IO.MemoryStream())
      {
        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return ms.ToArray();
      }
    }

    private void EditImageProcessingFiducial(Fiducial fiducial)
    {
      if (fiducial == null)
        return;
      // Set before the editor opens, because the editor receives this view model and reads the
      // program from it.
      ImageProcessingProgram = fiducial.TheFiducialParameters;
      ShapeModelDictionary = _runsettings.ShapeModelDictionary;
      var window = SelectedFiducialApi.GetImageProcessEditorControl(this, fiducial.FiducialResult, _runsettings.HalconPath, HalconPicturePathName, SelectedCamera);
      if (window != null)
      {
        var currentWindow = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(p => p.IsActive);
        // A modal window of 1360 by 860. After it closes, the editor writes its program back into
        // ImageProcessingProgram, which is then stored on the fiducial together with the camera's
        // current exposure.
        var dialog = Utils.GetSimpleWindowCloseBasedOnGrid(Resources.Image_processing_editor_base, 1360, 860, window, currentWindow, false);
        dialog.ShowDialog();
        SelectedFiducialApi.SaveImageProcessProgramInControl(window, this);
        fiducial.TheFiducialParameters = ImageProcessingProgram;
        if (SelectedCamera != null)
        {
          fiducial.ExposureParameters = SelectedCamera.GetExposureParameters();
        }
      }
    }

    private void UpdateImageProcessingFiducial(Fiducial fiducial, bool autofocus)
    {
      _tester.PerformAutomationAction(new Action(() =>
      {
        // The third output value is discarded. On success the offsets are stored, the relative
        // position is recalculated with them, and the machine moves to the fiducial. On failure
        // nothing changes.
        if (FiducialEntry.FindHalconFiducial(_tester, fiducial, FiducialEntry.FiducialCameraPosition, autofocus, out double xoffset, out double yoffset, out double _))
        {
          fiducial.OffsetX = xoffset;
          fiducial.OffsetY = yoffset;
          SaveFiducialRelativeOffet(fiducial, xoffset, yoffset);
          FiducialEntry.MovetoFiducial(_indexedentry, fiducial, true, true);
        }
      }), true, GetCancelationToken());
    }
    private System.Threading.Tasks.Task PerformAutoFocus()
    {
      // Runs on a background task under the editor's cancellation scope and the tester's joystick
      // wrapper, passing the editor's token to the focus search.
      return TaskServices.RunTask(GetNameOfCallingFunction(), new System.Action(() =>
      {
        WrapAroundCancelation(() =>
          {
            _tester.WrapAroundJoyStick(new Action(() =>
            {
              _tester.FindFocusUnconditionally(SelectedCamera, GetCancelationToken());
            }));
          });
      }));
    }

    private System.Threading.Tasks.Task PerformMakePictureForImageProcessing()
    {
      return TaskServices.RunTask(GetNameOfCallingFunction(), new System.Action(() =>
      {
        WrapAroundCancelation(() =>
        {
          _tester.WrapAroundJoyStick(new Action(() =>
          {
            // Writes the snapshot to the fixed path that EditImageProcessingFiducial then hands to
            // the editor.
            SelectedCamera.TakePicture(HalconPicturePathName);
          }));
        });
      }));
    }


    private void ExportFiducial(BaseFiducial fiducial)
    {
      var filePath = Utils.GetSaveFilePathDialog("Fiducial", "Fiducial export xml files (.xml)|*.xml", ".xml");
      // An empty path from a cancelled dialog writes nothing.
      if (!string.IsNullOrEmpty(filePath))
      {
        fiducial.ExportFiducial(filePath);
      }
    }

    /// <summary>
    /// Fills and returns the object that was passed in, or null when no file was chosen.
    /// </summary>
    private BaseFiducial ImportFiducial(BaseFiducial fiducial)
    {
      var filePath = Utils.GetFilePathDialog("Fiducial export xml files (.xml)|*.xml", "*.xml");
      if (!string.IsNullOrEmpty(filePath))
      {
        fiducial.ImportFiducial(filePath);
        return fiducial;
      }
      return null;
    }

    #endregion

    #region IMustBeNotifiedWhenFiducialParametersSaved  
    /// <summary>
    /// Called by the camera control when parameters are saved. It is ignored while tracking is off
    /// and otherwise runs as automation with joysticks disabled.
    /// </summary>
    public async void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmap, double xOffset, double yOffset)
    {
      if (EnableFiducialTracking == false)
        return;
      await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, $"ViewModelEditFiducial.{nameof(FiducialParametersSaved)}", GetCancelationToken(), () =>
      {
        WrapAroundCancelation(() =>
        {
          Fiducial currentFiducial = null;
          // The base section takes priority. With neither recognition section shown there is no
          // target and the saved values are dropped.
          if (ShowBaseFiducial)
          {
            currentFiducial = FiducialEntry.GetCurrentBaseFiducial();
          }
          else if (ShowRotationalFiducial)
          {
            currentFiducial = FiducialEntry.GetCurrentRotationalFiducial();
          }
          if (currentFiducial == null)
            return;
          currentFiducial.ExposureParameters = exposureParameters;
          currentFiducial.TheFiducialParameters = fiducialRecognitionParameters;
          currentFiducial.FiducialImage = bitmap;
          currentFiducial.OffsetX = xOffset;
          currentFiducial.OffsetY = yOffset;
          // Uses the same relative-offset calculation as the other teach paths, with the saved X
          // and Y offsets added to the position difference.
          SaveFiducialRelativeOffet(currentFiducial, xOffset, yOffset);
        });
      });
    }
    #endregion
  }
}
