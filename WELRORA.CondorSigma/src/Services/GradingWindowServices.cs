using System.Collections.ObjectModel;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;

namespace WELRORA.CondorSigma.Services
{
    /// <summary>
    /// Opens the grading window for the SPC model: after a menu command, for a measurement, or as
    /// a grading run over a sample. The window leaves the chosen result code in the machine
    /// parameters.
    /// </summary>
    public class GradingWindowServices : IGradingWindowServices
    {
        public void ShowGradingWindow(Window owner, RCGR_ResultcodeGroups resultcodeGroup, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, IMethod method, TestResultType resultType)
        {
            new WindowGrading(owner, resultcodeGroup, resultcodes, tester, method, resultType).ShowDialog();
        }

        public void ShowGradingWindow(Window owner, RCGR_ResultcodeGroups resultcodeGroup, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, MEAS_Measurements measurement, IMeasurement imeasurement, IMethod method, TestResultType resultType, bool newMeasurement)
        {
            new WindowGrading(owner, resultcodeGroup, resultcodes, tester, measurement, imeasurement, method, resultType, newMeasurement).ShowDialog();
        }

        public void ShowGradingRunWindow(Window owner, RCGR_ResultcodeGroups resultcodeGroup, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, int sampleNr, GradingRunSettings gradingRunSettings, IMethod method, TestResultType resultType)
        {
            new WindowGrading(owner, resultcodeGroup, resultcodes, tester, sampleNr, gradingRunSettings, method, resultType).ShowDialog();
        }
    }
}
