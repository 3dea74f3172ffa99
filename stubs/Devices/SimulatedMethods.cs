// Stand-in for the tester's test and calibration methods, plug-ins the program composes through MEF (IMethod): a bond test method, a weight calibration method and a force-gauge calibration method, with the settings the method dialogs edit and the database stores (XmlSerializer).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using DialogServiceProvider;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// What the simulated methods share: a name, a sample size, tests made with a bond tester
    /// sensor, and a <see cref="SimulatedMeasurement"/> per test.
    /// </summary>
    public abstract class SimulatedMethod : IMethodRequiringBondTester
    {
        private readonly List<TestResultDefinition> _testResultDefinitions;

        protected SimulatedMethod(string name, TestResultType resultType)
        {
            Name = name;
            _testResultDefinitions = new List<TestResultDefinition> { new TestResultDefinition { TestResultType = resultType } };
        }

        public string Name { get; set; }

        [XmlIgnore]
        public Type MethodType
        {
            get { return GetType(); }
        }

        public bool FixedSampleSize { get; set; }

        public int SampleSize { get; set; } = 5;

        [XmlIgnore]
        public virtual SPCWarnings SPCWarnings
        {
            get { return new SPCWarnings(); }
        }

        /// <summary>
        /// The one result the method gives; fixed by its type, so not stored.
        /// </summary>
        [XmlIgnore]
        public List<TestResultDefinition> TestResultDefinitions
        {
            get { return _testResultDefinitions; }
        }

        /// <summary>
        /// Any working sensor will do.
        /// </summary>
        public bool IsSensorAssemblySuitable(ISensorAssembly sensorAssembly)
        {
            return sensorAssembly != null && sensorAssembly.IsValid();
        }

        public virtual IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset timestamp)
        {
            return new SimulatedMeasurement { Method = method };
        }

        /// <summary>
        /// The spot that was tested.
        /// </summary>
        public Position GetPositionForMakingPicture(IMeasurement measurement, bool headMovesWithXAxis)
        {
            return measurement?.FindTestPosition();
        }

        /// <summary>
        /// The simulated methods have no out-of-control action plan, so it never closes a sample.
        /// </summary>
        public bool OCAPConditionOkay()
        {
            return false;
        }

        /// <summary>
        /// Nothing is counted per sample.
        /// </summary>
        public void NewSampleStarted()
        {
        }

        /// <summary>
        /// Only the calibration method has parameters that change while it runs.
        /// </summary>
        public virtual void ResetParameters()
        {
        }

        public abstract IMethod GetSampleMethod();

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} ({1}), sample size {2}{3}", Name, GetType().Name, SampleSize, FixedSampleSize ? " (fixed)" : string.Empty);
        }
    }

    /// <summary>
    /// A bond test: the tool pushes or pulls until the bond breaks; the result is the force reached.
    /// A result below the lower or above the upper limit (when set) fails.
    /// </summary>
    [Export(typeof(IMethod))]
    public class SimulatedBondTestMethod : SimulatedMethod
    {
        public SimulatedBondTestMethod() : base("Bond test", TestResultType.Raw)
        {
        }

        public double? LowerLimit { get; set; }

        public double? UpperLimit { get; set; }

        public override SPCWarnings SPCWarnings
        {
            get
            {
                var warnings = new SPCWarnings();
                if (LowerLimit.HasValue)
                {
                    warnings.LowerLimits[TestResultType.Raw] = LowerLimit.Value;
                }
                if (UpperLimit.HasValue)
                {
                    warnings.UpperLimits[TestResultType.Raw] = UpperLimit.Value;
                }
                return warnings;
            }
        }

        public override IMethod GetSampleMethod()
        {
            return new SimulatedBondTestMethod { LowerLimit = 0.1 };
        }
    }

    /// <summary>
    /// A calibration with weights: each lift hangs a weight of known force (Setpoint in N, of the
    /// weight set, whose force is corrected with Compensation) on the sensor, whose peak reading is
    /// the result. The operator confirms the weight before each series of lifts; a stored
    /// calibration row prepares the weight it was made with.
    /// </summary>
    [Export(typeof(IMethod))]
    public class SimulatedWeightCalibrationMethod : SimulatedMethod, IMethodCalibration
    {
        private object _owner;
        private Tuple<string, double, double> _prepared;
        protected Tuple<string, double, double> _lift;

        public SimulatedWeightCalibrationMethod() : base("Weight calibration", TestResultType.CalibrationForcePeakValue)
        {
        }

        /// <summary>
        /// The force of the weight (N).
        /// </summary>
        public double Setpoint { get; set; } = 1;

        public string WeightSet { get; set; } = "Weight set 1";

        /// <summary>
        /// The factor the weight's force is corrected with (e.g. its certificate, local gravity).
        /// </summary>
        public double Compensation { get; set; } = 1;

        /// <summary>
        /// Drops a prepared weight, so the next series starts from the method's settings.
        /// </summary>
        public void Init()
        {
            _prepared = null;
        }

        public override void ResetParameters()
        {
            _prepared = null;
            _lift = null;
        }

        public void Prepare(string weightset, double setpoint, double compensation)
        {
            _prepared = Tuple.Create(weightset, setpoint, compensation);
        }

        /// <summary>
        /// The prepared weight, else the method's settings, as the operator confirms or changes it
        /// over the parent window (taken as it is without one); it is the weight of the coming lifts.
        /// </summary>
        public void GetSetPointValue(ITester tester, out double? setpointValue, out double factor, out string weightset)
        {
            var weight = _prepared ?? Tuple.Create(WeightSet, Setpoint, Compensation);
            if (_owner != null)
            {
                weight = AskWeight(_owner, weight, SetpointLabel);
            }
            if (weight != null)
            {
                _lift = weight;
            }
            setpointValue = weight?.Item2;
            factor = weight?.Item3 ?? 1;
            weightset = weight?.Item1;
        }

        public void GetComparerAndWeighset(out double comparer, out string weightset, out double compensation)
        {
            var weight = _lift ?? _prepared ?? Tuple.Create(WeightSet, Setpoint, Compensation);
            comparer = Force(weight.Item2);
            weightset = weight.Item1;
            compensation = weight.Item3;
        }

        public void SetParentWindow(object owner)
        {
            _owner = owner;
        }

        public override IMethod GetSampleMethod()
        {
            return new SimulatedWeightCalibrationMethod();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.CurrentCulture, "; {3}: {0} of {1}, compensation {2}", Setpoint, WeightSet, Compensation, SetpointLabel);
        }

        /// <summary>
        /// What the setpoint is, as the operator is asked for it.
        /// </summary>
        protected virtual string SetpointLabel
        {
            get { return "Weight (N)"; }
        }

        /// <summary>
        /// The force (N) a lift at the setpoint hangs on the sensor: the weight's.
        /// </summary>
        protected virtual double Force(double setpoint)
        {
            return setpoint;
        }

        /// <summary>
        /// The weight set, setpoint and compensation as the operator enters them over the window
        /// (on its thread); null when cancelled or not a positive number.
        /// </summary>
        private static Tuple<string, double, double> AskWeight(object parent, Tuple<string, double, double> weight, string setpointLabel)
        {
            var owner = (Window)parent;
            if (!owner.Dispatcher.CheckAccess())
            {
                return owner.Dispatcher.Invoke(() => AskWeight(owner, weight, setpointLabel));
            }
            var boxes = new[] { new TextBox { Text = weight.Item1 }, new TextBox { Text = weight.Item2.ToString(CultureInfo.CurrentCulture) }, new TextBox { Text = weight.Item3.ToString(CultureInfo.CurrentCulture) } };
            var labels = new[] { "Weight set", setpointLabel, "Compensation" };
            var panel = new StackPanel { Margin = new Thickness(8) };
            for (int i = 0; i < boxes.Length; i++)
            {
                panel.Children.Add(new Label { Content = labels[i] });
                panel.Children.Add(boxes[i]);
            }
            if (new DialogServiceProviderImpl(owner).GetSimpleWindowOkCancel("Calibration weight", null, panel) != true
                || !double.TryParse(boxes[1].Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double force) || force <= 0
                || !double.TryParse(boxes[2].Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double compensation) || compensation <= 0)
            {
                return null;
            }
            return Tuple.Create(boxes[0].Text, force, compensation);
        }
    }

    /// <summary>
    /// A calibration against a force gauge, made as the weight calibration (the weight set names the
    /// gauge): each lift pushes to a percentage (Setpoint) of the range of the sensor assembly it is
    /// made on; the force the gauge shows there, corrected with Compensation, is the comparer.
    /// </summary>
    [Export(typeof(IMethod))]
    public class SimulatedForceGaugeCalibrationMethod : SimulatedWeightCalibrationMethod, IMethodForceGaugeCalibration
    {
        private double _range;

        public SimulatedForceGaugeCalibrationMethod()
        {
            Name = "Force gauge calibration";
            Setpoint = 100;
            WeightSet = "Force gauge 1";
        }

        /// <summary>
        /// The coming lifts push to the percentage of the sensor assembly's range.
        /// </summary>
        public void SetSetPointValue(double setpointPercentage)
        {
            _lift = Tuple.Create(_lift?.Item1 ?? WeightSet, setpointPercentage, _lift?.Item3 ?? Compensation);
        }

        /// <summary>
        /// A lift is made on the tester's active sensor assembly, whose range the setpoint is a percentage of.
        /// </summary>
        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset timestamp)
        {
            _range = tester?.CurrentlyActiveSensorAssembly?.GetForceRange() ?? 0;
            return base.GetEmptyMethodMeasurement(tester, method, axes, timestamp);
        }

        public override IMethod GetSampleMethod()
        {
            return new SimulatedForceGaugeCalibrationMethod();
        }

        protected override string SetpointLabel
        {
            get { return "Force (% of the sensor's range)"; }
        }

        protected override double Force(double setpoint)
        {
            return setpoint / 100 * _range;
        }
    }
}
