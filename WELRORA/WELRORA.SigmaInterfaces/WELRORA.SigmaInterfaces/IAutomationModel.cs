using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The automation model as the program uses it: edit an automation, run the current one
    /// (also under remote control) and read its results. Automations are passed as stored bytes.
    /// </summary>
    public interface IAutomationModel
    {
        UserControl GetAutomationEditor(byte[] storedautomation, ITester tester, IAutomationModelServices automationmodelservices, IUserRightsEvaluator userRightsEvaluator, object existingViewModel, Window mainWindow);

        void PrepareEasyAutomation(byte[] storedAutomation, ITester tester, IAutomationModelServices automationModelServices, bool pullMethod, double lowerLimit, double safeHeight, double alignmentHeight, double sampleHeight);

        void SetCurrentAutomation(byte[] storedautomation, ITester tester, IAutomationModelServices automationModelServices);

        byte[] GetCurrentAutomationByteArray();

        Dictionary<string, IAutomationMatrixSettings> GetMatrixEntries();

        IEnumerable<IRemoteControlledLeadframeLoadEntry> GetRemotelyControlledLeadframeLoadEntries();

        Window GetAutomationRunWindow(Window parent);

        void RunCurrentAutomation(Window runWindow);

        void RemotelyCloseCurrentAutomationWindow(Window runWindow);

        void PauseCurrentAutomation();

        void ResumeCurrentAutomation();

        void GetRunStatisticsFromAutomation(byte[] storedautomation, ITester tester, out bool automationAborted, out int totalNrOfMeasurements, out int totalNrFailedMeasLastRun);
    }
}
