namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A tool position to take a picture of, and the file the picture is saved to.
    /// </summary>
    public class PositionAndFilename
    {
        public Position Position { get; set; }

        public string Filename { get; set; }
    }
}
