// Stands in for the data layer's barcode parser settings, stored as bytes (XML) in the database.
using System;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// The settings that pick the relevant piece of a scanned barcode: with a separator the barcode
    /// is first split into fields and field FieldNr (0 = the first) is taken; of that text the
    /// characters from StartIndex (0 = the first) on, Length of them (0 = up to the end). The
    /// default settings take the whole barcode.
    /// </summary>
    [Serializable]
    public class BarcodeStringParser
    {
        public string Separator { get; set; } = string.Empty;

        public int FieldNr { get; set; }

        public int StartIndex { get; set; }

        public int Length { get; set; }

        /// <summary>
        /// The relevant piece of the barcode; empty when the barcode has no such piece.
        /// </summary>
        public string Parse(string barcode)
        {
            string piece = barcode ?? string.Empty;
            if (!string.IsNullOrEmpty(Separator))
            {
                string[] fields = piece.Split(new[] { Separator }, StringSplitOptions.None);
                piece = FieldNr >= 0 && FieldNr < fields.Length ? fields[FieldNr] : string.Empty;
            }
            if (StartIndex < 0 || StartIndex >= piece.Length)
            {
                return StartIndex == 0 ? piece : string.Empty;
            }
            int length = piece.Length - StartIndex;
            if (Length > 0 && Length < length)
            {
                length = Length;
            }
            return piece.Substring(StartIndex, length);
        }
    }
}
