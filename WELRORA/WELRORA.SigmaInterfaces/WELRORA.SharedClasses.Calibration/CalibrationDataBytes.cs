using System.IO;
using System.Xml.Serialization;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// Calibration data as bytes: the object written by the XmlSerializer (UTF-8).
    /// </summary>
    public static class CalibrationDataBytes
    {
        public static byte[] ToBytes(object data)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(data.GetType()).Serialize(stream, data);
                return stream.ToArray();
            }
        }
    }
}
