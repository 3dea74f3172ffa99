namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An automation (recipe) as a remote host sees it in the list of recipes.
    /// </summary>
    public class AutomationRecipe
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string Barcode { get; set; }

        /// <summary>
        /// The part of the barcode that selects this recipe.
        /// </summary>
        public string SelectionCriterium { get; set; }
    }
}
