// Stands in for the HALCON wrapper library WELRORA.HalconVersionIndependent (MVTec HALCON is not available here).
using System.Collections.Generic;

namespace WELRORA.HalconVersionIndependent
{
    /// <summary>
    /// The shape models (name to HALCON model bytes) the shape model management screen works on.
    /// </summary>
    public sealed class ShapeModelDictionarySingleton
    {
        public static ShapeModelDictionarySingleton Instance { get; } = new ShapeModelDictionarySingleton();

        private ShapeModelDictionarySingleton()
        {
        }

        /// <summary>
        /// The dictionary being managed; null when none is set.
        /// </summary>
        public IDictionary<string, byte[]> Dictionary { get; private set; }

        public void SetDictionary(IDictionary<string, byte[]> dictionary)
        {
            Dictionary = dictionary;
        }

        public void ClearDictionary()
        {
            Dictionary = null;
        }
    }
}
