using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Runs automations (recipes) under remote control: a remote host lists, stores, uploads and
    /// deletes recipes, selects one, exchanges its meta data, starts, pauses and resumes it and
    /// reads its result. The tester receives the engine through SetAutomationExecutionEngine.
    /// </summary>
    public interface IRecipeExecutionEngine
    {
        List<AutomationRecipe> GetRecipes();

        void StoreRecipe(string fileName, string recipeName);

        byte[] GetRecipeByName(string recipeName);

        void UploadRecipeToImport(string recipeName, byte[] recipe);

        void DeleteRecipeByName(string recipeName);

        void ClearAllRecipes();

        List<IMethodExport> GetKeyParameters(string recipeName);

        void SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium);

        void ExchangeMetaData(IRemoteOnline remoteOnline, string formName, IDictionary<string, string> metadata);

        void ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters);

        string GetRecipeExecutionResult();

        void PauseSelectedRecipe(IRemoteOnline remoteOnline);

        void ResumeSelectedRecipe(IRemoteOnline remoteOnline);

        string ExportSelectedRecipe();

        /// <summary>
        /// Shows (true) or hides (false) that the automation runs under remote control.
        /// </summary>
        void IndicateAutomationUnderRemoteControl(bool underRemoteControl);
    }
}
