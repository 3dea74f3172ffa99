using System;

namespace AutomationModel.Entries
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Xml.Serialization;
    using AutomationModel.Services;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using static AutomationModel.Resources;

    /// <summary>
    /// An automation sensor entry
    /// </summary>
    [Serializable]
    public class SensorEntry : AutomationEntry
    {
        /// <summary>
        /// Reference to the UI
        /// </summary>
        private UIElement _sensorEntryContent;

        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Sensor; }
        }

        /// <summary>
        /// Gets a value indicating whether the entry may be edited
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Sensor type to change to
        /// </summary>
        [XmlIgnore]
        public Type SensorType
        {
            // Returns null when SensorTypeString cannot be resolved to a loaded type.
            get { return Type.GetType(SensorTypeString); }
            set
            {
                // Setting null throws because AssemblyQualifiedName is read from value; only the
                // type's name is stored, which keeps it XML serializable.
                if (SensorTypeString != value.AssemblyQualifiedName)
                {
                    SensorTypeString = value.AssemblyQualifiedName;
                    OnPropertyChanged("SensorType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the UI element
        /// </summary>
        [XmlIgnore]
        public UIElement SensorEntryContent
        {
            get
            {
                return _sensorEntryContent;
            }
            set
            {
                if (_sensorEntryContent != value)
                {
                    _sensorEntryContent = value;
                    OnPropertyChanged("SensorEntryContent");
                }
            }
        }

        /// <summary>
        /// Target sensor type to search for
        /// </summary>
        private string _sensorTypeString = typeof(IShearSensor).AssemblyQualifiedName;

        /// <summary>
        /// Gets or sets the sensor type
        /// </summary>
        public string SensorTypeString
        {
            get
            {
                return _sensorTypeString;
            }
            set
            {
                if (_sensorTypeString != value)
                {
                    _sensorTypeString = value;
                    OnPropertyChanged("SensorTypeString");
                }
            }
        }

        /// <summary>
        /// Target force range
        /// </summary>
        private double _ForceRange;

        /// <summary>
        /// Gets or sets the force range
        /// </summary>
        public double ForceRange
        {
            get
            {
                return _ForceRange;
            }
            set
            {
                if (_ForceRange != value)
                {
                    _ForceRange = value;
                    OnPropertyChanged("ForceRange");
                }
            }
        }

        /// <summary>
        /// Preferred sensor serial number (overrides force range when not null)
        /// </summary>
        private string _PreferredSensorSerialNumber;

        /// <summary>
        /// Gets or sets the sensor serialnumber
        /// </summary>
        public string PreferredSensorSerialNumber
        {
            get
            {
                return _PreferredSensorSerialNumber;
            }
            set
            {
                if (_PreferredSensorSerialNumber != value)
                {
                    _PreferredSensorSerialNumber = value;
                    OnPropertyChanged("PreferredSensorSerialNumber");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the SensorEntry class
        /// </summary>
        public SensorEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.Sensor;
        }

        /// <summary>
        /// Execute entry, switch sensor
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            string serialnr = PreferredSensorSerialNumber;
            string sensorTypeReadable = SensorTypeToHumanReadableString(SensorType);
            // A zero force range is refused before any sensor check, even when a preferred serial
            // number is set.
            if (ForceRange == 0)
                throw new RunAutomationException($"No valid force range has been selected for a sensor with type {sensorTypeReadable}", AutomationApplicationErrors.ForceRangeNotValid);
            // Check if correct sensor is already active.
            ISensorAssembly activeAssembly = tester.CurrentlyActiveSensorAssembly;
            if (activeAssembly != null && activeAssembly.IsValid())
            {
                ISensor activeSensor = activeAssembly.Sensor;
                if (activeSensor != null)
                {
                    // With a serial number, only an exact serial match counts as already active;
                    // force range and type are not checked in that case.
                    if (serialnr != null)
                    {
                        if (activeSensor.SerialNumber == serialnr)
                            return;
                    }
                    else if (ForceRange == activeAssembly.GetForceRange() && activeAssembly.GetSensorType() == SensorType) // Checking for force range and type.
                    {
                        runsettings.RunAutomationMessage = $"Sensor change to {sensorTypeReadable} with force range {ForceRange} [N] is not needed. Sensor already active.";
                        return;
                    }
                }
            }
            
            // Get matching sensors available in tester.
            IMeasurementUnit measurementUnit = tester.MeasurementUnit;
            if (measurementUnit != null)
            {
                ISensorAssembly[] assemblies = measurementUnit.SensorAssemblies;
                if (assemblies != null)
                {
                    int count = assemblies.Count();
                    List<int> poslist = new List<int>(); // List of desired and matching sensor positions
                    bool found = false;
                    for (int pos = 0; pos < count; pos++)
                    {
                        ISensorAssembly assem = assemblies[pos];
                        if (assem != null && !found)
                        {
                            ISensor sensor = assem.Sensor;
                            if (sensor != null)
                            {
                                double sensorForceRange = assem.GetForceRange();
                                // A serial match clears earlier range matches and, through found,
                                // stops any further matches, so a serial hit always ends with a
                                // single position.
                                if (serialnr != null && serialnr == sensor.SerialNumber)
                                {
                                    poslist.Clear();
                                    poslist.Add(pos);
                                    found = true;
                                }
                                else if (!found && ForceRange == sensorForceRange && assem.GetSensorType() == SensorType) // Only search for valid force range and correct type, when not searching for specific serialnumber
                                {
                                    poslist.Add(pos);
                                }
                            }
                        }
                    }
                    Object forceRangeWithUnit = new FormatterForceToUserPreference().Convert(ForceRange, typeof(string), null, UnitForcePreset.Culture);
                    // A preferred serial number that is missing does not fail on its own; sensors
                    // of matching range and type are still accepted.
                    if (poslist.Count < 1) // No matching sensor at all
                    {
                        throw new ResolvableRunAutomationException($"No valid sensor of type {sensorTypeReadable} and force range {forceRangeWithUnit} {UnitForcePreset.UnitInBrackets} available", AutomationApplicationErrors.NoValidSensor);
                    }
                    else if (poslist.Count == 1) // Only one matching sensor
                    {
                        TesterServices.PerformSensorSelection(tester, runsettings, poslist.First());                        
                    }
                    else // Multiple matching sensors found and sensor assembly selector window must appear, to let the user decide.
                    {
                        int? position = null;
                        UIElement baseControl = GetActiveRunSettings().BaseControl.GetBaseControl();
                        // The selection window is shown on the UI thread of the base control; an
                        // exception is handled there and leaves position null.
                        baseControl.Invoke(() =>
                        {
                            try
                            {
                                position = tester.GetSelectSensorFromPositionListWindow(Window.GetWindow(baseControl), poslist);

                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        });

                        // Cancelling the window or an error in it stops the automation with
                        // NoValidSensor.
                        if (position != null) // Found a single defined sensor
                        {
                            TesterServices.PerformSensorSelection(tester, runsettings, position.Value);
                        }
                        else
                        {
                            throw new RunAutomationException("No valid sensor selected. Automation will stop", AutomationApplicationErrors.NoValidSensor);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            FormatterForceToUserPreference formatter = new FormatterForceToUserPreference();
            return $"Sensor entry, Type: {SensorTypeToHumanReadableString(SensorType)}, Force range: {formatter.Convert(ForceRange, typeof(string), null, UnitForcePreset.Culture)} [{UnitForcePreset.Unit}], {"PreferredSensorSerialNumber"}: '{PreferredSensorSerialNumber}'";
        }

        public static string SensorTypeToHumanReadableString(Type sensorType)
        {
            if (sensorType == typeof(IShearSensor))
                return "Shear sensor";
            else if (sensorType == typeof(IPullSensor))
                return "Pull sensor";
            // Types other than shear and pull sensors give an empty string, so messages show an
            // empty type name.
            return "";
        }
    }
}
