/*
 * A WPF row for one sensor-specific position, bound to that position, with two buttons driven
 * through a move API. Refresh copies the machine's current x, y and z into the position's existing
 * vector object. Move to sends the machine to the stored vector on a long-running background task,
 * wrapped in the API's joystick handling. Exceptions from either button are reported through
 * Utils.HandleException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSensorSpecificPosition.xaml
    /// </summary>
    public partial class UserControlSensorSpecificPosition : UserControl
    {
        /// <summary>
        /// Supplies the current position and performs the moves; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly ISimpleMoveApi simpleMoveApi;

        public SensorSpecificPosition SensorSpecificPosition { get; set; }

        public string LanguageSpecificTitle { get; private set; }

        public UserControlSensorSpecificPosition()
        {
            InitializeComponent();
        }

        public UserControlSensorSpecificPosition(ISimpleMoveApi simpleMoveApi, SensorSpecificPosition sensorSpecificPosition, string languageSpecificTitle)
            : this()
        {
            this.simpleMoveApi = simpleMoveApi;
            this.SensorSpecificPosition = sensorSpecificPosition;
            LanguageSpecificTitle = languageSpecificTitle;

            // Bound to the position, so the XAML fields show and edit its values.
            DataContext = sensorSpecificPosition;
        }


        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var position = simpleMoveApi.GetPosition(false);

                // The existing vector is changed in place rather than replaced, so
                // SensorSpecificPosition keeps the same vector object.
                var v = SensorSpecificPosition.Vector;
                v.x = position.x;
                v.y = position.y;
                v.z = position.z;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnMoveTo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // LongRunning asks for a dedicated thread for the move, and DenyChildAttach keeps
                // tasks started inside from attaching to this one; exceptions surface at the
                // await.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "GotoPosition", "btnMoveTo_Click");

                        simpleMoveApi.WrapAroundJoyStick(
                            () =>
                            {
                                simpleMoveApi.MoveToSensorSpecificPosition(SensorSpecificPosition.Vector, "initial/unload/clean");
                            }, true, true, false);
                    },
                    System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskCreationOptions.LongRunning | System.Threading.Tasks.TaskCreationOptions.DenyChildAttach,
                    System.Threading.Tasks.TaskScheduler.Default
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
