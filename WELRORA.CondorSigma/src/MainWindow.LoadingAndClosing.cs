/*
 * Handles the main window's startup and shutdown, and reacts when the user, the pluggable setup or
 * the active sensor assembly changes. On load it checks the database, sets up the tester behind a
 * modal wait window, then runs system checks in the background. Tester setup goes through several
 * stages in order: device setup, sensor settings, extra MEF assemblies implied by the IO
 * connection rules, peripherals, then post-injection initialisation. On closing it may offer to
 * rotate the sensor back and/or park. In that case the close is cancelled, the motion runs, and
 * the close is issued again. Two flags carry state between the two closing passes, and the second
 * pass ends with device and timer disposal.
 */
using AutomationConverter;
using AutomationModel.Entries;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.CommunicationsManaged;
using WELRORA.MeasurementResultStatistics;
using WELRORA.Mock.Camera;
using WELRORA.PluggableDeviceFactory;
using WELRORA.QueryModel.Service;
using WELRORA.ResultCodesCore;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow : Window
	{
		/// <summary>
		/// Set once the park/unspread step has finished, whether or not it succeeded, so the
		/// re-issued close skips both the spread check and the parking question. Nothing shown
		/// resets it.
		/// </summary>
		private bool closingAfterParkOrUnspread;
		/// <summary>
		/// True while the park/unspread motion runs; any close requested in that window is
		/// cancelled.
		/// </summary>
		private bool parkOrUnspreadRunning;

		/// <summary>
		/// Joystick setup runs first on the calling thread, and the per-user enable runs on the
		/// thread pool and is awaited. Authorisations and role flags are then updated on the UI
		/// thread through Invoke, even when no tester is connected.
		/// </summary>
		private async void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
		{
			Utils45.LogFunctionCall(this, "MachineParameters_UserChanged");
			if (Tester != null)
			{
				try
				{
					var joystickButtonFunctionalityHandler =
					Tester.GetJoystickButtonFuctionalityHandler();
					Tester.AddBaseJoystickCommandsForTester();
					joystickButtonFunctionalityHandler.EnableJoystickButtons(true);
					// The maximum speed is raised to Fast before the per-user enable, which
					// decides only whether the joysticks are on at all.
					Tester.SetMaxJoystickSpeed(OperatorJoystickSpeedRequestLevel.Fast);
					if (e.User != null)
					{
						await Task.Run(() =>
						{
							try
							{
								// Joysticks are enabled only when the user's speed level is at
								// least Slow.
								Tester.EnableJoysticks(e.User.JoystickSpeedLevel >=
									OperatorJoystickSpeedRequestLevel.Slow, false);
							}
							catch (JoystickCannotBeEnabledWhenOnlineRemoteException joyStickEx)
							{
								// This exception is an expected refusal, so it is reported without
								// being treated as a fault.
								Utils.HandleExpectedException(joyStickEx, false);
							}
							catch (Exception ex)
							{
								Utils.HandleException(ex);
							}
						});
					}
					else
						Tester.EnableJoysticks(false);
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}
			this.Invoke(() =>
			{
				try
				{
					try
					{
						SetUserAuthorisations();
						// Database errors from these authorisation calls are handled locally, so
						// the role flags and title below are still updated.
						_spcQueryModelService?.SetQueryScreenAuthorisations(softwareAuthorisations.Authorisations, MachineParameters.CurrentUser?.IsWELRORAUser == true);
						WELRORA.SPCModel.SPCModel.SetTestScreenAuthorisations(softwareAuthorisations.Authorisations);
					}
					catch (EntityCommandExecutionException ex)
					{
						Utils.HandleException(ex);
					}
					catch (DatabaseShouldBeUpgradedException ex)
					{
						Utils.HandleException(ex);
					}
					catch (System.Data.Entity.Core.EntityException ex)
					{
						Utils.HandleException(ex);
					}
					User = e.User;
					if (User != null)
					{
						IsDeveloper = User.IsDeveloper;
						IsWELRORAUser = User.IsWELRORAUser;
						IsEngineer = User.IsEngineer;
						IsSupervisor = User.IsSupervisor;
						// Any logged-in user counts as an operator, whatever the other flags say.
						IsOperator = true;
						SetUserUnits();
						SetDatabaseButtons();
					}
					else
					{
						IsDeveloper = false;
						IsWELRORAUser = false;
						IsEngineer = false;
						IsSupervisor = false;
						IsOperator = false;
					}
					SetTitle();
					// Thrown after the title update so only the system-state task is skipped; the
					// outer catch reports it.
					if (Tester == null)
						throw new CondorSigmaException("Tester not connected", ApplicationErrors.TesterNotConnected);
					// Not awaited: the engineering-time state is set in the background after the
					// UI work returns.
					Task.Run(() =>
					{
						Utils45.LogStartBackgroundTask(this, "Set SystemState", "MachineParameters_UserChanged");
						try
						{
							// WELRORA users and engineers both get detailed engineering time;
							// everyone else gets none.
							if (IsWELRORAUser == true)
								Tester.SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime.Detailed);
							else if (IsEngineer == true)
								Tester.SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime.Detailed);
							else
								Tester.SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime.None);
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					});
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			});
		}

		private void PluggableTester_SetupChanged(object sender, PluggableDeviceSetupChanged e)
		{
			Utils45.LogStartBackgroundTask(null, "PluggableTester_SetupChanged");
			try
			{
				// Exceptions are reported here rather than rethrown, because this runs as an event
				// handler.
				TesterPluggInChanged(e.Setup);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}


		private void Tester_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
		{
			Utils45.LogStartBackgroundTask(null, "Tester_ActiveSensorAssemblyChanged");
			try
			{
				// Units are recomputed because they can depend on the newly active sensor
				// assembly.
				SetUserUnits();
			}
			catch (CollectedDatabaseFunctionsException ex)
			{
				Utils.HandleException(ex);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// A failed connection check opens the connection-string editor before any tester
			// setup; a missing repository is only reported and loading continues.
			if (_repository != null)
			{
				if (!VerifyDatabaseConnection(out var errorMessage))
					this.EditConnectionString(errorMessage);
			}
			else
				Utils.HandleException(new CollectedDatabaseFunctionsException("The database had not been initialized", ApplicationErrorsDb.RepositoryNotInitialized));

			var functionName = Utils45.GetNameOfCallingFunction(nameof(MainWindow_Loaded));
			try
			{
				if (Tester != null)
				{
					SetupTester();
				}
				else
				{
					Trace.WriteLine("@@@ Tester == null!");
				}
				SetTitle();
				RefreshOverView();
				SetDatabaseButtons();
				// The login dialog is forced only when ForceLogin is set and the application was
				// not started as a WELRORA user.
				if (!MachineParameters.StartupAsWelroraUser && WELRORA.CondorSigma.MachineParameters.ForceLogin)
				{
					ExecuteMainLogin_Click(this, null);
				}
				MachineParameters.SetUser();
				Utils.CollectGarbage();
			}
			catch (ConfigurationErrorsException ex)
			{
				Utils.HandleException(ex);
				Utils.MessageBoxImpl.MessageBoxShow(this, "The application configuration file seems corrupt. Contact WELRORA or reinstall software", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				// Close raises MainWindow_Closing, so the normal teardown still runs.
				Close();
			}
			catch (ApplicationAlreadyRunningException ex)
			{
				Utils.HandleExpectedException(ex);
				Utils.MessageBoxImpl.MessageBoxShow(this, WELRORA.CondorSigma.Resources.The_application_is_already_running, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				Close();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}

			// Reached even after Close in the catch blocks above, so the system checks below are
			// still started.
			placeHolderSoftwareSettings.BringIntoView();
			await Task.Run(() =>
			{
				Utils45.LogStartBackgroundTask(
					"PerformSystemChecks" /* Function name */,
					nameof(MainWindow_Loaded) /* Start from */);
				var systemChecks = new SystemChecks();
				systemChecks.PerformSystemChecks();
			});
		}
		/// <summary>
		/// False when there is no tester or measurement unit; otherwise the unit's
		/// InBetween2Sensors state decides.
		/// </summary>
		private bool MuIsInSpreadPosition()
		{
			var mu = Tester?.MeasurementUnit;
			if (mu == null)
				return false;
			return mu.InBetween2Sensors;
		}
		/// <summary>
		/// With parking, the target is the lower of the two Z positions. For example, rotation Z 50
		/// and park Z 30 give 30, and without parking the result is 50.
		/// </summary>
		private static double GetBestPositionForUnspreading(
			bool haveToParkToo, double absPositionRmuRotationZ, double absPositionParkZ)
		{
			if (haveToParkToo)
				return Math.Min(absPositionRmuRotationZ, absPositionParkZ);
			return absPositionRmuRotationZ;
		}
		private void PerformUnspread(bool haveToParkToo)
		{
			Utils45.LogFunctionCall(this, "PerformUnspread");
			var mu = Tester?.MeasurementUnit;
			if (mu == null)
				return;
			Utils.ReportProgress("Rotating RMU back into sensor position");
			var position = Tester.GetPosition(false, true);
			var absPositionRmuRotationZ = GetBestPositionForUnspreading(
				haveToParkToo, Tester.AbsPositionRmuRotationZ, Tester.AbsPositionParkZ);
			// The axis moves only when the current Z exceeds the target. With current Z 80 and
			// target 50 it moves to 50; with current Z 40 it stays where it is.
			if ((position.z) > (absPositionRmuRotationZ))
				Tester.LinearAxisMoveAbsolute(LinearAxis.Z, absPositionRmuRotationZ, true);
			mu.OptimizeForCameraPosition(false);
			Utils.ReportProgress("RMU back into sensor position");
		}

		private async void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			var functionName = Utils45.GetNameOfCallingFunction(nameof(MainWindow_Closing));
			Utils45.OperatorLogSend(this, nameof(MainWindow_Closing));
			try
			{
				// A close asked for while the park or unspread still runs is refused; the close
				// that follows that step ends the window.
				if (parkOrUnspreadRunning)
				{
					e.Cancel = true;
					return;
				}
				// Both checks are skipped on the second pass, so that pass goes straight to
				// teardown.
				var muIsInSpreadPosition = !closingAfterParkOrUnspread && MuIsInSpreadPosition();
				var makesSenseToAskForParking = !closingAfterParkOrUnspread && MakesSenseToAskForParking();
				// When neither condition applies, no dialog is shown and execution falls through
				// to teardown.
				if (muIsInSpreadPosition || makesSenseToAskForParking)
				{
					var dlg = new WindowAskToParkEtc(muIsInSpreadPosition, makesSenseToAskForParking);
					var dialogResult = dlg.ShowDialog();
					if (dialogResult == true)
					{
						Utils.OperatorLogSend($"{nameof(dlg.SensorShouldBeRotatedBack)}: {dlg.SensorShouldBeRotatedBack}, {nameof(dlg.SigmaShouldBeParked)}: {dlg.SigmaShouldBeParked}");
						// Each action needs both that its condition held and that the operator
						// ticked it in the dialog.
						var haveToUnspread = muIsInSpreadPosition && dlg.SensorShouldBeRotatedBack;
						Trace.WriteLine($"{nameof(haveToUnspread)}: {haveToUnspread}");
						var haveToPark = makesSenseToAskForParking && dlg.SigmaShouldBeParked;
						Trace.WriteLine($"{nameof(haveToPark)}: {haveToPark}");
						// Unspread runs before park inside one joystick wrap, so the sensor is
						// rotated back while the axis is still free to move; reversing the order
						// would park with the unit still spread.
						// The close is cancelled while the step runs and asked for again afterwards;
						// that second pass skips the dialog and runs the teardown below.
						e.Cancel = true;
						// e.Cancel is set before the first await. WPF reads it when this async
						// void handler first yields, so the window stays open while the motion
						// runs.
						parkOrUnspreadRunning = true;
						try
						{
							await TaskServices.RunTask(functionName, () =>
								Tester.WrapAroundJoyStick(() =>
								{
									if (haveToUnspread)
										PerformUnspread(haveToPark);
									if (haveToPark)
										Tester.PerformPark();
								},
								true, true));
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
						// Reached after a failure too, since the catch above swallows it, so the
						// second close always happens.
						parkOrUnspreadRunning = false;
						closingAfterParkOrUnspread = true;
						// Close is queued on the dispatcher instead of being called here, so it
						// runs after this handler has finished rather than re-entering Closing.
						Dispatcher.BeginInvoke(new Action(Close));
						return;
					}
					else
					{
						// When the dialog is dismissed, the close is simply refused and the flags
						// are left unchanged, so the next close attempt asks again.
						e.Cancel = true;
						return;
					}
				}
			}
			catch (Exception ex)
			{
				// An error while deciding or asking falls through to teardown, so the window still
				// closes.
				Utils.HandleException(ex);
			}
			Trace.WriteLine("Continue closing the system");
			try
			{
				// Settings are saved and errors logged before devices are disposed, and the
				// session-ending handler is detached first so it cannot dispose devices a second
				// time.
				CloseAllChildWindows();
				WELRORA.CondorSigma.Properties.Settings.Default.Save();
				LogErrorList();
				SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
				DisposeDevices();
				pluggableDeviceFactory?.Dispose();
				pluggableDeviceFactory = null;
				textualStateTimer?.Dispose();
				textualStateTimer = null;
				threadStatsLogger?.Dispose();
				Trace.Flush();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		/// <summary>
		/// Reports the shutdown as an error, then disposes devices and flushes the trace; the
		/// session end itself is not blocked.
		/// </summary>
		private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
		{
			Utils45.LogStartBackgroundTask(null, nameof(SystemEvents_SessionEnding));
			Utils.ReportError(new CondorSigmaException($"Windows is shutting down and causing this application to shut down as well. When unattended, this may be caused by windows updates.{Environment.NewLine}Be aware that after running updates, SQL server sometimes does not start automatically!", ApplicationErrors.SessionEnding));
			DisposeDevices();
			Trace.Flush();
		}

		void SetupTester()
		{
			Trace.WriteLine("SetupTester");
			ShowRealTimeForceGraph();
			var pluggableTester = Tester as IPluggableDevice;
			// Removing the handler before adding it keeps a single subscription if SetupTester
			// runs more than once.
			pluggableTester.SetupChanged -= PluggableTester_SetupChanged;
			pluggableTester.SetupChanged += PluggableTester_SetupChanged;
			WindowModalPleaseWait waitWindow;
			// The cancellation source only lives for the setup wait window; the later resolve
			// window is created without one.
			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				waitWindow = new WindowModalPleaseWait(this, WELRORA.CondorSigma.Resources.Please_wait_while_setting_up_the_Sigma, cancellationTokenSource);
				waitWindow.doAction(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Setting up tester", nameof(SetupTester));
					try
					{
						SetupSigma(waitWindow, cancellationTokenSource.Token, pluggableTester);
						Utils.ReportProgress("Setup complete");
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				});
			}
			if (Tester != null)
			{
				// The resolve dialog appears only when message boxes are not minimised and setup
				// left resolvable errors.
				if (!(Tester.MinimizeMessageBoxes) && ResolvableErrors.Count > 0)
				{
					var dlg = new WindowResolveErrors(this, ResolvableErrors);
					dlg.ShowDialog();
					if (dlg.DialogResult == true)
					{
						// Errors are actually resolved only when this system-wide option is true;
						// otherwise the dialog is informational.
						if (SystemWideOptions.ResolveErrorsAndHomingAfterInitialization == true)
						{
							var baseErrorsToResolve = dlg.SelectedBaseErrors;
							if (baseErrorsToResolve.Count > 0)
							{
								waitWindow = new WindowModalPleaseWait(this, "Wait while resolving some issues");
								waitWindow.doAction(() =>
								{
									// Each error is resolved in its own try, so one failure does
									// not stop the rest.
									foreach (var baseError in baseErrorsToResolve)
									{
										try
										{
											baseError.Resolve(waitWindow);
										}
										catch (Exception ex)
										{
											Utils.HandleException(ex);
										}
									}
								});
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Setup the tester that is connected to the COM port
		/// </summary>
		private void SetupSigma(Window owner, CancellationToken cancellationToken, IPluggableDevice pluggableTester)
		{
			// The same remove-then-add pattern avoids a duplicate ActiveSensorAssemblyChanged
			// subscription.
			Tester.ActiveSensorAssemblyChanged -= Tester_ActiveSensorAssemblyChanged;
			Tester.ActiveSensorAssemblyChanged += Tester_ActiveSensorAssemblyChanged;
			// All setup runs inside the joystick wrap. Each stage has its own try, so later stages
			// still run after an earlier stage fails.
			Tester.WrapAroundJoyStick(() =>
			{
				try
				{
					if (pluggableTester != null)
					{
						try
						{
							pluggableTester.Setup(cancellationToken);
							// Sensor settings are created only after the device setup has
							// succeeded.
							DoSensorSetup();
						}
						catch (SerialPortException ex)
						{
							// A serial-port failure is taken to mean the tester is not powered, so
							// the operator is asked to power it up and the failure is reported as
							// an expected NoTesterConnectedException.
							Utils.MessageBoxImpl.MessageBoxShow(owner, WELRORA.CondorSigma.Resources.Please_power_up_the_sigma_retry, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
							Utils.HandleExpectedException(new NoTesterConnectedException("Please power-up the WELRORA Condor Sigma Bond Tester", ex));
						}
						catch (IOException serviceException)
						{
							Utils.DescribeException(serviceException);
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					}
					var config = MachineParameters?.Config;
					try
					{
						config?.GetInitialAndUnloadPositionFromDatabase(Tester);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					bool configurationHasChanged = false;
					try
					{
						// Finds MEF assemblies implied by the consumer tags in the IO connection
						// rules but not yet selected. If there are any, the configuration is
						// stored, their imports are composed onto this window, and the wafer
						// pusher and air valves are injected into the tester.
						var mEFAssembliesList = GetMEFAssembliesOptional();
						var consumerTagsFromIORules = Tester.GetNamesDigitalIOConsumersFromIOConnectionRules();
						var additionalMEFAssemblies =
							SelectableMEFAssemblyNameAndPath.GetCorrespondingMEFAssembliesNameAndPathNotYetSelected(
								mEFAssembliesList,
								consumerTagsFromIORules);
						if (additionalMEFAssemblies.Count > 0)
						{
							configurationHasChanged = true;
							Trace.WriteLine($"Configuration has changed after reinterpreting the IOConnectionRules");
							config.Store();
							var catalog = new AggregateCatalog();
							Utils.AddAssemblies(
								catalog.Catalogs,
								SelectableMEFAssemblyNameAndPath.GetSelectedRelativePaths(additionalMEFAssemblies));
							var container = new CompositionContainer(catalog);
							// Adding itself to the container is possible: http://stackoverflow.com/questions/2067330/mef-prism-how-do-i-get-compositioncontainer-to-know-about-the-container
							AttributedModelServices.ComposeExportedValue(container, container);
							// But now do the wiring of the MEF imports!
							AttributedModelServices.SatisfyImportsOnce(container, this);
							Tester.Inject(waferPusher, airValves);
						}
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					try
					{
						if (Peripherals != null)
						{
							// Distinct ensures that a peripheral listed twice is initialised and
							// subscribed only once.
							var d = Peripherals.Distinct().ToList();
							InitializePeripherals(
								d,
								cancellationToken);
							SubscribeToSaveConfigurationRequested(d);
						}
						// This shares a try with peripheral initialisation. A cancellation thrown
						// from InitializePeripherals skips InitializeAfterInjection, whereas
						// per-peripheral errors are caught inside that method.
						Tester.InitializeAfterInjection(this, configurationHasChanged, cancellationToken);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					try
					{
						Tester.InitializeAfterInitializationOfPeripherals(this, cancellationToken);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					try
					{
						FocusAlgorithmTester?.InjectDependencies(Tester);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					SanityCheck(this);
					// The due-date popup and the expiry error are independent. The error is
					// reported only when the lockdown has expired and NagAddError is set.
					var lockdown = Tester.Lockdown;
					if (lockdown != null)
					{
						if (lockdown.IndicateDueDateWithPopupEachTimePCStarts)
						{
							lockdown.ShowMessageBox(this, false);
						}
						if (lockdown.HasExpired && lockdown.NagAddError)
						{
							Utils.ReportError(new EvaluationPeriodExpiredException(lockdown.LockdownMessage));
						}
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			});
			// Not awaited: the standby-time state is set in the background once the joystick wrap
			// has returned.
			Task.Run(() =>
			{
				Utils45.LogStartBackgroundTask(this, "Set SystemState", nameof(SetupSigma));
				try
				{
					Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Detailed);
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			});
		}
		private void OnLightCurtainDetectionFailed()
		{
			if (Tester == null)
				return;
			// During automation, the current run is asked to pause and to need operator action to
			// resume, unless it is already paused or none exists.
			if (Tester.RunningAutomation)
			{
				Automation automation = ServicesToRunAutomation.GetAutomationModel().GetCurrentAutomation();
				if (automation == null)
					return;
				if (!automation.IsPaused)
				{
					automation.ShouldPause = true;
					automation.OperatorActionRequiredToResume = true;
				}
			}
			else
			{
				// Outside automation, a busy machine is aborted, unless an abort is already under
				// way.
				if ((Tester.MachineBusy) && !Tester.AbortInProgress)
					Tester.Abort(false);
			}
		}
		/// <summary>
		/// Creates an initial calibration setting for each sensor that has none stored in the
		/// repository; sensors that already have a setting are left untouched.
		/// </summary>
		private void DoSensorSetup()
		{
			try
			{
				var measurementUnit = Tester.MeasurementUnit;
				if (measurementUnit == null)
					throw new CondorSigmaException("No measurement unit", ApplicationErrors.NoMeasurementUnit);

				var sensors = measurementUnit.SensorAssemblies;
				if (sensors == null)
					throw new CondorSigmaException("No sensors", ApplicationErrors.NoSensors);

				foreach (ISensorAssembly sensor in sensors)
				{
					if (_repository.GetSensorSetting(sensor) == null)
					{
						CalibrationMeasurements calibrationMeasurements = new CalibrationMeasurements(MachineParameters.CurrentUser, _repository);
						calibrationMeasurements.InitCalibrationMeasurements(sensor, CalibrationTypes.Initial, MachineParameters.AvailableMethodTypes);
						// The calibration target comes from the tester's accuracy in bits.
						calibrationMeasurements.SetCalibrationTarget(_tester.AccuracyInBits);
						_repository.AddSensorSetting(sensor, calibrationMeasurements);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception ends the loop, so sensors after the failing one get no setting in
				// this run.
				HandleException(ex);
			}
		}
		/// <summary>
		/// Subscribes to the SaveConfigurationRequested events of the external lights
		/// </summary>
		private void SubscribeToSaveConfigurationRequested(IEnumerable<IPeripheral> peripherals)
		{
			if (peripherals == null)
				return;
			foreach (var p in peripherals)
			{
				// Only peripherals that store their configuration externally are subscribed; the
				// rest are ignored.
				if (p is ISavesConfigurationExternally l)
				{
					l.SaveConfigurationRequested
						+= PeripheralWithExternallyStoredConfiguration_SaveConfigurationRequested;
				}
			}
		}
		/// <summary>
		/// Configures the peripherals according to their configuration file
		/// </summary>
		private void ConfigurePeripherals(
			IEnumerable<IPeripheral> peripherals, CancellationToken cancellationToken)
		{
			// Each external peripheral reads BaseDir/PeripheralConfig/<Name>.config, so a
			// peripheral named "Ring" reads "Ring.config"; if the file is absent, its
			// configuration is left unchanged.
			if (peripherals == null)
				return;
			var dirName = Path.Combine(MachineParameters.BaseDir, "PeripheralConfig");
			// CreateDirectory does nothing when the folder already exists; the Exists check then
			// guards against a folder that still could not be created.
			Directory.CreateDirectory(dirName);
			if (!Directory.Exists(dirName))
				return;
			foreach (var p in peripherals)
			{
				// Checked outside the try, so a cancellation ends the whole loop instead of being
				// reported per peripheral.
				cancellationToken.ThrowIfCancellationRequested();
				var externalLight = p as ISavesConfigurationExternally;
				if (externalLight != null)
				{
					try
					{
						var configFilename = Path.Combine(dirName, externalLight.Name) + ".config";
						if (File.Exists(configFilename))
						{
							externalLight.SetConfiguration(File.ReadAllBytes(configFilename));
						}
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				}
			}
		}
		/// <summary>
		/// Initialize MEF peripherals
		/// </summary>
		private void InitializePeripherals(
			IEnumerable<IPeripheral> peripherals, CancellationToken cancellationToken)
		{
			if (peripherals == null)
				return;
			foreach (var p in peripherals)
			{
				if (p != null)
				{
					// Cancellation is checked outside the try, so it propagates to the caller.
					// Other errors are handled per peripheral, and the loop then continues.
					cancellationToken.ThrowIfCancellationRequested();
					try
					{
						Utils.ReportProgress("Initializing '" + p.GetType().Name + "'");
						p.Initialize(cancellationToken);
						if (p is ICalibrationPropertiesConsumer calibrationPropertiesConsumer)
						{
							calibrationPropertiesConsumer.SetCalibrationProperties(this);
						}
						// The mock camera is given the first two linear axes, and only when the
						// tester has at least two.
						if (p is IMockCameraApi mockCameraApi && Tester != null && Tester.AxesLinear != null && Tester.AxesLinear.Count >= 2)
						{
							mockCameraApi.InitializeCamera(Tester.AxesLinear[0], Tester.AxesLinear[1]);
						}
					}
					catch (DllNotFoundException ex)
					{
						// A missing native DLL is reported as an installation error and is not
						// handled as a general exception.
						Utils.ReportError(new CondorSigmaException("Installation error", ApplicationErrors.DllFileNotFound, ex));
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				}
			}
		}

	}
}
