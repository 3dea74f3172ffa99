using System.Collections.Generic;
using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// One test result set: where and by whom it was made, the sample it belongs to and its values.
    /// </summary>
    public interface IMeasurement
    {
        User User { get; set; }

        int SampleNr { get; set; }

        int SequenceNr { get; set; }

        string Remark { get; set; }

        string AutomationDesignation { get; set; }

        long ResultcodeIndex { get; set; }

        ISensorAssembly SensorAssembly { get; set; }

        Position StartPosition { get; set; }

        List<ITestResult> TestResults { get; }

        /// <summary>
        /// Works out the test results from the recorded data.
        /// </summary>
        void Calculate();

        /// <summary>
        /// The tool position where the test was made (e.g. after touchdown); null when not known.
        /// </summary>
        Position FindTestPosition();
    }
}
