using System.IO;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The base of the test methods: what all methods share.
    /// </summary>
    public abstract class BaseMethod
    {
        /// <summary>
        /// The image processing (wire detection) the methods use; null when there is none.
        /// </summary>
        public static IWireDetect AOIDetect { get; set; }

        /// <summary>
        /// Writes the method (its settings, with its type) to "&lt;name&gt;.xml" in the directory.
        /// </summary>
        public static void SaveMethod(IMethod method, string directory)
        {
            string fileName = Path.Combine(directory, Utils.mkValidFileName(method.Name, ".xml"));
            File.WriteAllText(fileName, XmlUtils.XmlWriteWithTypeInfo("Method", method));
        }
    }
}
