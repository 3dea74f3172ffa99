/*
 * Error dialog shown when an automation step fails. It displays the exception text, lets the
 * operator run recovery actions on the tester, and records whether automation should retry, skip
 * or stop. The choice is kept in the static ErrorDialogChoice so a caller can read it after the
 * window closes. Every construction resets it to Retry, which is also the result when the window
 * is closed without a choice button. Retry and Skip first clear the tester's abort flag and
 * disable joysticks through PrepareToContinueAndClose, while Stop closes directly. Loaded and
 * Unloaded switch joystick buttons and standby time on background tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using AutomationModel.Entries;


namespace AutomationModel.Views
{
    partial class WindowAutomationErrorDialog
    {
        /// <summary>
        /// Log category used only for the constructor's entry log line.
        /// </summary>
        const string logCategoryName = "Automation";
        public IUser               User                    { get; private set; }
        public ITester             Tester                  { get; private set; }
        /// <summary>
        /// True when the caller allows skipping the failed entry; it decides whether ButtonSkip is
        /// shown.
        /// </summary>
        public bool                Skip                    { get; private set; }
        public IEnumerable<IHasUIElementForStatusbar> ComponentsWithStatusBar { get; private set; }
        // ErrorDialogChoice is static because we need to return the result from the Dialog
        // and there is a bug in WPF causing some delay in closing this window. If the result is in the instance
        // it will be null for a while.
        public static ENAutomationErrorResult ErrorDialogChoice;
        /// <summary>
        /// Also chained by the full constructor: builds the XAML tree and resets the shared result
        /// to Retry, so a choice left by an earlier dialog is never read.
        /// </summary>
        public WindowAutomationErrorDialog()
        {
            InitializeComponent();
            ErrorDialogChoice = ENAutomationErrorResult.Retry;
        }

        public WindowAutomationErrorDialog(ITester tester, Window owner, IUser user, string currentIndex, AutomationEntry entry, Exception exc, bool skip):this()

        {
            // Logs the index and exception before any other setup, so the failure is recorded even
            // if a later step throws.
            Utils45.LogCategoryNameAndMessage(logCategoryName, $"{nameof(WindowAutomationErrorDialog)}.ctor(currentIndex: {currentIndex}, {exc.GetType().Name}: '{exc.Message}', skip: {skip})");
            User = user;
            // Copied into a list once so bindings see a fixed snapshot of the components;
            // set before the DataContext, which the bindings read at once.
            this.ComponentsWithStatusBar = new List<IHasUIElementForStatusbar>(tester.GetComponentsWithStatusBarForModalWindows());
            this.DataContext = this;
            this.Skip = skip;
            
            // The exception is reported to the common handler here. The text box then shows the
            // inner exception two levels deep when one exists, otherwise only the outer message.
            Utils.HandleException(exc);
            if (exc.InnerException != null)
            {
                this.textErrorMessage.Text = Utils.ExceptionToString2Levels(exc.InnerException);
            }
            else
            {
                this.textErrorMessage.Text = exc.Message;  
            }
            // The shown text also goes to the operator log, so what the operator read can be
            // traced.
            Utils.OperatorLogReceive(this.textErrorMessage.Text);
            // Assigning Owner can throw InvalidOperationException. The dialog then opens without
            // an owner and the exceptions are reported instead of ending construction.
            try
            {
                this.Owner = owner;
            }
            catch (InvalidOperationException exc2)
            {
                Utils.HandleException(exc2);
                Utils.HandleException(exc);
            }

            this.Tester = tester;
            // Skip is offered only when the caller allows it; Collapsed also removes the button
            // from layout.
            if (skip)
            {
                this.ButtonSkip.Visibility = Visibility.Visible;
            }
            else
            {
                this.ButtonSkip.Visibility = Visibility.Collapsed;                
            }
            this.textCommand.Text = "entry";
            this.Loaded += WindowAutomationErrorDialog_Loaded;
            this.Unloaded += WindowAutomationErrorDialog_Unloaded;
            this.Closed += (s, e) => Utils45.OperatorLogSend(this, "WindowAutomationErrorDialog.Closed");
            // Saves RunningAutomation so it can be restored in finally. While the overload window
            // is shown modally, automation is marked not running and joysticks run at the
            // overload-resolving speed level; the speed is raised to High once that window closes.
            // The finally block disables joysticks, clears the abort flag and restores the saved
            // flag whether or not the window failed.
            this.ButtonOverload.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonOverload.Click");
                var runningAutomation = tester.RunningAutomation;
                try
                {
                    tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.ResolveSensorOverloadDialog);
                    tester.RunningAutomation = false;
                    tester.GetResolveSensorOverloadWindow(this).ShowDialog();
                    tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.High);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
                finally
                {
                    tester.EnableJoysticks(false, false);
                    tester.AbortInProgress = false;
                    tester.RunningAutomation = runningAutomation;
                }
                
            };
            this.ButtonClearAbort.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonClearAbort.Click");
                tester.AbortInProgress = false;
            };

            // Nulls the sensor on a worker thread so the UI stays responsive. Awaiting the task
            // routes its exceptions into the catch, and the abort flag is cleared only when
            // NullSensor returns normally.
            this.ButtonNullSensor.Click += async (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonNullSensor.Click");
                try
                {
                    await Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask("Null sensor", ".ctor");
                        tester.NullSensor();
                        tester.AbortInProgress = false;
                    });
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            };

            // Automation is marked not running for the duration of the park move, which runs off
            // the UI thread. The previous value is restored in finally even if parking throws.
            this.ButtonGotoPark.Click += async (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonGotoPark.Click");
                var oldRunningAutomation = tester.RunningAutomation;
                tester.RunningAutomation = false;
                try
                {
                    await Task.Run(() =>
                    {
                        tester.PerformPark();
                    });
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
                finally
                {
                    tester.RunningAutomation = oldRunningAutomation;
                }
                
            };

 
            // Retry and Skip set the shared result first, then clear the abort flag and disable
            // joysticks before closing. Stop only sets the result and closes, leaving abort state
            // and joysticks as they are.
            this.ButtonRetry.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonRetry.Click");
                ErrorDialogChoice = ENAutomationErrorResult.Retry;
                this.PrepareToContinueAndClose(tester);
            };
            this.ButtonSkip.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonSkip.Click");
                ErrorDialogChoice = ENAutomationErrorResult.Skip;
                this.PrepareToContinueAndClose(tester);
            };
            this.ButtonStop.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonStop.Click");
                ErrorDialogChoice = ENAutomationErrorResult.Stop;
                this.Close();
            };
            // Opens camera and fiducial recognition parameters in a non-modal window, with rights
            // evaluated for the current user and this dialog passed as parent. Failures are
            // reported and the dialog stays open.
            this.ButtonShowCamera.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonShowCamera.Click");
                try
                {
                    IUserRightsEvaluator evaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluator(this, this.User);
                    var control = tester.GetUserControlCameraAndFiducialRecognitionParameters(evaluator, null,true, true, false);
                    Utils.GetSimpleWindowClose("Parameters for camera and fiducial recognition", control, this, false).Show();
                }
                catch (Exception exc11)
                {
                    Utils.HandleException(exc11);
                }

            };
            
        }

        /// <summary>
        /// Shared tail of Retry and Skip: clears the tester's abort flag and turns joysticks off
        /// before closing, so automation resumes with both reset.
        /// </summary>
        private void PrepareToContinueAndClose(ITester tester)
        {
            tester.AbortInProgress = false;
            tester.EnableJoysticks(false, false);
            Close();
        }

        /// <summary>
        /// Undoes the Loaded settings on a background task: joystick buttons disabled, standby time
        /// back to Standard, and joysticks off. Errors are reported with the handler's second
        /// argument false, unlike in Loaded.
        /// </summary>
        private void WindowAutomationErrorDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Set SystemState", "WindowAutomationErrorDialog_Unloaded");
                try
                {
                    this.Tester.GetJoystickButtonFuctionalityHandler().DisableJoystickButtons(true);
                    this.Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Standard);
                    this.Tester.EnableJoysticks(false, false);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                }
            });
        }

        /// <summary>
        /// Runs on a background task so tester calls do not hold up showing the window. It enables
        /// joystick buttons and selects the Large standby time for as long as the dialog is up.
        /// </summary>
        private void WindowAutomationErrorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Set SystemState", "WindowAutomationErrorDialog_Loaded");
                try
                {
                    this.Tester.GetJoystickButtonFuctionalityHandler().EnableJoystickButtons(true);
                    this.Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Large);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            });
        }

        /// <summary>
        /// Enables joysticks at High speed, then opens the tester's joystick control in a non-modal
        /// window, so the stage can be moved while this dialog stays open.
        /// </summary>
        private void btnShowJoystickControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnShowJoystickControl_Click");
            try
            {
                this.Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.High);
                Utils.GetSimpleWindowClose("Move stage by pressing arrow keys", this.Tester.UserControlJoySticks, this, true).Show();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Only enables joysticks at High speed, without opening a control window.
        /// </summary>
        private void BtnEnableJoysticks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnEnableJoysticks_Click");
            try
            {
                this.Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.High);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }



    }
}
