using System.IO;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Reads flags of an executable's PE header (as editbin sets them).
    /// </summary>
    public static class EditBinUtils
    {
        private const ushort ImageFileLargeAddressAware = 0x0020;

        /// <summary>
        /// True when the executable may use more than 2 GB of address space
        /// (IMAGE_FILE_LARGE_ADDRESS_AWARE in the COFF header).
        /// </summary>
        public static bool IsLargeAddressAware(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (reader.ReadUInt16() != 0x5A4D)
                {
                    return false;
                }
                reader.BaseStream.Position = 0x3C;
                int peOffset = reader.ReadInt32();
                reader.BaseStream.Position = peOffset;
                if (reader.ReadUInt32() != 0x00004550)
                {
                    return false;
                }
                // COFF header: machine, sections, time stamp, symbol table, symbols, optional header size, characteristics.
                reader.BaseStream.Position = peOffset + 4 + 18;
                return (reader.ReadUInt16() & ImageFileLargeAddressAware) != 0;
            }
        }
    }
}
