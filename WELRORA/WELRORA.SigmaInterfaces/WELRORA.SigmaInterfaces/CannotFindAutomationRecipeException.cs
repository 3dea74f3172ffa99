using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// No automation (recipe) matches the barcode or name it was asked for.
    /// </summary>
    public class CannotFindAutomationRecipeException : WELRORAApplicationException
    {
        public CannotFindAutomationRecipeException(string message, SigmaInterfaceApplicationErrors error = SigmaInterfaceApplicationErrors.CannotFindAutomationRecipe)
            : base(message, error)
        {
        }
    }
}
