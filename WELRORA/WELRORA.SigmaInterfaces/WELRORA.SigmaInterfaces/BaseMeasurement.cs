using System.Globalization;
using System.IO;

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
        /// "S{sample}_M{measurement}", the name every file of a measurement starts with.
        /// </summary>
        public static string MeasurementName(int sampleNr, int measurementNr)
        {
            return string.Format(CultureInfo.InvariantCulture, "S{0}_M{1}", sampleNr, measurementNr);
        }

        /// <summary>
        /// A free path in the picture folder for a picture of the measurement:
        /// "S{sample}_M{measurement}", then "_" and the additional information when given, then
        /// "_2", "_3", ... when that name is taken. Every picture name of a measurement starts with
        /// the name without additional information, followed by the extension or "_".
        /// </summary>
        public static string SuggestFileName(string pictureDir, int sampleNr, int measurementNr, string extension, string additionalInfo)
        {
            string baseName = MeasurementName(sampleNr, measurementNr);
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                baseName += "_" + additionalInfo;
            }
            string path = Path.Combine(pictureDir, baseName + "." + extension);
            for (int i = 2; File.Exists(path); i++)
            {
                path = Path.Combine(pictureDir, string.Format(CultureInfo.InvariantCulture, "{0}_{1}.{2}", baseName, i, extension));
            }
            return path;
        }

        /// <summary>
        /// The file name of the auto-grading (image processing) result picture of a measurement.
        /// </summary>
        public static string SuggestFileNameHalconMeasurementPicture(int sampleNr, int measurementNr)
        {
            return string.Format(CultureInfo.InvariantCulture, "S{0}_M{1}_autograding.png", sampleNr, measurementNr);
        }

        /// <summary>
        /// The file name of a calibration lift's measurement, e.g. "Measurement_5000mN_Lift3.xml"
        /// for lift 3 at a setpoint of 5 N.
        /// </summary>
        public static string SuggestFileNameMeasurement(int setpointMilliNewton, int liftNr)
        {
            return string.Format(CultureInfo.InvariantCulture, "Measurement_{0}mN_Lift{1}.xml", setpointMilliNewton, liftNr);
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
