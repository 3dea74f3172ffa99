// Stands in for the data layer's barcode parser settings, stored as bytes (XML) in the database.
using System;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// The settings that pick the relevant piece of a scanned barcode.
    /// </summary>
    [Serializable]
    public class BarcodeStringParser
    {
    }
}
