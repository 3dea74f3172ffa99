/*
 * Shows and stores per-measurement method parameters for one TestAtPositionEntry. The constructor
 * takes the entry's sample definition and, if its Method implements
 * IMethodParametersForOneMeasurement, pushes any saved parameters into that method and asks it for
 * the UI element to display. UnloadTestOptionsCommand reads the parameters back from the same
 * method object and stores them on the entry, so edits are kept only when that command runs.
 */
using AutomationModel.Entries;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelConfigureTestOptions : ViewModelBase
    {
        /// <summary>
        /// Stays null when there is no sample definition or its Method lacks the interface;
        /// UnloadTestOptions then stores nothing and the UI element stays null.
        /// </summary>
        IMethodParametersForOneMeasurement parametersforonemeasurement;
        private TestAtPositionEntry _testAtPositionEntry;
        private UIElement _methodParametersForThisMeasurementUIElement;

        public TestAtPositionEntry TestAtPositionEntry
        { get { return _testAtPositionEntry; } set { _testAtPositionEntry = value; OnPropertyChanged(nameof(TestAtPositionEntry)); } }
        public string PercentageUnit { get; } = UnitPercentagePreset.UnitInBrackets;
        public string LengthUnit { get; } = UnitLengthPreset.UnitInBrackets;
        public UIElement MethodParametersForThisMeasurementUIElement
        {
            get { return _methodParametersForThisMeasurementUIElement; }
            set { _methodParametersForThisMeasurementUIElement = value; OnPropertyChanged(nameof(MethodParametersForThisMeasurementUIElement)); }
        }
        public ICommand UnloadTestOptionsCommand { get; private set; }



        public ViewModelConfigureTestOptions(TestAtPositionEntry testAtPositionEntry)
        {
            InitCommands();

            TestAtPositionEntry = testAtPositionEntry;
            var sampleDefinition = TestAtPositionEntry.GetSampleDefinition();

            if (sampleDefinition != null)
            {
                var method = sampleDefinition.Method as IMethodParametersForOneMeasurement;
                if (method != null)
                {
                    this.parametersforonemeasurement = method;

                    // set values in UI from TestAtPositionEntry.MethodParametersForThisMeasurement
                    if (TestAtPositionEntry.MethodParametersForThisMeasurement != null)
                    {
                        // Loads saved values before the UI element is built below, so the element
                        // shows them; with no saved parameters this call is skipped and the method
                        // object is left as it is.
                        method.SetMethodParametersForOneMeasurement(TestAtPositionEntry.MethodParametersForThisMeasurement);
                    }
                    MethodParametersForThisMeasurementUIElement = method.GetUIMethodParametersForOneMeasurement(TestAtPositionEntry.GetTester());
                }

            }


        }

        public override void InitCommands()
        {
            UnloadTestOptionsCommand = new RelayCommand(UnloadTestOptions, $"{nameof(ViewModelConfigureTestOptions)}.{nameof(UnloadTestOptions)}");
        }

        private void UnloadTestOptions()
        {
            // Store values from UI to TestAtPositionEntry.MethodParametersForThisMeasurement
            if (TestAtPositionEntry != null && parametersforonemeasurement != null)
            {
                // Overwrites any earlier stored parameters with what the method object holds now.
                TestAtPositionEntry.MethodParametersForThisMeasurement = parametersforonemeasurement.GetMethodParametersForOneMeasurement();
            }
        }



    }
}
