using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// An error of the equipment or its software modules, with a numeric code: a product's base
    /// (e.g. <see cref="ERROR_BASE_CONDOR_SIGMA"/>) plus the number of the error.
    /// </summary>
    public class WELRORAEquipmentException : WELRORAApplicationException
    {
        /// <summary>
        /// The base of the Condor Sigma's error numbers.
        /// </summary>
        public const int ERROR_BASE_CONDOR_SIGMA = 10000;

        /// <summary>
        /// A file with the MEF modules (extensions) to load cannot be read.
        /// </summary>
        public const int ERROR_MEF_ASSEMBLY_LOAD_EXTENSIONS = 101;

        public WELRORAEquipmentException(string message, Enum errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
