using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged;

namespace AutomationModel.ViewModels
{
	/// <summary>Defines the view model for the fiducial locator</summary>
	public sealed class ViewModelFiducialLocator : ViewModelBase
	{
		private bool joysticksEnabledBeforeDisplayingWindow;
		private IList<double> previousJoystickSpeeds;

		/// <summary>Gets the fiducial</summary>
		public BaseFiducial Fiducial { get; private set; }

		/// <summary>Gets the tester</summary>
		public ITester Tester { get; private set; }

		private Visibility _visibilityMoveAxesButton;
		/// <summary>Gets or sets the visibility movement axes button</summary>
		public Visibility VisibilityMoveAxesButton
		{
			get { return _visibilityMoveAxesButton; }
			set
			{
				if (_visibilityMoveAxesButton != value) {
					_visibilityMoveAxesButton = value;
					OnPropertyChanged(nameof(VisibilityMoveAxesButton));
				}
			}
		}
		
		private IEnumerable<IHasUIElementForStatusbar> _componentsWithStatusBar;
		/// <summary>Gets or sets the components with status bar</summary>
		public IEnumerable<IHasUIElementForStatusbar> ComponentsWithStatusBar
		{
			get { return _componentsWithStatusBar; }
			set
			{
				if (_componentsWithStatusBar != value) {
					_componentsWithStatusBar = value;
					OnPropertyChanged(nameof(ComponentsWithStatusBar));
				}
			}
		}

		private UIElement _cameraControl;
		/// <summary>Gets the camera control</summary>
		public UIElement CameraControl
		{
			get { return _cameraControl; }
			private set { _cameraControl = value; OnPropertyChanged(nameof(CameraControl)); }
		}

		private string _fiducialName;
		/// <summary>
		/// Used when the position of the fiducial (Fiducial Pos) contains two fiducials (Fiducial1 and Fiducial2)
		/// without changing the config file, so that the users can search for each one of these separately, and change their
		/// pattern corners, angle and so on separately. 
		/// </summary>
		public string FiducialName
		{
			get { return _fiducialName; }
			set
			{
				if (_fiducialName != value) {
					_fiducialName = value;
					OnPropertyChanged(nameof(FiducialName));
				}
			}
		}

		/// <summary>Gets the locator title</summary>
		public string LocatorTitle
		{
			// FiducialName distinguishes sub-fiducials that share one configured position. A null
			// Fiducial still gives a title, ending in " - ".
			get { return string.Format(Resources.ViermodelFiducialLocator_WindowTitle, FiducialName + " - " + Fiducial?.FiducialName); }
		}

		/// <summary>Gets the show okay and verify button</summary>
		public Visibility ShowOkayAndVerifyButton
		{
			get
			{
				// The verify option is offered only for the concrete Fiducial type, which matches
				// the ValidFiducialSet flag set in the constructor.
				if (Fiducial is Fiducial)
					return Visibility.Visible;
				else
					return Visibility.Collapsed;
			}
		}

		/// <summary>Gets the stop buzzer command</summary>
		public ICommand StopBuzzerCommand { get; private set; }
		/// <summary>Gets the move axes command</summary>
		public ICommand MoveAxesCommand { get; private set; }
		/// <summary>Gets the ok without verification command</summary>
		public ICommand OKWithoutVerificationCommand { get; private set; }
		/// <summary>Gets the ok with verification command</summary>
		public ICommand OKWithVerificationCommand { get; private set; }
		/// <summary>Gets the load command</summary>
		public ICommand LoadCommand { get; private set; }
		/// <summary>Gets the un load command</summary>
		public ICommand UnLoadCommand { get; private set; }
		/// <summary>Gets the close command</summary>
		public ICommand CloseCommand { get; private set; }

		private ENFiducialLocatorResult _result = ENFiducialLocatorResult.Cancel;

		/// <summary>Initializes a new instance of the ViewModelFiducialLocator class</summary>
		/// <param name="fiducial">The fiducial</param>
		/// <param name="tester">The tester</param>
		/// <param name="cameracontrol">The cameracontrol</param>
		/// <param name="fiducialname">The fiducial name</param>
		public ViewModelFiducialLocator(BaseFiducial fiducial, ITester tester, UIElement cameracontrol, string fiducialname)
		{
			// The result defaults to Cancel, so closing the window any way other than the two OK
			// commands reports a cancelled locate.
			_result = ENFiducialLocatorResult.Cancel;
			// Every recognition API is told whether a concrete Fiducial was given before the null
			// checks, so a null fiducial with a valid tester still clears ValidFiducialSet.
			if (tester != null)
				foreach (IFiducialRecognitionApi api in tester.FiducialRecognitionApis) {
					api.ValidFiducialSet = fiducial is Fiducial;
				}
			// With a null fiducial or tester the commands are never created and the remaining
			// properties stay unset, so the view finds no bound commands.
			if (fiducial == null || tester == null)
				return;

			FiducialName = fiducialname;

			InitCommands();
			Tester = tester;
			Fiducial = fiducial;
			CameraControl = cameracontrol;
			// The move-axes button is shown only when the tester allows joystick control at Medium
			// level, the same level Load later requests.
			if (tester != null && tester.JoystickControlAllowed(OperatorJoystickSpeedRequestLevel.Medium))
				VisibilityMoveAxesButton = Visibility.Visible;
			else
				VisibilityMoveAxesButton = Visibility.Collapsed;
			// Tester is used directly here. That is safe only because the null check above has
			// already returned for a null tester.
			ComponentsWithStatusBar = Tester.GetComponentsWithStatusBarForModalWindows();
		}

