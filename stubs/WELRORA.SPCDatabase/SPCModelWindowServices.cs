// Stands in for the SPC model library's (WELRORA.SPCModel) interfaces through which it opens the program's grading and SPC warning windows.
using System.Collections.ObjectModel;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;

namespace WELRORA.SPCModel
{
    /// <summary>
    /// Opens the program's grading window; the chosen result code is left in the machine
    /// parameters.
    /// </summary>
    public interface IGradingWindowServices
    {
        void ShowGradingWindow(Window owner, RCGR_ResultcodeGroups resultcodeGroup, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, IMethod method, TestResultType resultType);

        void ShowGradingWindow(Window owner, RCGR_ResultcodeGroups resultcodeGroup, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, MEAS_Measurements measurement, IMeasurement imeasurement, IMethod method, TestResultType resultType, bool newMeasurement);

        void ShowGradingRunWindow(Window owner, RCGR_ResultcodeGroups resultcodeGroup, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, int sampleNr, GradingRunSettings gradingRunSettings, IMethod method, TestResultType resultType);
    }

    /// <summary>
    /// Shows an SPC warning (a result outside its limits) to the operator.
    /// </summary>
    public interface ISPCWarningWindowServices
    {
        void ShowSPCWarning(Window owner, string warning);
    }
}
