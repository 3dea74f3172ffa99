using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using AutomationModel.Entries;
using AutomationModel.Services;
using AutomationModel.Helpers;
using WELRORA.Wpf.MVVM;
using AutomationModel.ViewModels;
using System.ComponentModel;
using AutomationModel.Views;


namespace AutomationModel.Entries
{
    /// <summary>
    /// Logic that can be executed for a TestAtPosition automation command
    /// </summary>
    [Serializable]
    public class TestAtPositionEntry : TestEntry, IAutomationEntryWithPosition, IAutomationEntryWithEndPoint, IToolToCameraProvider
    {
        /// <summary>
        /// Defaults to a fast move; when false the move uses the programmed speed.
        /// </summary>
        bool _HighSpeedMove = true;
        SetFiducialEntry _startPointSetFiducial;
        Position _endPoint = new Position();
        bool _IsRelativeMove = false;
        /// <summary>
        /// Defaults to the midpoint of the start-to-end line, so a new wire test lands halfway
        /// between the two bonds.
        /// </summary>
        double _distanceFromStartPointAsPercentage = 50.0;
        double _distanceFrom = 0.0;
        bool _clockWise = true;
        bool _left = true;
        double _safeZheight = 0.0;
        bool _useZHeightCorrection = false;
        double _relativZHeightCorrection = 0.0;
        bool _wireDetectMode = false;
        bool _setEndPoint = false;
        string _endPointParentName;
        public TestAtPositionEntry()
            : base()
        {
            // The command type identifies this entry as a test command, whatever its position
            // mode.
            CommandType = (byte)ENAutomationCommandTypes.TestAtPosition;
        }
        /// <summary>
        /// Creates a new TestAtPositionEntry with settings from the last executed TestAtPosition entry
        /// </summary>
        /// <param name="uselatestsettings">Flag indicating if the latest settings should be loaded</param>
        public TestAtPositionEntry(bool uselatestsettings)
            : this()
        {
            if (uselatestsettings)
            {
                // Only the parameterless constructor skips this, so entries built for
                // deserialization keep their stored values.
                LatestSettingsForTestAtPosition.Restore(this);
            }
        }

