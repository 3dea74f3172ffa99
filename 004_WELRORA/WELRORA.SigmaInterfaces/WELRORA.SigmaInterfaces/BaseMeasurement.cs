using System.Globalization;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// File names of measurement pictures. A picture taken before its measurement is saved gets a
    /// temporary name "TMP_S{sample}_M{measurement}.{extension}" and is renamed once the measurement
    /// has its final name.
    /// </summary>
    public abstract class BaseMeasurement
    {
        private const string TempPrefix = "TMP_S";
        private const string TempMeasurementMarker = "_M";

        public static string SuggestTemporaryMeasurementPictureFilename(int sampleNr, int measurementNr, string extension)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}.{4}", TempPrefix, sampleNr, TempMeasurementMarker, measurementNr, extension);
        }

        /// <summary>
        /// The search pattern (for Directory.GetFiles) of all temporary pictures of a sample.
        /// </summary>
        public static string MeasurementPicturesPatternForTemporaryFiles(int sampleNr, string extension)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}*.{3}", TempPrefix, sampleNr, TempMeasurementMarker, extension);
        }

        /// <summary>
        /// The measurement number in a temporary file name without extension; 0 when there is none.
        /// </summary>
        public static int MeasurementNrFromTempFileName(string fileNameWithoutExtension)
        {
            if (fileNameWithoutExtension == null || !fileNameWithoutExtension.StartsWith(TempPrefix))
            {
                return 0;
            }
            int index = fileNameWithoutExtension.LastIndexOf(TempMeasurementMarker);
            if (index < 0 || !int.TryParse(fileNameWithoutExtension.Substring(index + TempMeasurementMarker.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out int measurementNr))
            {
                return 0;
            }
            return measurementNr;
        }
    }
}
