using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A host (e.g. SECS/GEM) that controls the tester remotely and is told how processing goes.
    /// </summary>
    public interface IRemoteHost
    {
        /// <summary>
        /// True when the substrate is unloaded as soon as processing has finished.
        /// </summary>
        bool WhenProcessFinishedUnloadAutomatically { get; }

        void ReportProcessStarted();

        void ReportProcessingCompleted();

        void ReportProcessingStopped();

        void ReportStripIdFail();

        void ReportException(Exception exception);

        /// <summary>
        /// Tells the host which recipe (automation) is selected.
        /// </summary>
        void ReportSelectedRecipe(string recipeName);

        /// <summary>
        /// Tells the host that no recipe is selected any more.
        /// </summary>
        void UnselectRecipe();

        /// <summary>
        /// Tells the host the parameters of a method of the selected recipe.
        /// </summary>
        void ReportMethodParameters(IMethodExport method);

        void ReportRecipeUpdated(string recipeName);

        void ReportRecipeDeleted(string recipeName);
    }
}
