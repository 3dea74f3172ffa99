/*
 * Locates an object with a camera, turns the found pixel offset and rotation into a stage test
 * position, and then either runs the test there or records a skipped measurement. Action calls
 * ExecImageDetect, which prepares the camera, moves under it, takes a picture, analyses it and
 * stores DistX, DistY and HookAngle in the parent's TestImageProcessingPosition keyed by this
 * entry's index; ManualCorrection fills the same record from a joystick jog. Execute later reads
 * that record, and CalculateTestPosition turns it into a position whose angle comes from
 * HalconAngleToSigmaAngle. Switching between the tool and a camera stage goes through
 * MoveToStagePosition, which adds the programmed tool-to-camera offset and remembers the last tool
 * position for the way back. Most setters raise PropertyChanged only on a real change and also
 * notify the derived properties that depend on them.
 */
using AutomationModel.Helpers;
using AutomationModel.Services;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using System;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Entries
{
    /// <summary>
    /// XML serialization keeps the public read-write properties that lack XmlIgnore; the XmlIgnore
    /// members are computed from other state or used only at run time.
    /// </summary>
    [Serializable]
    public class TestImageProcessingEntry : TestAtPositionEntry, IAutomationEntryWithPosition, IContainsImagingProcessData, System.ComponentModel.INotifyPropertyChanged, IImageProsessingTestOffsets, IContainTestQuadrant, IToolToCameraProvider
    {
        /// <summary>
        /// Static, so one value is shared by every instance, and XML serialization of an entry does
        /// not store it.
        /// </summary>
        public static string HalconPath { get; set; }

        /// <summary>
        /// The teach-image offsets and rotation start as NaN, so a value that was never assigned
        /// can be told apart from a real zero.
        /// </summary>
        public double PixelOffsetFromCenterTeachImageX { get; set; } = double.NaN;

        public double PixelOffsetFromCenterTeachImageY { get; set; } = double.NaN;

        public double RotationTeachImage { get; set; } = double.NaN;

        /// <summary>
        /// Has no backing field: it is true when rotation is ignored or a teach angle exists. For
        /// that reason the IgnoreRotation and TeachedAngle setters raise its change themselves.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Analyzed { get { return IsAnalyzed(IgnoreRotation, TeachedAngle); } }

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName { get { return Resources.Test_image_processing; } }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction { get { return true; } }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditMove { get { return true; } }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditRefresh { get { return true; } }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditTeach { get { return true; } }

        /// <summary>
        /// Spread and HomePAxis are fixed to false and are passed as such to every GotoPosition
        /// call in this class.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Spread { get { return false; } }

        [System.Xml.Serialization.XmlIgnore]
        public bool HomePAxis { get { return false; } }

        /// <summary>
        /// Never null here; it is true only for quadrant B, which is why the TestQuadrant setter
        /// also notifies this property.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool? BlueDirection { get { return TestQuadrant == ENTestQuadrant.B; } }

        /// <summary>
        /// Read or write the SensorType based on the SenorTypeString.
        /// </summary>
        /// <value>The type of the sensor.</value>
        [System.Xml.Serialization.XmlIgnore]
        public Type SensorType
        {
            // Type.GetType returns null when the stored name cannot be resolved, and VerifySensor
            // treats a null type as missing sensor data.
            get { return Type.GetType(SensorTypeString); }
            set
            {
                // Compares by assembly-qualified name, so assigning the same type again raises
                // nothing; on a change both SensorTypeString and SensorType are notified.
                if (SensorTypeString != value.AssemblyQualifiedName)
                {
                    SensorTypeString = value.AssemblyQualifiedName;
                    OnPropertyChanged(nameof(SensorType));
                }
            }
        }

        /// <summary>
        /// The backing instance is never replaced; the setter copies coordinates into it, so any
        /// reference obtained earlier sees later changes.
        /// </summary>
        private Position _startPoint = new Position();

        public override Position StartPoint
        {
            get
            {
                return _startPoint;
            }
            set
            {
                // A null assignment resets the point to all-zero coordinates instead of storing
                // null, and notifies only if the point was not already zero.
                if (value == null)
                {
                    if (!_startPoint.Equals(new Position()))
                    {
                        _startPoint.x = 0;
                        _startPoint.y = 0;
                        _startPoint.z = 0;
                        _startPoint.p = 0;
                        OnPropertyChanged(nameof(StartPoint));
                    }
                }
                else
                {
                    // Equality goes through Position.Equals, and a change copies x, y, z and p one
                    // by one into the existing instance.
                    if (!value.Equals(_startPoint))
                    {
                        _startPoint.x = value.x;
                        _startPoint.y = value.y;
                        _startPoint.z = value.z;
                        _startPoint.p = value.p;
                        OnPropertyChanged(nameof(StartPoint));
                    }
                }
            }
        }

        private double _wireLength;
        public double WireLength
        {
            get
            {
                return _wireLength;
            }
            set
            {
                if (_wireLength != value)
                {
                    _wireLength = value;
                    OnPropertyChanged(nameof(WireLength));
                }
            }
        }

        private int _waitForExposure;
        public int WaitForExposure
        {
            get
            {
                return _waitForExposure;
            }
            set
            {
                if (_waitForExposure != value)
                {
                    _waitForExposure = value;
                    OnPropertyChanged(nameof(WaitForExposure));
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null because the setter calls Equals on the
        /// current value.
        /// </summary>
        private string _additionalInfoText = "";

        public string AdditionalInfoText
        {
            get
            {
                return _additionalInfoText;
            }
            set
            {
                // Compares by string content, so assigning an equal string raises no notification.
                if (!_additionalInfoText.Equals(value))
                {
                    _additionalInfoText = value;
                    OnPropertyChanged(nameof(AdditionalInfoText));
                }
            }
        }

        /// <summary>
        /// TeachImage, ToolColorRGBA, ToolThickness and the camera field-of-view values are plain
        /// stored values that raise no PropertyChanged.
        /// </summary>
        public byte[] TeachImage { get; set; }

        public byte[] ToolColorRGBA { get; set; }

        /// <summary>
        /// Read or write the toolcolor as a solid color brush. Read returns an orange brush if tool color is not defined
        /// </summary>
        /// <value>The tool color.</value>
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Media.SolidColorBrush ToolColor
        {
            get
            {
                // A new brush is built on every read. Orange is returned unless exactly four bytes
                // are stored in R, G, B, A order; for example {255, 0, 0, 255} gives opaque red.
                System.Windows.Media.SolidColorBrush result = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);

                if (ToolColorRGBA != null && ToolColorRGBA.Length == 4)
                {
                    result = new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color() { R = ToolColorRGBA[0], G = ToolColorRGBA[1], B = ToolColorRGBA[2], A = ToolColorRGBA[3] });
                }
                return result;
            }
            set
            {
                // Replaces the array with a fresh four-byte copy in the same R, G, B, A order the
                // getter reads; no PropertyChanged is raised.
                ToolColorRGBA = new byte[4];
                ToolColorRGBA[0] = value.Color.R;
                ToolColorRGBA[1] = value.Color.G;
                ToolColorRGBA[2] = value.Color.B;
                ToolColorRGBA[3] = value.Color.A;
            }
        }

        public int ToolThickness { get; set; }

        public double CameraFoVTeachImageX { get; set; }

        public double CameraFoVTeachImageY { get; set; }

        /// <summary>
        /// Passed unchanged to TesterServices.AppliedCameraExposure in PrepareCamera.
        /// </summary>
        public byte[] ExposureParameters { get; set; }

        private System.Drawing.Rectangle? _focusArea;
        public System.Drawing.Rectangle? FocusArea
        {
            get
            {
                return _focusArea;
            }
            set
            {
                // Unlike most setters here, this one notifies even when the same value is assigned
                // again. Null means no focus area and is handed to the camera as is.
                _focusArea = value;
                OnPropertyChanged(nameof(FocusArea));
            }
        }

        private StagePosition _stagePosition;
        public StagePosition StagePosition
        {
            get
            {
                return _stagePosition;
            }
            set
            {
                // A new camera stage invalidates the stored sensor serial, force range and
                // programmed tool-to-camera offset. Clearing them makes VerifySensor and
                // VerifyProgrammedToolToCameraOffset fetch fresh values on the next move.
                if (value != _stagePosition)
                {
                    _stagePosition = value;
                    SensorSerialNr = null;
                    ForceRange = 0;
                    ProgrammedToolToCameraOffset = null;
                    OnPropertyChanged(nameof(StagePosition));
                }
            }
        }

        private ENWireRecognitionResult _wireRecognitionResult;
        public ENWireRecognitionResult WireRecognitionResult
        {
            get
            {
                return _wireRecognitionResult;
            }
            set
            {
                // ExecImageDetect reads this: StopAutomationIfWireNotFound turns a failed
                // detection into an exception instead of a logged message.
                if (value != _wireRecognitionResult)
                {
                    _wireRecognitionResult = value;
                    OnPropertyChanged(nameof(WireRecognitionResult));
                }
            }
        }

        private double _zHeightFromTestPoint;
        public double ZHeightFromTestPoint
        {
            get
            {
                return _zHeightFromTestPoint;
            }
            set
            {
                // Subtracted from z in CalculateTestPosition, so a larger value gives a lower z
                // target.
                if (_zHeightFromTestPoint != value)
                {
                    _zHeightFromTestPoint = value;
                    OnPropertyChanged(nameof(ZHeightFromTestPoint));
                }
            }
        }

        private byte[] _imageProcessingProgram;
        public byte[] ImageProcessingProgram
        {
            get
            {
                return _imageProcessingProgram;
            }
            set
            {
                // Nulls are compared by reference and non-null arrays by content through
                // SequenceEqual. The given array reference is stored, not copied.
                if (value == null)
                {
                    if (_imageProcessingProgram != null)
                    {
                        _imageProcessingProgram = null;
                        OnPropertyChanged(nameof(ImageProcessingProgram));
                    }
                }
                else
                {
                    if (_imageProcessingProgram == null)
                    {
                        _imageProcessingProgram = value;
                        OnPropertyChanged(nameof(ImageProcessingProgram));
                    }
                    else if (!System.Linq.Enumerable.SequenceEqual(value, _imageProcessingProgram))
                    {
                        _imageProcessingProgram = value;
                        OnPropertyChanged(nameof(ImageProcessingProgram));
                    }
                }
            }
        }

        private bool _autoFocus;
        public bool AutoFocus
        {
            get
            {
                return _autoFocus;
            }
            set
            {
                // When true, MoveToCalculatedPositionAndFocusIfRequired runs
                // FindFocusUnconditionally after every move under the camera.
                if (_autoFocus != value)
                {
                    _autoFocus = value;
                    OnPropertyChanged(nameof(AutoFocus));
                }
            }
        }

        /// <summary>
        /// Set at run time by ExecImageDetect as DistanceFrom divided by the camera's x pixel size;
        /// for example 0.5 / 0.005 gives 100.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double PixelDist { get; set; }

        /// <summary>
        /// Null means not determined yet. It is filled lazily by VerifyProgrammedToolToCameraOffset
        /// or CalculateCameraPosition and cleared whenever StagePosition changes.
        /// </summary>
        BaseXYZVector _programmedToolToCameraOffset;
        public BaseXYZVector ProgrammedToolToCameraOffset
        {
            get
            {
                return _programmedToolToCameraOffset;
            }
            set
            {
                if (value == null)
                {
                    if (_programmedToolToCameraOffset != null)
                    {
                        _programmedToolToCameraOffset = null;
                        OnPropertyChanged(nameof(ProgrammedToolToCameraOffset));
                    }
                }
                else
                {
                    // A non-null value is compared with Equals, so a new instance with the same
                    // components raises nothing.
                    if (!value.Equals(_programmedToolToCameraOffset))
                    {
                        _programmedToolToCameraOffset = value;
                        OnPropertyChanged(nameof(ProgrammedToolToCameraOffset));
                    }
                }
            }
        }

        string _sensorSerialNr;
        public string SensorSerialNr
        {
            get
            {
                return _sensorSerialNr;
            }
            set
            {
                if (_sensorSerialNr != value)
                {
                    _sensorSerialNr = value;
                    OnPropertyChanged(nameof(SensorSerialNr));
                }
            }
        }
        /// <summary>
        /// Defaults to the IShearSensor interface type, so SensorType resolves to that interface
        /// until a real sensor type is stored.
        /// </summary>
        string _sensorTypeString = typeof(IShearSensor).AssemblyQualifiedName;
        public string SensorTypeString
        {
            get
            {
                return _sensorTypeString;
            }
            set
            {
                if (_sensorTypeString != value)
                {
                    _sensorTypeString = value;
                    OnPropertyChanged(nameof(SensorTypeString));
                }
            }
        }

        double _ForceRange;

        public double ForceRange
        {
            get
            {
                return _ForceRange;
            }
            set
            {
                // VerifySensor treats zero as unknown and then reloads the range from the active
                // sensor.
                if (_ForceRange != value)
                {
                    _ForceRange = value;
                    OnPropertyChanged(nameof(ForceRange));
                }
            }
        }

        /// <summary>
        /// New entries start with manual correction enabled.
        /// </summary>
        private bool _enableManualCorrection = true;
        public bool EnableManualCorrection
        {
            get
            {
                return _enableManualCorrection;
            }
            set
            {
                if (_enableManualCorrection != value)
                {
                    _enableManualCorrection = value;
                    OnPropertyChanged(nameof(EnableManualCorrection));
                }
            }
        }

        private ENTestQuadrant _testQuadrant;
        public ENTestQuadrant TestQuadrant
        {
            get
            {
                return _testQuadrant;
            }
            set
            {
                // Quadrant B adds 180 degrees in the angle conversions and makes BlueDirection
                // true, so both properties are notified.
                if (_testQuadrant != value)
                {
                    _testQuadrant = value;
                    OnPropertyChanged(nameof(TestQuadrant));
                    OnPropertyChanged(nameof(BlueDirection));
                }
            }
        }

        private bool _ignoreRotation;
        public bool IgnoreRotation
        {
            get
            {
                return _ignoreRotation;
            }
            set
            {
                if (_ignoreRotation != value)
                {
                    _ignoreRotation = value;
                    OnPropertyChanged(nameof(IgnoreRotation));
                    OnPropertyChanged(nameof(Analyzed));
                }
            }
        }

        /// <summary>
        /// NaN means the detection script has not been analyzed; ExecImageDetect refuses to run in
        /// that state unless IgnoreRotation is set.
        /// </summary>
        private double _teachedAngle = double.NaN;
        public double TeachedAngle
        {
            get
            {
                return _teachedAngle;
            }
            set
            {
                if (_teachedAngle != value)
                {
                    _teachedAngle = value;
                    OnPropertyChanged(nameof(TeachedAngle));
                    OnPropertyChanged(nameof(Analyzed));
                }
            }
        }

        private double _offsetX;
        public double OffsetX
        {
            get
            {
                return _offsetX;
            }
            set
            {
                // Offsets are stored in distance units; the pixel form depends on them, so it is
                // notified as well.
                if (_offsetX != value)
                {
                    _offsetX = value;
                    OnPropertyChanged(nameof(OffsetX));
                    OnPropertyChanged(nameof(OffsetXInPixels));
                }
            }
        }

        private double _offsetY;
        public double OffsetY
        {
            get
            {
                return _offsetY;
            }
            set
            {
                if (_offsetY != value)
                {
                    _offsetY = value;
                    OnPropertyChanged(nameof(OffsetY));
                    OnPropertyChanged(nameof(OffsetYInPixels));
                }
            }
        }

        private double _offsetAngle;
        public double OffsetAngle
        {
            get
            {
                return _offsetAngle;
            }
            set
            {
                if (_offsetAngle != value)
                {
                    _offsetAngle = value;
                    OnPropertyChanged(nameof(OffsetAngle));
                    OnPropertyChanged(nameof(OffsetAngleInRadials));
                }
            }
        }

        /// <summary>
        /// Defaults to 1 so pixel and distance offsets coincide until a real size is set. It is the
        /// divisor in FromDistanceToPixels, so a zero size gives infinite or NaN pixel values, as
        /// double division does.
        /// </summary>
        private double _pixelSize = 1;
        public double PixelSize
        {
            get
            {
                return _pixelSize;
            }
            set
            {
                // Changing the pixel size changes both pixel offsets without touching the stored
                // distances, so all three are notified.
                if (_pixelSize != value)
                {
                    _pixelSize = value;
                    OnPropertyChanged(nameof(PixelSize));
                    OnPropertyChanged(nameof(OffsetXInPixels));
                    OnPropertyChanged(nameof(OffsetYInPixels));
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double OffsetXInPixels
        {
            get
            {
                // Example: OffsetX 0.05 with PixelSize 0.002 gives 25 pixels.
                return FromDistanceToPixels(OffsetX, PixelSize);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double OffsetYInPixels
        {
            get
            {
                return FromDistanceToPixels(OffsetY, PixelSize);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double OffsetAngleInRadials
        {
            get
            {
                // Example: 90 degrees gives about 1.5708. The setter goes through OffsetAngle, so
                // its notifications fire, including the one for this property.
                return FromAngleToRadians(OffsetAngle);
            }
            set
            {
                OffsetAngle = FromRadiansToAngle(value);
            }
        }
        /// <summary>
        /// This property is used to calculate max pull speed. See TestAtPositionEntry.SetMaxPullspeed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool SetOffsetsMode { get; set; }

        public TestImageProcessingEntry()
        {
            // Every constructor chains here, so the command type is always set.
            CommandType = (byte)ENAutomationCommandTypes.TestImageProcessing;
        }

        public TestImageProcessingEntry(bool uselatestsettings) : this()
        {
            if (uselatestsettings)
            {
                // Restores the most recent settings after the default initialization, overwriting
                // the defaults.
                ViewModels.LatestSettingsForTestImageProcessing.Restore(this);
            }
        }

        public TestImageProcessingEntry(TestImageProcessingEntry original) : this()
        {
            // Copies each setting one by one; TeachImage, ExposureParameters and
            // ImageProcessingProgram end up sharing the original's arrays by reference.
            CommandType = (byte)ENAutomationCommandTypes.TestImageProcessing; // fixed to this value
            IsRelativeMove = original.IsRelativeMove;
            MovePosition = original.StartPoint; // currently types the same
            EndPoint = original.EndPoint;
            DistanceFromStartPointAsPercentage = original.DistanceFromStartPointAsPercentage;
            DistanceFrom = original.DistanceFrom;
            ZHeightFromTestPoint = original.ZHeightFromTestPoint;
            SafeZheight = original.SafeZheight;
            UseZHeightCorrection = original.UseZHeightCorrection;
            RelativZHeightCorrection = original.RelativZHeightCorrection;
            // Has to come before SensorSerialNr, ForceRange and ProgrammedToolToCameraOffset,
            // because the StagePosition setter clears those three; copying it later would wipe
            // them.
            StagePosition = original.StagePosition;
            ExposureParameters = original.ExposureParameters;
            WireRecognitionResult = original.WireRecognitionResult;
            WireLength = original.WireLength;
            ImageProcessingProgram = original.ImageProcessingProgram;
            AutoFocus = original.AutoFocus;
            WireDetectMode = original.WireDetectMode;
            TestQuadrant = original.TestQuadrant;
            ClockWise = original.ClockWise;
            SensorSerialNr = original.SensorSerialNr;
            SensorType = original.SensorType;
            ForceRange = original.ForceRange;
            ProgrammedToolToCameraOffset = original.ProgrammedToolToCameraOffset;
            EnableManualCorrection = original.EnableManualCorrection;
            IgnoreRotation = original.IgnoreRotation;
            TeachedAngle = original.TeachedAngle;
            WaitForExposure = original.WaitForExposure;
            AdditionalInfoText = original.AdditionalInfoText;
            OffsetX = original.OffsetX;
            OffsetY = original.OffsetY;
            OffsetAngle = original.OffsetAngle;
            FocusArea = original.FocusArea;
            PixelSize = original.PixelSize;
            // Goes through the brush property, so an original without valid RGBA bytes leaves the
            // copy with the orange four-byte value.
            ToolColor = original.ToolColor;
            ToolThickness = original.ToolThickness;
            TeachImage = original.TeachImage;
            PixelOffsetFromCenterTeachImageX = original.PixelOffsetFromCenterTeachImageX;
            PixelOffsetFromCenterTeachImageY = original.PixelOffsetFromCenterTeachImageY;
            RotationTeachImage = original.RotationTeachImage;
            CameraFoVTeachImageX = original.CameraFoVTeachImageX;
            CameraFoVTeachImageY = original.CameraFoVTeachImageY;
        }

        public static double FromDistanceToPixels(double val, double pixelsize)
        {
            // Example: 0.05 with pixel size 0.002 gives 25 pixels.
            return val / pixelsize;
        }

        public static double FromPixelsToDistance(double val, double pixelsize)
        {
            // Inverse of FromDistanceToPixels: 25 pixels at 0.002 gives 0.05.
            return val * pixelsize;
        }

        public static double FromAngleToRadians(double val)
        {
            // Example: 180 degrees gives Math.PI.
            return val * (Math.PI / 180.0);
        }

        public static double FromRadiansToAngle(double val)
        {
            // Divides by the same factor that FromAngleToRadians multiplies by, so a round trip
            // returns the input up to rounding.
            return val / (Math.PI / 180.0);
        }

        public override string ToString()
        {
            return string.Format("Test with image processing entry, Camera: {0}, {1}", StagePosition, Parameters());
        }

        /// <summary>
        /// Executes the test image.
        /// </summary>
        /// <param name="indexedentry">The indexedentry.</param>
        /// <param name="useSafeZHeight">if set to <c>true</c> [use safe z height].</param>
        /// <param name="error">if set to <c>true</c> [error].</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Runs the stored result: it goes to the safe point, then either tests at the detected
            // position or records an all-zero skipped measurement when PerformTest is false.
            SetIndexedAutomationEntry(indexedentry);

            RunSettings runsettings = GetActiveRunSettings();
            RunStorage runstorage = GetRunStorage();
            ITester tester = GetTester();
            SampleDefinition sampledef = GetSampleDefinition();

            // The entry's position in the parent list, formatted as text, is the key for detection
            // results. Detection and test therefore find the same record only while the list order
            // stays the same.
            string key = string.Format("{0}", Parent.AutomationEntries.IndexOf(this));
            TestImageProcessingPosition testimagingposition = Parent.GetTestImageProcessingPosition(key);

            // Runs before the null check, so the stage is switched back even when no stored
            // position exists.
            Parent.ToolPosition(false); // restore tool position for move

            // Without a stored detection record, the method logs and returns before any move to
            // the test point.
            if (testimagingposition == null)
            {
                SetLogAutomationMessage("Test imaging position not available for index " + key + ".");
                return;
            }
            // Approaches from the safe point first, which lies SafeZheight off the test z.
            MoveToSafeTestPoint(indexedentry, false);

            // In skip-test mode the method stops after the safe approach, so no test runs and no
            // measurement is recorded.
            if (runsettings.SkipTestMode)
            {
                return;
            }
            PauseIfRequested();

            // PerformTest is set by a successful detection or a confirmed manual correction.
            if (testimagingposition.PerformTest)
            {
                // Descends to the real test point, with the z correction only if the stage is at
                // the tool.
                MoveToTestPoint(indexedentry, false);
                PauseIfRequested();
                if (WireDetectMode)
                {
                    // Loads the autohook parameters from the sample method before they are
                    // checked, so the check sees the current method's settings.
                    AutohookSettings.SetAutohookForRunsettings(sampledef.Method, runsettings);
                    AutoHookParameters autohookParams = runsettings.ActiveAutohookParameters;
                    // wire detect mode requires autohook, no autohook means: no test possible
                    if (autohookParams == null || !autohookParams.EnableAutoHook)
                    {
                        throw new RunAutomationException("Test with image processing for wiredetect requires autohook to be enabled for the pull test. Please verify the method settings",
                                                         AutomationApplicationErrors.AutoHookNotAvailable);
                    }
                    //Overrule ClockWise orientation
                    AutohookSettings.WrapAroundOverrule(() => ExecuteTestOnly(indexedentry, useSafeZHeight), runsettings, ClockWise);
                }
                else
                {
                    // Outside wire-detect mode the test runs with the entry's own orientation and
                    // without autohook.
                    ExecuteTestOnly(indexedentry, useSafeZHeight);
                }
                // Returns to the safe point after the test.
                MoveToSafeTestPoint(indexedentry, false);
            }
            else
            {
                // New logic introduced in 5_8_8378
                // Makes it possible to set this test also to SKIP
                IMethod method = sampledef.Method;
                // Without a method nothing is recorded, and the entry finishes silently.
                if (method != null)
                {
                    IMeasurement pullmeasurement = method.GetEmptyMethodMeasurement(tester, method, null, DateTimeOffset.Now);
                    if (pullmeasurement != null)
                    {
                        // not applicable for these test entries.
                        foreach (TestResultDefinition testresultdefinition in method.TestResultDefinitions)
                        {
                            // Each result definition of the method gets a value of 0.0, so the
                            // saved record has one entry per definition.
                            pullmeasurement.TestResults.Add(new TestResultSingleDouble()
                            {
                                TestResultType = testresultdefinition.TestResultType,
                                Value = 0.0
                            });
                        }
                        pullmeasurement.StartPosition = tester.GetPosition(true, true);
                        pullmeasurement.User = runsettings.CurrentUser;

                        // When the sample has no numbers yet, a new sample is created first at the
                        // location the definition reports.
                        if (sampledef.CountSampleNumbers() == 0)
                        {
                            Tuple<int?, int?> loc = sampledef.GetLocation();
                            AutomationModel.Services.AutomationServices.NewSample(sampledef, runsettings, loc?.Item1, loc?.Item2);
                        }
                        pullmeasurement.SampleNr = sampledef.GetCurrentSampleNr();
                        // The sequence number is increased before it is read, so this measurement
                        // takes the new value; the decrement below undoes it when the save reports
                        // SKIPPED.
                        sampledef.IncrementLastSequenceNumberForSampleNr(pullmeasurement.SampleNr);
                        pullmeasurement.SequenceNr = sampledef.CurrentSequenceNrForSampleNr(pullmeasurement.SampleNr);
                        pullmeasurement.SensorAssembly = tester.CurrentlyActiveSensorAssembly;
                        pullmeasurement.Remark = runsettings.Remark;
                        pullmeasurement.AutomationDesignation = Designation;

                        //one fail result test entries
                        SPCWarnings spcWarnings = method.SPCWarnings;
                        // The failed-measurement counter goes up only when the values fail the SPC
                        // limits.
                        if (spcWarnings != null && spcWarnings.CheckIfValuesAreFail(pullmeasurement.TestResults, CorrelationFactor))
                        {
                            runstorage.TotalNrFailedMeasLastRun++;
                        }

                        // A default result code, when configured, is attached to the skipped
                        // record.
                        if (sampledef.DefaultResultCodeNr.HasValue)
                        {
                            pullmeasurement.ResultcodeIndex = sampledef.DefaultResultCodeNr.Value;
                        }
                        // Zero forms are printed unless the sample definition sets a form number.
                        int nrFormsToBePrinted = 0;
                        if (sampledef.FormNr.HasValue)
                            nrFormsToBePrinted = sampledef.FormNr.Value;

                        GetAutomationData(out int lotEntryNr, out string lotDesignation);

                        // Saves with a filter postfix built from the parent's current cell and
                        // matrix.
                        var savedResults = runsettings.BaseControl.AutomationMeasurementSave(pullmeasurement, CorrelationFactor, lotEntryNr, nrFormsToBePrinted, Export, MatrixEntry.CreateFilterPostFix(Parent.GetCurrentCellAndMatrixPostfix()));
                        // The saved record is disabled right after saving.
                        runsettings.BaseControl.DisableMeasurement(savedResults);
                        // Only an EXPORTED save counts toward the run's measurement total.
                        if (savedResults.Item2 == ENMeasurementSavedStates.EXPORTED)
                            runstorage.TotalNrMeasurements++;
                        else if (savedResults.Item2 == ENMeasurementSavedStates.SKIPPED)
                        {
                            sampledef.DecrementLastSequenceNumberForSampleNr(sampledef.GetCurrentSampleNr());
                        }
                    }
                }
            }
            // Reached only after the test or after the skip branch; the early returns above leave
            // without this call.
            ClearIndexedAutomationEntry();
        }

        /// <summary>
        /// Runs action after container is placed under camera.
        /// </summary>
        /// <param name="indexedentry">The indexedentry.</param>
        public override void Action(IndexedAutomationEntry indexedentry)
        {
            // Detection entry point: it runs image detection under the camera and then moves the
            // tool back to the safe or real test point.
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            // Captured before any move so that a stage change caused by the detection can be
            // detected afterwards.
            StagePosition stagePosAtEntryStart = tester.CurrentStagePosition;

            SetIndexedAutomationEntry(indexedentry);
            Parent.LoadTestImageProcessing();

            // Detection runs with the tool-to-camera difference disabled only for its duration;
            // action=true picks the container-index designation.
            runsettings.TemporarilyDisableUseToolToCameraDifference(() => ExecImageDetect(indexedentry, true));

            if (tester.CurrentStagePosition != stagePosAtEntryStart)
            {
                // in case the the test image processing position was ignited from outside.
                Parent.ToolPosition(true);
                AutomationModel.Services.TesterServices.UnSpread(tester, runsettings);
            }

            // Tester at the tool position: the tool goes to the safe point; otherwise it goes to
            // the test point, with safe z-height enabled in both cases.
            if (tester.IsAtToolPosition)
            {
                MoveToSafeTestPoint(indexedentry, true);
            }
            else
            {
                MoveToTestPoint(indexedentry, true);
            }

            // The detection window is closed only after the final move.
            runsettings.CleanupImageProcessWindow();
            ClearIndexedAutomationEntry();
        }

        public override void MoveTo(IndexedAutomationEntry indexedentry)
        {
            SetIndexedAutomationEntry(indexedentry);
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            // A null target skips the move, but the indexed entry is still cleared afterwards.
            var movePosition = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
            if (movePosition != null)
            {
                TesterServices.GotoPosition(tester,
                                            runsettings,
                                            Parent.EasyAutomation,
                                            this,
                                            movePosition,
                                            HighSpeedMove ? runsettings.MaxSpeed : runsettings.LowSpeed, true, Spread, HomePAxis, true);
            }
            ClearIndexedAutomationEntry();
        }

        private void MoveToSafeTestPoint(IndexedAutomationEntry indexedentry, bool useSafeZHeight)
        {
            // Uses the same index key as Execute; without a stored record no move happens.
            string key = string.Format("{0}", Parent.AutomationEntries.IndexOf(this));
            TestImageProcessingPosition testimagingposition = Parent.GetTestImageProcessingPosition(key);
            if (testimagingposition != null)
            {
                ITester tester = GetTester();
                RunSettings runsettings = GetActiveRunSettings();
                WELRORA.CondorSigma.Position testPosition =
                   CalculateTestPosition(testimagingposition.DistX,
                                         testimagingposition.DistY,
                                         testimagingposition.HookAngle,
                                         indexedentry);
                // The stored DistX, DistY and HookAngle give the test position, with the distance
                // vector applied, and SafeZheight is then subtracted from z.
                testPosition.z -= SafeZheight;
                TesterServices.GotoPosition(tester,
                                      runsettings,
                                      Parent.EasyAutomation,
                                      this,
                                      testPosition,
                                      HighSpeedMove ? runsettings.MaxSpeed : runsettings.LowSpeed, useSafeZHeight, Spread, HomePAxis, true);
            }
        }

        private void MoveToTestPoint(IndexedAutomationEntry indexedentry, bool useSafeZHeight)
        {
            string key = string.Format("{0}", Parent.AutomationEntries.IndexOf(this));
            TestImageProcessingPosition testimagingposition = Parent.GetTestImageProcessingPosition(key);
            if (testimagingposition != null)
            {
                ITester tester = GetTester();
                RunSettings runsettings = GetActiveRunSettings();
                WELRORA.CondorSigma.Position testPosition =
                   CalculateTestPosition(testimagingposition.DistX,
                                         testimagingposition.DistY,
                                         testimagingposition.HookAngle,
                                         indexedentry);
                // The relative z correction is applied only when the stage is at the tool and
                // correction is enabled; under a camera the uncorrected z is used.
                if (tester.IsAtToolPosition && UseZHeightCorrection)
                    testPosition.z -= RelativZHeightCorrection;

                TesterServices.GotoPosition(tester,
                                      runsettings,
                                      Parent.EasyAutomation,
                                      this,
                                      testPosition,
                                      HighSpeedMove ? runsettings.MaxSpeed : runsettings.LowSpeed, useSafeZHeight, Spread, HomePAxis, true);
            }
        }

        public override BaseXYZVector GetToolToCameraOffset(Position calcpos)
        {
            // Fills in missing sensor data and the programmed offset first, so both are available
            // for the check below.
            ITester tester = GetTester();
            VerifySensor();
            VerifyProgrammedToolToCameraOffset(tester, calcpos);
            // At the tool or at this entry's own camera stage, the stored programmed offset is
            // returned. For any other stage, TesterServices computes the offset for the current
            // stage, and the serial it reports replaces the stored one.
            if (tester.CurrentStagePosition == StagePosition.ToolPosition || tester.CurrentStagePosition == this.StagePosition)
            {
                return ProgrammedToolToCameraOffset;
            }
            string sensorSerialNr;
            BaseXYZPVector result = TesterServices.GetToolToCameraOffset(tester, this.SensorSerialNr, SensorType, ForceRange, tester.CurrentStagePosition, calcpos, true, out sensorSerialNr);
            this.SensorSerialNr = sensorSerialNr;

            return result;
        }

        private void VerifySensor()
        {
            System.Diagnostics.Trace.WriteLine("Performing: TestImageProcessingEntry.VerifySensor");
            ITester tester = GetTester();
            // If any of serial, type or range is missing, all three are reloaded from the active
            // sensor. With no active sensor they stay as they are, and the next call tries again.
            if (SensorSerialNr == null || SensorType == null || ForceRange == 0)
            {
                ISensorAssembly sensor = tester.CurrentlyActiveSensorAssembly;
                if (sensor == null)
                {
                    return;
                }
                this.SensorSerialNr = sensor.GetSensorSerialNumber();
                this.ForceRange = sensor.GetForceRange();
                this.SensorType = sensor.GetSensorType();
                System.Diagnostics.Trace.WriteLine(string.Format("Storing for: {0}.{1}, sensor serial number {2}, type {3}, range {4}", nameof(TestImageProcessingEntry), nameof(VerifySensor), SensorSerialNr, SensorType, ForceRange));
            }
        }

        public Position CalculateCameraPosition(Position CurPosition, ITester tester)
        {
            // The current tester position is read before the null checks; only its p value is used
            // below.
            var position = tester.GetPosition(true, true);
            var calcposition = CurPosition;
            // Fills the offset lazily on first use, which can also set the sensor data through
            // GetToolToCameraOffset.
            if (ProgrammedToolToCameraOffset == null)
            {
                ProgrammedToolToCameraOffset = GetToolToCameraOffset(CurPosition);
            }
            var ofs = ProgrammedToolToCameraOffset;

            // Returns null when no offset could be determined or no input position was given.
            if (ofs == null || calcposition == null)
            {
                return null;
            }

            // Adds the offset to x, y and z only; p comes from the tester's current position.
            // Example: input (10, 5, 2) with offset (30, -1, 0.5) gives (40, 4, 2.5).
            Position resultpos = new Position();
            resultpos.x = calcposition.x + ofs.x;
            resultpos.y = calcposition.y + ofs.y;
            resultpos.z = calcposition.z + ofs.z;
            resultpos.p = position.p;

            return resultpos;
        }

        public BaseXYZVector CalculateStartPointToEndPointVector(double distanceFromStartPointAsPercentage, IndexedAutomationEntry indexedentry,
                                                                 Position startPoint = null, Position endPoint = null)
        {
            Position startpos = startPoint;
            Position endpos = endPoint;

            // The start and end points are computed only when neither is passed in. If only one is
            // passed, the check below returns null.
            if (startpos == null && endpos == null)
            {
                var startcoord = CalculateStartPosition(indexedentry, false);
                var endcoord = CalculateEndPosition(indexedentry, false);
                // A null start or end position gives a null result, here or in the check below.
                if (endcoord == null)
                {
                    return null;
                }
                startpos = startcoord;
                endpos = endcoord;
            }

            if (startpos == null || endpos == null)
            {
                return null;
            }

            BaseXYZVector difference = new BaseXYZVector()
            {
                x = endpos.x - startpos.x,
                y = endpos.y - startpos.y,
                z = endpos.z - startpos.z
            };

            // Example: start (0, 0, 0), end (10, 4, 0) and 25 percent give (2.5, 1, 0); 100
            // percent gives the full difference.
            double percentage = distanceFromStartPointAsPercentage / 100.0;

            return new BaseXYZVector()
            {
                x = percentage * difference.x,
                y = percentage * difference.y,
                z = percentage * difference.z
            };
        }

        /// <summary>
        /// Added to the image angle so that the resulting direction is 90 degrees from the detected
        /// one.
        /// </summary>
        private const double pullHookCompensationAngle = 90.0;

        public BaseXYVector CalculateToolToObjectVector(double halconangle, double distancefrom)
        {
            BaseXYVector vec = new BaseXYVector();

            // Example: an image angle of 45 gives 135, so the unit vector is about (-0.707, 0.707)
            // before scaling by distancefrom.
            double sigmaangle = halconangle + pullHookCompensationAngle;

            // At exactly 90 or 270, meaning an image angle of 0 or 180, the fixed vector (0, 1) is
            // used instead of the trigonometric result.
            if (sigmaangle == pullHookCompensationAngle || sigmaangle == 270.0)
            {
                vec.x = 0.0;
                vec.y = 1.0;
            }
            else
            {
                double convtorads = Math.PI / 180.0;
                vec.x = Math.Cos(sigmaangle * convtorads);
                vec.y = Math.Sin(sigmaangle * convtorads);
            }
            return new BaseXYVector() { x = distancefrom * vec.x, y = distancefrom * vec.y };
        }

        public double CalculateAngleFromVector(BaseXYVector vec)
        {
            // Math.Atan yields -90 to 90 degrees, so (1, 1) and (-1, -1) both give 45 and (-1, 1)
            // gives -45. A zero x returns 0.
            if (vec.x != 0)
            {
                return WELRORA.UtilsManaged.SiUnitsBase.DegreesFromRadians(Math.Atan(vec.y / vec.x));
            }
            return 0;
        }

        public double HalconAngleToSigmaAngle(double calchalconangle)
        {
            // Uses this entry's own mode, quadrant and direction.
            return HalconAngleToSigmaAngle(calchalconangle, WireDetectMode, TestQuadrant, ClockWise);
        }

        /// <summary>
        /// Sets the offsets from pixel value.
        /// </summary>
        /// <param name="pixelvaluex">Defauilt : Nx4/2.0</param>
        /// <param name="pixelvaluey">Defauilt : Ny3/2.0</param>
        public void SetOffsetsFromPixelValue(double pixelvaluex, double pixelvaluey)
        {
            // Example: 25 pixels at pixel size 0.002 gives an offset of 0.05. The setters also
            // notify the pixel-form properties.
            OffsetX = FromPixelsToDistance(pixelvaluex, PixelSize);
            OffsetY = FromPixelsToDistance(pixelvaluey, PixelSize);
        }

        private double HalconAngleToSigmaAngle(double calchalconangle, bool wireDetectMode, ENTestQuadrant quadrant, bool clockwise)
        {
            // The image angle is negated first. Example in wire mode, quadrant A, clockwise, with
            // an angle of 30: -30, then 150, then 240; counter-clockwise adds 180 again, giving
            // 60.
            double result = -1 * calchalconangle;

            if (wireDetectMode)
            {
                // Wire detect procedure
                if (quadrant != ENTestQuadrant.B)
                {
                    // In every quadrant except B, the direction is turned by 180 degrees. C# %
                    // keeps the sign of the left operand, so an input of 400 gives -220 here
                    // instead of a value in 0 to 359.
                    result = (result + 180) % 360;
                }
                // add offset equal to 90 degrees pull
                result = (result + 90) % 360;
                // Counter-clockwise pulls add another 180 degrees.
                result = (clockwise) ? result : (result + 180) % 360;
            }
            else
            {
                // find circle procedure
                if (IgnoreRotation)
                {
                    // With rotation ignored, the start point's own p replaces the measured angle,
                    // so the negation above no longer matters.
                    result = StartPoint.p;
                }
                // In find-circle mode only quadrant B is turned by 180 degrees, which is the
                // opposite of the wire-detect rule.
                if (quadrant == ENTestQuadrant.B)
                {
                    result = (result + 180) % 360;
                }
            }
            return result;
        }

        private double SigmaAngleToHalconAngle(double angle, bool wireDetectMode, ENTestQuadrant quadrant, bool clockwise)
        {
            // In wire mode this reverses HalconAngleToSigmaAngle step by step. Example: 240,
            // clockwise, quadrant A, gives 150, then -30, and the final negation gives 30.
            double result = angle;
            if (wireDetectMode)
            {
                // Counter-clockwise removes the extra 180 first. With %, values stay negative,
                // such as -30 in the example above.
                result = (clockwise) ? angle : (angle - 180) % 360;
                result = (result - 90) % 360;

                if (quadrant != ENTestQuadrant.B)
                {
                    result = (result - 180) % 360;
                }
            }
            else
            {
                if (IgnoreRotation)
                {
                    result = StartPoint.p;
                }
                if (quadrant == ENTestQuadrant.B)
                {
                    result = (angle + 180) % 360;
                }
            }
            // Dividing by -1 undoes the negation that the forward conversion starts with.
            result /= -1;
            return result;
        }

        public double SigmaAngleToHalconAngle(double angle)
        {
            // Public wrapper that uses this entry's own mode, quadrant and direction.
            return SigmaAngleToHalconAngle(angle, WireDetectMode, TestQuadrant, ClockWise);
        }

        /// <summary>
        /// Apply the spatial size of the found object to correct the position
        /// </summary>
        /// <param name="distx"></param>
        /// <param name="disty"></param>
        /// <param name="calchalconangle"></param>
        /// <param name="foundposition"></param>
        /// <returns></returns>
        private Position CalculateFromFoundPosition(double distx, double disty, double calchalconangle, Position foundposition)
        {
            // Subtracts distx from x and adds disty to y, the same sign rule CalculateTestPosition
            // uses. z is lowered by RelativZHeightCorrection and p takes the converted angle.
            double result = HalconAngleToSigmaAngle(calchalconangle, WireDetectMode, TestQuadrant, ClockWise);

            Position testposition = new Position();
            testposition.x = foundposition.x - distx;
            testposition.y = foundposition.y + disty;
            testposition.z = foundposition.z - RelativZHeightCorrection;
            testposition.p = result;

            return testposition;
        }

        public Position CalculateStartPositionUnderCamera(IndexedAutomationEntry indexedentry, bool ignorefiducials)
        {
            // Adds the tool-to-camera offset to the start point. The call may also fill in sensor
            // data and the programmed offset as a side effect.
            Position startposition = CalculateStartPosition(indexedentry, ignorefiducials);
            return Position.AddOffset(startposition, GetToolToCameraOffset(startposition));
        }

        /// <summary>
        /// calculate the position where the object has to be smacked
        /// </summary>
        /// <param name="wireDetectMode"></param>
        /// <param name="quadrant"></param>
        /// <param name="distanceFrom"></param>
        /// <param name="clockWise"></param>
        /// <param name="distx"></param>
        /// <param name="disty"></param>
        /// <returns></returns>
        public WELRORA.CondorSigma.Position CalculateTestPosition(bool wireDetectMode, ENTestQuadrant quadrant, double distanceFrom,
                                                                  double zheightFromTestPoint, bool clockWise, double distfromstartaspercentage, double distx, double disty, double calchalconangle, IndexedAutomationEntry indexedentry, bool applydistancevector = true
                                                                  , Position startPoint = null, Position endPoint = null)
        {
            // Points passed in take precedence over computed ones. A null start, or in wire mode a
            // null start or end, makes the method return null.
            Position startpos = startPoint ?? CalculateStartPosition(indexedentry, false);
            Position endpos = endPoint ?? CalculateEndPosition(indexedentry, false);

            Position testposition = null;

            // The angle is converted once and used for p in every branch.
            double result = HalconAngleToSigmaAngle(calchalconangle, wireDetectMode, quadrant, clockWise);

            if (wireDetectMode)
            {
                // Wire mode: the base point lies on the start-to-end line at the given percentage,
                // and its p is zeroed before the result angle is set.
                if (applydistancevector)
                {
                    Position start = startpos;
                    BaseXYZVector percentageFromStart =
                            CalculateStartPointToEndPointVector(distfromstartaspercentage, indexedentry, startpos, endpos);

                    if (percentageFromStart != null && start != null)
                    {
                        Position p = new Position();
                        p.x = start.x + percentageFromStart.x;
                        p.y = start.y + percentageFromStart.y;
                        p.z = start.z + percentageFromStart.z;
                        p.p = 0;
                        Position pos = p;

                        Position localtestposition = new Position();
                        // Example: start (0, 0, 5), end (10, 0, 5), 50 percent, distx 0.2, disty
                        // 0.1 and z-height 1 give (4.8, 0.1, 4).
                        localtestposition.x = pos.x - distx;
                        localtestposition.y = pos.y + disty;
                        localtestposition.z = pos.z - zheightFromTestPoint;
                        localtestposition.p = result;

                        testposition = localtestposition;
                    }
                }

                else
                {
                    // Without the distance vector, the same point on the line is used with only
                    // the z-height subtracted, so stored detection offsets are ignored.
                    BaseXYZVector percentageFromStart =
                                      CalculateStartPointToEndPointVector(distfromstartaspercentage, indexedentry, startpos, endpos);
                    Position start = startpos;
                    if (percentageFromStart != null && start != null)
                    {
                        Position p = new Position();
                        p.x = start.x + percentageFromStart.x;
                        p.y = start.y + percentageFromStart.y;
                        p.z = start.z + percentageFromStart.z;
                        p.p = 0;
                        Position pos = p;

                        Position localtestposition = new Position();
                        localtestposition.x = (pos.x);
                        localtestposition.y = (pos.y);
                        localtestposition.z = (pos.z - zheightFromTestPoint);
                        localtestposition.p = result;

                        testposition = localtestposition;
                    }
                }
            }
            else
            {
                // Find-circle mode uses only the start point; the end point plays no part.
                Position pos = startpos;
                if (pos != null)
                {
                    if (applydistancevector)
                    {
                        // Example: start (3, 4, 6), distx 0.5, disty -0.2 and z-height 1 give
                        // (2.5, 3.8, 5).
                        Position testpos = new Position();
                        testpos.x = (pos.x - distx);
                        testpos.y = (pos.y + disty);
                        testpos.z = (pos.z - zheightFromTestPoint);
                        testpos.p = result;
                        testposition = testpos;
                    }

                    else
                    {
                        Position testpos = new Position();
                        testpos.x = pos.x;
                        testpos.y = pos.y;
                        // This branch takes z from the entry's ZHeightFromTestPoint property; the
                        // short overload passes that same value as the argument.
                        testpos.z = pos.z - ZHeightFromTestPoint;
                        testpos.p = result;
                        testposition = testpos;
                    }
                }
            }
            // Null when the required points were missing.
            return testposition;
        }

        public WELRORA.CondorSigma.Position CalculateTestPosition(double distx, double disty, double calchalconangle, IndexedAutomationEntry indexedentry, bool applydistancevector = true)
        {
            // Fills the mode, quadrant, distances and direction from this entry's own settings.
            return CalculateTestPosition(WireDetectMode, TestQuadrant, DistanceFrom, ZHeightFromTestPoint, ClockWise, DistanceFromStartPointAsPercentage,
                                         distx, disty, calchalconangle, indexedentry, applydistancevector);
        }

        private void PrepareCamera(ITester tester, out ICameraApi cameraAPI)
        {
            // Picks the camera mounted at this entry's stage; a null camera is returned to the
            // caller, which throws.
            cameraAPI = tester.CameraFromStagePosition(StagePosition);

            if (cameraAPI == null)
            {
                return; 
            }
            cameraAPI.FocusArea = FocusArea; // definable test area of interst
            // Applies the focus area and the stored exposure before any picture is taken.
            if (TesterServices.AppliedCameraExposure(cameraAPI, ExposureParameters, "Applying Test image detection exposure settings to camera with serial number: " + cameraAPI?.SerialNumber))
            {
                // The wait, in milliseconds via Thread.Sleep, happens only when exposure was
                // applied and the stage is not at the tool; a value of 0 means no wait.
                if (!tester.IsAtToolPosition)
                {
                    // only not when under cam but at test point. It takes too much time anyway and creates delays
                    System.Threading.Thread.Sleep(WaitForExposure);
                    System.Diagnostics.Trace.WriteLine(string.Format("Applied Test image detection exposure to camera with serial number: {0} and waited for {1} [ms]", cameraAPI?.SerialNumber, WaitForExposure));
                }
            }
        }
       
        private void MoveToCalculatedPositionAndFocusIfRequired(ITester tester, RunSettings runsettings, ICameraApi cameraAPI, IndexedAutomationEntry indexedentry, out Position posAfterMove)
        {
            // Zero offsets and no distance vector give the nominal point, so the camera goes where
            // the object is expected before detection.
            Position calcPos = CalculateTestPosition(0, 0, 0, indexedentry, false);

            // A different stage is reached through MoveToStagePosition, which adds the
            // tool-to-camera offset. On the same stage the move goes straight to the point at full
            // speed without moving the P axis.
            if (tester.CurrentStagePosition != this.StagePosition)
            {
                //The camera at the entrystart is in a different position, best way to arrive at the correct position would be to pass through the tool position.
                MoveToStagePosition(calcPos, StagePosition);
            }
            else
            {
                TesterServices.GotoPositionWithoutPAxisMovement(tester,
                                                                runsettings,
                                                                Parent.EasyAutomation,
                                                                this,
                                                                calcPos,
                                                                runsettings.MaxSpeed, false, false, false);
            }

            // Focusing happens after the move, on the camera chosen for this stage.
            if (AutoFocus)
            {
                tester.FindFocusUnconditionally(cameraAPI, runsettings.CancellationToken);
            }

            // Read after focusing, so the returned position includes any z change made by
            // autofocus.
            posAfterMove = tester.GetPosition(true, true);
        }

        public void ManualCorrection(IndexedAutomationEntry indexedentry)
        {
            // Uses the same index key as ExecImageDetect and Execute, so a correction overwrites
            // that entry's detection result.
            string key = string.Format("{0}", Parent.AutomationEntries.IndexOf(this));
            TestImageProcessingPosition testimagingposition = Parent.GetTestImageProcessingPosition(key);
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            if (testimagingposition != null)
            {
                // ClearSkip runs before any waiting; the polling loop below ends as soon as
                // IsManualCorrectionSkipped reports true.
                runsettings.ClearSkip();

                // Cancellation is checked between each slow step, so a cancel stops before the
                // next camera action or move.
                if (runsettings.CancelAutomation())
                {
                    return;
                }

                SetRunAutomationMessage("Execute manual correction for " + testimagingposition.Designation + ".");

                PrepareCamera(tester, out ICameraApi cameraAPI);

                if (cameraAPI == null)
                {
                    // Automation is marked as not running before the exception, in the same way as
                    // the camera check in ExecImageDetect.
                    tester.RunningAutomation = false;
                    throw new RunAutomationException(string.Format("No camera found on {0}. Automation will be halted", StagePosition), AutomationApplicationErrors.NoCameraAtThisStagePosition);
                }

                if (runsettings.CancelAutomation())
                {
                    return;
                }

                // The position after move and focus is the reference from which the operator's jog
                // is measured.
                MoveToCalculatedPositionAndFocusIfRequired(tester, runsettings, cameraAPI, indexedentry, out Position toolPositionAfter);

                if (runsettings.CancelAutomation())
                {
                    return;
                }

                // Hands the record to the run settings before the joystick is enabled.
                runsettings.LoadTestImageProcessingPosition(testimagingposition);

                // The joystick is enabled only while this loop runs.
                tester.WrapAroundEnabledJoyStick(() =>
                {
                    do
                    {
                        // Polls every 100 ms. A cancelled automation leaves the loop quietly, a
                        // cancelled correction throws, and a skip or confirm ends the loop.
                        System.Threading.Thread.Sleep(100);
                        if (runsettings.CancelAutomation())
                        {
                            return;
                        }
                        if (runsettings.IsManualCorrectionCanceled())
                        {
                            throw new RunAutomationException("Cancel manual correction procedure. Automation will stop", AutomationApplicationErrors.ManualCorrectionProcedureCancelled);
                        }
                    } while (runsettings.IsManualCorrectionSkipped() == false && runsettings.IsManualCorrectionConfirmed() == false);
                });

                bool cancelled = runsettings.IsManualCorrectionCanceled();
                bool skipped = runsettings.IsManualCorrectionSkipped();

                // Only a confirmed correction updates the record; after a skip, the earlier DistX,
                // DistY and PerformTest remain.
                if (cancelled == false && skipped == false)
                {
                    //Manual correction succeeded
                    SetRunAutomationMessage("Manual correction succeeded.");

                    // The jog is the difference between this position and the one after the
                    // initial move and focus.
                    Position posAfter = tester.GetPosition(true, true);

                    // x is multiplied by the tester's column sign. Example: moving from 10.0 to
                    // 10.2 with sign -1 stores DistX = -0.2.
                    testimagingposition.DistX = TesterServices.GetColumnSignFromTester(tester) * (posAfter.x - toolPositionAfter.x);
                    testimagingposition.DistY = (posAfter.y - toolPositionAfter.y);
                    // The jogged p is converted back to an image angle, so CalculateTestPosition
                    // can convert it forward again.
                    testimagingposition.HookAngle = SigmaAngleToHalconAngle(posAfter.p);
                    // A confirmed correction always marks the record as testable.
                    testimagingposition.PerformTest = true;
                }
                SetRunAutomationMessage(string.Format("Performed manual correction for {0}. Skipped: {1}, perform test: {2}.", key, skipped, testimagingposition.PerformTest));
            }
        }

        public void ExecImageDetect(IndexedAutomationEntry indexedentry, bool action = false)
        {
            SetIndexedAutomationEntry(indexedentry);

            string key = string.Format("{0}", Parent.AutomationEntries.IndexOf(this));
            TestImageProcessingPosition testimagingposition = Parent.GetTestImageProcessingPosition(key);
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            IWireDetect wiredetect = runsettings.WireDetect;
            // Without an available image-recognition module the run stops with a message box,
            // before any move.
            if (wiredetect == null || wiredetect.CheckIfAvailable() == false)
            {
                tester.RunningAutomation = false;
                throw new RunAutomationException("Test with image detection required for this automation, but advanced pattern recognition not enabled or the Halcon license is not valid", AutomationApplicationErrors.ImageRecognitionSoftwareNotAvailable)
                {
                    ShowInMessageBox = true
                };
            }

            // Shape models are passed on only when the run settings hold any.
            if (runsettings.ShapeModelDictionary != null)
            {
                wiredetect.SetShapeModelDictionary(runsettings.ShapeModelDictionary);
            }

            // Detection needs an analyzed script unless rotation is ignored, the same rule as
            // IsAnalyzed.
            if (!IgnoreRotation && double.IsNaN(TeachedAngle))
            {
                tester.RunningAutomation = false;
                throw new RunAutomationException("No image (wire) detection script has been programmed or the image detection script has not yet been analyzed. Please verify", AutomationApplicationErrors.NoImageDetectionScriptOrScriptNotAnalyzed)
                {
                    ShowInMessageBox = true
                };
            }

            if (testimagingposition != null)
            {
                SetRunAutomationMessage("Execute image detection for " + key + ".");

                string defaultDesignation = "Image detect";
                // With action=true and, for example, Index 3 and no designation, the text is
                // "Containter index : [3], designation: [Image detect]". A null index leaves the
                // brackets out.
                if (action)
                {
                    testimagingposition.Designation = "Containter index : " + (indexedentry.Index == null ? null : ("[" + indexedentry.Index + "]")) + ", designation: [" +
                        (string.IsNullOrEmpty(Designation) ? defaultDesignation : Designation) + "]";
                }
                else
                {
                    // The run path labels the record with the parent's cell and matrix postfix, or
                    // with nothing when the postfix is null.
                    string postfix = Parent?.GetCurrentCellAndMatrixPostfix();
                    testimagingposition.Designation = "Postfix: " + (postfix == null ? "" : ("[" + postfix + "]")) + (", designation: [" +
                        (string.IsNullOrEmpty(Designation) ? defaultDesignation : Designation) + "]");
                }

                // The camera is configured before the monitor is shown and before the move.
                PrepareCamera(tester, out ICameraApi cameraAPI);

                if (cameraAPI == null)
                {
                    tester.RunningAutomation = false;
                    throw new RunAutomationException(string.Format("No camera found on {0}. Automation will be halted", StagePosition), AutomationApplicationErrors.NoCameraAtThisStagePosition);
                }

                // Shows the live camera monitor for the camera selected above.
                runsettings.ShowImageProcessingMonitor(cameraAPI);

                // The stage moves and focuses before the picture, so the image is taken at the
                // nominal point.
                MoveToCalculatedPositionAndFocusIfRequired(tester, runsettings, cameraAPI, indexedentry, out Position calcPosUnderCamera);

                // Cleared first, so a record never keeps a found position from an earlier run.
                testimagingposition.FoundPosition = null;

                if (calcPosUnderCamera != null)
                {
                    // The offset is taken for this entry's stage with the final flag false; the
                    // serial reported here is not stored.
                    BaseXYZPVector toolcameraoffset = TesterServices.GetToolToCameraOffset(tester, SensorSerialNr, SensorType, ForceRange, StagePosition, calcPosUnderCamera, false, out string sensorSerialNr);
                    if (toolcameraoffset != null)
                    {
                        // Subtracting the offset from the position under the camera gives the
                        // matching tool position.
                        testimagingposition.FoundPosition = Position.SubtractOffset(calcPosUnderCamera, toolcameraoffset);
                        System.Diagnostics.Trace.WriteLine(string.Format("Found test image processing position under camera: {0}, at tool: '{1}', camera to tool offset used: {2}", calcPosUnderCamera, testimagingposition.FoundPosition, toolcameraoffset));
                    }
                }

                // The picture is written to the same file name under the run's image folder on
                // every detection.
                string filepath = System.IO.Path.Combine(runsettings.HalconPath, "halcon.png");
                cameraAPI.TakePicture(filepath);

                // Pixel sizes convert the pixel offsets from the analysis into distances.
                cameraAPI.GetPixelSizes(out double nDx, out double nDy);
                PixelDist = DistanceFrom / nDx;

                // Detection settings come from this entry, and the mode decides between wire
                // detection and the other algorithm.
                wiredetect.SetDetectionControlSettings(this);
                wiredetect.WireDetect = WireDetectMode;

                // The analysis returns the object's pixel offsets and rotation; NaN in any of the
                // three means it was not found.
                wiredetect.Analysis(filepath, ImageProcessingProgram, out double dX, out double dY, out double dRotation);

                // When nothing is found, only the message is set. DistX, DistY, HookAngle and
                // PerformTest keep their earlier values unless the entry is set to stop
                // automation.
                if (double.IsNaN(dX) || double.IsNaN(dY) || double.IsNaN(dRotation))
                {
                    testimagingposition.ImageProcessingMessage = "Object not found with selected algorithm.";
                    if (WireRecognitionResult == ENWireRecognitionResult.StopAutomationIfWireNotFound)
                    {
                        throw new RunAutomationException("Image detection failed. Object not found and stop automation if not found is enabled.", AutomationApplicationErrors.StopRequested);
                    }
                }
                else
                {
                    var halconUnit = new WELRORA.UtilsManaged.FormatterLengthToUserPreference();
                    var halconAngleUnit = new WELRORA.UtilsManaged.FormatterAngleToUserPreference();

                    SetLogAutomationMessage(string.Format("Pixel offset x: {0:F1}, pixel offset y: {1:F1}", dX, dY));
                    SetLogAutomationMessage(string.Format("Pixel size x: {0} [µm], pixel size y: {1} {2}", halconUnit.Convert(nDx, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture),
                                                          halconUnit.Convert(nDy, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture),
                                                          WELRORA.UtilsManaged.UnitLengthPreset.UnitInBrackets));

                    // Pixels become distances per axis. Example: 12.5 pixels times 0.004 gives
                    // 0.05.
                    double distX = dX * nDx;
                    double distY = dY * nDy;

                    SetLogAutomationMessage(string.Format("dx: {0}, dy: {1} {2}, angle: {3} {4}.", halconUnit.Convert(distX, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture),
                                            halconUnit.Convert(distY, typeof(string), null, WELRORA.UtilsManaged.UnitLengthPreset.Culture), WELRORA.UtilsManaged.UnitLengthPreset.UnitInBrackets,
                                            halconAngleUnit.Convert(dRotation, typeof(string), null, WELRORA.UtilsManaged.UnitAnglePreset.Culture), WELRORA.UtilsManaged.UnitAnglePreset.UnitInBrackets));

                    // A successful detection marks the record as testable, and Execute then tests
                    // at these offsets.
                    testimagingposition.PerformTest = true;
                    testimagingposition.DistX = distX;
                    testimagingposition.DistY = distY;
                    testimagingposition.HookAngle = dRotation;
                }
                // The result is shown whether or not the object was found.
                runsettings.ShowImageProcessingResultInMonitorWindow(testimagingposition);
                SetRunAutomationMessage("Performed execute image detection for " + key + ".");
                ClearIndexedAutomationEntry();
            }
        }

        private void VerifyProgrammedToolToCameraOffset(ITester tester, Position movpos)
        {
            // Filled only when missing, using this entry's own stage rather than the current one,
            // and the reported serial is stored.
            if (ProgrammedToolToCameraOffset == null)
            {
                BaseXYZPVector result = TesterServices.GetToolToCameraOffset(tester, this.SensorSerialNr, SensorType, ForceRange, this.StagePosition, movpos, true, out string sensorSerialNr);
                this.SensorSerialNr = sensorSerialNr;
                ProgrammedToolToCameraOffset = result;
            }
        }

        /// <summary>
        /// The tool-stage position captured when leaving the tool for a camera; the return move
        /// goes back to it.
        /// </summary>
        private Position rememberToolPosition;

        public void MoveToStagePosition(Position movpos, StagePosition stagePos)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();

            // Sensor data and the programmed offset are made ready before either branch needs
            // them.
            VerifySensor();
            VerifyProgrammedToolToCameraOffset(tester, movpos);

            // If the tester is already at the requested stage, nothing moves.
            if (tester.CurrentStagePosition != stagePos)
            {
                if (stagePos == StagePosition.ToolPosition)
                {
                    AutomationLogging.LogAutomation("Move to tool position");

                    // Without a remembered position, the target is the given point raised to the
                    // run's safe z-height.
                    Position toolpositionForReturn = rememberToolPosition;
                    if (toolpositionForReturn == null)
                    {
                        toolpositionForReturn = new Position(movpos);
                        toolpositionForReturn.z = runsettings.SafeZHeight;
                    }

                    tester.SetStagePositionRestoreOnError(stagePos, () =>
                    {
                        // The return to the tool moves with concentricity correction on, through
                        // the safe fly height.
                        tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(toolpositionForReturn) { ApplyConcentricityCorrection = true },
                                                         runsettings.MaxSpeed,
                                                         runsettings.SafeZHeight, false, null);
                    });
                }
                else
                {
                    AutomationLogging.LogAutomation(string.Format("Moving to stage position: {0}", stagePos));
                    // The tool position is remembered only when leaving from the tool, so moving
                    // from one camera to another keeps the earlier tool position.
                    if (tester.IsAtToolPosition)
                    {
                        //only remember last tool position if current position is tool position
                        rememberToolPosition = tester.GetPosition(true, true);
                    }
                    // include fiducial correction within target position
                    Position mov = Position.AddOffset(movpos, ProgrammedToolToCameraOffset);

                    // The target is the point plus the programmed offset. P stays still,
                    // concentricity correction is off, and the untransformed point is passed as
                    // well.
                    tester.SetStagePositionRestoreOnError(stagePos, () =>
                    {
                        tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(mov) { ApplyConcentricityCorrection = false, MoveP = false },
                                                         movpos,
                                                         runsettings.MaxSpeed,
                                                         runsettings.SafeZHeight, true, null);
                    });
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the script [wire] detection is analyzed or not.
        /// </summary>
        /// <param name="ignorerotation">if set to <c>true</c> [ignorerotation].</param>
        /// <param name="teachedangle">The teachedangle.</param>
        /// <returns><c>true</c> if [is analyzed] [the specified ignorerotation]; otherwise, <c>false</c>.</returns>
        public bool IsAnalyzed(bool ignorerotation, double teachedangle)
        {
            // With rotation ignored the script always counts as analyzed; otherwise a NaN teach
            // angle means it is not.
            if (ignorerotation)
            {
                return true;
            }
            else if (double.IsNaN(teachedangle))
            {
                return false;
            }
            return true;
        }

        public void MoveToStagePositionStartPoint(StagePosition stagePos, IndexedAutomationEntry indexedentry)
        {
            RunSettings runsettings = GetActiveRunSettings();
            // The start point is computed and reached while the tool-to-camera difference is
            // disabled.
            runsettings.TemporarilyDisableUseToolToCameraDifference(() => MoveToStagePosition(CalculateStartPosition(indexedentry, false), stagePos));
        }

        public void MoveToStagePositionTestPoint(StagePosition stagePos, IndexedAutomationEntry indexedentry)
        {
            // Moves to the nominal test point, without detection offsets, on the requested stage.
            Position testPosition = CalculateTestPosition(0d, 0d, 0d, indexedentry, false);
            MoveToStagePosition(testPosition, stagePos);
        }

        /// <summary>
        /// Gets the test image processing edit window.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="indexedentry">The indexedentry.</param>
        /// <returns>System.Windows.Window.</returns>
        public System.Windows.Window GetTestImageProcessingEditWindow(System.Windows.Window parent, IndexedAutomationEntry indexedentry)
        {
            // The fiducial lookup runs only with an indexed entry. If none is found,
            // StartPointSetFiducial keeps its value, and the as-cast leaves null when the found
            // item is not a SetFiducialEntry.
            if (indexedentry != null)
            {
                var SetFiducialEntry = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
                if (SetFiducialEntry != null)
                {
                    StartPointSetFiducial = SetFiducialEntry.Item as SetFiducialEntry;
                }
            }
            // The editor is built around this entry itself, so edits change it directly.
            return new ViewTestImageProcessingEditor(new ViewModelTestImageProcessingEditor(this, indexedentry));
        }
    }
}
