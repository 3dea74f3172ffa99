using System.Windows;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Asked when the program closes: whether the spread sensor is rotated back and whether the
    /// measurement unit is parked first. Only the questions that apply are shown, each ticked at
    /// first; OK closes the program with the ticked actions, Cancel keeps it open.
    /// </summary>
    public partial class WindowAskToParkEtc : Window
    {
        public bool SensorShouldBeRotatedBack { get; set; }

        public bool SigmaShouldBeParked { get; set; }

        public WindowAskToParkEtc(bool muIsInSpreadPosition, bool makesSenseToAskForParking)
        {
            InitializeComponent();
            Title = CondorSigma.Resources.Exit_warning;
            textQuestion.Text = CondorSigma.Resources.Are_you_sure_you_want_to_exit;
            checkPark.Content = CondorSigma.Resources.Park_measurement_unit;
            textExplanationPark.Text = CondorSigma.Resources.Explanation_why_park;

            SensorShouldBeRotatedBack = muIsInSpreadPosition;
            SigmaShouldBeParked = makesSenseToAskForParking;
            checkRotateBack.Visibility = muIsInSpreadPosition ? Visibility.Visible : Visibility.Collapsed;
            panelPark.Visibility = makesSenseToAskForParking ? Visibility.Visible : Visibility.Collapsed;

            DataContext = this;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            DialogResult = true;
        }
    }
}
