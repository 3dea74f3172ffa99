/*
 * Shows the setup of a connected tester: the tester supplies its own picture, axis and
 * special-position elements, and a tester setting record is looked up by serial number. Buttons
 * store the RMU rotation height from the current position, move the Z axis there, and store the
 * tester configuration. Loading happens only when the parent tab is selected, and it then
 * subscribes to user changes to reload. Unloading unsubscribes and saves pending repository
 * changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlTesterSetup.xaml
	/// </summary>
	public partial class UserControlTesterSetup
	{
		/// <summary>
		/// A dependency property, so the evaluator can be bound in XAML; it defaults to null.
		/// </summary>
		public static readonly DependencyProperty UserRightsEvaluatorProperty =
			DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlTesterSetup),
										 new FrameworkPropertyMetadata(null));

		public IUserRightsEvaluator UserRightsEvaluator
		{
			get
			{
				return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty);
			}
			set
			{
				SetValue(UserRightsEvaluatorProperty, value);
			}
		}

		private ITester _tester;
		private readonly MachineParameters machineParameters;
		private readonly IDataRepository repository;

		/// <summary>
		/// Leaves _tester null, so LoadTesterSetup and saving the settings do nothing when only
		/// this constructor is used.
		/// </summary>
		public UserControlTesterSetup() : base()
		{
			InitializeComponent();

			this.machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
			this.repository = DataRepository.GetInstance();
		}

		public UserControlTesterSetup(ITester tester, IUserRightsEvaluator userRightsEvaluator)
			: this()
		{
			// Refuses a missing or disconnected tester before wiring any handler.
			if (tester == null || !tester.IsConnected)
			{
				throw new NoTesterConnectedException();
			}

			// get the  connected tester
			_tester = tester;

			// get the user rights evaluator
			UserRightsEvaluator = userRightsEvaluator;

			this.btnRefreshRMURotationPosition.Click += (s, e) =>
			{
				Utils45.OperatorLogSend(this, "btnRefreshRMURotationPosition.Click");

				try
				{
					tester.UpdateRmuRotationHeightToCurrent();
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception);
				}
			};

			// The move runs on a thread-pool task so the UI stays responsive; awaiting it inside
			// try lets its exceptions reach the handler. Only Z moves, to AbsPositionRmuRotationZ.
			this.btnGotoRMURotationPosition.Click += async (s, e) =>
			{
				Utils45.OperatorLogSend(this, "btnGotoRMURotationPosition.Click");

				try
				{
					await Task.Run(() =>
					{
						Utils45.LogStartBackgroundTask("Moving to RMU rotation z-height");
						Utils.ReportProgress("Moving to RMU rotation z-height");

						tester.PerformAction(() =>
						{
							tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes {z = tester.AbsPositionRmuRotationZ,
								MoveX = false, MoveY = false, MoveZ = true, MoveP = false});
							
						});
					});
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception);
				}
			};
		}

		private void UserControlTesterSetup_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// When the tab is not selected, nothing is loaded and no subscription is made; the
				// unload handler's removal is then a harmless no-op.
				if (Utils.IsParentTabItemSelected(Parent))
				{
					this.machineParameters.UserChanged += this.MachineParameters_UserChanged;
					LoadTesterSetup();
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
		{
			Utils45.LogFunctionCall(this);
			// The reload is queued through QueueInvoke rather than run within the event call.
			this.QueueInvoke(() =>
			{
				try
				{
					LoadTesterSetup();
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception);
				}
			});
		}

		private void LoadTesterSetup()
		{
			if (_tester != null)
			{
				this.DataContext = _tester;

				this.borderTesterPicture.Child = _tester.GetUIElementTesterPicture();
				this.borderTesterAxis.Child = _tester.GetUIElementTesterAxisSettings();
				this.borderSpecialPositions.Child = _tester.GetUIElementTesterSpecialPositions();

				// Returns null when no setting exists for this serial number; the settings group
				// then keeps whatever DataContext it had.
				var tset = this.repository.TryGetTesterSettingFromSerialNr(_tester.SerialNumber);
				if (tset != null)
				{
					this.groupTesterSettings.DataContext = tset;
				}
			}
		}

		private void UserControlTesterSetup_UnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.machineParameters.UserChanged -= this.MachineParameters_UserChanged;
				this.repository.SavePendingChanges();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// async void, so the awaited storage task sits inside try to have its exceptions handled
		/// here; the question defaults to No, and a missing tester returns before any prompt.
		/// </summary>
		private async void buttonSaveSettings_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			if (this._tester == null)
			{
				return;
			}

			try
			{
				//question that settings will be stored in db
				if (MessageBoxResult.Yes ==
				    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
				                                        CondorSigma.Resources
					                                        .Tester_configuration_settings_will_be_stored_Do_you_want_to_continue,
				                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No,
				                                        false))
				{
					await Task.Run(() =>
				    {
					    Utils45.LogStartBackgroundTask();
					    _tester.StoreConfiguration();
				    });
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}
	}
}
