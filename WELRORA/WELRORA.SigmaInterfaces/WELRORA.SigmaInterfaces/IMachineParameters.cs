using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The machine-wide settings a run takes over: the current user, the evaluator, the folders
    /// of measurements and pictures, how measurement pictures and media files are named, and the
    /// tool counters per sensor.
    /// </summary>
    public interface IMachineParameters
    {
        User CurrentUser { get; }

        IEvaluator Evaluator { get; }

        string AdditionalInfoForMeasurement { get; }

        /// <summary>
        /// The folder of the measurement files.
        /// </summary>
        string ResultsDir { get; }

        /// <summary>
        /// The folder of the measurement pictures.
        /// </summary>
        string PictureDir { get; }

        /// <summary>
        /// The extension (without dot) of measurement pictures, e.g. "png".
        /// </summary>
        string GetPictureExtension();

        /// <summary>
        /// A full path for a new picture or video file.
        /// </summary>
        string SuggestMediaFilename();

        /// <summary>
        /// The tool counter of the sensor with the serial number; null when there is none.
        /// </summary>
        ISensorSpecificInfo GetSensorSpecificInfo(string sensorSerialNumber);

        /// <summary>
        /// Stores the changed tool counters.
        /// </summary>
        void SaveSensorSpecificInfo();
    }
}
