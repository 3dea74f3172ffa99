using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// What the automation model needs from its storage (the database) for one selected
    /// automation: its settings, sample definitions, test screen and image processing settings.
    /// </summary>
    public interface IAutomationModelServices
    {
        RemoteHostParameters RemoteHostParameters { get; set; }

        /// <summary>
        /// Selects the automation the other members work on.
        /// </summary>
        void SetAutomation(string name, int? automationNr, ITester tester);

        string GetAutomationName();

        int? GetAutomationNr();

        void GetAutomationSettings(ITester tester, out bool continuous, out double safezheight, out string name, out Velocity lowspeed, out Velocity maxspeed, out string measurementpictureextension);

        int CountSampleDefinitions();

        void GetSampleDefinition(int counter, out int definitionNr, out string definitionName, out IMethod method, out int? formnr, out long? defaultResultCode, out double? forcerange);

        /// <summary>
        /// Creates the test screen the automation runs in.
        /// </summary>
        void SetBaseControl(IUserRightsEvaluator userRightsEvaluator);

        IAutomationContainerControl GetBaseControl();

        void SetWireDetect(IWireDetect wireDetect, string halconPath, string picturePath);

        void GetWireDetectSettings(out IWireDetect wireDetect, out string halconPath, out string picturePath);

        IMachineParameters GetMachineParameters();

        /// <summary>
        /// True when the given automation bytes differ from the stored ones.
        /// </summary>
        bool CheckIfStorerageIsRequired(byte[] automationtostore);

        void SaveAutomation(byte[] automationtostore);
    }
}
