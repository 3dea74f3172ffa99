namespace WELRORA.SharedClasses
{
    /// <summary>
    /// An item of a form field (a value the operator can choose, possibly with an image).
    /// </summary>
    public class FieldItem
    {
        /// <summary>
        /// The directory of the field items' images; the main window sets it at start.
        /// </summary>
        public static string FieldItemImagesPath { get; set; }
    }
}
