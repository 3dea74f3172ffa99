/*
 * Edits one automation record, which is set as the DataContext, together with its speeds, saved Z
 * height and barcode. The constructor gets or derives the maximum and low velocities through
 * SetTesterSpeeds. It then binds each velocity to an XYZP editor and saves both back whenever
 * either one changes. One button copies the tester's current Z position into the record. The other
 * runs a manual barcode scan, optionally passes the result through a configured parser, and stores
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlAutomationSettings.xaml
    /// </summary>
    public partial class UserControlAutomationSettings : UserControl
    {
        MachineParameters machineParameter;
        IDataRepository repository;

        Velocity maxSpeed;
        Velocity lowSpeed;

        public UserControlAutomationSettings()
        {
            InitializeComponent();
            machineParameter = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = DataRepository.GetInstance();
        }

        public UserControlAutomationSettings(ITester tester, MACR_Automations automationRecord)
            : this()
        {
            DataContext = automationRecord;

            textLengthUnit.Text = UnitLengthPreset.Unit;

            // This must run before the bindings and PropertyChanged subscriptions below, because
            // it is what assigns maxSpeed and lowSpeed.
            SetTesterSpeeds(automationRecord, tester);

            velocityMaxSettings.DataContext = maxSpeed;
            velocityMaxSettings.Child = new UserControlVelocityXYZPUserUnits();

            velocityLowSettings.DataContext = lowSpeed;
            velocityLowSettings.Child = new UserControlVelocityXYZPUserUnits();

            buttonCurrentZHeight.Click += (s, e) =>
            {
                Utils.LogFunctionCall(this, "buttonCurrentZHeight.Click");
                var pos = tester.GetPosition(false, true);
                // A null position leaves the saved Z height unchanged.
                if (pos != null)
                    automationRecord.MACR_SaveZHeight = pos.z;
            };

            // A change to either velocity saves both, so the stored pair is always written
            // together.
            maxSpeed.PropertyChanged += (s, e) =>
            {
                Utils.LogFunctionCall(this, "maxSpeed.PropertyChanged");
                repository.SaveAutomationSpeeds(automationRecord, maxSpeed, lowSpeed);
            };

            lowSpeed.PropertyChanged += (s, e) =>
            {
                Utils.LogFunctionCall(this, "lowSpeed.PropertyChanged");
                repository.SaveAutomationSpeeds(automationRecord, maxSpeed, lowSpeed);
            };

            buttonScanBarcode.Click += (s, e) =>
            {
                Utils.LogFunctionCall(this, "buttonScanBarcode.Click");

                try
                {
                    var dialog = new WindowManualBarcodeScan(Window.GetWindow(this));

                    var result = dialog.ShowDialog();
                    // ShowDialog returns a nullable bool. Only true is accepted, so a cancelled or
                    // closed dialog changes nothing.
                    if (result == true)
                    {
                        string barcode = dialog.BarcodeScanned;
                        if (!string.IsNullOrEmpty(barcode))
                        {
                            string barcodeParsed = barcode;

                            var filterString = machineParameter.AutomationBarcodeParser;
                            // The parser setting is stored as Base64 and decoded to bytes for the
                            // repository. If no parser comes back, the raw barcode is kept.
                            if (!string.IsNullOrEmpty(filterString))
                            {
                                var parsedString = repository.GetBarcodeStringParser(Convert.FromBase64String(filterString));
                                if (parsedString != null)
                                    barcodeParsed = parsedString.Parse(barcode);
                            }

                            // An empty parse result leaves the record's existing barcode in place.
                            if (!string.IsNullOrEmpty(barcodeParsed))
                                automationRecord.MACR_BarCode = barcodeParsed;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This also catches a FormatException from Convert.FromBase64String when the
                    // setting is not valid Base64.
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// Reads the stored speeds for the automation, fills in any that are missing, and saves to
        /// the repository only when something had to be filled in.
        /// </summary>
        private void SetTesterSpeeds(MACR_Automations automation, ITester tester)
        {
            repository.GetAutomationSpeeds(automation, out maxSpeed, out lowSpeed);

            if (maxSpeed == null || lowSpeed == null)
            {
                if (maxSpeed == null)
                {
                    double xSpeed;
                    double ySpeed;
                    double zSpeed;
                    // The maximum speed starts from the tester's per-axis limits. It is then
                    // replaced by the result of GetVerifiedSpeed.
                    tester.GetMaxSpeeds(out xSpeed, out ySpeed, out zSpeed);
                    maxSpeed = new Velocity { x = xSpeed, y = ySpeed, z = zSpeed, p = 924 };
                    maxSpeed = tester.GetVerifiedSpeed(maxSpeed);
                }
                if (lowSpeed == null)
                {
                    // The low speed is 20 percent of the maximum on each axis, whether the maximum
                    // was stored or just derived. For example, a maximum x of 50 gives a low x of
                    // 10.
                    lowSpeed = new Velocity();
                    lowSpeed.x = 0.2 * maxSpeed.x;
                    lowSpeed.y = 0.2 * maxSpeed.y;
                    lowSpeed.z = 0.2 * maxSpeed.z;
                    lowSpeed.p = 0.2 * maxSpeed.p;
                }
                // Saving the derived values means the next load finds both speeds and skips this
                // branch.
                repository.SaveAutomationSpeeds(automation, maxSpeed, lowSpeed);
            }
        }
    }
}
