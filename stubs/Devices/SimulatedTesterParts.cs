// Stand-in for the devices the CondorSigma tester hands out (camera, measurement unit, sensors, P axis, workholder, cleaner, rotating table, joystick buttons) and its simulated configuration.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// The simulated machine's configuration: where the cameras sit relative to the tool, where the
    /// sample surface is, how strong its bonds are, and the leadframe magazine. Meters, newton, degrees;
    /// z grows downwards (towards the sample).
    /// </summary>
    public class SimulatedTesterConfiguration
    {
        public string SerialNumber { get; set; } = "SIM-CONDORSIGMA-0001";

        /// <summary>
        /// The calibrated offset from the tool to each other stage position (the tool itself has none).
        /// </summary>
        public Dictionary<StagePosition, BaseXYZVector> ToolToCameraOffsets { get; } = new Dictionary<StagePosition, BaseXYZVector>
        {
            [StagePosition.Camera] = new BaseXYZVector { x = 0.060, y = 0.005, z = -0.001 },
            [StagePosition.Microscope] = new BaseXYZVector { x = -0.080, y = 0.010 },
            [StagePosition.Load] = new BaseXYZVector { x = 0.150 }
        };

        public double SafeZHeight { get; set; }

        public Position ParkPosition { get; set; } = new Position();

        /// <summary>
        /// The axis speeds in m/s (p in degrees/s).
        /// </summary>
        public Velocity MaxSpeeds { get; set; } = new Velocity { x = 0.1, y = 0.1, z = 0.02, p = 360 };

        /// <summary>
        /// The z at which the tool touches the simulated sample.
        /// </summary>
        public double SurfaceZ { get; set; } = 0.005;

        /// <summary>
        /// The force at which a simulated bond breaks; a test reaches it unless the sensor's range ends first.
        /// </summary>
        public double BondStrength { get; set; } = 0.3;

        public bool HeadMovesWithXAxis { get; set; }

        public bool OptimizeMuWhenMovingToCameraPosition { get; set; }

        public StagePosition StagePositionForPicturesAfterMeasurement { get; set; } = StagePosition.Camera;

        public int MagazineSlots { get; set; } = 10;

        /// <summary>
        /// Leadframe types by name, with the number of elements in a row.
        /// </summary>
        public Dictionary<string, int> LeadframeTypes { get; } = new Dictionary<string, int> { ["Simulated leadframe 12"] = 12, ["Simulated leadframe 8"] = 8 };

        public double LeadframeElementPitch { get; set; } = 0.008;

        public List<char> BincodePriorities { get; } = new List<char> { '1', '2' };

        public char TestedBincode { get; set; } = 'T';

        public char SkippedBincode { get; set; } = 'S';

        /// <summary>
        /// The joystick speeds (x, y, z, p) at the highest level; lower levels get a part of them.
        /// </summary>
        public double[] MaxJoystickSpeeds { get; set; } = { 0.02, 0.02, 0.005, 90 };

        public int AbortIdleTimeoutMilliseconds { get; set; } = 5000;

        /// <summary>
        /// The z at which the measurement unit can rotate.
        /// </summary>
        public double RmuRotationZ { get; set; }

        /// <summary>
        /// The resolution of the force ADC.
        /// </summary>
        public int AccuracyInBits { get; set; } = 16;

        public StagePosition StagePositionForPicturesOfDie { get; set; } = StagePosition.Camera;

        /// <summary>
        /// The sensor temperature in °C and as ADC counts.
        /// </summary>
        public double SensorTemperature { get; set; } = 23;

        public double SensorTemperatureADC { get; set; } = 2300;

        /// <summary>
        /// The drift of the force reading with the sensor temperature: its relative change per °C
        /// above 23 °C, at which the sensor reads true.
        /// </summary>
        public double ForceTemperatureCoefficient { get; set; } = 0.0002;
    }

    /// <summary>
    /// A camera that takes blank (black) pictures of a fixed size.
    /// </summary>
    public class SimulatedCamera : ICameraApi
    {
        private byte[] _exposure;

        public SimulatedCamera(string serialNumber, int width = 1280, int height = 1024, double pixelSize = 2e-6)
        {
            SerialNumber = serialNumber;
            Width = width;
            Height = height;
            PixelSize = pixelSize;
        }

        public string SerialNumber { get; }

        public int Width { get; }

        public int Height { get; }

        public double PixelSize { get; }

        public Rectangle? FocusArea { get; set; }

        public int NrOfPicturesPerTravelDistance { get; set; } = 10;

        public double TravelDistanceFindFocus { get; set; } = 0.002;

        public byte[] GetExposureParameters()
        {
            return (byte[])_exposure?.Clone();
        }

        public void ApplyExposureParameters(byte[] exposureParameters)
        {
            _exposure = (byte[])exposureParameters?.Clone();
        }

        public void GetPixelSizes(out double pixelSizeX, out double pixelSizeY)
        {
            pixelSizeX = PixelSize;
            pixelSizeY = PixelSize;
        }

        public Bitmap TakePicture()
        {
            return new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        }

        public void TakePicture(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            ImageFormat format = extension == ".bmp" ? ImageFormat.Bmp : extension == ".jpg" || extension == ".jpeg" ? ImageFormat.Jpeg : extension == ".tif" || extension == ".tiff" ? ImageFormat.Tiff : ImageFormat.Png;
            using (var picture = TakePicture())
            {
                picture.Save(filePath, format);
            }
        }

        /// <summary>
        /// The blank picture; a click moves the stage by the clicked spot's distance from the picture centre.
        /// </summary>
        public UIElement GetUIElementCameraPreview(IMoveXY clickToMove = null, UIElement overlay = null)
        {
            var image = new System.Windows.Controls.Image { Source = BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Gray8, null, new byte[Width * Height], Width), Stretch = Stretch.Uniform };
            if (clickToMove != null)
            {
                image.MouseLeftButtonUp += (s, e) =>
                {
                    var spot = e.GetPosition(image);
                    clickToMove.MoveXY((spot.X / image.ActualWidth - 0.5) * Width * PixelSize, (spot.Y / image.ActualHeight - 0.5) * Height * PixelSize);
                };
            }
            var grid = new Grid();
            grid.Children.Add(image);
            if (overlay != null)
            {
                grid.Children.Add(overlay);
            }
            return grid;
        }

        public UIElement GetUIElement_Exposure_Lights_Resolution()
        {
            return null;
        }

        public string Name
        {
            get { return "Camera " + SerialNumber; }
        }

        public void Initialize(CancellationToken cancellationToken)
        {
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("Camera");
            writer.WriteAttributeString("SerialNumber", SerialNumber);
            writer.WriteAttributeString("Width", Width.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            writer.WriteAttributeString("PixelSize", PixelSize.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        public UIElement GetOverView(Window owner)
        {
            return new TextBlock { Text = $"{Name}: {Width}x{Height} pixels of {PixelSize} m" };
        }

        /// <summary>
        /// A blank picture of a positive size is all there is to check.
        /// </summary>
        public void SanityCheck()
        {
            if (Width <= 0 || Height <= 0 || PixelSize <= 0)
                throw new InvalidOperationException($"Camera {SerialNumber}: picture size {Width}x{Height} with pixel size {PixelSize} is not valid.");
        }

        /// <summary>
        /// Writes the exposure parameters (the camera's only settings) to SerialNumber.exposure in the directory.
        /// </summary>
        public void Backup(string directory)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(Path.Combine(directory, SerialNumber + ".exposure"), _exposure ?? new byte[0]);
        }
    }

    /// <summary>
    /// The simulated measuring head: a fixed set of sensor positions, one of them active, spread
    /// between two sensors on request when two are mounted.
    /// </summary>
    public class SimulatedMeasurementUnit : IMeasurementUnit
    {
        private readonly Action _homeP;

        public SimulatedMeasurementUnit(ISensorAssembly[] sensorAssemblies, Action homeP)
        {
            SensorAssemblies = sensorAssemblies;
            _homeP = homeP;
        }

        public ISensorAssembly[] SensorAssemblies { get; }

        public int PositionIndexActiveSensor { get; set; }

        public bool InBetween2Sensors { get; private set; }

        public bool TouchdownProviderMeasuresClampDistance { get; set; }

        public SimulatedSensorAssembly ActiveSensorAssembly
        {
            get { return PositionIndexActiveSensor >= 0 && PositionIndexActiveSensor < SensorAssemblies.Length ? SensorAssemblies[PositionIndexActiveSensor] as SimulatedSensorAssembly : null; }
        }

        public void OptimizeForCameraPosition(bool optimize)
        {
            InBetween2Sensors = optimize && SensorAssemblies.Count(a => a != null && a.IsValid()) >= 2;
        }

        public void Home(bool waitUntilDone)
        {
            _homeP();
        }

        /// <summary>
        /// A box per sensor position with the sensor's name; the active one is highlighted.
        /// </summary>
        public UIElement GetUserControlMUPicture(double width, double height)
        {
            var grid = new System.Windows.Controls.Primitives.UniformGrid { Rows = 1, Width = width, Height = height };
            for (int i = 0; i < SensorAssemblies.Length; i++)
            {
                grid.Children.Add(new Border
                {
                    Margin = new Thickness(2),
                    BorderThickness = new Thickness(1),
                    BorderBrush = System.Windows.Media.Brushes.Gray,
                    Background = i == PositionIndexActiveSensor ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.White,
                    Child = new TextBlock { Text = $"{i + 1}: {SensorAssemblies[i]?.Name ?? "-"}", TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                });
            }
            return grid;
        }
    }

    /// <summary>
    /// A sensor with its cartridge: force range and the sensor's own correction of the tool-to-camera offset.
    /// </summary>
    public class SimulatedSensorAssembly : ISensorAssembly, ISelfStorable
    {
        public SimulatedSensorAssembly(string name, SimulatedSensor sensor, double forceRange, BaseXYZVector toolToCameraCorrection)
        {
            Name = name;
            Sensor = sensor;
            ForceRange = forceRange;
            ToolToCameraCorrection = toolToCameraCorrection ?? new BaseXYZVector();
            if (sensor != null && sensor.MaxValue == 0)
            {
                sensor.MaxValue = forceRange;
            }
        }

        public double MaxValue
        {
            get { return Sensor?.MaxValue ?? 0; }
        }

        /// <summary>
        /// Name, serial number and force range; from display level 2 also the sensor's correction of the camera offset.
        /// </summary>
        public UIElement GetUIElementSensorAssemblyInfoOperator(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool readOnly)
        {
            var panel = new StackPanel { IsEnabled = !readOnly };
            panel.Children.Add(new TextBlock { Text = Name });
            panel.Children.Add(new TextBlock { Text = "Serial number: " + GetSensorSerialNumber() });
            panel.Children.Add(new TextBlock { Text = $"Force range: {ForceRange} N" });
            if (displayLevel >= 2)
            {
                panel.Children.Add(new TextBlock { Text = "Tool to camera correction: " + ToolToCameraCorrection });
            }
            return panel;
        }

        public string Name { get; }

        public ISensor Sensor { get; }

        public double ForceRange { get; set; }

        public BaseXYZVector ToolToCameraCorrection { get; set; }

        public bool IsValid()
        {
            return Sensor != null && ForceRange > 0;
        }

        public double GetForceRange()
        {
            return ForceRange;
        }

        public string GetSensorSerialNumber()
        {
            return Sensor?.SerialNumber;
        }

        public Type GetSensorType()
        {
            return Sensor is IPullSensor ? typeof(IPullSensor) : Sensor is IShearSensor ? typeof(IShearSensor) : Sensor?.GetType();
        }

        /// <summary>
        /// Writes the sensor's calibration and temperature calibration to its EEPROM; here, to the log.
        /// </summary>
        public void Store()
        {
            Trace.WriteLine($"Sensor {Sensor?.SerialNumber}: calibration {(Sensor?.CalibrationData == null ? "none" : "stored")}, temperature calibration {(Sensor?.TemperatureCalibrationData == null ? "none" : "stored")}.");
        }

        /// <summary>
        /// The force the sensor reads at the end of a test on a bond of the given strength: the
        /// strength, or the end of the range when the sensor overloads first, plus its zero offset.
        /// </summary>
        public double ForceReached(double bondStrength)
        {
            return Math.Min(bondStrength, ForceRange) + ((SimulatedSensor)Sensor).ZeroOffset;
        }
    }

    /// <summary>
    /// A force sensor whose reading drifts by ZeroOffset until it is nulled.
    /// </summary>
    public abstract class SimulatedSensor : ISensor
    {
        protected SimulatedSensor(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }

        public double ZeroOffset { get; set; } = 0.002;

        public double MaxValue { get; set; }

        /// <summary>
        /// Starts as the identity (a count is a newton), as an uncalibrated sensor.
        /// </summary>
        public ICalibrationData CalibrationData { get; set; } = new BaseCalibrationData { Coefficients = new double[] { 0, 1 } };

        public ITemperatureCalibrationData TemperatureCalibrationData { get; set; } = new TemperatureCalibrationData();

        /// <summary>
        /// Keeps the coefficients in polynomial calibration data (replacing other kinds) and
        /// stamps the calibration time.
        /// </summary>
        public void SetCalibrationValues(double[] coefficients)
        {
            var data = CalibrationData as ICalibrationDataPolynominal ?? new BaseCalibrationData();
            data.Coefficients = (double[])coefficients.Clone();
            data.UpdateCalibrationTime();
            CalibrationData = data;
        }
    }

    /// <summary>
    /// A simulated shear sensor.
    /// </summary>
    public class SimulatedShearSensor : SimulatedSensor, IShearSensor
    {
        public SimulatedShearSensor(string serialNumber) : base(serialNumber)
        {
        }
    }

    /// <summary>
    /// A simulated pull sensor on its own P axis.
    /// </summary>
    public class SimulatedPullSensor : SimulatedSensor, IPullSensor, IHasPAxis
    {
        public SimulatedPullSensor(string serialNumber) : base(serialNumber)
        {
        }

        public IPAxis Axis { get; } = new SimulatedPAxis();

        /// <summary>
        /// Up to the full range; cleaning at half of it, within a tenth of it, waiting 2 s.
        /// </summary>
        public void GetDefaultParametersCleanToolProcedure(out double maxForce, out double cleanForce, out double maxDifference, out double wait)
        {
            maxForce = MaxValue;
            cleanForce = MaxValue / 2;
            maxDifference = MaxValue / 10;
            wait = 2;
        }
    }

    /// <summary>
    /// A P axis without concentricity correction until one is set.
    /// </summary>
    public class SimulatedPAxis : IPAxis
    {
        public BaseXYVector ConcentricityCorrectionVector { get; set; } = new BaseXYVector();
    }

    /// <summary>
    /// A measurement made by the simulated tester. It writes and reads itself as the measurement
    /// file (XmlUtils.XmlWriteWithTypeInfoFile): its numbers, user, positions, method (with its
    /// type) and single-value results; the sensor assembly, a device, is not written.
    /// </summary>
    public class SimulatedMeasurement : IMeasurementRequiringBondTester, IXmlSerializable
    {
        public User User { get; set; }

        public int SampleNr { get; set; }

        public int SequenceNr { get; set; }

        public string Remark { get; set; }

        public string AutomationDesignation { get; set; }

        public long ResultcodeIndex { get; set; }

        public ISensorAssembly SensorAssembly { get; set; }

        public Position StartPosition { get; set; }

        public List<ITestResult> TestResults { get; } = new List<ITestResult>();

        public IMethod Method { get; set; }

        /// <summary>
        /// The tool position at which the test was made.
        /// </summary>
        public Position TestPosition { get; set; }

        public double SensorTemperature { get; set; }

        public double SensorTemperatureADC { get; set; }

        /// <summary>
        /// True once Calculate ran; the simulated results are final from the start.
        /// </summary>
        public bool Calculated { get; private set; }

        public void Calculate()
        {
            Calculated = true;
        }

        public Position FindTestPosition()
        {
            return TestPosition;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads what WriteXml wrote, from the element the reader is on.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            XElement element = XElement.Parse(reader.ReadOuterXml());
            SampleNr = (int?)element.Element(nameof(SampleNr)) ?? 0;
            SequenceNr = (int?)element.Element(nameof(SequenceNr)) ?? 0;
            Remark = (string)element.Element(nameof(Remark));
            AutomationDesignation = (string)element.Element(nameof(AutomationDesignation));
            ResultcodeIndex = (long?)element.Element(nameof(ResultcodeIndex)) ?? 0;
            SensorTemperature = (double?)element.Element(nameof(SensorTemperature)) ?? 0;
            SensorTemperatureADC = (double?)element.Element(nameof(SensorTemperatureADC)) ?? 0;
            StartPosition = ReadPosition(element.Element(nameof(StartPosition)));
            TestPosition = ReadPosition(element.Element(nameof(TestPosition)));
            XElement user = element.Element(nameof(User));
            if (user != null)
            {
                User = new User();
                User.ReadXml(user.CreateReader());
            }
            XElement method = element.Element(nameof(Method));
            if (method != null)
            {
                Method = (IMethod)new XmlSerializer(Type.GetType((string)method.Attribute("type"), true)).Deserialize(method.Elements().First().CreateReader());
            }
            TestResults.Clear();
            TestResults.AddRange(element.Elements("Result").Select(r => new TestResultSingleDouble
            {
                TestResultType = (TestResultType)Enum.Parse(typeof(TestResultType), (string)r.Attribute("Type")),
                Value = (double)r.Attribute("Value")
            }));
        }

        /// <summary>
        /// Writes the measurement's content; the caller writes its element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            var element = new XElement("Measurement",
                new XElement(nameof(SampleNr), SampleNr),
                new XElement(nameof(SequenceNr), SequenceNr),
                Remark == null ? null : new XElement(nameof(Remark), Remark),
                AutomationDesignation == null ? null : new XElement(nameof(AutomationDesignation), AutomationDesignation),
                new XElement(nameof(ResultcodeIndex), ResultcodeIndex),
                new XElement(nameof(SensorTemperature), SensorTemperature),
                new XElement(nameof(SensorTemperatureADC), SensorTemperatureADC),
                WritePosition(nameof(StartPosition), StartPosition),
                WritePosition(nameof(TestPosition), TestPosition),
                TestResults.OfType<TestResultSingleDouble>().Select(r => new XElement("Result", new XAttribute("Type", r.TestResultType), new XAttribute("Value", r.Value))));
            if (User != null)
            {
                var user = new XElement(nameof(User));
                using (XmlWriter userWriter = user.CreateWriter())
                {
                    User.WriteXml(userWriter);
                }
                element.Add(user);
            }
            if (Method != null)
            {
                var method = new XDocument();
                using (XmlWriter methodWriter = method.CreateWriter())
                {
                    new XmlSerializer(Method.GetType()).Serialize(methodWriter, Method);
                }
                element.Add(new XElement(nameof(Method), new XAttribute("type", Method.GetType().AssemblyQualifiedName), method.Root));
            }
            foreach (XElement child in element.Elements())
            {
                child.WriteTo(writer);
            }
        }

        private static XElement WritePosition(string name, Position position)
        {
            return position == null ? null : new XElement(name, new XElement("x", position.x), new XElement("y", position.y), new XElement("z", position.z), new XElement("p", position.p));
        }

        private static Position ReadPosition(XElement element)
        {
            return element == null ? null : new Position { x = (double)element.Element("x"), y = (double)element.Element("y"), z = (double)element.Element("z"), p = (double)element.Element("p") };
        }
    }

    /// <summary>
    /// A linear stage axis with its scaling factor.
    /// </summary>
    public class SimulatedLinearAxis : IAxisLinear
    {
        public SimulatedLinearAxis(LinearAxis axis)
        {
            Axis = axis;
        }

        public LinearAxis Axis { get; }

        public double ScalingFactor { get; set; } = 1;
    }

    /// <summary>
    /// A stripmap whose units all start with the same bincode, untested.
    /// </summary>
    public class SimulatedStripmap : IStripmapData
    {
        public SimulatedStripmap(int sizeX, int sizeY, char bincode)
        {
            BincodeMatrix = new BincodeData[sizeX, sizeY];
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    BincodeMatrix[x, y] = new BincodeData { Bincode = bincode };
                }
            }
        }

        public int StripmapSizeX
        {
            get { return BincodeMatrix.GetLength(0); }
        }

        public int StripmapSizeY
        {
            get { return BincodeMatrix.GetLength(1); }
        }

        public BincodeData[,] BincodeMatrix { get; }
    }

    /// <summary>
    /// The leadframe workholder: grippers, mask and vacuum log what they are set to.
    /// </summary>
    public class SimulatedWorkholder : IWorkholderForLeadframes
    {
        public void ClampGrippers(bool clamp)
        {
            Trace.WriteLine($"Workholder: grippers {(clamp ? "clamped" : "released")}.");
        }

        public void ClampMask(bool clamp)
        {
            Trace.WriteLine($"Workholder: mask {(clamp ? "clamped" : "released")}.");
        }

        public void ClampLeadframeWithVacuum(bool clamp)
        {
            Trace.WriteLine($"Workholder: vacuum {(clamp ? "on" : "off")}.");
        }
    }

    /// <summary>
    /// The heated tool cleaner and the rotating table: each logs what it is set to.
    /// </summary>
    public class SimulatedPeripherals : IHeatedCleaner, IRotatingTable
    {
        public void ApplyHeater(bool on)
        {
            Trace.WriteLine($"Heated cleaner: heater {(on ? "on" : "off")}.");
        }

        public void ApplyAir(bool on)
        {
            Trace.WriteLine($"Heated cleaner: air {(on ? "on" : "off")}.");
        }

        public void MoveTo(double positionInDegrees)
        {
            Trace.WriteLine($"Rotating table: moved to {positionInDegrees} degrees.");
        }
    }

    /// <summary>
    /// The programmable joystick buttons: a press runs the command bound to the button while the buttons are enabled.
    /// </summary>
    public class SimulatedJoystickButtons : IJoystickButtonFunctionalityHandler
    {
        private readonly Dictionary<JoystickButtons, ICommand> _commands = new Dictionary<JoystickButtons, ICommand>();
        private Dictionary<JoystickButtons, ICommand> _remembered;

        public bool ButtonsEnabled { get; private set; } = true;

        public void ClearProgrammableCommands()
        {
            lock (_commands)
            {
                _commands.Clear();
            }
        }

        public void AddOrAdjustProgrammableCommand(JoystickButtons button, ICommand command)
        {
            lock (_commands)
            {
                _commands[button] = command;
            }
        }

        public void RememberCurrentProgrammableJoystickFunctionality()
        {
            lock (_commands)
            {
                _remembered = new Dictionary<JoystickButtons, ICommand>(_commands);
            }
        }

        /// <summary>
        /// Binds the remembered commands again; nothing happens when none were remembered.
        /// </summary>
        public void RestoreCurrentProgrammableJoystickFunctionality()
        {
            lock (_commands)
            {
                if (_remembered == null)
                {
                    return;
                }
                _commands.Clear();
                foreach (var pair in _remembered)
                {
                    _commands[pair.Key] = pair.Value;
                }
                _remembered = null;
            }
        }

        public void EnableJoystickButtons(bool enable)
        {
            ButtonsEnabled = enable;
        }

        public void DisableJoystickButtons(bool disable)
        {
            ButtonsEnabled = !disable;
        }

        public void WrapAroundJoysticksButtonsDisabledForTestScreen(Action action)
        {
            ButtonsEnabled = false;
            try
            {
                action();
            }
            finally
            {
                ButtonsEnabled = true;
            }
        }

        /// <summary>
        /// Runs the bound command; false when the buttons are disabled.
        /// </summary>
        public bool Press(JoystickButtons button)
        {
            ICommand command;
            lock (_commands)
            {
                _commands.TryGetValue(button, out command);
            }
            if (!ButtonsEnabled)
            {
                return false;
            }
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
            return true;
        }
    }
}
