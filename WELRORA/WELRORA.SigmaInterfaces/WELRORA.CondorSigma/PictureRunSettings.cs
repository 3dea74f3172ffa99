using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Pictures of the tested spots when a sample is closed: taken before and/or after the test,
    /// at the test position plus Offset. By default pictures are taken after the test only.
    /// </summary>
    [Serializable]
    public class PictureRunSettings
    {
        public bool PictureBeforeTest { get; set; }

        public bool PictureAfterTest { get; set; } = true;

        public BaseXYZVector Offset { get; set; } = new BaseXYZVector();
    }
}