		/// <summary>Initializes the commands</summary>
		public override void InitCommands()
		{
			const string contextname = nameof(ViewModelFiducialLocator);
			MoveAxesCommand = new DelegateCommand(MoveAxes(), contextname + "." + nameof(MoveAxes));
			OKWithoutVerificationCommand = new DelegateCommand(OKWithoutVerification(), contextname + "." + nameof(OKWithoutVerification));
			OKWithVerificationCommand = new DelegateCommand(OKWithVerification(), contextname + "." + nameof(OKWithVerification));
			LoadCommand = new RelayCommand(Load, contextname + "." + nameof(Load));
			UnLoadCommand = new RelayCommand(UnLoad, contextname + "." + nameof(UnLoad));
			CloseCommand = new DelegateCommand(Close(), contextname + "." + nameof(Close));
		}

		/// <summary>Executes close command</summary>
		private Action<object> Close()
		{
			return x => {
				if (x is CancelEventArgs args) {
					// Closing is refused while the machine reports busy, which keeps the window
					// and its temporary standby in place until motion ends.
					args.Cancel = Tester.MachineBusy;
				}
			};
		}

		/// <summary>Executes move axes command</summary>
		private Action<object> MoveAxes()
		{
			return x => {
				if (x is Window parentwindow) {
					// The joystick window is modeless (Show, not ShowDialog) and owned by the
					// locator window, so the operator can jog the stage while still watching the
					// camera.
					var wnd = Utils.GetSimpleWindowClose(Resources.Move_stage_by_pressing_arrow_keys, Tester.UserControlJoySticks, parentwindow);
					wnd.Show();
				}
			};
		}

		/// <summary>Executes ok without verification command</summary>
		private Action<object> OKWithoutVerification()
		{
			return x => {
				// The result is set before closing, so a caller that reads GetLocatorresult after
				// the window closes sees Confirm.
				_result = ENFiducialLocatorResult.Confirm;
				if (x is Window parentwindow) {
					parentwindow.Close();
				}
			};
		}

		/// <summary>Executes ok with verification command</summary>
		private Action<object> OKWithVerification()
		{
			return x => {
				// Same as OKWithoutVerification, but it records ConfirmVerify so the caller runs
				// the verification step.
				_result = ENFiducialLocatorResult.ConfirmVerify;
				if (x is Window parentwindow) {
					parentwindow.Close();
				}
			};
		}

		/// <summary>Loads this instance</summary>
		private void Load()
		{
			// Machine calls run on a background task so the dialog can open without waiting on the
			// tester. Exceptions are caught and handled here, because nothing awaits this task.
			Task.Run(() => {
				Utils45.LogStartBackgroundTask(this, "Set SystemState", nameof(Load));
				try {
					// set standbytime to temporary standby
					Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.TemporaryStandby);

					//Enable joystick
					joysticksEnabledBeforeDisplayingWindow = Tester.JoysticksEnabled;
					// The prior joystick state is saved so that UnLoad disables the joysticks only
					// if this window was the one that enabled them; joysticks the operator already
					// had on stay on after the dialog closes.
					if (!joysticksEnabledBeforeDisplayingWindow)
						Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.Medium);

					//Set joystick speeds
					previousJoystickSpeeds = Tester.AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel.Medium);
				} catch (Exception ex) {
					Utils.HandleException(ex);
				}
			});
		}

		/// <summary>Uns loads this instance</summary>
		private void UnLoad()
		{
			Task.Run(() => {
				Utils45.LogStartBackgroundTask(this, "Set SystemState", nameof(UnLoad));
				try {
					//Set standby time
					Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Standby);

					// Return to the previous joystick states
					if (!joysticksEnabledBeforeDisplayingWindow)
						Tester.EnableJoysticks(false, false);
					// Restores the speeds that Load saved. UnLoad reads fields that Load writes
					// from a separate Task.Run, so the two can interleave if the window closes
					// quickly.
					Tester.AssignProperJoystickSpeeds(previousJoystickSpeeds);
				} catch (Exception ex) {
					Utils.HandleException(ex);
				}
			});
		}

		/// <summary>Gets the locatorresult</summary>
		/// <returns>The result from fiducial locator</returns>
		public ENFiducialLocatorResult GetLocatorresult()
		{
			return _result;
		}
	}
}
