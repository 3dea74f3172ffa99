using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The test screen an automation runs in: it opens and closes samples, saves measurements and
    /// takes the pictures of a sample.
    /// </summary>
    public interface IAutomationContainerControl
    {
        /// <summary>
        /// The screen's element, e.g. to run code on its dispatcher.
        /// </summary>
        UIElement GetBaseControl();

        /// <summary>
        /// Opens a new sample (asking the form when formNr is given); null when cancelled.
        /// </summary>
        int? NewCurrentSample(IMethod method, int? formNr, string formName, string sampleDefinitionInformation, IDictionary<string, string> formKeyValuePairs, Dictionary<int, int> prefilledFieldValues, IDictionary<string, string> cacheForFieldItems);

        void CloseCurrentSample(int sampleNr);

        /// <summary>
        /// Saves the measurement; returns its measurement number and what was done with it.
        /// </summary>
        Tuple<long, ENMeasurementSavedStates> AutomationMeasurementSave(IMeasurement measurement, double correlationFactor, int run, int runNr, bool export, string filterPostfix);

        Tuple<long, ENMeasurementSavedStates> AutomationMeasurementSave(List<IMeasurement> measurements, double correlationFactor, int run, int runNr, bool export, string filterPostfix);

        /// <summary>
        /// Marks a saved measurement as not counting.
        /// </summary>
        void DisableMeasurement(Tuple<long, ENMeasurementSavedStates> savedMeasurement);

        string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr);

        void ResetRunStatistics();

        void UpdatePicturesOnScreen(int sampleNr);

        /// <summary>
        /// Takes a picture at every position, saved under the file name paired with it.
        /// </summary>
        void PictureRun(List<Tuple<Position, string>> positionsWithFileNames, StagePosition cameraPosition, double safeZHeight);

        /// <summary>
        /// Takes a picture of every measurement of the sample.
        /// </summary>
        void PictureRun(int sampleNr, StagePosition cameraPosition, Rectangle? focusArea, double safeZHeight);

        void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings);

        void PerformGradingOverview();
    }
}
