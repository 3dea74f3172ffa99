namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Helpers for image files.
    /// </summary>
    public static class UtilsImageConversion
    {
        /// <summary>
        /// Lets the operator choose an image file in the folder, the pattern (e.g. "*.wmf")
        /// offered first; null when he cancels.
        /// </summary>
        public static string GetImageDialog(string initialDirectory, string pattern)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = "Images (" + pattern + ")|" + pattern + "|All images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.wmf;*.emf"
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
