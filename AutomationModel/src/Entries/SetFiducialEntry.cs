/*
 * Locates a reference mark for an automation program, called a base fiducial, and can also locate
 * a rotational one. It finds it by camera image recognition, by an operator in a locator window,
 * or by jogging the tool with the joystick. The found tool start position and rotation correction
 * go into the parent's FiducialPosition record stored under Name. Action, Execute and ExecFiducial
 * all lead into ExecuteThisFiducial. That method computes the programmed start, calls
 * FindBaseFiducial and then FindRotationalFiducial, and sets FiducialOk. Teaching through Refresh
 * or ReteachFromBaseOperatorFiducial rewrites ProgrammedFiducialStartPosition and drops the stored
 * fiducial positions so later entries compute them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Documents;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using AutomationModel.Helpers;
using AutomationModel.ViewModels;
using AutomationModel.Services;
using AutomationModel.Properties;
using AutomationModel.Models;
using System.Windows.Media.Imaging;
using WELRORA.BridgeInterfaces;
using System.Windows.Controls;
using static AutomationModel.Helpers.CalculationHelpersForIndexedAutomation;

namespace AutomationModel.Entries
{
	/// <summary>
	/// An automation entry whose position can be read and written by the editor through
	/// IAutomationEntryWithPosition, and which supplies tool-to-camera offsets through
	/// IToolToCameraProvider. The inherited base.Execute(null, true, false) is what
	/// ExecuteSensorSelection and SelectSensor run; ExecuteThisFiducial also runs the inherited
	/// Execute when no camera is used.
	/// </summary>
	public class SetFiducialEntry : SensorEntry, IAutomationEntryWithPosition, IToolToCameraProvider
	{
		/// <summary>
		/// True only while CalculateDisplacementPosition is running; CalculatePosition reads it to
		/// take DisplacementPosition instead of the programmed start. It is reset in a finally
		/// block, so an exception from the move calculation cannot leave it set.
		/// </summary>
		private bool _calculatedisplacementposition;
		private bool _fiducialPerformed;
		private bool _executeAtStart;
		private string _name;
		private int _waitForExposure;
		private bool _displacementFiducial;
		/// <summary>
		/// Offset cached for FiducialCameraPosition. Null means it is not computed yet, or it was
		/// cleared because no camera is used or the camera stage is the tool position.
		/// GetToolToCameraOffset fills it on first use.
		/// </summary>
		private BaseXYZVector _programmedToolToCameraOffset;
		private StagePosition _fiducialCameraPosition;
		/// <summary>
		/// Tool position recorded by MoveToStagePosition when leaving the tool stage for a camera
		/// stage, so the later move back to the tool stage can return to the same spot. It is only
		/// assigned there.
		/// </summary>
		private Position rememberToolPosition;

		#region Properties

		[XmlIgnore]
		public override string TypeName
		{
			get
			{
				return Resources.Set_fiducial;
			}
		}

		[XmlIgnore]
		public override bool SupportEditAction
		{
			get { return true; }
		}

		[XmlIgnore]
		public override bool SupportEditRefresh
		{
			get { return true; }
		}

		[XmlIgnore]
		public override bool SupportEditTeach
		{
			get { return true; }
		}

		[XmlIgnore]
		public override bool SupportEditMove
		{
			get { return true; }
		}

		/// <summary>
		/// Set by ExecuteThisFiducial to the calculated programmed tool start before the search;
		/// its p component is copied into the stored fiducial start, because the found position
		/// carries p = 0.
		/// </summary>
		[XmlIgnore]
		public Position StartPosition { get; set; }

		[XmlIgnore]
		public bool FiducialPerformed
		{
			get { return _fiducialPerformed; }
			set
			{
				if (_fiducialPerformed != value)
				{
					_fiducialPerformed = value;
					OnPropertyChanged("FiducialPerformed");
				}
			}
		}

		/// <summary>
		/// The fiducial that produced the base result. ExecuteThisFiducial resets it to null before
		/// each search. The camera rotational fallback reads its RelativePositionOffset as the base
		/// reference, so the base search must run before the rotational one.
		/// </summary>
		[XmlIgnore]
		public BaseFiducial UsedBaseFiducial { get; private set; }

		//        V= START OF Interface IAutomationEntryWithPosition
		[XmlIgnore]
		public string OriginalName
		{
			get
			{
				return Name;
			}
		}

		[XmlIgnore]
		public IEnumerable<string> UnavailableNames
		{
			get
			{
				// The entry's own name is excluded so that keeping the current name does not count
				// as a clash. This needs GetParent() to return a parent.
				return GetParent().GetUnavailableNames().Where(n => n != this.Name).ToList();
			}
		}

		/// <summary>
		/// Decides which path runs the search: ExecFiducial runs it only when this is true, Execute
		/// only when it is false. When false, ExecuteThisFiducial also clears and afterwards
		/// updates the FiducialOk flags of all containers.
		/// </summary>
		public bool ExecuteAtStart
		{
			get
			{
				return _executeAtStart;
			}
			set
			{
				_executeAtStart = value;
				OnPropertyChanged("ExecuteAtStart");
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Milliseconds passed to Thread.Sleep after new exposure settings are applied to the
		/// camera, so the next picture is taken with them.
		/// </summary>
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
					OnPropertyChanged("WaitForExposure");
				}
			}
		}

		/// <summary>
		/// Together with an absolute move and a DisplacementPosition, this makes
		/// ExecuteThisFiducial store the found shift relative to the displacement position instead
		/// of the found position itself.
		/// </summary>
		public bool DisplacementFiducial
		{
			get
			{
				return _displacementFiducial;
			}
			set
			{
				if (_displacementFiducial != value)
				{
					_displacementFiducial = value;
					OnPropertyChanged("DisplacementFiducial");
				}
			}
		}
		public BaseXYZVector ProgrammedToolToCameraOffset
		{
			get
			{
				return _programmedToolToCameraOffset;
			}
			set
			{
				_programmedToolToCameraOffset = value;
				OnPropertyChanged("ProgrammedToolToCameraOffset");
			}
		}

		/// <summary>
		/// The setter copies x, y, z and p into the existing instance instead of replacing it, so
		/// any reference obtained earlier from the getter sees later changes. Null resets all four
		/// components to zero; an equal value raises no change notification.
		/// </summary>
		public Position ProgrammedFiducialStartPosition
		{
			get
			{
				return _programmedFiducialStartPosition;
			}
			set
			{
				if (value == null)
				{
					_programmedFiducialStartPosition.x = 0;
					_programmedFiducialStartPosition.y = 0;
					_programmedFiducialStartPosition.z = 0;
					_programmedFiducialStartPosition.p = 0;
					OnPropertyChanged("ProgrammedFiducialStartPosition");
				}
				else if (!value.Equals(_programmedFiducialStartPosition))
				{
					_programmedFiducialStartPosition.x = value.x;
					_programmedFiducialStartPosition.y = value.y;
					_programmedFiducialStartPosition.z = value.z;
					_programmedFiducialStartPosition.p = value.p;
					OnPropertyChanged("ProgrammedFiducialStartPosition");
				}
			}
		}
		/// <summary>
		/// Initialised to an instance so the setter can always copy into it.
		/// </summary>
		private Position _programmedFiducialStartPosition = new Position();

		/// <summary>
		/// Same copy-into-instance rule as ProgrammedFiducialStartPosition: null zeroes x, y, z and
		/// p, and an equal value is ignored.
		/// </summary>
		public Position DisplacementPosition
		{
			get
			{
				return _displacementPosition;
			}
			set
			{
				if (value == null)
				{
					_displacementPosition.x = 0;
					_displacementPosition.y = 0;
					_displacementPosition.z = 0;
					_displacementPosition.p = 0;
					OnPropertyChanged("DisplacementPosition");
				}
				else if (!value.Equals(_displacementPosition))
				{
					_displacementPosition.x = value.x;
					_displacementPosition.y = value.y;
					_displacementPosition.z = value.z;
					_displacementPosition.p = value.p;
					OnPropertyChanged("DisplacementPosition");
				}
			}
		}
		private Position _displacementPosition = new Position();

		/// <summary>
		/// Used only in the displacement branch of CalculatePosition; defaults to a relative move.
		/// </summary>
		public bool DisplacementIsRelativeMove
		{
			get
			{
				return _displacementIsRelativeMove;
			}
			set
			{
				if (_displacementIsRelativeMove != value)
				{
					_displacementIsRelativeMove = value;
					OnPropertyChanged("DisplacementIsRelativeMove");
				}
			}
		}
		private bool _displacementIsRelativeMove = true;

		/// <summary>
		/// Fallback RelativePositionOffset for a rotational operator fiducial that has none, used
		/// in ManualRotationalReference and VerifyRotationalOperatorFiducials.
		/// </summary>
		public Position PositionForRotationalCorrection { get; set; }

		/// <summary>
		/// Operator fiducials are located by hand in the locator window, and
		/// FiducialParameterIsCorrect requires each of them to have a FiducialImage. The Fiducial
		/// collections below are found by recognition, and each one needs a RelativePositionOffset.
		/// </summary>
		public AsyncObservableCollection<BaseFiducial> BaseOperatorFiducials { get; } =
			new AsyncObservableCollection<BaseFiducial>();
		public AsyncObservableCollection<BaseFiducial> RotationalOperatorFiducials { get; } =
			new AsyncObservableCollection<BaseFiducial>();
		public AsyncObservableCollection<Fiducial> BaseFiducials { get; } =
			new AsyncObservableCollection<Fiducial>();
		public AsyncObservableCollection<Fiducial> RotationalFiducials { get; } =
			new AsyncObservableCollection<Fiducial>();

		public int SelectedBaseFiducial
		{
			get
			{
				return _selectedBaseFiducial;
			}
			set
			{
				if (_selectedBaseFiducial != value)
				{
					_selectedBaseFiducial = value;
					OnPropertyChanged("SelectedBaseFiducial");
				}
			}
		}
		/// <summary>
		/// -1 means nothing selected. The GetCurrent methods turn -1 into 0 on first use, and
		/// FindBaseFiducial and CameraRotationalReference overwrite the selection with the index of
		/// the fiducial being tried.
		/// </summary>
		private int _selectedBaseFiducial = -1;

		public int SelectedRotationalFiducial
		{
			get
			{
				return _selectedRotationalFiducial;
			}
			set
			{
				if (_selectedRotationalFiducial != value)
				{
					_selectedRotationalFiducial = value;
					OnPropertyChanged("SelectedRotationalFiducial");
				}
			}
		}
		private int _selectedRotationalFiducial = -1;

		public int SelectedBaseOperatorFiducial
		{
			get
			{
				return _selectedBaseOperatorFiducial;
			}
			set
			{
				if (_selectedBaseOperatorFiducial != value)
				{
					_selectedBaseOperatorFiducial = value;
					OnPropertyChanged("SelectedBaseOperatorFiducial");
				}
			}
		}
		private int _selectedBaseOperatorFiducial = -1;

		public int SelectedRotationalOperatorFiducial
		{
			get
			{
				return _selectedRotationalOperatorFiducial;
			}
			set
			{
				if (_selectedRotationalOperatorFiducial != value)
				{
					_selectedRotationalOperatorFiducial = value;
					OnPropertyChanged("SelectedRotationalOperatorFiducial");
				}
			}
		}
		private int _selectedRotationalOperatorFiducial = -1;

		/// <summary>
		/// Chooses whether the programmed start is computed through the indexed-entry chain
		/// (relative) or taken as an absolute position. It also decides whether Refresh adds a
		/// difference or overwrites the start.
		/// </summary>
		public bool IsRelativeMove
		{
			get
			{
				return _isRelativeMove;
			}
			set
			{
				if (_isRelativeMove != value)
				{
					_isRelativeMove = value;
					OnPropertyChanged("IsRelativeMove");
				}
			}
		}
		private bool _isRelativeMove;

		public double Tolerance
		{
			get
			{
				return _tolerance;
			}
			set
			{
				if (_tolerance != value)
				{
					_tolerance = value;
					OnPropertyChanged("Tolerance");
				}
			}
		}
		/// <summary>
		/// Passed to ReferenceVector.Verify for the rotational result; the error message in
		/// ExecuteThisFiducial prints it as a percentage.
		/// </summary>
		private double _tolerance = 4.0;

		public bool UseCamera
		{
			get
			{
				return _useCamera;
			}
			set
			{
				if (_useCamera != value)
				{
					_useCamera = value;
					OnPropertyChanged("UseCamera");
				}
			}
		}
		/// <summary>
		/// False switches every search to the joystick path at the tool position, and makes
		/// FiducialParameterIsCorrect accept the entry without checks.
		/// </summary>
		private bool _useCamera = true;

		public bool EnableRotationalCorrection{
			get{
				return _enableRotationalCorrection;
			}
			set{
				if(_enableRotationalCorrection != value)
				{
					_enableRotationalCorrection = value;
					OnPropertyChanged("EnableRotationalCorrection");
				}
			}
		}
		private bool _enableRotationalCorrection;

		public bool EnableManualFiducial
		{
			get
			{
				return _enableManualFiducial;
			}
			set
			{
				if (_enableManualFiducial != value)
				{
					_enableManualFiducial = value;
					OnPropertyChanged("EnableManualFiducial");
				}
			}
		}
		private bool _enableManualFiducial;

		/// <summary>
		/// Stage position whose camera is used for recognition. ToolPosition means camera and tool
		/// coincide, and then no tool-to-camera offset is kept.
		/// </summary>
		public StagePosition FiducialCameraPosition
		{
			get
			{
				return _fiducialCameraPosition;
			}
			set
			{
				if (value != _fiducialCameraPosition)
				{
					_fiducialCameraPosition = value;
					OnPropertyChanged("FiducialCameraPosition");
				}
			}
		}

		public bool UseCameraAutoFocusForBase
		{
			get
			{
				return _useCameraAutoFocusForBase;
			}
			set
			{
				if (_useCameraAutoFocusForBase != value)
				{
					_useCameraAutoFocusForBase = value;
					OnPropertyChanged("UseCameraAutoFocusForBase");
				}
			}
		}
		private bool _useCameraAutoFocusForBase;

		public bool UseCameraAutoFocusForRotation
		{
			get
			{
				return _useCameraAutoFocusForRotation;
			}
			set
			{
				if (_useCameraAutoFocusForRotation != value)
				{
					_useCameraAutoFocusForRotation = value;
					OnPropertyChanged("UseCameraAutoFocusForRotation");
				}
			}
		}
		private bool _useCameraAutoFocusForRotation;

		/// <summary>
		/// Matched against the TypeName of the tester's FiducialRecognitionApis to choose the
		/// recognition API.
		/// </summary>
		public string FiducialType
		{
			get
			{
				return _fiducialType;
			}
			set
			{
				if (_fiducialType != value)
				{
					_fiducialType = value;
					OnPropertyChanged("FiducialType");
				}
			}
		}
		private string _fiducialType;

		public bool OverruleCameraFocusSettings
		{
			get
			{
				return _overruleCameraFocusSettings;
			}
			set
			{
				if (_overruleCameraFocusSettings != value)
				{
					_overruleCameraFocusSettings = value;
					OnPropertyChanged("OverruleCameraFocusSettings");
				}
			}
		}
		private bool _overruleCameraFocusSettings;

		/// <summary>
		/// Used only when OverruleCameraFocusSettings is true. It is then written to the camera for
		/// the duration of a search, and the camera's own values are put back afterwards.
		/// </summary>
		public int NrOfPicturesPerTravelDistance
		{
			get
			{
				return _nrOfPicturesPerTravelDistance;
			}
			set
			{
				if (_nrOfPicturesPerTravelDistance != value)
				{
					_nrOfPicturesPerTravelDistance = value;
					OnPropertyChanged("NrOfPicturesPerTravelDistance");
				}
			}
		}
		private int _nrOfPicturesPerTravelDistance;

		public double TravelDistanceFindFocus
		{
			get
			{
				return _travelDistanceFindFocus;
			}
			set
			{
				if (_travelDistanceFindFocus != value)
				{
					_travelDistanceFindFocus = value;
					OnPropertyChanged("TravelDistanceFindFocus");
				}
			}
		}
		private double _travelDistanceFindFocus = 0.00006;

		#endregion

		#region Construction
		public SetFiducialEntry() : base()
		{
			// Tags the entry with the fiducial reference command type for the automation engine.
			CommandType = (byte)ENAutomationCommandTypes.FiducialReference;
		}
		#endregion

		#region IAutomationEntryWithPosition Implementation

		/// <summary>
		/// Returns the live internal Position instance, so a caller that changes it changes the
		/// entry's programmed start.
		/// </summary>
		public void GetPosition(out Position position, out bool isrelative)
		{
			position = ProgrammedFiducialStartPosition;
			isrelative = IsRelativeMove;
		}

		/// <summary>
		/// MovePositionForCalculations receives the object passed in, while
		/// ProgrammedFiducialStartPosition receives a component copy of it through its setter.
		/// </summary>
		public void SetPosition(Position position, bool isrelative)
		{
			ProgrammedFiducialStartPosition = position;
			IsRelativeMove = isrelative;
			MovePositionForCalculations = position;
		}

		public void SetIsRelative(bool isrelative)
		{
			IsRelativeMove = isrelative;
		}

		/// <summary>
		/// A position can only be calculated from the chain of indexed entries for relative moves.
		/// </summary>
		public bool CanCalculatePosition()
		{
			return IsRelativeMove;
		}

		public bool IsContainer()
		{
			return false;
		}
		#endregion

		/// <summary>
		/// Uses the stage position the tester is at right now; call it only after the stage is
		/// where the offset is wanted.
		/// </summary>
		public BaseXYZVector GetToolToCameraOffset(Position calcpos)
		{
			return GetToolToCameraOffset(calcpos, GetTester().CurrentStagePosition);
		}

		/// <summary>
		/// Returns null at the tool stage, where there is no offset. It returns the cached
		/// ProgrammedToolToCameraOffset only when the tester is actually at the requested stage and
		/// that stage is FiducialCameraPosition. Otherwise it asks TesterServices for the offset,
		/// stores the sensor serial number the service reports, and caches the result when it was
		/// computed for the fiducial camera stage and nothing is cached yet.
		/// </summary>
		private BaseXYZVector GetToolToCameraOffset(Position calcpos, StagePosition stageposition)
		{
			ITester tester = GetTester();
			//gets the tool to camera offset for the current stage position. Make sure that we are at the correct position, e.g. call CheckPosition() before calling this function.
			if (stageposition == StagePosition.ToolPosition)
			{
				//its the same position
				return null;
			}
			if ((ProgrammedToolToCameraOffset != null) && (tester.CurrentStagePosition == stageposition) && (stageposition == FiducialCameraPosition))
				return ProgrammedToolToCameraOffset;
			// The offset lookup needs serial number, sensor type and force range.
			// CheckFiducialParameters fills them from the active sensor assembly, but only when
			// that assembly is valid, so they can still be unset afterwards.
			if (string.IsNullOrEmpty(PreferredSensorSerialNumber) || SensorType == null || ForceRange == 0)
			{
				Trace.WriteLine("Check fiducial parameters required due to sensor serial number, type or force range not set.");
				CheckFiducialParameters();
			}

			BaseXYZPVector offset;
			string calcsensorserialnumber;
			offset = TesterServices.GetToolToCameraOffset(tester, PreferredSensorSerialNumber, SensorType, ForceRange, stageposition, calcpos, true, out calcsensorserialnumber);
			// The service may resolve to a different sensor than the preferred one, and the entry
			// adopts the reported serial number for later lookups.
			PreferredSensorSerialNumber = calcsensorserialnumber;
			if (ProgrammedToolToCameraOffset == null)
			{
				if (stageposition == FiducialCameraPosition)
					ProgrammedToolToCameraOffset = offset;

			}
			return offset;
		}

		/// <summary>
		/// Returns null for an empty collection, and turns a selection of -1 into 0, which raises
		/// PropertyChanged. An index past the end is reset to 0 and this call still returns null.
		/// For example, with 2 items and a selection of 5 this call returns null, and the next call
		/// returns item 0.
		/// </summary>
		public BaseFiducial GetCurrentBaseOperatorFiducial()
		{
			if (BaseOperatorFiducials.Count == 0)
				return null;
			if (SelectedBaseOperatorFiducial == -1)
				SelectedBaseOperatorFiducial = 0;
			if (BaseOperatorFiducials.Count <= SelectedBaseOperatorFiducial)
			{

				SelectedBaseOperatorFiducial = 0;
				return null;
			}
			return BaseOperatorFiducials[SelectedBaseOperatorFiducial];
		}

		/// <summary>
		/// Same selection rules as GetCurrentBaseOperatorFiducial, with each step traced for
		/// diagnosis.
		/// </summary>
		public BaseFiducial GetCurrentRotationalOperatorFiducial()
		{
			Trace.WriteLine(string.Format("Show currently selected rotational fiducial index before checking available fiducials: {0}", this.SelectedRotationalOperatorFiducial));
			if (RotationalOperatorFiducials.Count == 0)
				return null;
			Trace.WriteLine(string.Format("Show currently selected rotational fiducial when count above 0: {0}", this.SelectedRotationalOperatorFiducial));
			if (SelectedRotationalOperatorFiducial == -1)
			{
				Trace.WriteLine(string.Format("Selection was -1, setting to 0: {0}", this.SelectedRotationalOperatorFiducial));
				SelectedRotationalOperatorFiducial = 0;
			}

			if (RotationalOperatorFiducials.Count <= SelectedRotationalOperatorFiducial)
			{
				Trace.WriteLine(string.Format("Number of fiducials smaller than or equal to the selection: {0}", this.SelectedRotationalOperatorFiducial));
				SelectedRotationalOperatorFiducial = 0;
				return null;
			}
			Trace.WriteLine(string.Format("Show currently selected rotational fiducial index: {0}", this.SelectedRotationalOperatorFiducial));
 
			return RotationalOperatorFiducials[SelectedRotationalOperatorFiducial];
		}

		/// <summary>
		/// Same selection rules as GetCurrentBaseOperatorFiducial, applied to the recognized base
		/// fiducials; FindBaseFiducial sets the selection to the fiducial being tried.
		/// </summary>
		public Fiducial GetCurrentBaseFiducial()
		{
			if (BaseFiducials.Count == 0)
				return null;
			if (SelectedBaseFiducial == -1)
				SelectedBaseFiducial = 0;
			if (BaseFiducials.Count <= SelectedBaseFiducial)
			{

				SelectedBaseFiducial = 0;
				return null;
			}
			return BaseFiducials[SelectedBaseFiducial];
		}

		/// <summary>
		/// Same selection rules for the recognized rotational fiducials. CameraRotationalReference
		/// sets the selection before calling CalculateRotationalCameraPositionWithOffset, so the
		/// result belongs to the loop's fiducial.
		/// </summary>
		public Fiducial GetCurrentRotationalFiducial()
		{
			if (RotationalFiducials.Count == 0)
				return null;
			if (SelectedRotationalFiducial == -1)
				SelectedRotationalFiducial = 0;
			if (RotationalFiducials.Count <= SelectedRotationalFiducial)
			{
				SelectedRotationalFiducial = 0;
				return null;
			}
			return RotationalFiducials[SelectedRotationalFiducial];
		}

		/// <summary>
		/// Taught camera position of the current base fiducial, or null when there is no fiducial
		/// or no offset.
		/// </summary>
		public Position CalculateBaseCameraPositionWithOffset()
		{
			var fident = GetCurrentBaseFiducial();
			return CalculateCameraPositionWithOffset(fident?.RelativePositionOffset);
		}

		public Position CalculateRotationalCameraPositionWithOffset()
		{
			var fident = GetCurrentRotationalFiducial();
			return CalculateCameraPositionWithOffset(fident?.RelativePositionOffset);
		}

		/// <summary>
		/// Converts a fiducial's relative tool offset into a camera position by subtracting the
		/// programmed tool-to-camera offset; p comes from the programmed start. For example, p =
		/// (0.010, 0.020, 0.001) with offset (0.002, -0.003, 0.0005) gives (0.008, 0.023, 0.0005).
		/// It returns null when either input is null.
		/// </summary>
		private Position CalculateCameraPositionWithOffset(Position p)
		{
			if (ProgrammedToolToCameraOffset != null && p != null)
			{
				Position cameraPosition = new Position();
				cameraPosition.x = p.x - ProgrammedToolToCameraOffset.x;
				cameraPosition.y = p.y - ProgrammedToolToCameraOffset.y;
				cameraPosition.z = p.z - ProgrammedToolToCameraOffset.z;
				cameraPosition.p = (ProgrammedFiducialStartPosition).p;
				return cameraPosition;
			}
			return null;
		}

		/// <summary>
		/// The monitor window is used only for automatic camera recognition with at least one
		/// recognized base fiducial.
		/// </summary>
		public bool FiducialMonitorRequired()
		{
			if (UseCamera
				&& !EnableManualFiducial
				&& BaseFiducials != null
				&& BaseFiducials.Count > 0)
				return true;
			return false;
		}

		/// <summary>
		/// Without a camera this always returns true. Otherwise it checks the base fiducials first
		/// and the rotational ones only when rotational correction is enabled. It returns the first
		/// failure, with a message that names the fiducial's Order and FiducialName. The GetCurrent
		/// calls inside the conditions may also reset the selection index.
		/// </summary>
		public bool FiducialParameterIsCorrect(out string message)
		{
			message = null;
			if (UseCamera)
			{
				if (EnableManualFiducial)
				{
					if (BaseOperatorFiducials == null
						|| BaseOperatorFiducials.Count == 0
						|| GetCurrentBaseOperatorFiducial() == null)
					{
						message = AutomationModel.Resources.FiducialWindow_BaseOperatorFiducialNotSaved;
						return false;
					}
					foreach (BaseFiducial f in BaseOperatorFiducials)
					{
						if (f.FiducialImage == null)
						{
							message = string.Format(AutomationModel.Resources.FiducialWindow_BaseOperatorFiducialImageNotSet, f.Order, f.FiducialName);
							return false;
						}
					}

				}
				else
				{
					if (BaseFiducials == null
						|| BaseFiducials.Count == 0
						|| GetCurrentBaseFiducial() == null)
					{
						message = AutomationModel.Resources.FiducialWindow_BaseFiducialNotSaved;
						return false;
					}
					foreach (Fiducial f in BaseFiducials)
					{
						if (f.RelativePositionOffset == null)
						{
							message = string.Format(AutomationModel.Resources.FiducialWindow_BaseFiducialPositionNotSet, f.Order, f.FiducialName);
							return false;
						}
					}
				}
				if (EnableRotationalCorrection)
				{
					if (EnableManualFiducial)
					{

						if (RotationalOperatorFiducials == null
								|| RotationalOperatorFiducials.Count == 0
								|| GetCurrentRotationalOperatorFiducial() == null)
						{
							message = AutomationModel.Resources.FiducialWindow_RotationalOperatorFiducialNotSaved;
							return false;
						}
						foreach (BaseFiducial f in RotationalOperatorFiducials)
						{
							if (f.FiducialImage == null)
							{
								message = string.Format(AutomationModel.Resources.FiducialWindow_RotationalOperatorFiducialImageNotSet, f.Order, f.FiducialName);
								return false;
							}
						}
					}
					else
					{
						if (RotationalFiducials == null
								|| RotationalFiducials.Count == 0
								|| GetCurrentRotationalFiducial() == null)
						{
							message = AutomationModel.Resources.FiducialWindow_RotationalFiducialNotSaved;
							return false;
						}
						foreach (Fiducial f in RotationalFiducials)
						{
							if (f.RelativePositionOffset == null)
							{
								message = string.Format(AutomationModel.Resources.FiducialWindow_RotationalFiducialPositionNotSet, f.Order, f.FiducialName);
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Copies settings from one entry into another, sharing Parent.
		/// ProgrammedFiducialStartPosition and DisplacementPosition are copied component by
		/// component through their setters, while offsets and PositionForRotationalCorrection are
		/// assigned as references. Fiducial items are added with AddRange into the target's
		/// existing collections. StartPosition, UsedBaseFiducial and FiducialPerformed are not
		/// copied.
		/// </summary>
		public static void GetCopy(SetFiducialEntry from, SetFiducialEntry to)
		{
			to.Parent = from.Parent;
			to.PreferredSensorSerialNumber = from.PreferredSensorSerialNumber;
			to.SensorType = from.SensorType;
			to.ForceRange = from.ForceRange;
			to.UseCamera = from.UseCamera;
			to.UseCameraAutoFocusForBase = from.UseCameraAutoFocusForBase;
			to.UseCameraAutoFocusForRotation = from.UseCameraAutoFocusForRotation;
			to.SelectedBaseFiducial = from.SelectedBaseFiducial;
			to.SelectedRotationalFiducial = from.SelectedRotationalFiducial;
			to.EnableManualFiducial = from.EnableManualFiducial;
			to.EnableRotationalCorrection = from.EnableRotationalCorrection;
			to.ExecuteAtStart = from.ExecuteAtStart;
			to.FiducialCameraPosition = from.FiducialCameraPosition;
			to.WaitForExposure = from.WaitForExposure;
			to.FiducialType = from.FiducialType;
			to.IsRelativeMove = from.IsRelativeMove;
			to.Tolerance = from.Tolerance;
			to.Name = from.Name;
			to.PositionForRotationalCorrection = from.PositionForRotationalCorrection;
			to.ProgrammedFiducialStartPosition = from.ProgrammedFiducialStartPosition;
			to.ProgrammedToolToCameraOffset = from.ProgrammedToolToCameraOffset;
			to.DisplacementFiducial = from.DisplacementFiducial;
			to.DisplacementPosition = from.DisplacementPosition;
			to.DisplacementIsRelativeMove = from.DisplacementIsRelativeMove;
			to.BaseFiducials.AddRange(from.BaseFiducials, true);
			to.BaseOperatorFiducials.AddRange(from.BaseOperatorFiducials, true);
			to.RotationalOperatorFiducials.AddRange(from.RotationalOperatorFiducials, true);
			to.RotationalFiducials.AddRange(from.RotationalFiducials, true);
			to.SelectedBaseOperatorFiducial = from.SelectedBaseOperatorFiducial;
			to.SelectedRotationalOperatorFiducial = from.SelectedRotationalOperatorFiducial;
			to.OverruleCameraFocusSettings = from.OverruleCameraFocusSettings;
			to.NrOfPicturesPerTravelDistance = from.NrOfPicturesPerTravelDistance;
			to.TravelDistanceFindFocus = from.TravelDistanceFindFocus;
		}

		public override void AddFiducialPosition(string fiducialName, FiducialPosition fidpos)
		{
			base.AddFiducialPosition(fiducialName, fidpos);
		}

		/// <summary>
		/// Stored fiducial positions under the old name are updated first, even if the name does
		/// not change. The referencing UseFiducialEntry and TestAtPositionEntry instances are
		/// collected before Name changes, because their filters compare against the old name. The
		/// known-names registry is updated by removing the old name before the new one is added.
		/// </summary>
		public void SetName(string newName)
		{
			// Tries to update all its references with the new name
			if (!string.IsNullOrEmpty(Name))
			{
				FindFiducialHelpers.UpdateFiducialPositionsAfterDelete(Parent, Name);
			}

			if (newName != Name)
			{
				Automation automation = GetAutomation();

				var useFiducialEntries = automation.GetEntriesOfType<UseFiducialEntry>().Where(entry => entry.Name == Name).ToList();
				var testAtPositionEntries = automation.GetEntriesOfType<TestAtPositionEntry>().Where(e => e.EndPointParentName == Name).ToList();

				RemoveNameFromKnownNames(Name);
				Name = newName;
				AddNameToKnownNames(newName);

				foreach (var entry in useFiducialEntries)
				{
					entry.Name = newName;
				}

				foreach (var entry in testAtPositionEntries)
				{
					entry.EndPointParentName = newName;
				}
			}
		}

		/// <summary>
		/// Sets the flag so that any CalculatePosition call on this entry during CalculateMove uses
		/// DisplacementPosition and DisplacementIsRelativeMove instead of the programmed start.
		/// </summary>
		private Position CalculateDisplacementPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials)
		{
			try
			{
				_calculatedisplacementposition = true;
				return CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, ignorefiducials);
			}
			finally { _calculatedisplacementposition = false; }
		}

		/// <summary>
		/// Chooses the source position for the movement calculation: the displacement settings
		/// while CalculateDisplacementPosition runs, otherwise the programmed start and
		/// IsRelativeMove.
		/// </summary>
		public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
		{
			if (_calculatedisplacementposition)
			{
				return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(DisplacementPosition, DisplacementIsRelativeMove, false), fiducialposition, calculatedstartpos);
			}
			return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(ProgrammedFiducialStartPosition, IsRelativeMove, false), fiducialposition, calculatedstartpos);
		}

		/// <summary>
		/// Runs ExecuteThisFiducial directly, whatever ExecuteAtStart is, wrapped by
		/// TemporarilyDisableUseToolToCameraDifference and WrapAroundSpread. The finally block
		/// closes the fiducial monitor window and recalculates the whole indexed automation,
		/// including after an exception.
		/// </summary>
		public override void Action(IndexedAutomationEntry indexedentry)
		{
			var t = GetTester();
			var r = this.GetActiveRunSettings();

			r.TemporarilyDisableUseToolToCameraDifference(() =>
				{
					try
					{
						TesterServices.WrapAroundSpread(t, r, () => ExecuteThisFiducial(indexedentry));
					}
					finally
					{
						r.CleanupFiducialMonitorWindow();

						CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(
							ViewModelAutomationCommands.Instance.GetIndexedAutomation());
					}
				});
		}

		/// <summary>
		/// A disabled entry only logs and returns. Resolvable errors go to
		/// HandleResolvableExecutionError, with true for skippable and false for non-skippable, and
		/// its result decides whether ExecFiducial runs again. Cancellation becomes a
		/// RunAutomationException with OperatorCancelRequested; other exceptions pass through.
		/// </summary>
		public void SafeExecuteFiducial(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true)
		{
			if (this.IsDisabled)
			{
				this.SetLogAutomationMessage("Disabled");
				return;
			}
			bool retry = true;
			while (retry)
			{
				try
				{
					retry = false;
					ExecFiducial(indexedentry, useSafeZHeight);
				}
				catch (ResolvableRunAutomationException e)
				{
					retry = HandleResolvableExecutionError(e, true);
				}
				catch (ResolvableNotSkippableRunAutomationException n)
				{
					retry = HandleResolvableExecutionError(n, false);
				}
				catch (System.OperationCanceledException exc)
				{
					throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, exc);
				}
			}
		}

		/// <summary>
		/// Runs the search only for entries marked ExecuteAtStart; Execute handles the others, so
		/// each entry is searched from one of the two paths.
		/// </summary>
		public void ExecFiducial(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true)
		{
			if (ExecuteAtStart)
			{
				ExecuteThisFiducial(indexedentry, useSafeZHeight);
			}
		}

		/// <summary>
		/// Copies sensor identification from the active sensor assembly when it is valid. It then
		/// makes sure at least one base operator fiducial exists; the first one gets number Count +
		/// 1 = 1.
		/// </summary>
		public void CheckFiducialParameters()
		{
			ISensorAssembly assembly = GetTester().CurrentlyActiveSensorAssembly;
			if (assembly != null && assembly.IsValid())
			{
				PreferredSensorSerialNumber = assembly.GetSensorSerialNumber();
				ForceRange = assembly.GetForceRange();
				SensorType = assembly.GetSensorType();
			}

			//ADD BASE OPERATOR FIDUCIAL
			if (BaseOperatorFiducials?.Count < 1)
				BaseOperatorFiducials.Add(new BaseFiducial(Resources.Base_Operator_Fiducial_Name, BaseOperatorFiducials.Count + 1));
		}

		/// <summary>
		/// Recomputes when the cache does not match the camera setting: a camera without an offset
		/// gets one, and an offset without a camera is cleared by
		/// UpdateProgrammedToolToCameraOffset.
		/// </summary>
		public void VerifyProgrammedToolToCameraoffsetAndSetIfNull()
		{
			if ((UseCamera && ProgrammedToolToCameraOffset == null) || (!UseCamera && ProgrammedToolToCameraOffset != null))
			{
				UpdateProgrammedToolToCameraOffset();
			}
		}

		/// <summary>
		/// The question defaults to No, so the offset is recomputed only on an explicit Yes.
		/// </summary>
		public bool UpdateProgrammedToolToCameraOffsetWithDialog()
		{
			if (Utils.MessageBoxImpl.MessageBoxShow(Resources.Tool_to_camera_offset_warning,
				System.Windows.MessageBoxButton.YesNo,
				MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				UpdateProgrammedToolToCameraOffset();
				return true;
			}
			return false;

		}

		/// <summary>
		/// With no camera, or with the camera at the tool stage, the cached offset is cleared.
		/// Otherwise it is computed for the programmed start at FiducialCameraPosition.
		/// </summary>
		public void UpdateProgrammedToolToCameraOffset()
		{
			//calculate the ToolToCamera Offset in the fiducial camera position
			if (!UseCamera || FiducialCameraPosition == StagePosition.ToolPosition)
			{
				ProgrammedToolToCameraOffset = null;
				return;
			}

			// The cache must be cleared first; otherwise the private GetToolToCameraOffset could
			// return the old cached value when the tester stands at the camera stage.
			ProgrammedToolToCameraOffset = null;
			BaseXYZVector offset = GetToolToCameraOffset(ProgrammedFiducialStartPosition, FiducialCameraPosition);

			if (offset == null)
			{
				ProgrammedToolToCameraOffset = null;
				Trace.WriteLine("Tool to camera offset not found");
				return;
			}
			ProgrammedToolToCameraOffset = offset;
		}

		/// <summary>
		/// Runs the inherited Execute without an indexed entry, with the same call as SelectSensor.
		/// </summary>
		public void ExecuteSensorSelection()
		{
			base.Execute(null, true, false);
		}

		/// <summary>
		/// A relative move is computed through the indexed-entry chain; an absolute move comes from
		/// EasyAutomationPosition with IsRelativeMove, which is false in that branch.
		/// </summary>
		private Position GetProgrammedStartPositionForTool(IndexedAutomationEntry indexedentry)
		{
			if (IsRelativeMove)
			{
				return CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
			}
			return EasyAutomationPosition(IsRelativeMove);
		}

		/// <summary>
		/// Full search sequence: reset the results, set up or close the monitor, compute the
		/// programmed start, and create the stored FiducialPosition if needed. Then find the base
		/// fiducial, store the corrected start (shifted for displacement when configured), and
		/// optionally find and verify the rotational correction. A missing base or rotational
		/// result throws a non-skippable resolvable exception, while a cancellation returns
		/// quietly.
		/// </summary>
		internal void ExecuteThisFiducial(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true)
		{
			//In case of triggered executed, we have no clue
			if (!ExecuteAtStart && indexedentry != null && indexedentry.Parent != null)
				FindFiducialHelpers.ClearFiducialOKForAllContainers(indexedentry.Parent, null);
			// Associates the indexed entry with this entry for the run;
			// ClearIndexedAutomationEntry at the end releases it.
			this.SetIndexedAutomationEntry(indexedentry);

			var runsettings = GetActiveRunSettings();
			UsedBaseFiducial = null;
			if (runsettings.CancelAutomation())
				return;
			var t = GetTester();
			// Without a camera, the inherited Execute runs before the joystick search.
			if (!UseCamera)
				base.Execute(indexedentry, useSafeZHeight);

			FiducialPerformed = false;

			// Null on the first run for this name; it is created further down before the result is
			// stored.
			var fidpos = GetFiducialPosition(Name);


			//2 actions are performed here: first the availability of the fiducial api is checked for, then the fiducial monitor is activated
			if (FiducialMonitorRequired())
			{
				var f = GetCurrentBaseFiducial();
				if (f != null)
				{
					// The recognition API is picked by FiducialType. If it is missing or reports
					// itself unavailable, the tester's RunningAutomation is cleared before
					// throwing, so the run stops.
					var fidrec = t.FiducialRecognitionApis.Find(fid => fid.TypeName == FiducialType);
					if ((fidrec != null) && fidrec.CheckIfAvailable())
					{
						// The monitor title is the cell and matrix postfix plus a dash, if there
						// is one, then the quoted name. The recognition API and fiducial are
						// handed to the monitor only for a fiducial without an image.
						string currentcellmatrixstring = Parent?.GetCurrentCellAndMatrixPostfix();

						//Activate the fiducial monitor
						if (f.FiducialImage == null)
							runsettings.ShowFiducialMonitor(t, (string.IsNullOrEmpty(currentcellmatrixstring) ? "" : currentcellmatrixstring + "-") + "'" + Name + "'", fidrec, f);
						else
							runsettings.ShowFiducialMonitor(t, (string.IsNullOrEmpty(currentcellmatrixstring) ? "" : currentcellmatrixstring + "-") + "'" + Name + "'", null, null);
					}
					else
					{
						t.RunningAutomation = false;
						throw new RunAutomationException("Fiducial API of type " + FiducialType + " is not available or not working as expected. For advanced fiducial recognition make sure to check for a valid Halcon license.", AutomationApplicationErrors.FiducialNotFound);
					}
				}
			}
			else
			{
				runsettings.CleanupFiducialMonitorWindow();
			}
			if (runsettings.CancelAutomation())
			{
				return;
			}

			//find the first base fiducial, made with earlier teached position
			Position foundToolPos = GetProgrammedStartPositionForTool(indexedentry);
			// Logged before the null check, so a failed calculation shows up in the log as well.
			SetLogAutomationMessage(string.Format("Calculated fiducial position: {0}", foundToolPos));
			if (foundToolPos == null)
			{
				return;
			}

			//Remember the beginpoint (first base fiducial) for rotational correction, see a few lines below
			StartPosition = foundToolPos;

			//first go to this startposition
			if (!UseCamera)
			{
				// Without a camera, the tool first travels to the programmed start at maximum
				// speed, and a requested pause is honoured before the operator jogs.
				Services.TesterServices.GotoPosition(t, runsettings, Parent.EasyAutomation, this, foundToolPos, runsettings.MaxSpeed, useSafeZHeight, false, false, true);
				PauseIfRequested();
			}

			//Default position, ifthis fid is never computed before, set it to the programmed one.
			if (fidpos == null)
			{
				// Creates a default record carrying this entry as its parameters, then reads it
				// back so that fidpos is the stored instance.
				AddFiducialPosition(Name, new FiducialPosition() { Parameters = this });
				fidpos = GetFiducialPosition(Name);
			}

			// Returns the corrected tool position or null. Null without a cancellation becomes a
			// non-skippable resolvable exception, which SafeExecuteFiducial can offer to retry.
			foundToolPos = FindBaseFiducial(t, runsettings.RemoteHostParameters?.RemoteOnline as IRemoteErrorDisplay,
				GenericRunSettings.ParentWindow,
				foundToolPos, runsettings.BaseControl as UIElement, runsettings.MaxSpeed, runsettings.SafeZHeight, indexedentry);
			if (foundToolPos == null)
			{
				if (runsettings.CancelAutomation())
				{
					return;
				}

				throw new ResolvableNotSkippableRunAutomationException("Base fiducial not found. Make sure the fiducial was teached correctly", AutomationApplicationErrors.BaseFiducialNotFound);
			}

			// Without rotational correction, a found base is enough to mark the fiducial as OK.
			if (!this.EnableRotationalCorrection)
			{
				fidpos.FiducialOk = true;
				this.FiducialPerformed = true;
			}

			// Displacement is applied only for absolute moves. The shift between the found
			// position and the programmed start is added to the position computed from the
			// displacement settings, and p keeps the programmed value.
			if (DisplacementFiducial && !this.IsRelativeMove && DisplacementPosition != null)
			{
				Position displacementPosition = CalculateDisplacementPosition(indexedentry, false);

				// [ Offset ] = [ Original Start ] - [ Original Found ]
				Position fiducialOffset = Position.Subtract(foundToolPos, ProgrammedFiducialStartPosition);

				// [ New Start ] = [ Displacement Position ] + [ Original Start ] - [ Original Found ]
				Position newProg = Position.Add(displacementPosition, fiducialOffset);

				newProg.p = ProgrammedFiducialStartPosition.p;
				fidpos.StartPosition = newProg;
			}
			else
			{
				// Stores a copy of the found position with p taken from StartPosition, because the
				// base calculation sets p to 0.
				var set = new Position(foundToolPos);
				set.p = this.StartPosition.p;
				fidpos.StartPosition = set;
			}

			// The rotational result must exist and pass Verify within Tolerance before the record
			// gets it and is marked OK. Otherwise the monitor window is closed and a non-skippable
			// resolvable exception is thrown.
			if (this.EnableRotationalCorrection)
			{
				var vec = FindRotationalFiducial(t, runsettings.RemoteHostParameters?.RemoteOnline as IRemoteErrorDisplay,
					GenericRunSettings.ParentWindow,
					foundToolPos, runsettings.BaseControl as UIElement, runsettings.MaxSpeed, runsettings.SafeZHeight, indexedentry);
				if (vec != null)
				{
					double max;
					if (vec.Verify(Tolerance, out max))
					{
						fidpos.RotationCorrection = vec;
						fidpos.FiducialOk = true;
						this.FiducialPerformed = true;
					}
					else
					{
						runsettings.CleanupFiducialMonitorWindow();
						throw new ResolvableNotSkippableRunAutomationException(string.Format("Rotational fiducial for ['{0}'] not within set tolerance of {1:F3} %. Current tolerance is {2:F3} %", this.Name, Tolerance, max), AutomationApplicationErrors.RotationalFiducialNotWithinTolerance);
					}
				}
				else
				{
					runsettings.CleanupFiducialMonitorWindow();
					throw new ResolvableNotSkippableRunAutomationException("Rotational fiducial not found for ['" + this.Name + "']. Make sure the fiducial was teached correctly", AutomationApplicationErrors.RotationalFiducialNotFound);
				}
			}

			//In case of triggered executed, we have no clue
			if (!ExecuteAtStart && indexedentry != null && indexedentry.Parent != null)
			{
				FindFiducialHelpers.UpdateFiducialOKForAllContainers(indexedentry.Parent);
				CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(indexedentry.Parent);
			}
			this.ClearIndexedAutomationEntry();
		}

		/// <summary>
		/// Runs the search only for entries not marked ExecuteAtStart; ExecFiducial covers the
		/// others.
		/// </summary>
		public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
		{
			if (!ExecuteAtStart)
				ExecuteThisFiducial(indexedentry, useSafeZHeight);
		}

		public void SelectSensor()
		{
			base.Execute(null, true, false);
		}

		/// <summary>
		/// Computes the entry's position through the indexed-entry chain and uses it for the
		/// difference.
		/// </summary>
		public BaseXYZVector GetToolOffsetDifference(IndexedAutomationEntry indexedentry)
		{
			Position calcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
			return GetToolOffsetDifference(calcpos);
		}

		/// <summary>
		/// Returns a non-zero vector only when all of these hold: a camera is used, the run
		/// settings enable the tool-to-camera difference, the tester is at the tool position, and
		/// the fiducial camera stage is not the tool stage. It then returns the programmed offset
		/// minus the offset freshly computed at calcpos. For example, (0.010, 0.020, 0.005) minus
		/// (0.0101, 0.0199, 0.005) gives (-0.0001, 0.0001, 0). In every other case it returns a
		/// default vector.
		/// </summary>
		internal BaseXYZVector GetToolOffsetDifference(Position calcpos)
		{
			//Calculates the tool offset difference.  ToolOFFSET = stage under the lowercamera stage position.
			if (UseCamera)
			{
				ITester t = GetTester();
				// Missing run settings count as the difference being disabled.
				bool usediff = GetActiveRunSettings()?.UseToolToCameraDifference ?? false;
				if (usediff && t != null && t.CurrentStagePosition == StagePosition.ToolPosition && FiducialCameraPosition != StagePosition.ToolPosition)
				{
					//The offset to tool the camera fiducial stage position
					var difference = ProgrammedToolToCameraOffset;

					//The offset to tool at the current stage position
					var offset = GetToolToCameraOffset(calcpos, FiducialCameraPosition);
					return new BaseXYZVector() { x = difference.x - offset.x, y = difference.y - offset.y, z = difference.z - offset.z };
				}
			}
			return new BaseXYZVector();
		}

		/// <summary>
		/// Once the fiducial is OK, the move starts from the measured StartPosition, and the
		/// fiducial's relative offset is first transformed by the stored rotation correction.
		/// Before that, it starts from the programmed move computed through the indexed-entry chain
		/// and subtracts the raw offset. With movetorelativeoffset false, or without an offset, the
		/// result is the start position itself.
		/// </summary>
		private Position CalculateMoveToFiducial(IndexedAutomationEntry indexedentry, BaseFiducial fiducial, bool movetorelativeoffset = true)
		{
			FiducialPosition fidpos = this.Parent.GetFiducialPosition(Name);

			Position pos;
			if (fidpos?.FiducialOk == true)
			{
				//This one is done for the default startpoint
				pos = fidpos.StartPosition;
				if (movetorelativeoffset && fiducial != null && fiducial.RelativePositionOffset != null)
				{
					Position corrected_pos_for_fiducial;
					corrected_pos_for_fiducial = fidpos.RotationCorrection.CalculateOriginalToFiducialPosition(fiducial.RelativePositionOffset, false);
					pos = Position.SubtractOffset(pos, corrected_pos_for_fiducial);
				}
			}
			else
			{

				//This one is done for the programmed startpoint
				pos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
				if (movetorelativeoffset && fiducial != null && fiducial.RelativePositionOffset != null)
				{
					pos = Position.SubtractOffset(pos, fiducial.RelativePositionOffset);
				}
			}
			return pos;
		}

		//Moves to the until now known position for the fiducial, with as option an extra offset
		public void MovetoFiducial(IndexedAutomationEntry indexedentry, BaseFiducial fiducial, bool useSafeHeight, bool movetorelativeoffset = true)
		{
			//Move to the until now known position for the fiducial, with as option an extra offset
			ITester t = GetTester();
			RunSettings runsettings = GetActiveRunSettings();

			Position pos = CalculateMoveToFiducial(indexedentry, fiducial, movetorelativeoffset);
			// Moves only when a target, a tester and run settings are all available; otherwise the
			// call does nothing.
			if (pos != null && t != null && runsettings != null)
			{
				//Set the change the absolute position, so the are region can get informed, see CSA-365
				indexedentry.AbsoluteStartPoint = new BaseXYVector() { x = 1000000.0 * pos.x, y = 1000000.0 * pos.y };

				TesterServices.GotoPosition(t, runsettings, Parent.EasyAutomation, this, pos, runsettings.MaxSpeed, useSafeHeight, false, false, true);
			}
		}

		/// <summary>
		/// Moves to the start of the base operator fiducial without its relative offset. If the
		/// tester stands at the tool position, the sensor is selected first.
		/// </summary>
		public override void MoveTo(IndexedAutomationEntry indexedentry)
		{
			//go to the lowercamera position, in which the toolposition will end up
			if (GetTester().IsAtToolPosition)
				SelectSensor();
			//Select the first base operator fiducial
			MovetoFiducial(indexedentry, GetCurrentBaseOperatorFiducial(), true, false);
		}

		/// <summary>
		/// Teaches from the current tool position. A relative entry adds the difference between the
		/// current position and the computed start to its programmed start. For example, programmed
		/// (0.010, 0.000), computed start (0.110, 0.200) and current (0.112, 0.199) give the new
		/// programmed start (0.012, -0.001). An absolute entry takes the current position directly.
		/// </summary>
		public override void Refresh(IndexedAutomationEntry indexedentry)
		{
			Position act = GetToolPosition();
			if (act != null)
			{
				if (IsRelativeMove)
				{
					//Start position of the fid is always fixed in the end in order to make proper relative and not global moves
					Position start = CalculateMoveToFiducial(indexedentry, GetCurrentBaseOperatorFiducial(), false);
					if (start != null)
					{
						// Result of [ current ] - calculate([ start ])
						Position toolFid = Position.Subtract(act, start);

						// Add this difference to the programmed position (no rotation)
						ProgrammedFiducialStartPosition = Position.Add(ProgrammedFiducialStartPosition, toolFid);
					}
				}
				else
				{
					//Set the anchor point
					ProgrammedFiducialStartPosition = act;
				}
				// Keeps the calculation position equal to the newly taught start.
				MovePositionForCalculations = ProgrammedFiducialStartPosition;
			}
			// An entry without a name gets the next free name built from "Fiducial" before
			// parameters are checked and stored positions are looked up.
			if (string.IsNullOrWhiteSpace(Name))
				Name = GetNextAvailableName("Fiducial");
			CheckFiducialParameters();

			// Refresh the positions of all fiducials with this name
			Dictionary<string, FiducialPosition> dict = Parent?.FiducialPositions;
			if (dict != null && dict.Count > 0)
			{
				// Stored fiducial positions of this name are removed, including cell and matrix
				// variants (the name plus a postfix starting with "o:"), so they are computed again.
				var list = dict.Where(f => f.Key == this.Name || f.Key.StartsWith(this.Name + "o:", StringComparison.Ordinal));
				if (list != null)
				{
					// Keys are collected into a list first, because removing entries while the
					// query still enumerates the dictionary would break the enumeration.
					var found = new List<string>();
					foreach (var l in list)
					{
						found.Add(l.Key);
					}

					foreach (var f in found)
					{
						dict.Remove(f);
					}
				}
			}
		}

		/// <summary>
		/// Runs on a background task only when the current base operator fiducial has a relative
		/// offset. FiducialOk is switched off during the update so that Refresh computes the start
		/// from the programmed branch of CalculateMoveToFiducial instead of the measured one. The
		/// saved flag is put back in the finally block.
		/// </summary>
		public Task ReteachFromBaseOperatorFiducial(IndexedAutomationEntry indexedentry)
		{
			return TaskServices.RunTask("SetFiducialEntry." + "ReteachFromBaseOperatorFiducial", () =>
				{
					if (GetCurrentBaseOperatorFiducial()?.RelativePositionOffset != null)
					{
						var fiddata = GetFiducialPosition(Name);
						bool? savedfiducialOk = fiddata?.FiducialOk;
						try
						{
							if (fiddata != null)
								fiddata.FiducialOk = false;
							//Recalculate the tool to camera offset
							UpdateProgrammedToolToCameraOffset();
							// The offset is recomputed before Refresh, so the teach and the
							// container recalculations that follow use the current tool-to-camera
							// offset.
							Refresh(indexedentry);
							CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(indexedentry);
							CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(indexedentry.Parent);

							FindFiducialHelpers.UpdateFiducialOKForAllContainers(indexedentry.Parent);
						}
						finally
						{
							if (savedfiducialOk != null)
								fiddata.FiducialOk = (bool)savedfiducialOk;
						}
					}
				});

		}

		public override string ToString()
		{
			return "Set fiducial, Fiducial name: '" + this.Name + "'";
		}

		public void MoveToStagePosition(IndexedAutomationEntry indexedentry)
		{
			MoveToStagePosition(FiducialCameraPosition, indexedentry);
		}

		/// <summary>
		/// Checks the cached offset first. Going to the tool stage returns to the remembered tool
		/// position if there is one, otherwise to the computed entry position. Going to a camera
		/// stage first remembers the tool position when leaving it, then moves using the programmed
		/// offset. Nothing moves when the tester is already at the requested stage.
		/// </summary>
		public void MoveToStagePosition(StagePosition stagePos, IndexedAutomationEntry indexedentry)
		{
			ITester t = GetTester();
			RunSettings runsettings = GetActiveRunSettings();
			VerifyProgrammedToolToCameraoffsetAndSetIfNull();
			if (t.CurrentStagePosition != stagePos)
			{
				if (stagePos == StagePosition.ToolPosition)
				{
					AutomationLogging.LogAutomation("Move to tool position");

					Position tmp = rememberToolPosition ?? CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
					t.ToStagePosition(tmp, stagePos, runsettings.SafeZHeight);
				}
				else
				{
					//Remember we are at the tool position
					if (t.IsAtToolPosition)
						rememberToolPosition = t.GetPosition(true, true);

					AutomationLogging.LogAutomation($"Moving to stage position: {FiducialCameraPosition}");
					var tmp = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
					t.ToStagePosition(tmp, stagePos, runsettings.SafeZHeight, ProgrammedToolToCameraOffset, t.OptimizeMuWhenMovingToCameraPosition);
				}
			}
		}
		/// <summary>
		/// Prefixes the cell and matrix postfix when there is one; for example, a postfix "C1"
		/// turns "Base" into "C1-Base".
		/// </summary>
		private string GetFiducialNameWithPostFix(string partialname)
		{
			var currentcellmatrixstring = Parent?.GetCurrentCellAndMatrixPostfix();
			if (!string.IsNullOrEmpty(currentcellmatrixstring))
				return currentcellmatrixstring + "-" + partialname;
			return partialname;
		}

		/// <summary>
		/// Moves the tool so that the operator fiducial's taught camera position comes under the
		/// camera, using st as reference. A null fiducial means no move.
		/// </summary>
		private void MoveToOperatorFiducial(RunSettings runsettings, ITester tester, Velocity movspeed, BaseFiducial operatorfiducial, Position st)
		{
			if (operatorfiducial != null)
			{
				Position cameraPosition = CalculateCameraPositionWithOffset(operatorfiducial.RelativePositionOffset);
				Position toolPosition = Position.SubtractOffset(st, cameraPosition);
				TesterServices.SafeGotoPosition(tester, runsettings, toolPosition, movspeed);
			}
		}

		/// <summary>
		/// Gets the camera of the fiducial stage. Exposure settings are applied unless skipexposure
		/// is set, which callers do in manual mode, and the wait for exposure happens only away
		/// from the tool position. The stage then changes if needed, and the tool moves to the
		/// fiducial. Null is returned both when there is no camera and when the run is cancelled.
		/// </summary>
		private ICameraApi PrepareFiducialCameraAndGoToStagePosition(IndexedAutomationEntry indexedentry, Position st,
			Velocity movSpeed, BaseFiducial fiducial, ITester tester, RunSettings runsettings, bool skipexposure)
		{
			ICameraApi camera = tester.CameraFromStagePosition(FiducialCameraPosition);
			//Apply the exposure parameters if needed to be the same as for the first base fiducial. This is not done automatically by optimize when at the tool position
			if (camera != null)
			{
				if (!skipexposure)
				{
					if (tester.AppliedCameraParameters(camera, fiducial.ExposureParameters, fiducial.FiducialImage, (fiducial as Fiducial)?.TheFiducialParameters))
					{
						if (!tester.IsAtToolPosition)
						{
							Thread.Sleep(WaitForExposure);
							Trace.WriteLine(string.Format("Applied fiducial exposure settings to camera with serial number {0} and waited {1} [ms]", camera.SerialNumber, WaitForExposure));
						}
						else
						{
							Trace.WriteLine("Applied fiducial exposure settings to camera with serial number " + camera.SerialNumber);
						}
					}
				}
				if (tester.CurrentStagePosition != FiducialCameraPosition)
				{
					if (runsettings.CancelAutomation())
						return null;

					tester.ToStagePosition(st, FiducialCameraPosition, runsettings.SafeZHeight, ProgrammedToolToCameraOffset, tester.OptimizeMuWhenMovingToCameraPosition);
				}
				if (runsettings.CancelAutomation())
					return null;

				MoveToOperatorFiducial(runsettings, tester, movSpeed, fiducial, st);

				if (runsettings.CancelAutomation())
					return null;
			}
			return camera;
		}

		/// <summary>
		/// Writes the saved focus values back only when they were overruled, since only then were
		/// they changed.
		/// </summary>
		private void ResetCameraFocusParameters(ICameraApi camera, int nrpicturespertraveldistance, double traveldistancefindfocus)
		{
			if (OverruleCameraFocusSettings)
			{
				camera.NrOfPicturesPerTravelDistance = nrpicturespertraveldistance;
				camera.TravelDistanceFindFocus = traveldistancefindfocus;
			}
		}

		//NOTE, at the current stage position
		//Config is needed not only for exposure but also for fiducial	
		public Position FindBaseFiducial(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position st,
			UIElement baseControl, Velocity movSpeed, double safeZheight, IndexedAutomationEntry indexedentry)
		{
			// Three modes. Without a camera, the operator jogs at the tool stage and the current
			// tool position is returned. In manual mode, the operator centres the base operator
			// fiducial in the locator window. In automatic mode, the recognized base fiducials are
			// tried in descending Order, and when the last one fails the operator locator is used
			// as a fallback. The result is a tool position with p = 0, or null.
			RunSettings runsettings = GetActiveRunSettings();
			Position foundToolPos = null;
			if (runsettings.CancelAutomation())
				return null;

			if (!UseCamera)
			{
				if (!tester.IsAtToolPosition)
					tester.ToStagePosition(st, StagePosition.ToolPosition, runsettings.SafeZHeight);
				Services.TesterServices.WaitOnJoystickTestButton(tester, runsettings, Name + ": " + Resources.Base_fiducial, true, runsettings.CancellationToken);
				this.UsedBaseFiducial = GetCurrentBaseOperatorFiducial();
				// The joystick position is returned without conversion, because the tool is
				// already at the tool stage.
				return tester.GetPosition(true, true);
			}

			if (EnableManualFiducial)
			{
				BaseFiducial operatorfiducial = GetCurrentBaseOperatorFiducial();
				if (operatorfiducial == null)
					throw new RunAutomationException("Manual fiducial under the camera cannot be performed. No operator fiducial available", AutomationApplicationErrors.BaseFiducialNotFound);
				// If preparation yields no camera or the run is cancelled, the method returns null
				// at the end.
				if (PrepareFiducialCameraAndGoToStagePosition(indexedentry, st, movSpeed, operatorfiducial, tester, runsettings, EnableManualFiducial) != null)
				{
					var toolToCamera = this.GetToolToCameraOffset(indexedentry);
					var locatorresult = PerformManualOperatorFiducial(tester, remoteErrorDisplay, operatorfiducial, GetFiducialNameWithPostFix("Base"), baseControl, owner);
					if (locatorresult == ENFiducialLocatorResult.Cancel)
					{
						foundToolPos = null;
					}
					else if (locatorresult == ENFiducialLocatorResult.Confirm)
					{
						Utils.ClearReportProgress();
						Position camera = tester.GetPosition(true, true);
						// Only Confirm produces a position; Cancel and any other locator result
						// leave the result null.
						foundToolPos = CalculateBasePositionSimplified(camera, operatorfiducial.RelativePositionOffset, toolToCamera);
						SetLogAutomationMessage(string.Format("Uncorrected start position: {0}", st));
						SetLogAutomationMessage(string.Format("Corrected start position: {0}", foundToolPos));
						UsedBaseFiducial = operatorfiducial;
					}
					return foundToolPos;
				}
			}
			else
			{
				//First check: Are there fiducials in the first place?
				if (BaseFiducials == null || BaseFiducials.Count < 1)
					return null;

				// current counts the fiducials that were tried and failed, and it decides between
				// moving to the next fiducial and the manual fallback. With 3 fiducials, failures
				// at current 0 and 1 move on, and a failure at current 2 opens the locator.
				int current = 0;
				//This is the real count, always compare with < count
				int fidcount = BaseFiducials.Count;

				//Fiducials should be done first in the last order for the centering verification process
				List<Fiducial> fiducial_list = new List<Fiducial>(BaseFiducials);
				// Sorted on a copy so that BaseFiducials keeps its order and the indexes used for
				// the selection stay valid.
				fiducial_list.Sort(new FiducialOrderComparerDescending());
				foreach (Fiducial fiducial in fiducial_list)
				{
					if (runsettings.CancelAutomation())
						return null;

					// The selection index makes GetCurrentBaseFiducial return the fiducial in use,
					// for the test log and for the fallback.
					int fidindex = BaseFiducials.IndexOf(fiducial);
					if (fidindex == -1)
					{
						break;
					}
					//Remember which fiducial is in use, for testlog
					this.SelectedBaseFiducial = fidindex;
					FormatterLengthToUserPreference cf = new FormatterLengthToUserPreference();
					SetRunAutomationMessage("Performing base fiducial: '" + this.Name + "'");
					SetLogAutomationMessage(string.Format("Programmed fiducial offsets: X {0}, Y {1}{2}",
						cf.Convert(fiducial.OffsetX, typeof(string), null, UnitLengthPreset.Culture), cf.Convert(fiducial.OffsetY, typeof(string), null, UnitLengthPreset.Culture),
						UnitLengthPreset.UnitInBrackets));
					Trace.WriteLine(string.Format("Relative position offset: {0}", fiducial.RelativePositionOffset));
					ICameraApi camera = PrepareFiducialCameraAndGoToStagePosition(indexedentry, st, movSpeed, fiducial, tester, runsettings, EnableManualFiducial);
					
					// The search proceeds only when a camera exists and the stage really reached
					// the camera position. A fiducial skipped here does not increase current.
					if (camera != null && tester.CurrentStagePosition == FiducialCameraPosition)
					{
						//Save the current fiducial settings for nrpicturespertraveldistance, traveldistancefindfocus
						int savednrpicturespertraveldistance = camera.NrOfPicturesPerTravelDistance;
						double savedtraveldistancefindfocus = camera.TravelDistanceFindFocus;
						if (OverruleCameraFocusSettings)
						{
							camera.NrOfPicturesPerTravelDistance = NrOfPicturesPerTravelDistance;
							camera.TravelDistanceFindFocus = TravelDistanceFindFocus;
						}

						try
						{
							if (runsettings.CancelAutomation())
							{
								ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
								return null;
							}

							var toolToCamera = GetToolToCameraOffset(indexedentry);

							//Real estimated base position, including an offset to station one if specified
							Position BasePosition = fiducial.RelativePositionOffset;
							if (BasePosition == null)
								throw new RunAutomationException("Relative base position is not set. Fiducial is not correct.", AutomationApplicationErrors.RelativeBasePositionNotSet);

							// The loop repeats while done stays false. That happens after
							// ConfirmVerify, after another locator result such as Wait, or after a
							// handled exception in the fallback. Recognition then runs again
							// before the operator is asked again.
							bool done = false;
							do
							{
								done = false;
								double offsetX, offsetY, offsetP;
								if (FindFiducial(tester, FiducialCameraPosition, fiducial, UseCameraAutoFocusForBase, out offsetX, out offsetY, out offsetP))
								{
									Utils.ClearReportProgress();
									SetLogAutomationMessage(string.Format("Offset to fiducial = ({0} {1}, {2} {3})",
										cf.Convert(offsetX, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets,
										cf.Convert(offsetY, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));

									IMoveXY moveXY = tester;
									if (moveXY == null)
									{
										ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
										return null;
									}

									// Moving by the negated image offset centres the fiducial
									// under the camera, so the position read next is the
									// fiducial's camera position.
									moveXY.MoveXY(-offsetX, -offsetY);

									Position camerapos = tester.GetPosition(true, true);


									// Converts the centred camera position into a tool position
									// using the fiducial's relative offset and the tool-to-camera
									// offset.
									foundToolPos = CalculateBasePositionSimplified(camerapos, BasePosition, toolToCamera);
									SetLogAutomationMessage(string.Format("Uncorrected start position: {0}", st));
									SetLogAutomationMessage(string.Format("Corrected start position: {0}", foundToolPos));
									UsedBaseFiducial = fiducial;
									done = true;
								}
								else
								{
									if (runsettings.CancelAutomation())
									{
										ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
										return null;
									}

									if (current < fidcount - 1)
									{
										//There are still fiducials to be done
										done = true;
									}
									else
									{
										if (foundToolPos == null)
										{

											try
											{
												// The fallback prefers the base operator fiducial
												// when it has an image, otherwise the currently
												// selected recognized base fiducial, which is the
												// last one tried.
												BaseFiducial fid = GetCurrentBaseOperatorFiducial();
												if (fid?.FiducialImage == null)
													fid = GetCurrentBaseFiducial();
												MoveToOperatorFiducial(runsettings, tester, movSpeed, fid, st);

												ENFiducialLocatorResult locatorresult = PerformManualOperatorFiducial(tester, remoteErrorDisplay, fid, GetFiducialNameWithPostFix("Base"), baseControl, owner);
												if (locatorresult == ENFiducialLocatorResult.Cancel)
												{
													done = true;
													foundToolPos = null;
												}
												else if (locatorresult == ENFiducialLocatorResult.ConfirmVerify)
												{
													done = false;
												}
												else if (locatorresult == ENFiducialLocatorResult.Confirm)
												{
													Utils.ClearReportProgress();
													Position cameraPos = tester.GetPosition(true, true);
													foundToolPos = CalculateBasePositionSimplified(cameraPos, fid.RelativePositionOffset, toolToCamera);
													SetLogAutomationMessage(string.Format("Uncorrected start position: {0}", st));
													SetLogAutomationMessage(string.Format("Corrected start position: {0}", foundToolPos));
													UsedBaseFiducial = fid;
													done = true;
												}
											}
											catch (System.Exception exc)
											{
												Utils.HandleException(exc, false);
											}
										}
									}
								}
							} while (!done);
						}
						finally // Revert changes to fiducial parameters.
						{
							ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
						}
						// The first found base ends the search; otherwise current advances for the
						// next fiducial.
						if (foundToolPos != null)
						{
							//found
							break;
						}
						else
						{
							current++;
						}
					}
				} //end foreach
			}
			return foundToolPos;
		}

		/// <summary>
		/// Runs with the joystick enabled, the machine not busy and the fiducial monitor hidden, on
		/// the UI thread of baseControl. It applies the fiducial's exposure, shows the locator
		/// window as a modal dialog and returns the locator's result. If an exception occurs, the
		/// result stays Wait.
		/// </summary>
		private ENFiducialLocatorResult PerformManualOperatorFiducial(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, BaseFiducial fiducial,
			string partialname, UIElement baseControl, Window owner)
		{
			ENFiducialLocatorResult result = ENFiducialLocatorResult.Wait;
			var r = this.GetActiveRunSettings();
			tester.WrapAroundEnabledJoyStick(() =>
				TesterServices.WrapAroundMachineNotBusy(tester, () =>
					r.WrapAroundFiducialMonitorNotShown(tester, () =>
					baseControl.Invoke(() =>
					{
						try
						{
							// In automatic mode, a manual locate is only reached after recognition
							// failed, so that failure is reported first.
							if (!EnableManualFiducial)
								Utils.HandleException(new RunAutomationException($"Manually locate {fiducial.FiducialName}", AutomationApplicationErrors.FiducialNotFound), false);
							ICameraApi camera = tester.CameraFromStagePosition(FiducialCameraPosition);
							if (camera != null && fiducial.ExposureParameters != null && tester.AppliedCameraParameters(camera, fiducial.ExposureParameters, null, null))
							{
								Thread.Sleep(WaitForExposure);
								Trace.WriteLine(string.Format("Applied fiducial exposure settings to camera with serial number {0} and waited for {1} [ms]", camera.SerialNumber, WaitForExposure));
							}
							
							// The camera and recognition control is built with a rights evaluator
							// that allows nothing; the third argument tells it whether the
							// fiducial is a recognized Fiducial.
							UIElement fiducialUserControl = tester.GetUserControlCameraAndFiducialRecognitionParameters(UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(owner), null, fiducial is Fiducial, false, true);
							ViewModelFiducialLocator locator = new ViewModelFiducialLocator(fiducial, tester, fiducialUserControl, this.Name);
							AutomationModel.Views.ViewWindowFiducialLocator window = null;
							try
							{
								window = new AutomationModel.Views.ViewWindowFiducialLocator() { DataContext = locator, Owner = owner };
							}
							catch (InvalidOperationException e)
							{
								// If the requested owner cannot own the window, the main window is
								// used instead.
								Utils.HandleException(e, false);
								window = new AutomationModel.Views.ViewWindowFiducialLocator() { DataContext = locator, Owner = GenericRunSettings.MainWindow };
							}
							window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							window.ShowDialog();
							result = locator.GetLocatorresult();
							
						}
						catch (Exception exc)
						{
							Utils.HandleException(exc, false);
						}
					}))));
			return result;
		}

		//Positon fpo + ROP (relative base position) - toolToCamera is new tool position
		private Position CalculateBasePositionSimplified(Position fpo, Position rbp, BaseXYZVector toc)
		{
			// Tool position = camera position + (relative offset - tool-to-camera offset), with p
			// set to 0. For example, camera (0.200, 0.100, 0.010), offset (0.005, -0.002, 0) and
			// tool-to-camera (0.030, 0.040, 0.001) give (0.175, 0.058, 0.009).
			Position position = new Position();
			position.x = fpo.x + (rbp.x - toc.x);
			position.y = fpo.y + (rbp.y - toc.y);
			position.z = fpo.z + (rbp.z - toc.z);
			position.p = 0;
			return position;
		}

		/// <summary>
		/// Without a camera the operator jogs to the rotational point; with a camera, recognition
		/// or the operator locator is used.
		/// </summary>
		public ReferenceVector FindRotationalFiducial(ITester tester,
			IRemoteErrorDisplay remoteErrorDisplay,
			Window owner,
			Position foundToolPos,
			UIElement baseControl, //related to the rate of displaying the position
			Velocity movSpeed,
			double safeZheight,
			IndexedAutomationEntry indexedentry)
		{

			if (!UseCamera)
			{
				return ManualRotationalReference(tester, foundToolPos, movSpeed, safeZheight, indexedentry);
			}
			return CameraRotationalReference(tester, remoteErrorDisplay, owner, foundToolPos, movSpeed, safeZheight, baseControl);
		}

		//Computes the rotational position for an index attached to the table
		//This method is used if fiducial is disabled
		private Position CalculateRotationalPosition(Position pos, Position rot, IndexedAutomationEntry indexedentry)
		{
			// For a relative entry whose fiducial is already OK, the rotational target is built
			// from the recomputed indexed position. Otherwise it is built from the base position
			// passed in, and in both cases the rotational offset is added.
			Position rotational_pos = null;
			FiducialPosition fidpos = this.FindFiducial();
			if (this.IsRelativeMove && fidpos != null && fidpos.FiducialOk == true)
			{
				rotational_pos = Position.Add(
					CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false), rot);
			}
			else
			{
				rotational_pos = Position.Add(pos, rot);
			}

			return rotational_pos;
		}

		/// <summary>
		/// Returns reference delta when operator has done fiducial and fiducial must be disabled
		/// </summary>
		private ReferenceVector ManualRotationalReference(ITester tester, Position foundToolPos, Velocity movSpeed, double safeZHeight, IndexedAutomationEntry indexedentry)
		{
			// The tool moves to the stored rotational point, and the operator jogs onto the mark
			// and presses the test button. The delta from the found base position to the new tool
			// position forms a ReferenceVector with the taught offset. An out-of-tolerance result
			// returns null without moving back; success moves back to the base position.
			RunSettings runsettings = GetActiveRunSettings();
			ReferenceVector result = null;

			Position calcPos = new Position(foundToolPos);

			//NOTE: Recognizing rotational position and fiducial does not happen at the same time
			BaseFiducial operatorfiducial = GetCurrentRotationalOperatorFiducial();

			//Make sure that previously recorded fiducials are shown correctly in f.i. the teaching interface
			if ((operatorfiducial != null) && (operatorfiducial.RelativePositionOffset == null))
				operatorfiducial.RelativePositionOffset = PositionForRotationalCorrection;

			Position pcm = GetCurrentRotationalOperatorFiducial()?.RelativePositionOffset;

			if (calcPos != null && pcm != null)
			{
				if (runsettings.CancelAutomation())
					return null;
				//Go to the stored rotational position
				Position position = CalculateRotationalPosition(calcPos, pcm, indexedentry);
				tester.GotoPositionWithFlyHeight(position, safeZHeight, null);

				if (runsettings.CancelAutomation())
					return null;

				//Wait on Joystick testbutton press
				BaseXYZPVector delta = null;
				TesterServices.WaitOnJoystickTestButton(tester, runsettings, this.Name + ": " + Resources.Rotational_fiducial, true, runsettings.CancellationToken);

				//Check automation status
				if (runsettings.CancelAutomation())
					return null;

				//Desired reference position, including an offset to station one if specified
				Position newBasePosition = tester.GetPosition(true, true);

				//Calculate new delta
				delta = new BaseXYZPVector()
				{
					x = newBasePosition.x - calcPos.x,
					y = newBasePosition.y - calcPos.y,
					z = newBasePosition.z - calcPos.z,
					p = 0
				};

				// ReferenceVector pairs the taught rotational offset with the measured delta;
				// Calculate must run before Verify.
				result = new ReferenceVector(pcm, delta);

				if (result != null)
				{
					result.Calculate();
					double max;
					if (!result.Verify(Tolerance, out max))
					{
						Trace.WriteLine(string.Format("Current tolerance for rotational fiducial is {0}", max));
						return null;
					}
				}
				if (runsettings.CancelAutomation())
					return null;

				//go back to the current position to let the argument know that we have moved back with regards to the index point
				tester.GotoPositionWithFlyHeight(foundToolPos, safeZHeight, null);
			}

			return result;
		}

		private ReferenceVector CameraRotationalReference(ITester tester,
			IRemoteErrorDisplay remoteErrorDisplay,
			Window owner,
			Position foundToolPos,
			Velocity movSpeed,
			double safeZHeight,
			UIElement baseControl)
		{
			// In manual mode, the operator shift of the rotational mark is applied to the taught
			// base-to-rotation vector, and the result is compared with the original vector. In
			// automatic mode, the recognized rotational fiducials are tried in descending Order,
			// with the operator locator as fallback after the last one. Each path returns null on
			// cancel, on failure or when Verify exceeds Tolerance.
			Position toolPosition = null;
			ReferenceVector result = null;
			RunSettings runsettings = GetActiveRunSettings();
			if (this.EnableManualFiducial)
			{
				BaseFiducial rot = GetCurrentRotationalOperatorFiducial();
				if (rot == null)
					throw new RunAutomationException("Manual rotationa; fiducial under the camera cannot be performed. No rotational operator fiducial available", AutomationApplicationErrors.RotationalFiducialNotFound);
				var cam = tester.CameraFromStagePosition(FiducialCameraPosition);
				if (cam != null)
				{

					//Go to rotational position under the camera += 
					double toolToCameraDifferenceZ = this.ProgrammedToolToCameraOffset.z - this.GetToolToCameraOffset(foundToolPos).z;


					Position toolposat = new Position(foundToolPos);
					toolposat.z = foundToolPos.z - toolToCameraDifferenceZ;

					// orgOffset is the taught x/y vector from the base camera position to the
					// rotational one, and it is the reference the measured vector is checked
					// against.
					var baseOperatorFiducial = GetCurrentBaseOperatorFiducial();
					//Original base fiducial position
					var cameraBase = CalculateCameraPositionWithOffset(baseOperatorFiducial.RelativePositionOffset);
					//Original rotational fiducial position
					var cameraRot = CalculateCameraPositionWithOffset(rot.RelativePositionOffset);

					//Calculate the difference between original positions
					var orgOffset = new BaseXYZPVector()
					{
						x = cameraRot.x - cameraBase.x,
						y = cameraRot.y - cameraBase.y
					};

					//Move to operator fiducial
					MoveToOperatorFiducial(runsettings, tester, movSpeed, rot, toolposat);

					//Puts the rotational fiducial positiona fter performing operator fiducial positioning (exactly at the center of the fiducial
					var positionBeforeOperatorCorrection = tester.GetPosition(true, true);

					//Let operator to do locate the same fiducial for rotational position - D
					ENFiducialLocatorResult locatorresult =
						PerformManualOperatorFiducial(tester, remoteErrorDisplay, rot, GetFiducialNameWithPostFix("Rotational"), baseControl, owner);

					// Cancel gives null. Any result other than Confirm also leaves the result
					// null, because this path does not loop.
					if (locatorresult == ENFiducialLocatorResult.Cancel)
					{
						result = null;
					}
					else if (locatorresult == ENFiducialLocatorResult.Confirm)
					{
						Utils.ClearReportProgress();
						Position temp = tester.GetPosition(true, true);
						double x = temp.x - positionBeforeOperatorCorrection.x;
						double y = temp.y - positionBeforeOperatorCorrection.y;
						double p = temp.p - positionBeforeOperatorCorrection.p;

						//Calculate new offset vector with calibrated values
						cameraRot.x = cameraRot.x + x;
						cameraRot.y = cameraRot.y + y;
						cameraRot.p = cameraRot.p + p;

						var fp = new BaseXYZPVector()
						{
							x = cameraRot.x - cameraBase.x,
							y = cameraRot.y - cameraBase.y
						};

						// The measured vector comes first and the taught one second, the same
						// order as in the automatic path.
						result = new ReferenceVector(fp, orgOffset);
						result.Calculate();
						double max;
						if (!result.Verify(Tolerance, out max))
						{
							return null;
						}
					}
				}
			}
			else
			{
				ICameraApi camera = tester.CameraFromStagePosition(FiducialCameraPosition);
				if (camera != null)
				{
					//Current base position, including an offset to station one if specified

					var frt = new FormatterLengthToUserPreference();

					// The taught base camera position comes from the base fiducial that is
					// currently selected.
					Position cameraBase = CalculateBaseCameraPositionWithOffset();
					int current = 0;
					//This is the real count, always compare with < count
					int fidcount = RotationalFiducials.Count;

					//Fiducials should be done first in the last order for the centering verification process
					List<Fiducial> fiducial_list = new List<Fiducial>(RotationalFiducials);
					fiducial_list.Sort(new FiducialOrderComparerDescending());

					List<BaseFiducial> operatorfiducial_list = new List<BaseFiducial>(RotationalOperatorFiducials);
					operatorfiducial_list.Sort(new FiducialOrderComparerDescending());

					//Move the current base fiducial to the zero position again
					tester.ResetRelativePositions();

					//Save the current fiducial settings for nrpicturespertraveldistance, traveldistancefindfocus
					int savednrpicturespertraveldistance = camera.NrOfPicturesPerTravelDistance;
					// The focus settings are saved, may be overruled, and are restored by the
					// finally block or before each early return.
					double savedtraveldistancefindfocus = camera.TravelDistanceFindFocus;
					if (OverruleCameraFocusSettings)
					{
						camera.NrOfPicturesPerTravelDistance = NrOfPicturesPerTravelDistance;
						camera.TravelDistanceFindFocus = TravelDistanceFindFocus;
					}

					try
					{
						foreach (Fiducial fiducial in fiducial_list)
						{
							if (runsettings.CancelAutomation())
								return null;

							SetRunAutomationMessage("Performing rotational fiducial '" + Name + "'");
							int fidindex = RotationalFiducials.IndexOf(fiducial);
							if (fidindex == -1)
								break;

							this.SelectedRotationalFiducial = fidindex;

							// Each fiducial uses its own exposure settings; the wait for them to
							// take effect happens only away from the tool position.
							if (tester.AppliedCameraParameters(camera, fiducial.ExposureParameters, fiducial.FiducialImage, fiducial.TheFiducialParameters))
							{
								if (!tester.IsAtToolPosition)
								{
									Thread.Sleep(WaitForExposure);
									Trace.WriteLine(string.Format("Applied fiducial exposure settings to camera with serial number {0} and waited {1} [ms]", camera.SerialNumber, WaitForExposure));
								}
								else
								{
									Trace.WriteLine("Applied fiducial exposure settings to camera with serial number " + camera.SerialNumber);
								}
							}

							bool done = false;
							// Computed after the selection index was set, so it belongs to the
							// fiducial of this loop pass.
							var cameraRot = CalculateRotationalCameraPositionWithOffset();
							if (cameraRot != null)
							{
								do
								{
									if (runsettings.CancelAutomation())
									{
										ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
										return result;
									}

									//Go back to the base position under the camera += the tooltodistance for the current stagepositon
									double toolToCameraDifferenceZ = this.ProgrammedToolToCameraOffset.z - this.GetToolToCameraOffset(foundToolPos).z;


									Position toolposat = new Position(foundToolPos);
									toolposat.z = foundToolPos.z - toolToCameraDifferenceZ;

									// On the first pass from the tool stage, the stage changes to
									// the camera and the tool moves to the fiducial, but
									// toolPosition is still null, so recognition is skipped and
									// the loop repeats. On the second pass the tester is no longer
									// at the tool position, so toolPosition is computed and
									// recognition runs.
									if (tester.IsAtToolPosition)
									{
										if (runsettings.CancelAutomation())
										{
											ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
											return result;
										}
										tester.ToStagePosition(toolposat, FiducialCameraPosition, runsettings.SafeZHeight, this.ProgrammedToolToCameraOffset,  tester.OptimizeMuWhenMovingToCameraPosition);

										//Move to operator fiducial
										MoveToOperatorFiducial(runsettings, tester, movSpeed, fiducial, toolposat);
										if (runsettings.CancelAutomation())
										{
											ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
											return result;
										}
									}
									else
									{
										if (runsettings.CancelAutomation())
										{
											ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
											return result;
										}
										// The target is the z-corrected base position minus the
										// taught rotational camera position.
										toolPosition = Position.Subtract(toolposat, cameraRot);

										//Move to offset position for the different fiducials
										TesterServices.SafeGotoPosition(tester, runsettings, toolPosition, movSpeed);
										if (runsettings.CancelAutomation())
										{
											ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
											return result;
										}
									}

									if (toolPosition != null)
									{

                                        Position CameraRotPos = cameraRot;
                                        if (cameraBase != null && CameraRotPos != null)
									    {
										//	Rotation center position
										if (runsettings.CancelAutomation())
											{
												ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
												return result;
											}
										// The taught x/y vector from the base camera position to
										// this fiducial's camera position.
										BaseXYVector atfd = new BaseXYVector()
											{
												x = CameraRotPos.x - cameraBase.x,
												y = CameraRotPos.y - cameraBase.y
											};

											//Let operator conform fiducial position in the Fiducial image frame
											double fidx, fidy, fidr;
											if (FindFiducial(tester, FiducialCameraPosition, fiducial, UseCameraAutoFocusForRotation, out fidx, out fidy, out fidr))
											{
												if (runsettings.CancelAutomation())
													{
														ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
														return result;
													}

													Utils.ClearReportProgress();

												// The measured rotational camera position is the
												// taught one minus the image offset. For example,
												// base (0.010, 0.020), taught rotation (0.060,
												// 0.020) and offset (0.0002, -0.0001) give the
												// measured vector (0.0498, 0.0001), to be compared
												// with the taught (0.050, 0).
												Position cameraRotPos = new Position(cameraBase);
												Position newCameraPos = new Position()
												{
													x = CameraRotPos.x - fidx,
													y = CameraRotPos.y - fidy,
													z = toolPosition.z,
													p = toolPosition.p
												};

												BaseXYZPVector foundoffset = new BaseXYZPVector()
												{
													x = newCameraPos.x - cameraRotPos.x,
													y = newCameraPos.y - cameraRotPos.y
												};

												SetLogAutomationMessage(string.Format("Rotational offset = ({0},{1})",
														frt.Convert(fidx, typeof(string), null, UnitLengthPreset.Culture),
														frt.Convert(fidy, typeof(string), null, UnitLengthPreset.Culture)));
												SetLogAutomationMessage(string.Format("Base vector : {0}, corrected vector {1}", atfd, foundoffset));
												// Calculate has to run before Verify; a result
												// outside Tolerance returns null at once, and the
												// finally block restores the focus settings.
												result = new ReferenceVector(foundoffset, atfd);
												if (result != null)
												{
													result.Calculate();
													double max;
													if (!result.Verify(Tolerance, out max))
														return null;
												}
												done = true;
											}
											else if (current < fidcount - 1)
											{
												//There are still fiducials to be done
												done = true;
											}
											else
											{
												if (runsettings.CancelAutomation())
												{
													ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
													return result;
												}
												// The operator fallback runs only when no result
												// exists yet.
												if (result == null)
												{
													if (runsettings.CancelAutomation())
													{
														ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
														return result;
													}
													try
													{
														// Uses the base fiducial found by FindBaseFiducial
														// as reference, so the base search must have
														// succeeded before this point.
														Position cameraOffsetRot = CalculateCameraPositionWithOffset(this.UsedBaseFiducial.RelativePositionOffset);

														// Prefers the rotational operator fiducial when it
														// has an image, otherwise the currently selected
														// recognized rotational fiducial.
														BaseFiducial fid = GetCurrentRotationalOperatorFiducial();
														if (fid?.FiducialImage == null)
															fid = GetCurrentRotationalFiducial();

														cameraRot = CalculateCameraPositionWithOffset(fid.RelativePositionOffset);
														BaseXYZPVector fp = new BaseXYZPVector()
														{
															x = cameraRot.x - cameraOffsetRot.x,
															y = cameraRot.y - cameraOffsetRot.y
														};

														MoveToOperatorFiducial(runsettings, tester, movSpeed, fid, toolposat);


														//Puts the rotational fiducial positiona fter performing operator fiducial positioning (exactly at the center of the fiducial
														var positionBeforeOperatorCorrection = tester.GetPosition(true, true);

														ENFiducialLocatorResult locatorresult = PerformManualOperatorFiducial(tester, remoteErrorDisplay, fid,
															GetFiducialNameWithPostFix("Rotational"), baseControl, owner);

														// Cancel ends the loop with a null result.
														// ConfirmVerify folds the operator shift into
														// cameraRot but leaves done false, so recognition is
														// tried again. Confirm builds and verifies the
														// vector against fp.
														if (locatorresult == ENFiducialLocatorResult.Cancel)
														{
															done = true;
															result = null;
														}
														else if (locatorresult == ENFiducialLocatorResult.ConfirmVerify)
														{
															//Show new Fiducial parameters
															Position cameraPos = tester.GetPosition(true, true);
															fidx = cameraPos.x - positionBeforeOperatorCorrection.x;
															fidy = cameraPos.y - positionBeforeOperatorCorrection.y;
															fidr = cameraPos.p - positionBeforeOperatorCorrection.p;

															//Calculate new offset vector with calibrated values
															cameraRot.x = cameraRot.x + fidx;
															cameraRot.y = cameraRot.y + fidy;
															cameraRot.p = cameraRot.p + fidr;
														}
														else if (locatorresult == ENFiducialLocatorResult.Confirm)
														{
															Utils.ClearReportProgress();
															Position cameraPos = tester.GetPosition(true, true);
															fidx = cameraPos.x - positionBeforeOperatorCorrection.x;
															fidy = cameraPos.y - positionBeforeOperatorCorrection.y;
															fidr = cameraPos.p - positionBeforeOperatorCorrection.p;

															//Calculate new offset vector with calibrated values
															cameraRot.x = cameraRot.x + fidx;
															cameraRot.y = cameraRot.y + fidy;
															cameraRot.p = cameraRot.p + fidr;

															result = new ReferenceVector(
																new BaseXYZPVector()
																{
																	x = cameraRot.x - cameraOffsetRot.x,
																	y = cameraRot.y - cameraOffsetRot.y
																},
																fp);
															result.Calculate();
															double max;
															if (!result.Verify(Tolerance, out max))
															{
																return null;
															}
															done = true;
														}
													}
													catch (System.Exception exc)
													{
														Utils.HandleException(exc, false);
													}
												}
											}
										}
									}
								} while (!done);
								// The first verified result ends the search; otherwise current
								// advances.
								if (result != null)
								{//found
									break;
								}
								else
								{
									current++;
								}
							}
						}
					}
					finally // Revert changes to fiducial parameters.
					{
						ResetCameraFocusParameters(camera, savednrpicturespertraveldistance, savedtraveldistancefindfocus);
					}
				}
			}
			return result;
		}
		#region Operator Fiducial Navigation

		/// <summary>
		/// Creates a default base operator fiducial numbered 1 and selects it when none exists; an
		/// existing collection is left unchanged.
		/// </summary>
		public void VerifyBaseOperatorFiducials()
		{
			if (BaseOperatorFiducials.Count == 0)
			{
				BaseFiducial b = new BaseFiducial(
					Resources.Base_Operator_Fiducial_Name,
					BaseOperatorFiducials.Count + 1);

				BaseOperatorFiducials.Add(b);
				SelectedBaseOperatorFiducial = BaseOperatorFiducials.Count - 1;
			}
		}

		/// <summary>
		/// Same as VerifyBaseOperatorFiducials for the rotational collection; the new fiducial also
		/// takes PositionForRotationalCorrection as its offset when one is set.
		/// </summary>
		public void VerifyRotationalOperatorFiducials()
		{
			if (RotationalOperatorFiducials.Count == 0)
			{
				BaseFiducial b = new BaseFiducial(
					Resources.Rotational_Operator_Fiducial_Name,
					RotationalOperatorFiducials.Count + 1);

				RotationalOperatorFiducials.Add(b);

				if (PositionForRotationalCorrection != null)
					b.RelativePositionOffset = PositionForRotationalCorrection;

				SelectedRotationalOperatorFiducial = RotationalOperatorFiducials.Count - 1;
			}
		}

		#endregion

		#region Fiducial Verification

		/// <summary>
		/// Image-based search. It makes up to MaxNrOfRetriesToFindFiducial + 1 attempts, each with
		/// up to two pictures, and an ImageProcessingException moves on to the next picture. For
		/// example, a setting of 2 allows 3 attempts and at most 6 pictures. The first successful
		/// picture sets the offsets; offsetP stays 0 in this path.
		/// </summary>
		private bool FindFiducial(ITester tester, StagePosition fiducialCameraPosition, bool autofocus, out double offsetX, out double offsetY, out double offsetP)
		{
			offsetX = 0;
			offsetY = 0;
			offsetP = 0; //item 3 of counterclockwise offset cannot be obtained with normal find fiducial
			bool fiducialSuccessful = false;
			RunSettings runsettings = GetActiveRunSettings();
			try
			{
				ICameraApi camera = tester.CameraFromStagePosition(fiducialCameraPosition);
				if (camera != null)
				{
					try
					{
						SetRunAutomationMessage(string.Format("Fiducial under camera {0}. Loading and checking fiducial: '{1}'", fiducialCameraPosition, Name));
						for (int i = 0; i <= Settings.Default.MaxNrOfRetriesToFindFiducial; i++)
						{
							if (runsettings.CancelAutomation())
								return false;
							double tempOffsetX = 0;
							double tempOffsetY = 0;
							try
							{
								for (int j = 0; j < 2; j++)
								{
									try
									{
										tester.TakePictureGetOffsetOfFiducialInInMeters(runsettings.CancellationToken, camera, out tempOffsetX, out tempOffsetY, autofocus);
										fiducialSuccessful = true;
										break;
									}
									catch (ImageProcessingException exc)
									{
										Utils.HandleException(exc, false);
									}
								}
							}
							catch (FindFiducialException e)
							{
								Utils.HandleException(e, false);
							}
							catch (OperationCanceledException opexc)
							{
								throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, opexc);
							}
							catch (System.Exception exc)
							{
								Utils.HandleException(exc, false);
							}

							if (fiducialSuccessful)
							{
								// The break right after means the offsets of a single successful
								// picture are returned.
								offsetX += tempOffsetX;
								offsetY += tempOffsetY;
								break;
							}
						}
						if (!fiducialSuccessful)
						{
							return false;
						}
					}
					catch (System.Exception exc)
					{
						Utils.HandleException(exc, false);
					}
					if (runsettings.CancelAutomation())
						return false;
				}
			}
			catch (System.Exception exc)
			{
				Utils.HandleException(exc, false);
			}
			return fiducialSuccessful;
		}

		/// <summary>
		/// Recognition-API search. The API is chosen by FiducialType and given the run's shape
		/// model dictionary. Focus is optionally found first, a picture is taken, and the API
		/// returns the fiducial offset from the image centre. The loop makes one attempt, and a
		/// failure waits 1000 ms before the cancellation check.
		/// </summary>
		public bool FindHalconFiducial(ITester tester, Fiducial fiducial, StagePosition fiducialCameraPosition, bool autofocus, out double offsetX, out double offsetY, out double offsetP)
		{
			offsetX = 0;
			offsetY = 0;
			offsetP = 0; //item 3 of counterclockwise offset cannot be obtained with normal find fiducial
			bool fiducialSuccessful = false;
			RunSettings runsettings = GetActiveRunSettings();
			try
			{
				if (runsettings.CancelAutomation())
					return false;

				ICameraApi camera = tester.CameraFromStagePosition(fiducialCameraPosition);
				if (camera != null)
				{
					IFiducialRecognitionApi fidrec = tester.FiducialRecognitionApis.Find(fid => fid.TypeName == FiducialType);

					if (fidrec != null)
					{
						if (runsettings.ShapeModelDictionary != null)
							fidrec.SetShapeModelDictionary(runsettings.ShapeModelDictionary);

						double pixy, pixx;
						// Pixel sizes convert the API's pixel offsets into stage units. For
						// example, 12 px × 2e-6 gives 2.4e-5 in x, and 5 px in y gives -1e-5
						// because the y sign is flipped.
						camera.GetPixelSizes(out pixy, out pixx);

						for (int i = 1; i <= 1; i++)
						{
							SetRunAutomationMessage(string.Format("Fiducial under camera {0} with Halcon. Loading and checking fiducial: '{1}', try number {2}.", fiducialCameraPosition, Name, i));
							if (autofocus)
							{
								try
								{
									tester.FindFocusUnconditionally(camera, runsettings.CancellationToken);
								}
								catch (OperationCanceledException opexc)
								{
									throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, opexc);
								}
							}
							string file;
							if (MakeHalconPicture(FiducialCameraPosition, out file))
							{
								double tempOffsetX, tempOffsetY;
								fiducialSuccessful = fidrec.GetFiducialFromCenter(file, camera, fiducial.TheFiducialParameters, fiducial.FiducialResult, out tempOffsetX, out tempOffsetY, out offsetP);
								if (fiducialSuccessful)
								{
									offsetX = tempOffsetX * pixx;
									offsetY = -1.0 * tempOffsetY * pixy;
									break;
								}
								Thread.Sleep(1000);
								if (runsettings.CancelAutomation())
									return false;

							}

						}
					}
				}
			}
			catch (System.Exception exc)
			{
				Utils.HandleException(exc, false);
			}

			return fiducialSuccessful;
		}
		/// <summary>
		/// A fiducial with an image uses the image-based search; one without an image uses the
		/// recognition API.
		/// </summary>
		private bool FindFiducial(ITester tester, StagePosition fiducialCameraPosition, Fiducial fiducial, bool autofocus, out double offsetX, out double offsetY, out double offsetP)
		{
			if (fiducial.FiducialImage != null)
			{
				//Default fiducial
				return FindFiducial(tester, fiducialCameraPosition, autofocus, out offsetX, out offsetY, out offsetP);
			}
			//else = fiducial.FiducialImage == null : Use Halcon
			return FindHalconFiducial(tester, fiducial, fiducialCameraPosition, autofocus, out offsetX, out offsetY, out offsetP);
		}
		#endregion

		/// <summary>
		/// Uses the measured start once the fiducial is OK, otherwise the programmed start, and
		/// adds start only for relative entries.
		/// </summary>
		internal Position GetFiducialPosition(Position start)
		{
			Position position = this.ProgrammedFiducialStartPosition;
			if (GetFiducialPosition(Name)?.FiducialOk == true)
				position = GetFiducialPosition(Name).StartPosition;
			if (this.IsRelativeMove)
			{
				return Position.Add(position, start);
			}
			return position;
		}

		/// <summary>
		/// Returns null without a tester. Otherwise it computes the entry's position through the
		/// indexed-entry chain and gets the offset for the current stage position.
		/// </summary>
		private BaseXYZVector GetToolToCameraOffset(IndexedAutomationEntry indexedentry)
		{
			var t = GetTester();
			if (t == null)
				return null;
			Position calcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
			return GetToolToCameraOffset(calcpos);
		}

		/// <summary>
		/// The collections and UsedBaseFiducial are cleared only on the first Dispose call with
		/// disposing true; later calls return at once, so base.Dispose runs a single time.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			if (disposing)
			{
				UsedBaseFiducial = null;
				BaseOperatorFiducials.Clear();
				BaseFiducials.Clear();
				RotationalOperatorFiducials.Clear();
				RotationalFiducials.Clear();
			}
			_disposed = true;
			base.Dispose(disposing);
		}
		private bool _disposed = false;
	}
}
