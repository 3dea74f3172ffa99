using System;
using System.Collections.Generic;
using System.IO;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The configuration and state of the machine as the program's parts see it.
    /// </summary>
    public class MachineParameters : IMachineParameters
    {
        private readonly Dictionary<string, ISensorSpecificInfo> _sensorSpecificInfo = new Dictionary<string, ISensorSpecificInfo>();

        public User CurrentUser { get; set; }

        public IEvaluator Evaluator { get; set; }

        public string AdditionalInfoForMeasurement { get; set; }

        /// <summary>
        /// The folder where pictures are kept.
        /// </summary>
        public string PictureDir { get; set; } = Path.GetTempPath();

        /// <summary>
        /// The file type of measurement pictures, without the dot.
        /// </summary>
        public string PictureExtension { get; set; } = "png";

        public string GetPictureExtension()
        {
            return PictureExtension;
        }

        /// <summary>
        /// A new file in the picture folder, named after the current time.
        /// </summary>
        public string SuggestMediaFilename()
        {
            return Path.Combine(PictureDir, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "." + GetPictureExtension());
        }

        /// <summary>
        /// Null for a sensor with no information kept.
        /// </summary>
        public ISensorSpecificInfo GetSensorSpecificInfo(string sensorSerialNumber)
        {
            _sensorSpecificInfo.TryGetValue(sensorSerialNumber, out ISensorSpecificInfo info);
            return info;
        }

        /// <summary>
        /// The sensor information is kept in memory only, so there is nothing to write.
        /// </summary>
        public void SaveSensorSpecificInfo()
        {
        }
    }
}
