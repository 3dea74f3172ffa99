/*
 * Code-behind of a WPF window that shows a wafer map loaded from a file and ties its die grid to
 * the tester's XY stage. A map is parsed on a worker thread, and its user control is then placed
 * in placeHolderWaferMapDetails on the UI thread. The window passes itself to that control and
 * exposes public entry points for selecting dies, marking reference points, locating defects and
 * moving the stage. Marking reference point 2 builds rotationMatrix from both reference points.
 * Die positions, defect positions, axis calibration and die pictures all read that shared state,
 * so point 1 has to be marked first. Stage positions are in meters, as the traces multiply them by
 * 1e6 to print µm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using WELRORA.CondorSigma.Properties;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WafermapBitmapManipulation;
using Point = System.Windows.Point;

namespace WELRORA.CondorSigma
{
    public partial class WindowWaferMap: Window, INotifyPropertyChanged, INotifyDieSelected, IDieClickHandler1
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Parsed wafer map currently shown. It is null until a file has been read successfully,
        /// and browsing to another file replaces it with the new parse result, which may itself be
        /// null.
        /// </summary>
        private IWaferMapFormat waferMap = null;
        /// <summary>
        /// Die last picked through SelectDie or GetAbsolutePositionOfDieAndMarkDieAsSelected. The
        /// die picture, the die midpoint and defect positions are all computed relative to this
        /// die.
        /// </summary>
        private IDie selectedDie = null;
        /// <summary>
        /// Defect last passed to GetPositionOfDefectWithinDie. When the tester reports a finished
        /// measurement, this defect is marked as tested in the wafer map.
        /// </summary>
        private IDefect lastDefect = null;
        /// <summary>
        /// Assigned only when reference point 2 is marked, from both reference points. Until then
        /// it is null, so the callers that use it directly (defect position, die midpoint) need
        /// point 2 to have been marked first.
        /// </summary>
        private Matrix2D rotationMatrix = null;

        /// <summary>
        /// Used only for PDF export of the map image. When it is null, choosing a .pdf file in the
        /// export dialog writes no file.
        /// </summary>
        private readonly IReportGenerator reportGenerator;
        /// <summary>
        /// Source of the start positions of the current sample's measurements, whose z values give
        /// the focus height for die pictures.
        /// </summary>
        private readonly IMeasurementsCurrentSampleProvider measurementsCurrentSampleProvider;

        private IUserRightsEvaluator _userRightsEvaluator;
        /// <summary>
        /// Like the other bindable properties here, the setter raises PropertyChanged only when the
        /// new value differs from the stored one, so assigning the same value again does not
        /// refresh bindings.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator 
        { 
            get { return _userRightsEvaluator; }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }
        /// <summary>
        /// Taken from the first entry of the tester's linear axes in the constructor. Its
        /// ScalingFactor seeds NewAxisScalingFactorX, and it is the axis that the X calibration
        /// buttons write to.
        /// </summary>
        private IAxisLinear _axisX;
        public IAxisLinear AxisX 
        { 
            get { return _axisX; }
            private set
            {
                if (_axisX != value)
                {
                    _axisX = value;
                    OnPropertyChanged("AxisX");
                }
            }
        }
        /// <summary>
        /// Second entry of the tester's linear axes; the counterpart of AxisX for the Y calibration
        /// buttons.
        /// </summary>
        private IAxisLinear _axisY;
        public IAxisLinear AxisY
        { 
            get { return _axisY; }
            private set
            {
                if (_axisY != value)
                {
                    _axisY = value;
                    OnPropertyChanged("AxisY");
                }
            }
        }
        private ITester _tester;
        public ITester Tester 
        { 
            get { return _tester; }
            private set
            {
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged("Tester");
                }
            }
        }
        /// <summary>
        /// Backed directly by the LastPathToWaferMap user setting. The constructor reopens this
        /// path, and the setting is persisted whenever Settings.Default.Save runs, for example on
        /// closing.
        /// </summary>
        public string WaferMapFile 
        { 
            get { return Settings.Default.LastPathToWaferMap; }
            set
            {
                if (Settings.Default.LastPathToWaferMap != value)
                {
                    Settings.Default.LastPathToWaferMap = value;
                    OnPropertyChanged("WaferMapFile");
                }
            }
        }
        private IList<IWaferMapFormat> _waferMapFormatTypesList;
        public IList<IWaferMapFormat> WaferMapFormatTypesList
        {
            get { return _waferMapFormatTypesList; }
            set
            {
                if (_waferMapFormatTypesList != value)
                {
                    _waferMapFormatTypesList = value;
                    OnPropertyChanged("WaferMapFormatTypesList");
                }
            }
        }
        /// <summary>
        /// Stage position of the selected die as last computed. It is set to null when a die is
        /// selected without computing it and when a new map loads, so a value from an earlier die
        /// or map is not shown.
        /// </summary>
        private Point? _absolutePosition = null;
        public Point? AbsolutePosition 
        { 
            get { return _absolutePosition; }
            private set
            {
                if (_absolutePosition != value)
                {
                    _absolutePosition = value;
                    OnPropertyChanged("AbsolutePosition");
                }
            }
        }
        /// <summary>
        /// Wafer rotation in radians, as returned by GetRotationMatrix when point 2 is marked. The
        /// trace converts it to degrees; for example, 0.0175 rad is logged as 1.00 [°].
        /// </summary>
        private double _rotationAngleWafer = 0;
        public double RotationAngleWafer 
        { 
            get { return _rotationAngleWafer; }
            private set
            {
                if (_rotationAngleWafer != value)
                {
                    _rotationAngleWafer = value;
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                                  "RotationAngleWafer = {0:F2} [°]",
                                                  SiUnitsBase.DegreesFromRadians(_rotationAngleWafer)));
                    OnPropertyChanged("RotationAngleWafer");
                }
            }
        }
        /// <summary>
        /// Correction ratio from the last X calibration: the theoretical distance divided by the
        /// measured distance between the reference points. A value of 1 means the axis already
        /// matches the die pitch.
        /// </summary>
        private double _calculatedScalingFactorX = 1;
        public double CalculatedScalingFactorX
        {
            get { return _calculatedScalingFactorX; }
            set
            {
                if (_calculatedScalingFactorX != value)
                {
                    _calculatedScalingFactorX = value;
                    Trace.WriteLine(string.Format("CalculatedScalingFactorX = {0}", _calculatedScalingFactorX));
                    OnPropertyChanged("CalculatedScalingFactorX");
                }
            }
        }
        private double _calculatedScalingFactorY = 1;
        public double CalculatedScalingFactorY
        {
            get { return _calculatedScalingFactorY; }
            set
            {
                if (_calculatedScalingFactorY != value)
                {
                    _calculatedScalingFactorY = value;
                    Trace.WriteLine(string.Format("CalculatedScalingFactorY = {0}", _calculatedScalingFactorY));
                    OnPropertyChanged("CalculatedScalingFactorY");
                }
            }
        }
        /// <summary>
        /// Candidate scaling factor for AxisX: the calculated correction multiplied by the axis's
        /// current factor. It reaches the tester only through the Set or Reset button.
        /// </summary>
        private double _newAxisScalingFactorX = 1;
        public double NewAxisScalingFactorX
        {
            get { return _newAxisScalingFactorX; }
            set
            {
                if (_newAxisScalingFactorX != value)
                {
                    _newAxisScalingFactorX = value;
                    Trace.WriteLine(string.Format("NewAxisScalingFactorX = {0}", _newAxisScalingFactorX));
                    OnPropertyChanged("NewAxisScalingFactorX");
                }
            }
        }
        private double _newAxisScalingFactorY = 1;
        public double NewAxisScalingFactorY
        {
            get { return _newAxisScalingFactorY; }
            set
            {
                if (_newAxisScalingFactorY != value)
                {
                    _newAxisScalingFactorY = value;
                    Trace.WriteLine(string.Format("NewAxisScalingFactorY = {0}", _newAxisScalingFactorY));
                    OnPropertyChanged("NewAxisScalingFactorY");
                }
            }
        }
        /// <summary>
        /// Tool position in meters, with the camera offset removed, recorded for reference die 1.
        /// The value (0,0) means "not defined" throughout, so a reference exactly at the stage
        /// origin counts as missing.
        /// </summary>
        private Point _referencePoint1 = new Point();
        public Point ReferencePoint1
        {
            get { return _referencePoint1; }
            private set
            {                
                if (_referencePoint1 != value)
                {
                    _referencePoint1 = value;
                    Trace.WriteLine(string.Format("ReferencePoint1 = {0}", _referencePoint1));
                    OnPropertyChanged("ReferencePoint1");
                }
            }
        }
        /// <summary>
        /// Wafer-map index (X, Y) of the die that was under the stage when ReferencePoint1 was
        /// recorded. Together, the index and the position map the wafer-map grid onto stage
        /// coordinates.
        /// </summary>
        private System.Drawing.Point _indexReferencePoint1 = new System.Drawing.Point();
        public System.Drawing.Point IndexReferencePoint1
        {
            get { return _indexReferencePoint1; }
            private set
            {
                if (_indexReferencePoint1 != value)
                {
                    _indexReferencePoint1 = value;
                    OnPropertyChanged("IndexReferencePoint1");
                }
            }
        }
        /// <summary>
        /// Second reference position; marking it triggers the rotation calculation. It is cleared
        /// back to (0,0) when point 1 is marked within 10 mm of it on both axes.
        /// </summary>
        private Point _referencePoint2 = new Point();
        public Point ReferencePoint2
        {
            get { return _referencePoint2; }
            private set
            {
                if (_referencePoint2 != value)
                {
                    _referencePoint2 = value;
                    Trace.WriteLine(string.Format("ReferencePoint2 = {0}", _referencePoint2));
                    OnPropertyChanged("ReferencePoint2");
                }
            }
        }
        private System.Drawing.Point _indexReferencePoint2 = new System.Drawing.Point();
        public System.Drawing.Point IndexReferencePoint2
        {
            get { return _indexReferencePoint2; }
            private set
            {
                if (_indexReferencePoint2 != value)
                {
                    _indexReferencePoint2 = value;
                    OnPropertyChanged("IndexReferencePoint2");
                }
            }
        }
        /// <summary>
        /// Provides the folder into which die pictures and their marked copies are written.
        /// </summary>
        private MachineParameters _machineParameters;
        public MachineParameters MachineParameters
        {
            get { return _machineParameters; }
            private set
            {
                if (_machineParameters != value)
                {
                    _machineParameters = value;
                    OnPropertyChanged("MachineParameters");
                }
            }
        }
        /// <summary>
        /// Persisted user setting passed into GetRotationMatrix, every die-position calculation and
        /// the bitmap marking. GetMidpointSelectedDie refuses to work while either reverse flag is
        /// set.
        /// </summary>
        public bool ReverseX
        { 
            get { return Settings.Default.ReverseXForRelativeMoves; }
            set 
            {
                if(Settings.Default.ReverseXForRelativeMoves != value)
                {
                    Settings.Default.ReverseXForRelativeMoves = value;
                    OnPropertyChanged("ReverseX");
                }
            }
        }
        public bool ReverseY
        {
            get { return Settings.Default.ReverseYForRelativeMoves; }
            set
            {
                if(Settings.Default.ReverseYForRelativeMoves != value)
                {
                    Settings.Default.ReverseYForRelativeMoves = value;
                    OnPropertyChanged("ReverseY");
                }
            }
        }

        /// <summary>
        /// Only builds the XAML content; the other constructor chains to this one before wiring
        /// state.
        /// </summary>
        public WindowWaferMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the collaborators, picks the X and Y axes, starts loading the last used wafer map
        /// in the background and hooks the window's lifecycle events. Any exception during setup
        /// goes to Utils.HandleException instead of escaping the constructor.
        /// </summary>
        public WindowWaferMap(ITester                                 tester,
                              IMeasurementsCurrentSampleProvider      measurementsCurrentSampleProvider,
                              IList<IWaferMapFormat>                  waferMapFormatTypesList,
                              MachineParameters                       machineParameters,
                              IUserRightsEvaluator                   userRightsEvaluator,
                              IReportGenerator                        reportGenerator)
            :this()
        {
            try
            {
                // DataContext is the window itself, so the XAML bindings resolve to the properties
                // declared above.
                DataContext = this;

                Tester = tester;
                this.measurementsCurrentSampleProvider = measurementsCurrentSampleProvider;
                WaferMapFormatTypesList = waferMapFormatTypesList;
                MachineParameters = machineParameters;
                UserRightsEvaluator = userRightsEvaluator;
                this.reportGenerator = reportGenerator;

                var axesLinear = Tester.AxesLinear;
                // Only the first two linear axes are used, index 0 as X and index 1 as Y. With
                // fewer than two, AxisX and AxisY keep their previous values.
                if (axesLinear != null && axesLinear.Count >= 2)
                {
                    AxisX = axesLinear[0];
                    AxisY = axesLinear[1];
                }
                // Calibration starts neutral: the correction is 1 and the candidate factors equal
                // what the axes currently use. Pressing Set without calculating therefore writes
                // the unchanged values back.
                CalculatedScalingFactorX = 1;
                CalculatedScalingFactorY = 1;
                NewAxisScalingFactorX = AxisX.ScalingFactor;
                NewAxisScalingFactorY = AxisY.ScalingFactor;

                // The file named in the settings is reopened only if it still exists; otherwise
                // the window starts with an empty placeholder.
                if (File.Exists(WaferMapFile))
                {
                    Cursor oldCursor = Cursor;
                    Cursor = Cursors.Wait;
                    try
                    {
                        // Parsing runs on a thread-pool thread. Any exception is handled there and
                        // leaves waferMap null, so the continuation then shows the "cannot be
                        // read" text.
                        Task.Run(() =>
                                    {
                                        Utils45.LogStartBackgroundTask("Read wafermap from file etc.");
                                        try
                                        {
                                            waferMap = WaferMapFromFileAndMore(WaferMapFile);
                                        }
                                        catch(Exception ex)
                                        {
                                            Utils.HandleException(ex);
                                        }
                                    }).
                             ContinueWith(task =>
                                            {
                                                // The continuation runs on the UI synchronization
                                                // context captured in the constructor, because it
                                                // touches Title and the placeholder control. It runs
                                                // whether or not the load succeeded.
                                                try
                                                {
                                                    Title = Path.GetFileNameWithoutExtension(WaferMapFile);
                                                    if (waferMap == null)
                                                    {
                                                        placeHolderWaferMapDetails.Content = new TextBlock() { Text = "'" + Title + "' cannot be read or is not a supported wafermap file" };
                                                    }
                                                    else
                                                    {
                                                        // The map's control receives this window, which
                                                        // implements the die-selection and click-handler
                                                        // interfaces, together with both axes.
                                                        placeHolderWaferMapDetails.Content = waferMap.GetUserControlWafer(this, AxisX, AxisY);
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    Utils.HandleException(ex);
                                                }
                                            }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch(Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                    finally
                    {
                        Cursor = oldCursor;
                    }
                }

                // Unsubscribing before subscribing keeps a single MeasurementFinished handler even
                // if Loaded is raised more than once. Unloaded removes it again, so the tester no
                // longer calls into this window.
                Loaded += (s, e) => 
                {
                    Tester.MeasurementFinished -= Tester_MeasurementFinished;
                    Tester.MeasurementFinished += Tester_MeasurementFinished;
                };
                Unloaded += (s, e) =>
                {
                    Tester.MeasurementFinished -= Tester_MeasurementFinished;
                };
                // On closing, the window placement is serialized into the settings and all
                // settings are saved. This also persists the last wafer map path and the reverse
                // flags.
                Closing += (s, e) =>
                    {
                            try
                            {
                                //store placement
                                Settings.Default.PlacementWafermapWindow = Utils.SerializeWindowPlacement(this);
                                Settings.Default.Save();
                            }
                            catch (Exception ex)
                            { Utils.HandleException(ex); }
                    };
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Marks the defect last located through GetPositionOfDefectWithinDie as tested. Nothing
        /// happens while no map is loaded; otherwise lastDefect is passed as it is, even if no
        /// defect has been located yet.
        /// </summary>
        void Tester_MeasurementFinished(object sender, EventArgs e)
        {
            try
            {
                if (waferMap != null)
                {
                    waferMap.MarkAsTested(lastDefect);
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// This override runs once the native window handle exists and before the window is first
        /// shown, so the restored placement applies from the first display.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Utils.RestoreWindowPlacement(this, Settings.Default.PlacementWafermapWindow);
        }

        /// <summary>
        /// Records the die and clears AbsolutePosition. No stage position is shown for this die
        /// until GetAbsolutePositionOfDieAndMarkDieAsSelected or the reverse checkbox computes one.
        /// </summary>
        public void SelectDie(IDie die)
        {
            Trace.WriteLine(string.Format("{0}.{1}({2})",
                                          GetType().Name,
                                          Utils45.GetNameOfCallingFunction(), die.ToString()));
            selectedDie = die;
            AbsolutePosition = null;
        }
        /// <summary>
        /// Selects the die, returns its stage position and also publishes it through
        /// AbsolutePosition. If reference point 1 is undefined, the exception from
        /// GetAbsolutePositionOfDie comes after selectedDie is already set, and AbsolutePosition is
        /// left unchanged.
        /// </summary>
        public Point GetAbsolutePositionOfDieAndMarkDieAsSelected(IDie die)
        {
            Trace.WriteLine(string.Format("{0}.{1}({2})",
                                          GetType().Name,
                                          Utils45.GetNameOfCallingFunction(), die.Index));

            selectedDie = die;
            Point result = GetAbsolutePositionOfDie(die.Index);
            AbsolutePosition = result;
            return result;
        }
        /// <summary>
        /// Converts a defect's location inside its die (in meters, logged in µm) into a stage
        /// position. The selected die's absolute position is the origin, and rotationMatrix turns
        /// the offset into stage axes. It uses selectedDie rather than defect.Index, so the
        /// defect's die must already be selected, and point 2 must have been marked so that
        /// rotationMatrix exists.
        /// </summary>
        public Point GetPositionOfDefectWithinDie(IDefect defect)
        {
            Point result = defect.RelativeLocation;
            Trace.WriteLine(string.Format("{0}(({1}, {2}), ({3} [µm], {4} [µm]))",
                                          Utils45.GetNameOfCallingFunction(), 
                                          defect.Index.X, defect.Index.Y,
                                          result.X * 1e6, result.Y * 1e6));
            lastDefect = defect;
            Point absolutePositionOfDie = GetAbsolutePositionOfDie(selectedDie.Index);
            return rotationMatrix.ConvertRelativePointToAbsolutePoint(absolutePositionOfDie, result);
        }
        /// <summary>
        /// Fire-and-forget: the method returns immediately, the move runs on the thread pool, and
        /// errors are reported there rather than to the caller.
        /// </summary>
        public void MoveToPosition(Point position)
        {
            Task.Run(() =>
                        {
                            try
                            {
                                Utils45.LogStartBackgroundTask(this, String.Format("Move to position {0}, {1}", position.X, position.Y));

                                //since we want to move to the specific location of the wafer position on the wafer we need to undo the camera-offset
                                Point pos = position;
                                // The camera offset is added here, the inverse of the subtraction
                                // in MakeReferencePoint. For example, a target of (50 mm, 30 mm)
                                // with an offset of (+2 mm, -1 mm) moves the stage to (52 mm, 29
                                // mm), the raw position that produced that stored point under the
                                // same offset.
                                BaseXYZPVector cameraOffset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(Tester.CurrentStagePosition,
                                                                                                                    _tester.GetPosition(true, true));
                                pos.X += cameraOffset.x;
                                pos.Y += cameraOffset.y;

                                Tester.MoveToPositionSafeZHeight(pos);
                            }
                            catch(Exception ex)
                            {
                                Utils.HandleException(ex);
                            }
	                    });
        }
        /// <summary>
        /// Records the current tool position as reference 1 or 2 for the given die. The index is
        /// validated synchronously, but the stage is read on a worker thread, so the method returns
        /// before the point is stored.
        /// </summary>
        public void MakeReferencePoint(int index, IDie die)
        {
            Trace.WriteLine(string.Format("{0}.{1}({2}, {3})",
                                          GetType().Name,
                                          Utils45.GetNameOfCallingFunction(), index, die.Index));

            Utils45.GetNameOfCallingFunction();
            try
            {
                // Only 1 and 2 are accepted. The exception is thrown inside this method's own try
                // and ends in HandleException, so callers never see it.
                if (index < 1 || index > 2)
                {
                    throw new WindowWaferMapException(String.Format("Reference point with index {0} not supported", index), ApplicationErrors.Unspecified)
                    {
                        ShowInMessageBox = true
                    };
                }

                Task.Run(() =>
                            {
                                Utils45.LogStartBackgroundTask(this, String.Format("Get position of reference point {0}", index));

                                try
                                {
                                    //we want die to lookup the position of the reference die using the XY stage
                                    //get the location of the tool (at the camera crosshair position) in window coordinates, 
                                    //so that we can link wafermap-coordinates (die) to window-coordinates
                                    Point toolPosition = ((BaseXYZVector)Tester.GetPositionRaw(false, true)).XYToWindowPoint();

                                    //since we now indicate the position of a die, we are adjusting for the camera-offset since we do
                                    //want the position of the tool when we are at the die. So we need to undo the camera offset
                                    BaseXYZPVector cameraOffset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(Tester.CurrentStagePosition,
                                                                                                                          _tester.GetPosition(true, true));
                                    // Subtracting the offset turns the measured position into the
                                    // tool position at the die. For example, a raw (52 mm, 29 mm)
                                    // with an offset of (+2 mm, -1 mm) is stored as (50 mm, 30
                                    // mm).
                                    toolPosition.X -= cameraOffset.x;
                                    toolPosition.Y -= cameraOffset.y;

                                    // Marking point 1 within 10 mm (0.01 m) of point 2 on both
                                    // axes clears point 2. For example, (50 mm, 30 mm) against (55
                                    // mm, 38 mm) clears it, while (50 mm, 30 mm) against (50 mm,
                                    // 45 mm) keeps it.
                                    if (index == 1)
                                    {
                                        //special case when you select the 1st point for almost the same position as the 2nd
                                        if (DifferenceOfReferencePointsTooSmall(toolPosition, ReferencePoint2))
                                        {
                                            Trace.WriteLine("Clearing reference point 2, since reference point 1 is defined too close to it");
                                            IndexReferencePoint2 = new System.Drawing.Point();
                                            ReferencePoint2 = new Point();
                                        }

                                        IndexReferencePoint1 = die.Index;
                                        ReferencePoint1 = toolPosition;
                                        Utils.ReportProgress("Reference point 1 set");
                                    }
                                    else //index == 2
                                    {
                                        IndexReferencePoint2 = die.Index;
                                        ReferencePoint2 = toolPosition;
                                        Utils.ReportProgress("Reference point 2 set");

                                        // The wafer map computes the rotation matrix and angle
                                        // from the two index/position pairs, honoring the reverse
                                        // flags. If point 1 is still (0,0), the check below throws
                                        // in GetAbsolutePositionOfDie, and the exception is
                                        // handled in this task's catch.
                                        rotationMatrix = waferMap.GetRotationMatrix(IndexReferencePoint1, ReferencePoint1,
                                                                                    IndexReferencePoint2, ReferencePoint2,
                                                                                    out double actualRotationAngle,
                                                                                    ReverseX, ReverseY);
                                        RotationAngleWafer = actualRotationAngle;

                                        // Consistency check: the freshly computed position of this
                                        // die should match the position just recorded. A gap above
                                        // 1 mm (0.001 m) only reports a warning and keeps the
                                        // matrix; for example, computed (50.0, 30.0) mm against
                                        // recorded (50.8, 30.7) mm is about 1.06 mm apart and
                                        // warns.
                                        if (SimpleVectorMathematics.Distance(GetAbsolutePositionOfDie(die.Index),
                                                                          ReferencePoint2) > 0.001)
                                        {
                                            //not enough, just a warning
                                            Utils.ReportError(new WindowWaferMapException("Are the stages really at the die you now marked as a 2nd reference die? And are they at the same position within the die as when you marked the first reference die? Just asking since the deviation with what we calculate is quite large.", ApplicationErrors.GeneralProblem));
                                        }
                                    }

                                    //always select die
                                    SelectDie(die);
                                }
                                catch(Exception ex)
                                {
                                    Utils.HandleException(ex);
                                }
                            });            
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Instance shortcut that feeds the current map, matrix, reference points and reverse flags
        /// into the static calculation and discards the extra position output.
        /// </summary>
        Point GetAbsolutePositionOfDie(System.Drawing.Point die)
        {
            return GetAbsolutePositionOfDie(waferMap, rotationMatrix, die, IndexReferencePoint1, ReferencePoint1, ReferencePoint2, ReverseX, ReverseY, out _);
        }

        /// <summary>
        /// Validates the reference points, then delegates to the wafer map. Point 1 at (0,0) throws
        /// because there is no anchor. Point 2 at (0,0) only reports a non-blocking error, and the
        /// calculation continues.
        /// </summary>
        private static Point GetAbsolutePositionOfDie(
                    IWaferMapFormat waferMap, 
                    Matrix2D rotationMatrix, 
                    System.Drawing.Point die, 
                    System.Drawing.Point indexReferencePoint1, 
                    Point referencePoint1, 
                    Point referencePoint2, 
                    bool reverseX, 
                    bool reverseY,
                    out Point absolutePosition1RefPoint)
        {
            if (referencePoint1.X == 0 && referencePoint1.Y == 0)
            {
                throw new CalculationOfDiePositionInBondtesterWaferMapException("Calculation of a die's position within the bondtester only makes sense when at least one reference point has been defined", SigmaInterfaceApplicationErrors.WafermapCalculationNoRefPointDefined)
                {
                    ShowInMessageBox = true,
                    Accumulate = false
                };
            }
            if (referencePoint2.X == 0 && referencePoint2.Y == 0)
            {
                Utils.ReportError(new CalculationOfDiePositionInBondtesterWaferMapException("Calculation of a die's position within the bondtester is more accurate when 2 reference point are defined", SigmaInterfaceApplicationErrors.WafermapCalculationOneRefPointDefined));
            }
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "ReferencePoint1         = {0,9:F1}, {1,9:F1} [µm]", referencePoint1.X * 1e6, referencePoint1.Y * 1e6));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "ReferencePoint2         = {0,9:F1}, {1,9:F1} [µm]", referencePoint2.X * 1e6, referencePoint2.Y * 1e6));

            // Only point 1, its index and the matrix reach the wafer map. Point 2 affects the
            // result only through rotationMatrix; here it is merely checked and logged.
            Point position = waferMap.GetAbsolutePositionOfDie(die, indexReferencePoint1, referencePoint1, rotationMatrix,
                                                                          reverseX, reverseY,
                                                                          out absolutePosition1RefPoint);

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "AbsolutePosition of die ({0}) = {1,9:F1}, {2,9:F1} [µm]", die, position.X * 1e6, position.Y * 1e6));

            return position;
        }

        /// <summary>
        /// Stage position of the selected die's centre: half the die pitch on each axis, rotated
        /// from the die's absolute position. For example, a pitch of (5 mm, 4 mm) gives a local
        /// offset of (2.5 mm, 2 mm) before rotation. It needs a selected die, both reverse flags
        /// off, and rotationMatrix from point 2.
        /// </summary>
        Point GetMidpointSelectedDie()
        {
            if (selectedDie == null)
            {
                throw new WindowWaferMapException("No die selected", 0);
            }
            if (ReverseX || ReverseY)
            {
                throw new NotImplementedException("Not yet implemented for ReverseX || ReverseY");
            }

            var absolutePositionOfDie = GetAbsolutePositionOfDie(selectedDie.Index);
            var pitch = waferMap.DiePitch;
            return rotationMatrix.ConvertRelativePointToAbsolutePoint(absolutePositionOfDie, new Point { X = pitch.X / 2, Y = pitch.Y / 2 });
        }

        /// <summary>
        /// Based on the midpoint, return the average of the positions within 'radius'
        /// Z-position is optional, only when we have touched down and we need to focus the camera, it is required to determine the z.position
        /// </summary>
        /// <param name="positions"></param>
        /// <param name="midPoint"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        static double GetAverageZPos(IList<Position> positions,
                                     Point midPoint,
                                     double radius)
        {
            // Filters by horizontal distance only: a position counts when its XY distance to
            // midPoint is strictly below radius. For example, with a midpoint of (0, 0) and a
            // radius of 5 mm, a position at (3 mm, 4 mm) is exactly 5 mm away and is left out.
            List<double> zpositions = new List<double>();
            foreach (var pos in positions)
            {
                var dx = midPoint.X - pos.x;
                var dy = midPoint.Y - pos.y;

                var r = Math.Sqrt(dx*dx + dy*dy);
                if (r < radius)
                {
                    zpositions.Add(pos.z);
                }
            }

            // With no position in range there is no height to focus on, so the exception stops the
            // die picture.
            if (zpositions.Count == 0)
            {
                throw new WindowWaferMapException("No measurement close enough to the selected die to get a useful z-position (which we need to focus the camera)", 0);
            }

            var average = zpositions.GetAverage();
            //make sure the z for the found positions are not too off
            var deviation = zpositions.GetMaxDeviation(average);
            // The tolerance is 10 µm (1e-5 m). If GetMaxDeviation reports a larger spread of the
            // nearby z values around their average, the height is not used and the picture is
            // stopped.
            var deviationLimit = 0.00001;
            if (deviation > deviationLimit)
            {
                throw new WindowWaferMapException(String.Format(CultureInfo.InvariantCulture, "The z-position of all measurements within range of the selected die deviate {0:F1} [µm], which exceeds the acceptable tolerance {1:F1} [µm]", deviation * 1e6, deviationLimit * 1e6), 0);
            }

            return average;
        }

        /// <summary>
        /// True only when both coordinates differ by less than 0.01 m (10 mm); one axis farther
        /// apart is enough to return false.
        /// </summary>
        static bool DifferenceOfReferencePointsTooSmall(Point ref1, Point ref2)
        {
            if (Math.Abs(ref1.X-ref2.X) < 0.01 &&  Math.Abs(ref1.Y-ref2.Y) < 0.01)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no format list was supplied; otherwise format detection and parsing
        /// are delegated to WaferMapHelper with the list of known formats.
        /// </summary>
        IWaferMapFormat WaferMapFromFile(string path)
        {
            if (WaferMapFormatTypesList == null)
            {
                return null;
            }
            return WaferMapHelper.WaferMapFromFile(WaferMapFormatTypesList, path);
        }
        /// <summary>
        /// Parses the file and adjusts the reference state for the new map. When a map is already
        /// loaded and the new one fails the geometry check, both reference points and their indices
        /// are reset to (0,0), which means undefined. It runs before waferMap is reassigned, so
        /// waferMap here is still the previous map.
        /// </summary>
        IWaferMapFormat WaferMapFromFileAndMore(string path)
        {
            var result = WaferMapFromFile(path);
            if (result == null)
            {
                return null;
            }

            if (waferMap != null)
            {
                if (!PreserveReferencesBetweenWaferMaps(waferMap, result))
                {
                    IndexReferencePoint1 = new System.Drawing.Point();
                    ReferencePoint1 = new Point();
                    IndexReferencePoint2 = new System.Drawing.Point();
                    ReferencePoint2 = new Point();                            
                }
            }

            // A successful load always drops the shown absolute position, even when the references
            // are kept, since it was computed for the previous map.
            AbsolutePosition = null;

            return result;
        }
        /// <summary>
        /// CallerMemberName supplies the caller's name when the argument is omitted; every setter
        /// in this window passes its name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Writes the current map through its WriteToFile together with the tester's serial number.
        /// Only after a successful write does the remembered wafer map path switch to the saved
        /// file.
        /// </summary>
        void btnSaveWaferMapAs_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The dialog starts in the application base directory, replaced by the current
                // map's folder when that folder still exists. The proposed name comes from
                // Utils.ProposeFileName applied to the current path.
                var saveFileDialog = new SaveFileDialog()
                {
                    InitialDirectory = Utils.BaseDir,
                    RestoreDirectory = true,
                    FileName = Utils.ProposeFileName(WaferMapFile, "_welrora")
                };
                if (!string.IsNullOrEmpty(WaferMapFile))
                {
                    var initialDir = Path.GetDirectoryName(WaferMapFile);
                    if (Directory.Exists(initialDir))
                    {
                        saveFileDialog.InitialDirectory = initialDir;
                    }
                }

                if (saveFileDialog.ShowDialog() == true)
                {
                    waferMap.WriteToFile(saveFileDialog.FileName, Tester.SerialNumber);
                
                    WaferMapFile = saveFileDialog.FileName;
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Opens a chosen file on a worker thread and rebuilds the map control on the UI thread
        /// after the await. The previous map is kept in oldWaferMap, so its geometry decides
        /// whether reference indices are handed to the new control.
        /// </summary>
        private async void btnBrowseWaferMapFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            Cursor oldCursor = Cursor;
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "All files (*.*)|*.*";
                // The dialog preselects the remembered file when it still exists and opens in its
                // folder when that folder exists.
                if (!string.IsNullOrEmpty(WaferMapFile))
                { 
                    if (File.Exists(WaferMapFile))
                    {
                        dlg.FileName = WaferMapFile;
                    }
                    if (Directory.Exists(Path.GetDirectoryName(WaferMapFile)))
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(WaferMapFile);
                    }
                }

                if (dlg.ShowDialog() == true)
                {
                    Cursor = Cursors.Wait;
                    var oldWaferMap = waferMap;

                    // Inside the worker, WaferMapFromFileAndMore may reset the reference points.
                    // The path is stored even when parsing returns null, so the unreadable file is
                    // the one the constructor reopens next time.
                    await Task.Run(() =>
                                   {
                                       Utils45.LogStartBackgroundTask("Read wafermap from file etc.");
                                       waferMap = WaferMapFromFileAndMore(dlg.FileName);
                                       WaferMapFile = dlg.FileName;
                                   });
                    Title = Path.GetFileNameWithoutExtension(WaferMapFile);                    
                    // The displayed rotation angle goes back to 0 for the newly loaded map.
                    RotationAngleWafer = 0;

                    if (waferMap != null)                    
                    {
                        if (oldWaferMap != null)
                        {
                            //pick up where we were, no probs
                            bool preserveReferencePoints = PreserveReferencesBetweenWaferMaps(oldWaferMap, waferMap);
                            // The same geometry check as during loading decides whether the
                            // reference die indices are passed to the new control; when it fails,
                            // null indices are passed instead.
                            placeHolderWaferMapDetails.Content = waferMap.GetUserControlWafer(this,
                                                                                              AxisX, AxisY,
                                                                                              preserveReferencePoints ? IndexReferencePoint1 : null as System.Drawing.Point?,
                                                                                              preserveReferencePoints ? IndexReferencePoint2 : null as System.Drawing.Point?);
                        }
                        else
                        {
                            //initial start of application, no picking up of earlier referencepoints
                            placeHolderWaferMapDetails.Content = waferMap.GetUserControlWafer(this, AxisX, AxisY);
                        }
                    }
                    else
                    {
                        placeHolderWaferMapDetails.Content = new TextBlock() { Text = "'" + Title + "' cannot be read or is not a supported wafermap file" };
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
                // On any failure the placeholder is emptied, so the previous map control is not
                // left on screen.
                placeHolderWaferMapDetails.Content = null;
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Asks the tester to update its safe Z height on a worker thread; awaiting the task brings
        /// any exception back to this handler's catch.
        /// </summary>
        private async void btnUpdateSafeZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Utils45.GetNameOfCallingFunction();

            try
            {
                await Task.Run(() =>
                                {
                                    Utils45.LogStartBackgroundTask(this, "Get position z-axis");
                                    Tester.UpdateSafeZHeight();
                                });
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Recomputes AbsolutePosition for the selected die using the current ReverseX and ReverseY
        /// values; with no die selected it does nothing.
        /// </summary>
        void cbReverseXorY_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (selectedDie != null)
                {
                    AbsolutePosition = GetAbsolutePositionOfDie(selectedDie.Index);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Sets the candidate X factor to 1.0 on the UI thread first, then applies it to AxisX and
        /// stores the tester configuration in the background.
        /// </summary>
        async void btn_ResetCalibrationFactorX_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                NewAxisScalingFactorX = 1.0;
                await Task.Run(() =>
                                {
                                    Utils45.LogStartBackgroundTask(this, "Reset scalingfactor X axis and store configuration");
                                    Tester.SetLinearStageScalingFactorAxis(AxisX, NewAxisScalingFactorX);
                                    Tester.StoreConfiguration();
                                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

        }
        /// <summary>
        /// Compares the expected X distance between the reference dies (die pitch times the index
        /// difference) with the measured stage distance. For example, pitch 5 mm and indices 2 and
        /// 12 give 50 mm expected; measured 49.8 mm gives a correction of about 1.00402, and with
        /// AxisX at 1.0 the new factor is also about 1.00402. Math.Abs ignores the axis direction,
        /// and nothing is sent to the tester here.
        /// </summary>
        void btn_CalcCalibrationFactorX_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                int dieDifference = IndexReferencePoint2.X - IndexReferencePoint1.X;
                // If both points share the same X, this distance is 0, and the double division
                // yields infinity or NaN instead of throwing.
                double actualRefPointDistance = ReferencePoint2.X - ReferencePoint1.X;
                double overall_theoretical_difference = waferMap.DiePitch.X * dieDifference;

                CalculatedScalingFactorX = Math.Abs(overall_theoretical_difference / actualRefPointDistance);
                NewAxisScalingFactorX = CalculatedScalingFactorX * AxisX.ScalingFactor;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Sends NewAxisScalingFactorX, as calculated or edited, to AxisX and stores the
        /// configuration; the value is read when the worker runs.
        /// </summary>
        private async void btn_SetCalibrationFactorX_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                                {
                                    Utils45.LogStartBackgroundTask(this, "Set scalingfactor X axis and store configuration");
                                    Tester.SetLinearStageScalingFactorAxis(AxisX, NewAxisScalingFactorX);
                                    Tester.StoreConfiguration();
                                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Y counterpart of the X reset: the candidate becomes 1.0, is applied to AxisY and is
        /// stored.
        /// </summary>
        private async void btn_ResetCalibrationFactorY_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                NewAxisScalingFactorY = 1.0;
                await Task.Run(()
                                =>
                                {
                                    Utils45.LogStartBackgroundTask(this, "Reset scalingfactor Y axis and store configuration");
                                    Tester.SetLinearStageScalingFactorAxis(AxisY, NewAxisScalingFactorY);
                                    Tester.StoreConfiguration();
                                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Same calculation as for X, on the Y components. For example, pitch 4 mm and indices 3
        /// and 18 give 60 mm expected; measured 60.3 mm gives about 0.99502, and with AxisY at
        /// 1.002 the new factor is about 0.99701.
        /// </summary>
        void btn_CalcCalibrationFactorY_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                int dieDifference = IndexReferencePoint2.Y - IndexReferencePoint1.Y;
                double actualRefPointDistance = ReferencePoint2.Y - ReferencePoint1.Y;
                double overall_theoretical_difference = waferMap.DiePitch.Y * dieDifference;

                CalculatedScalingFactorY = Math.Abs(overall_theoretical_difference / actualRefPointDistance);
                NewAxisScalingFactorY = CalculatedScalingFactorY * AxisY.ScalingFactor;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Sends NewAxisScalingFactorY to AxisY and stores the configuration, mirroring the X
        /// handler.
        /// </summary>
        private async void btn_SetCalibrationFactorY_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                            {
                                Utils45.LogStartBackgroundTask(this, "Set scalingfactor Y axis and store configuration");
                                Tester.SetLinearStageScalingFactorAxis(AxisY, NewAxisScalingFactorY);
                                Tester.StoreConfiguration();
                            });
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Shows the map's bin-code control in a modal window owned by this one. Only after that
        /// window closes does the map reload its bin-code properties, so the edits are picked up.
        /// </summary>
        void btnEditBincodeTable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var ctrl = waferMap.GetUserControlBinCodeDisplay();
                var win = Utils.GetSimpleWindowClose("Bin code table", ctrl, this);
                win.ShowDialog();

                waferMap.ReloadBinCodeProperties();
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Exports the rendered map control as an image, or as a PDF through the report generator.
        /// The dialog preselects the filter for the last used extension (PNG by default). The
        /// chosen extension is saved even when no PDF is produced because the report generator is
        /// missing.
        /// </summary>
        void btnExportWaferMapImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var filter = Utils.ImageFileFilterChooseSave + "|" + Utils.PdfFileFilter;
                var ext = ".png";
                if (!string.IsNullOrEmpty(Settings.Default.WaferMapExportScreendumpLastExtension))
                {
                    ext = Settings.Default.WaferMapExportScreendumpLastExtension;
                }

                var dlg = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = filter,
                    FilterIndex = Utils.GetOneBasedIndexInDlgFilter(filter, ext),
                    DefaultExt = ext
                };
                if (!string.IsNullOrEmpty(WaferMapFile))
                {
                    if (File.Exists(WaferMapFile))
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(WaferMapFile);
                        // The proposed name is the wafer map path with its extension swapped; for
                        // example, a.map becomes a.png.
                        dlg.FileName = Path.ChangeExtension(WaferMapFile, ext);
                    }
                }

                if (dlg.ShowDialog() == true)
                {
                    var outFileName = dlg.FileName;
                    if (Path.GetExtension(outFileName).ToLower() == ".pdf")
                    {
                        if (reportGenerator != null)
                        {
                            // For a PDF, the control is first rendered to a PNG in the temp
                            // directory named after the output file, then handed to the report
                            // generator with the map's name, and finally deleted. For example,
                            // lot7.pdf uses lot7.png in the temp directory.
                            var tempDir = Utils.GetTempDirectory();

                            var tempImageFileName = Path.GetFileNameWithoutExtension(outFileName);
                            tempImageFileName = Path.ChangeExtension(tempImageFileName, ".png");

                            var tempImagePath = Path.Combine(tempDir, tempImageFileName);
                            Utils.ExportControl(placeHolderWaferMapDetails, tempImagePath);

                            var waferFileWithoutExt = Path.GetFileNameWithoutExtension(WaferMapFile);
                            reportGenerator.ExportImageAsPdf(waferFileWithoutExt, tempImagePath, outFileName);
                            File.Delete(tempImagePath);
                        }
                    }
                    else
                    {
                        Utils.ExportControl(placeHolderWaferMapDetails, outFileName);
                    }
                    Settings.Default.WaferMapExportScreendumpLastExtension = Path.GetExtension(outFileName);
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        void btnLoadReferencePoints_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        /// <summary>
        /// Asks the tester for a picture at the selected die's centre, focused at the height
        /// measured near it, then writes a second copy with corners, defects and measurement start
        /// positions drawn on it. The measurement positions are fetched on the UI thread before the
        /// worker starts.
        /// </summary>
        private async void btnDiePicture_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (selectedDie == null)
                {
                    throw new WindowWaferMapException("No die selected", 0);
                }
                var startMeasurementPositions = measurementsCurrentSampleProvider.GetStartMeasurementPositionsCurrentSample();

                // A long-running task keeps the stage and camera work away from the pool's normal
                // workers; awaiting it returns any exception to the catch blocks below.
                await Task.Factory.StartNew(() =>
                                            {
                                                Utils45.LogStartBackgroundTask(this, "Take a picture of the selected die (by moving the camera to the midpoint of die)");

                                                #region WrapAroundProtection: probably overkill but better safe than sorry

                                                Tester.WrapAroundJoyStick(() =>
                                                                            {
                                                                                //focus needed? You bet! Because camera magnification at z=0 can be different during profiling as at
                                                                                //ztop of the wafer. But what z-position do we focus on? Well when start touchdown, we'll have the value ready
                                                                                var midPoint = GetMidpointSelectedDie();

                                                                                var pitch = waferMap.DiePitch;
                                                                                // The search radius for z values is the larger pitch
                                                                                // component; for example, a pitch of (5 mm, 4 mm)
                                                                                // searches within 5 mm of the midpoint.
                                                                                var radius = Math.Max(pitch.X, pitch.Y);

                                                                                var zAtMidPoint = GetAverageZPos(startMeasurementPositions, midPoint, radius);

                                                                                var midPointAsPositionForMove = new Position { x = midPoint.X, y = midPoint.Y, z = zAtMidPoint };

                                                                                var machineParameters = MachineParameters;

                                                                                var dir = machineParameters.PictureDir;
                                                                                Directory.CreateDirectory(dir);

                                                                                var wafermapNameWithoutExt = Path.GetFileNameWithoutExtension(WaferMapFile);
                                                                                // File names carry the die index with at least two
                                                                                // digits; for example, map w01 and die (3, 12) give
                                                                                // w01_die_03_12.png, and the marked copy adds
                                                                                // _marked.
                                                                                string pictureFilename = Path.Combine(dir,
                                                                                                            String.Format("{0}_die_{1:D2}_{2:D2}.png", wafermapNameWithoutExt, selectedDie.Index.X, selectedDie.Index.Y));

                                                                                double xOffset;
                                                                                double yOffset;
                                                                                // The picture call returns xOffset and yOffset,
                                                                                // which every marking call below receives to place
                                                                                // stage coordinates on the image.
                                                                                Tester.TakePictureAtToolPosition(Tester.StagePositionForPicturesOfDie,
                                                                                                                    new List<PositionAndFilename>()
                                                                                                                        {
                                                                                                                            new PositionAndFilename()
                                                                                                                                {
                                                                                                                                    Position = midPointAsPositionForMove,
                                                                                                                                    Filename = pictureFilename
                                                                                                                                }
                                                                                                                        },
                                                                                                                    out xOffset, out yOffset);


                                                                                //mark up
                                                                                using (var image = System.Drawing.Image.FromFile(pictureFilename))
                                                                                {
                                                                                // The picture is loaded from disk, marked in memory
                                                                                // and saved under the second name, so the unmarked
                                                                                // original stays as taken; the using block releases
                                                                                // the image and its file.
                                                                                var bitmapManipulation = new WaferMapBitmapManipulation(waferMap, rotationMatrix, IndexReferencePoint1,
                                                                                                                                        ReferencePoint1, ReverseX, ReverseY);

                                                                                var absolutePositionOfDie = GetAbsolutePositionOfDie(selectedDie.Index);
                                                                                bitmapManipulation.MarkCornerPoints(image, absolutePositionOfDie, midPoint, xOffset, yOffset);

                                                                                bitmapManipulation.MarkDefectsOnBitmap(image, selectedDie, xOffset, yOffset);

                                                                                // Measurement start positions are drawn in green
                                                                                // relative to the die midpoint.
                                                                                bitmapManipulation.MarkPositionsOnBitmap(image,
                                                                                                                         startMeasurementPositions.PositionsToXYPoints(),
                                                                                                                         midPoint,
                                                                                                                         xOffset, yOffset,
                                                                                                                         Brushes.Green);

                                                                                var pictureFilenameWithMarking = Path.Combine(dir,
                                                                                                               String.Format("{0}_die_{1:D2}_{2:D2}_marked.png", wafermapNameWithoutExt, selectedDie.Index.X, selectedDie.Index.Y));

                                                                                image.Save(pictureFilenameWithMarking);
                                                                                }
                                                                            },
                                                                            warning:true,
                                                                            abort: true,
                                                                            cancel: false);
                                                #endregion
                                            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, TaskScheduler.Default);

            }
            catch(NoSampleSelectedException ex)
            {
                // This case is reported with an explanation that a sample with tests is needed to
                // know the wafer height for focusing.
                Utils.ReportError(new WindowWaferMapException("For camera focus we need the know the wafer's height, which will determined after a sheartest with touchdown. To be able to lookup a test that corresponds to this wafer, we need a sample (with on or more tests)", ex));
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Returns true only when die pitch, column count and row count all compare equal; a map
        /// with the same grid but a different pitch makes both load paths drop or withhold the
        /// reference points.
        /// </summary>
        bool PreserveReferencesBetweenWaferMaps(IWaferMapFormat oldWaferMap, IWaferMapFormat newWaferMap)
        {
            //if all these properties are the same, we assume that this is the same sample on another layer.
            //And it's probably user's intent to preserve the referencepoints. Can always mark new references in that case
            if (oldWaferMap?.DiePitch == newWaferMap.DiePitch &&
                oldWaferMap?.NCols == newWaferMap.NCols &&
                oldWaferMap?.NRows == newWaferMap.NRows)
            {
                return true;
            }
            return false;
        }
    }
}