        /// <summary>
        /// Specific type name for entry type, is shown in editor for each entry and is used for specific item editors
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Test_at_position; }
        }
        /// <summary>
        /// Flag indicating if editing this instance supports Drag&amp;Drop for moving actual position for other positions
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditMove
        {
            get { return true; }
        }
        /// <summary>
        /// Flag indicating if editing this instance supports refreshing the actual position to the programmed position
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditRefresh
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Start position of the test.
        /// </summary>
        [XmlIgnore]
        public virtual Position StartPoint
        {
            get
            {
                return MovePosition;
            }
            set
            {
                MovePosition = value;
            }
        }

        /// <summary>
        /// Position used for the pulltest
        /// </summary>
        [XmlIgnore]
        public Position Position
        {
            get
            {
                // SetEndPoint switches which point this property reads and writes, so callers that
                // need a fixed point save it, set it and restore it around their work.
                if (SetEndPoint) return EndPoint;
                return StartPoint;
            }
            set
            {
                if (SetEndPoint)
                {
                    // Keeps the caller's object out of the entry by copying coordinates into the
                    // existing end point; it is only created here when missing.
                    if(EndPoint == null)
                    {
                        EndPoint = new Position();
                    }
                    EndPoint.x = value.x;
                    EndPoint.y = value.y;
                    EndPoint.z = value.z;
                    EndPoint.p = value.p;
                }
                else
                {
                    // Writes through to the object returned by StartPoint, which is MovePosition,
                    // so anything sharing that object sees the change too.
                    StartPoint.x = value.x;
                    StartPoint.y = value.y;
                    StartPoint.z = value.z;
                    StartPoint.p = value.p;
                }
            }
        }
        /// <summary>
        /// Fiducial used for the start point of the test
        /// </summary>
        [XmlIgnore]
        public SetFiducialEntry StartPointSetFiducial
        {
            get
            {
                return _startPointSetFiducial;
            }
            set
            {
                _startPointSetFiducial = value;
                OnPropertyChanged("StartPointSetFiducial");
            }
        }
        /// <summary>
        /// Fiducial used for the second bond for the pulltest
        /// </summary>
        [XmlIgnore]
        public SetFiducialEntry EndPointSetFiducial
        {
            get
            {
                // Looked up by name on each read, so renaming or removing the fiducial makes this
                // return null without any other update.
                return GetEndPointParentFromParentName();
            }
        }
        /// <summary>
        /// If true, the test-position is interpreted as x & y relative to the current position
        /// </summary>
        public bool IsRelativeMove
        {
            get
            {
                return _IsRelativeMove;
            }
            set
            {
                _IsRelativeMove = value;
                OnPropertyChanged("IsRelativeMove");
            }
        }
        /// <summary>
        /// Flag indicating if true, move should be done as fast as possible, False move should be done with programmed speed
        /// </summary>
        public bool HighSpeedMove
        {
            get
            {
                return _HighSpeedMove;
            }
            set
            {
                _HighSpeedMove = value;
                OnPropertyChanged("HighSpeedMove");
            }
        }
        /// <summary>
        /// The end point of the position of the pulltest
        /// </summary>
        public Position EndPoint
        {
            get
            {
                return _endPoint;
            }
            set
            {
                // Null never replaces the field: the end point is zeroed in place, and the change
                // is only raised when it was not already all zero.
                if(value == null)
                {
                    if (!_endPoint.Equals(new Position()))
                    {
                        _endPoint.x = 0.0;
                        _endPoint.y = 0.0;
                        _endPoint.z = 0.0;
                        _endPoint.p = 0.0;
                        OnPropertyChanged("EndPoint");
                    }
                }
                else if (!value.Equals(_endPoint))
                {
                    // Copies instead of taking the reference, so a later change to the caller's
                    // object does not move the end point.
                    _endPoint.x = value.x;
                    _endPoint.y = value.y;
                    _endPoint.z = value.z;
                    _endPoint.p = value.p;
                    OnPropertyChanged("EndPoint");
                }
            }
        }
        /// <summary>
        /// The distance in % on the x-y-vector from the startposition that sould be used for the test. 0% startpoint, 100% endpoint, ect. 
        /// </summary>
        public double DistanceFromStartPointAsPercentage
        {
            get
            {
                return _distanceFromStartPointAsPercentage;
            }
            set
            {
                if (_distanceFromStartPointAsPercentage != value)
                {
                    _distanceFromStartPointAsPercentage = value;
                    OnPropertyChanged("DistanceFromStartPointAsPercentage");
                }
            }
        }
        /// <summary>
        /// If pull test / loopheight exists this destance is used
        /// </summary>
        public double DistanceFrom
        {
            get
            {
                return _distanceFrom;
            }
            set
            {
                if (_distanceFrom != value)
                {
                    _distanceFrom = value;
                    OnPropertyChanged("DistanceFrom");
                }
            }
        }

        /// <summary>
        /// The safe relative z-height above the start and end point of the position of the pulltest
        /// </summary>
        public double SafeZheight
        {
            get
            {
                return _safeZheight;
            }
            set
            {
                if (_safeZheight != value)
                {
                    _safeZheight = value;
                    OnPropertyChanged("SafeZheight");
                }
            }
        }

        /// <summary>
        /// Indicator if corrections for the z height should be evaluated during auto alignement height measurements. When used for wire pull test
        /// only.
        /// </summary>
        public bool UseZHeightCorrection
        {
            get
            {
                return _useZHeightCorrection;
            }
            set
            {
                if (_useZHeightCorrection != value)
                {
                    _useZHeightCorrection = value;
                    OnPropertyChanged("UseZHeightCorrection");
                }
            }
        }

        /// <summary>
        /// The relative pull test height above the auto alignement searched loop height when pull test is used on wire position. Given for the positon end point
        /// </summary>
        public double RelativZHeightCorrection
        {
            get
            {
                return _relativZHeightCorrection;
            }
            set
            {
                if (_relativZHeightCorrection != value)
                {
                    _relativZHeightCorrection = value;
                    OnPropertyChanged("RelativZHeightCorrection");
                }
            }
        }

        /// <summary>
        /// Indicator if the test at position is used for wire pull test
        /// </summary>
        public bool WireDetectMode
        {
            get
            {
                return _wireDetectMode;
            }
            set
            {
                if (_wireDetectMode != value)
                {
                    _wireDetectMode = value;
                    // EndPoint never returns null because its setter keeps the field, so this
                    // branch only guards against the field being null.
                    if(_wireDetectMode && EndPoint == null)
                    {
                        EndPoint = new Position();
                    }
                    OnPropertyChanged("WireDetectMode");
                }
            }
        }

        /// <summary>
        /// Verifies if endposition is used
        /// 
        /// </summary>
        public bool SetEndPoint
        {
            get
            {
                return _setEndPoint;
            }
            set
            {
                if (_setEndPoint != value)
                {
                    _setEndPoint = value;
                    OnPropertyChanged("SetEndPoint");
                }
            }
        }
        /// <summary>
        /// Indicator for the direction of the position slide depending on the active programmed wire, true for clock wise direction of the slide movement.
        /// </summary>
        public bool ClockWise
        {
            get
            {
                return _clockWise;
            }
            set
            {
                if (_clockWise != value)
                {
                    _clockWise = value;
                    OnPropertyChanged("ClockWise");
                }
            }
        }
        /// <summary>
        /// Indicator for direction of the pull test depending on the active programmed wire, true if the direction should be to the left from the wire.
        /// </summary>
        public bool Left
        {
            get
            {
                return _left;
            }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    OnPropertyChanged("Left");
                }
            }
        }

        public string EndPointParentName
        {
            get
            {
                return _endPointParentName;
            }
            set
            {
                if (_endPointParentName != value)
                {
                    _endPointParentName = value;
                    OnPropertyChanged("EndPointParentName");
                }
            }
        }
        /// <summary>
        /// Stores the parameters of the methodparameterset that are applied for this specific measurement
        /// </summary>
        public byte[] MethodParametersForThisMeasurement { get; set; }

        #region ISerializable Members
        /// <summary>
        /// Selects the start fiducial and then the endfiducial using the dialog window that shows the possible fiducials
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be moved</param>
        /// <returns>True if the selection was confirmed, false otherwise</returns>
        public bool SelectSecondBondFiducial(IndexedAutomationEntry indexedentry)
        {
            // When the indexed entry sits under no fiducial, the dialog is opened without a start
            // fiducial.
            IndexedAutomationEntry fiducial = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry);
            List<SetFiducialEntry> fiduciallist = FindFiducialHelpers.FindFiducialEntriesForBranche(this, new List<SetFiducialEntry>());
            SetFiducialEntry startfiducial = fiducial != null ? fiducial.Item as SetFiducialEntry : null;
            // With no fiducial in this branch the dialog is not shown and the method reports not
            // confirmed.
            if(fiduciallist != null && fiduciallist.Count > 0)
            {
                ViewModelFirstBondSecondBondFiducial viewmodel = new ViewModelFirstBondSecondBondFiducial(fiduciallist, startfiducial, EndPointSetFiducial);
                Views.ViewWindowFirstBondSecondBondFiducial window = new ViewWindowFirstBondSecondBondFiducial();
                window.DataContext = viewmodel;
                window.Owner = ViewModelAutomationCommands.Instance.GetEditorWindow();
                window.ShowDialog();
                if (viewmodel.Confirmed)
                {
                    SetFiducialEntry fiducialselected = viewmodel.SecondBondFiducial;
                    if (fiducialselected != null)
                    {
                        // Only the name is stored; EndPointSetFiducial resolves it again on each
                        // read.
                        EndPointParentName = fiducialselected.Name;
                    }
                    else
                    {
                        // A confirmed dialog with no second bond fiducial clears the link, so the
                        // end point is then taken relative to the start point.
                        EndPointParentName = null;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Moves the endpoint, startpoint depending on which is active, or both the start point and endpoint to the current position of the tester
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be moved</param>
        public override void Refresh(IndexedAutomationEntry indexedentry)
        {
            SetIndexedAutomationEntry(indexedentry);
            bool updaterequired = false;
            Position curpos = GetToolPosition();
            if (curpos != null)
            {
                if (WireDetectMode && SetEndPoint)
                {
                    // The selection dialog is modal and must run on the UI thread; updaterequired
                    // is read after the call, so this relies on the action having finished by
                    // then.
                    WELRORA.Wpf.MVVM.TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        updaterequired = SelectSecondBondFiducial(indexedentry);
                    }, "Refresh", true);
                    if (updaterequired)
                    {
                        // The end point is only moved when the user confirmed the fiducial choice;
                        // cancelling leaves both points unchanged.
                        RefreshEndPosition(curpos, indexedentry);
                    }
                }
                else
                {
                    updaterequired = true;
                    RefreshStartPosition(curpos, indexedentry);
                }
                if (updaterequired)
                {
                    // Copies the point being edited, start or end depending on SetEndPoint, into
                    // the calculation position.
                    this.MovePositionForCalculations = this.Position;
                }
            }
            // Always paired with SetIndexedAutomationEntry above, even when no tool position was
            // available.
            ClearIndexedAutomationEntry();
        }
        /// <summary>
        /// Calculates the position for the pull test taking into account if IsRelative is true or false and taking into account fiducial position corrections
        /// </summary>
        /// <param name="poswithisrelative">Position with IsRelativeFlag</param>
        /// <param name="fiducialposition">The position the fiducial was found on</param>
        /// <param name="calculatedstartpos">The position of the last pull test position</param>
        /// <returns>The calculate position and setting to use for calculation with correct frame</returns>
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            if (WireDetectMode && SetEndPoint && EndPoint != null)
            {
                // Without a second bond fiducial the end point is an offset from the start point,
                // e.g. start (10,5) plus end (2,1) gives (12,6), using the start's relative flag.
                if (EndPointSetFiducial == null)
                {
                    return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(Position.Add(StartPoint, EndPoint), IsRelativeMove, false), fiducialposition, calculatedstartpos);
                }
                IndexedAutomationEntry firstfiducial = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(this, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                // With a second bond fiducial the end position is already absolute, so the
                // relative flag is cleared and the passed fiducial position is not used.
                Position calcpos = CalculateEndPosition(firstfiducial, false);
                poswithisrelative.Position = calcpos;
                poswithisrelative.IsRelative = false;
                return poswithisrelative;
            }
            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(this.StartPoint, this.IsRelativeMove, false), fiducialposition, calculatedstartpos);
        }
        /// <summary>
        /// Temporary method parameters are applied only for this one measurement and are restored
        /// in the finally block, even if the test throws.
        /// </summary>
        internal void ExecuteTestOnly(IndexedAutomationEntry indexedentry, bool useSafeZHeight)
        {
            SampleDefinition sampledefinition = GetSampleDefinition();
            try
            {
                if (MethodParametersForThisMeasurement != null && sampledefinition != null && sampledefinition.Method != null)
                {
                    IMethodParametersForOneMeasurement methodWithParametersForOneMeasurement = sampledefinition.Method as IMethodParametersForOneMeasurement;
                    if (methodWithParametersForOneMeasurement != null)
                    {
                        methodWithParametersForOneMeasurement.SetMethodParametersForOneMeasurement(this.MethodParametersForThisMeasurement);
                    }
                }
                base.Execute(indexedentry, useSafeZHeight);
            }
            finally
            {
                if (MethodParametersForThisMeasurement != null && sampledefinition != null && sampledefinition.Method != null)
                {
                    IMethodParametersForOneMeasurement methodWithParametersForOneMeasurement = sampledefinition.Method as IMethodParametersForOneMeasurement;
                    if (methodWithParametersForOneMeasurement != null)
                    {
                        methodWithParametersForOneMeasurement.Restore();
                    }
                }
            }
        }
        /// <summary>
        /// Performs the test at the position programmed in this entry
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be moved</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            SetIndexedAutomationEntry(indexedentry);
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            Position testpos = CalculateTestPosition(indexedentry);
            // In skip test mode the machine only moves to the test position; no measurement is
            // taken.
            if (runsettings.SkipTestMode)
            {
                // When the safe-height move ran, the following move is made without its own
                // safe-height lift.
                bool movedtosafeheight = MoveToSafeZHeight(testpos, tester, runsettings, useSafeZHeight);
                MoveToTestPosition(testpos, tester, runsettings, !movedtosafeheight);
                
            }
            else
            {
                // Releases the spread and moves the tool into position before anything is
                // measured.
                TesterServices.UnSpread(GetTester(), GetActiveRunSettings());
                Parent.ToolPosition(false);
                SampleDefinition sampledefinition = GetSampleDefinition();
                if (sampledefinition != null)
                {
                    // Returns before any move when the OCAP condition is met; the indexed entry is
                    // then not cleared.
                    if(sampledefinition.Method.OCAPConditionOkay())
                    {
                        return;
                    }
                    bool movedtosafeheight = MoveToSafeZHeight(testpos, tester, runsettings, useSafeZHeight);
                    MoveToTestPosition(testpos, tester, runsettings, !movedtosafeheight);
                    if (WireDetectMode)
                    {
                        // Autohook must be set from the method before it is checked, because the
                        // check reads the run settings this call fills in.
                        AutohookSettings.SetAutohookForRunsettings(sampledefinition.Method, runsettings);
                        AutoHookParameters autohookparms = runsettings.ActiveAutohookParameters as AutoHookParameters;
                        if(autohookparms == null || !autohookparms.EnableAutoHook)
                        {
                            throw new RunAutomationException("Test at position with endpoint requires autohook to be enabled for the pull test or loopheight measurement. Please verify the method settings", AutomationApplicationErrors.AutoHookNotAvailable);
                        }
                        // The test runs inside the autohook override so the hook follows the wire
                        // direction set by ClockWise.
                        AutohookSettings.WrapAroundOverrule(()=>
                            {
                                this.ExecuteTestOnly(indexedentry, useSafeZHeight);
                            }, runsettings, ClockWise);
                    }
                    else
                    {
                        this.ExecuteTestOnly(indexedentry, useSafeZHeight);
                    }
                    // Retracts to the safe height after the test; passing false skips the
                    // safe-height move inside GotoPosition itself.
                    MoveToSafeZHeight(testpos, tester, runsettings, false);
                }
            }

            ClearIndexedAutomationEntry();
        }

        /// <summary>
        /// Performs a move to the position programmed in this entry
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be moved</param>
        public override void MoveTo(IndexedAutomationEntry indexedentry)
        {
            SetIndexedAutomationEntry(indexedentry);
            // Calls the private overload, which always moves with the safe z height.
            MoveTo(indexedentry, true);
            ClearIndexedAutomationEntry();
        }

        #endregion
        #region private methods
        private Position CalculateTestPosition(IndexedAutomationEntry indexedentry)
        {
            ITester tester = GetTester();
            // Both ends are calculated without ignoring fiducials; the end is null unless wire
            // detect mode is on.
            Position startpos = CalculateStartPosition(indexedentry, false);
            Position endpos = CalculateEndPosition(indexedentry, false);
            if(endpos == null)
            {
                return startpos;
            }
            // Example: start (0,0), end (10,0) at 50% gives (5,0); then DistanceFrom shifts that
            // point sideways from the wire, to the side set by Left and ClockWise.
            Position endstartsubtract = Position.Subtract(endpos, startpos);
            Position posonxyline = CalculationsForPosition.CalculateActualPercentagePosition(startpos, endstartsubtract, DistanceFromStartPointAsPercentage);
            Position actualtestposition = CalculationsForPosition.CalculateDistanceFromWireVector(WireDetectMode, DistanceFrom, posonxyline, ClockWise, Left, endstartsubtract);
            return actualtestposition;
        }
        private bool MoveToSafeZHeight(Position testpos, ITester tester, RunSettings runsettings, bool useSafeHeight)
        {
            EasyAutomation easyautomation = this.Parent != null ? this.Parent.EasyAutomation : null;
            // The easy automation branch always returns true without moving, so the caller then
            // skips the safe-height lift.
            if (easyautomation == null || !easyautomation.IsEnabled)
            {
                Position movepos = new Position(testpos);
                // SafeZheight is subtracted, so on this z axis a smaller value lies above the test
                // position.
                movepos.z -= SafeZheight;
                TesterServices.GotoPosition(tester, runsettings, null, this, movepos, runsettings.MaxSpeed, useSafeHeight);
                return true;
            }
            else if (easyautomation != null && easyautomation.IsEnabled)
            {
                return true;
            }
            // Unreachable, because the two branches above cover every case.
            return false;
        }
        private void MoveToTestPosition(Position testpos, ITester tester, RunSettings runsettings, bool safeZHeight)
        {
            // Z correction and alignment height apply only at the measurement stage; other stages
            // move to the plain calculated position.
            if (tester.CurrentStagePosition == StagePosition.ToolPosition)
            {
                if (UseZHeightCorrection)
                {
                    // Changes the caller's testpos, so the later safe-height retract in Execute
                    // starts from the corrected z.
                    testpos.z -= RelativZHeightCorrection;
                }
                testpos = EasyAutomationAlignmentHeightPosition(testpos);
                TesterServices.GotoPosition(tester, runsettings, this.Parent.EasyAutomation, this, testpos, runsettings.MaxSpeed, safeZHeight);
            }
            else
            {
                TesterServices.GotoPosition(tester, runsettings, null, this, testpos, runsettings.MaxSpeed, safeZHeight);
            }
        }
        private void MoveTo(IndexedAutomationEntry indexedentry, bool safeZHeight)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            Parent.ToolPosition(false);
            Position movetopos = null;
            if(WireDetectMode && SetEndPoint && EndPoint != null)
            {
                movetopos = CalculateEndPosition(indexedentry, false);
            }
            else
            {
                movetopos = CalculateStartPosition(indexedentry, false);
            }
            if (movetopos != null)
            {
                movetopos = EasyAutomationAlignmentHeightPosition(movetopos);
                TesterServices.GotoPosition(tester, runsettings, this.Parent.EasyAutomation, this, movetopos, runsettings.MaxSpeed, safeZHeight);
            }
        }
        #endregion

        /// <summary>
        /// Returns a description of the entry with its position and parameters
        /// </summary>
        /// <returns>The description</returns>
        public override string ToString()
        {
            return string.Format("Test at position entry, Position {0}, {1}", EasyAutomationPosition(), Parameters());
        }

        /// <summary>
        /// Gets the tool to camera offset for this position entry and this specific agent
        /// </summary>
        /// <param name="calcpos">Position used for calculation taking into account fiducial offsets</param>
        /// <returns>The correction offset, null, if no extra correction is needed</returns>
        public virtual BaseXYZVector GetToolToCameraOffset(Position calcpos)
        {
            ITester tester = GetTester();
            // No offset is needed when the tool itself is positioned.
            if (tester.IsAtToolPosition) return null;
            SetFiducialEntry fiducial = FindFiducialEntry();
            // The fiducial's own offset is used only when the stage is at the camera that fiducial
            // was taught with.
            if (fiducial != null && tester.CurrentStagePosition == fiducial.FiducialCameraPosition)
            {
                return fiducial.GetToolToCameraOffset(calcpos);
            }
            return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
        }
        /// <summary>
        /// Gets the position that should be moved to.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="isrelative">if set to <c>true</c> [isrelative].</param>
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = this.MovePosition;
            isrelative = this.IsRelativeMove;
        }
        /// <summary>
        /// Sets the absolute position that should be moved to.
        /// </summary>
        /// <param name="position">The position.</param>
        public void SetPosition(Position position, bool isrelative)
        {
            this.MovePosition = position;
            this.IsRelativeMove = isrelative;
            // Sets the calculation position to the same object as MovePosition, so editing one
            // changes the other.
            this.MovePositionForCalculations = position;
        }
        /// <summary>
        /// Sets if the position is relative. When true on calculation, will be relative to current pos
        /// </summary>
        /// <param name="isrelative"></param>
        public void SetIsRelative(bool isrelative)
        {
            IsRelativeMove = isrelative;
        }
        /// <summary>
        /// Flag indicating if the entry can know its position. If false, it will never return positions
        /// </summary>
        /// <returns>True, if it can tell its position, false otherwise.</returns>
        public bool CanCalculatePosition()
        {
            return true;
        }
        /// <summary>
        /// Flag indicating if this element is a container
        /// </summary>
        /// <returns>True if it is a container. Container can have siblings and a parent.</returns>
        public bool IsContainer()
        {
            return false;
        }
        /// <summary>
        /// Calculates the start position taking into account the programmed start position and fiducial entry position if any
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be moved</param>
        /// <param name="ignorefiducials">Indicating if fiducial entries should be included in calculations</param>
        /// <returns>The calculate position</returns>
        public Position CalculateStartPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials)
        {
            Position calcpos = null;
            // SetEndPoint is forced to false so the shared calculation reads the start point
            // through Position, then put back even if it throws.
            bool oldsetendpoint = this.SetEndPoint;
            try
            {
                this.SetEndPoint = false;
                calcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, ignorefiducials);
            }
            finally
            {
                this.SetEndPoint = oldsetendpoint;
            }
            return calcpos;
        }
        /// <summary>
        /// Calculates the end position taking into account the programmed end position and fiducial entry position if any if wire detect mode is active. Otherwise
        /// null is returned
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be moved</param>
        /// <param name="ignorefiducials">Indicating if fiducial entries should be included in calculations</param>
        /// <returns>The calculated end position</returns>
        public Position CalculateEndPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials)
        {
            Position calcpos = null;
            // Returns null outside wire detect mode; CalculateTestPosition then tests at the start
            // position.
            if (WireDetectMode && EndPoint != null)
            {
                bool oldsetendpoint = this.SetEndPoint;
                try
                {
                    this.SetEndPoint = true;
                    if (EndPointSetFiducial != null)
                    {
                        IndexedAutomationEntry wireindexedentry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(EndPointSetFiducial, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                        if (wireindexedentry != null)
                        {
                            FiducialPosition fiducialpos = EndPointSetFiducial.GetParent() != null ? EndPointSetFiducial.GetParent().GetFiducialPosition(EndPointSetFiducial.Name) : null;
                            // A found fiducial maps the taught end offset through its rotation and
                            // adds it to where the fiducial was found; without one, the end is an
                            // offset from the fiducial's programmed move.
                            if (!ignorefiducials && fiducialpos != null && fiducialpos.FiducialOk)
                            {
                                Position fiducialend = fiducialpos.RotationCorrection.CalculateOriginalToFiducialPosition(EndPoint);
                                calcpos = Position.Add(fiducialpos.StartPosition, fiducialend);
                            }
                            else
                            {
                                calcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(wireindexedentry, ignorefiducials);
                                calcpos = Position.Add(calcpos, EndPoint);
                            }
                        }
                    }
                    else
                    {
                        // Without a second bond fiducial, Position resolves to EndPoint here
                        // because SetEndPoint is true.
                        calcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, ignorefiducials);
                    }
                }
                finally
                {
                    this.SetEndPoint = oldsetendpoint;
                }
            }
            return calcpos;
        }
        /// <summary>
        /// Refreshes the start position so that it has moved to the current position of the tester
        /// </summary>
        /// <param name="curpos">The current positin of the tester</param>
        /// <param name="indexedentry">The indexed automation entry</param>
        public void RefreshStartPosition(Position curpos, IndexedAutomationEntry indexedentry)
        {
            bool oldsetendpoint = this.SetEndPoint;
            try
            {
                this.SetEndPoint = false;
                // RefreshPosition is taken as returning the shift from the calculated position to
                // curpos; that shift is added to the stored start point.
                Position movepos = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, curpos);
                if (movepos != null)
                {
                    this.StartPoint = Position.Add(this.StartPoint, movepos);
                }
            }
            finally
            {
                this.SetEndPoint = oldsetendpoint;
            }
        }
        /// <summary>
        /// Refreshes the end position so that it has moved to the current position of the tester
        /// </summary>
        /// <param name="curpos">The current positin of the tester</param>
        /// <param name="indexedentry">The indexed automation entry</param>
        public void RefreshEndPosition(Position curpos, IndexedAutomationEntry indexedentry)
        {
            bool oldsetendpoint = this.SetEndPoint;
            try
            {
                this.SetEndPoint = true;
                if (EndPointSetFiducial != null)
                {
                    IndexedAutomationEntry wireindexedentry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(EndPointSetFiducial, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                    FiducialPosition fiducialpos = EndPointSetFiducial.GetParent() != null ? EndPointSetFiducial.GetParent().GetFiducialPosition(EndPointSetFiducial.Name) : null;
                    if (fiducialpos != null && fiducialpos.FiducialOk)
                    {
                        // Works in the fiducial's unrotated frame: the tool position relative to
                        // the found fiducial is rotated back, and only the difference from the
                        // current end is added to the stored end point.
                        Position wireendpos = CalculateMoveHelpersForIndexedItems.CalculateMove(wireindexedentry, true);
                        Position current = CalculateEndPosition(indexedentry, true);
                        Position actual = Position.Subtract(curpos, fiducialpos.StartPosition);
                        actual = fiducialpos.RotationCorrection.CalculateFiducialToOriginalPosition(actual, true);
                        Position diff = Position.Subtract(Position.Add(wireendpos, actual), current);
                        if (diff != null)
                        {
                            this.Position = Position.Add(Position, diff);
                            // Saves the settings so the next new entry created with latest
                            // settings starts from this end point.
                            LatestSettingsForTestAtPosition.Remember(this);
                        }
                    }
                    else
                    {
                        Position movepos = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, curpos);
                        if (movepos != null)
                        {
                            this.Position = Position.Add(this.Position, movepos);
                            LatestSettingsForTestAtPosition.Remember(this);
                        }
                    }
                }
                else
                {
                    Position movepos = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, curpos);
                    if (movepos != null)
                    {
                        this.Position = Position.Add(this.Position, movepos);
                        LatestSettingsForTestAtPosition.Remember(this);
                    }
                }
            }
            finally
            {
                this.SetEndPoint = oldsetendpoint;
            }
        }

        private SetFiducialEntry GetEndPointParentFromParentName()
        {
            if (!String.IsNullOrEmpty(EndPointParentName))
            {
                List<SetFiducialEntry> fiduciallist = FindFiducialHelpers.FindFiducialEntriesForBranche(this, new List<SetFiducialEntry>());
                if (fiduciallist != null)
                {
                    // Returns the first fiducial with a matching name; names are meant to be
                    // unique, so a duplicate would resolve to whichever is found first.
                    return fiduciallist.Find(s => s.Name == EndPointParentName);
                }

            }
            return null;
        }

    }
}
