namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A view of a measurement's pictures in which the operator can select one.
    /// </summary>
    public interface ICanSelectMeasurementImage
    {
        /// <summary>
        /// The full path of the selected picture; null or empty when none is selected.
        /// </summary>
        string SelectedImage();
    }
}
