/*
 * Holds a sample number with its last sequence number and an optional grid location.
 */
namespace AutomationModel.Models
{
    public class SampleNumberMatrixLocationModel
    {
        public int SampleNr   { get; set; }
        public int LastSequenceNr { get; set; }

        public int? LocationX { get; set; }
        public int? LocationY { get; set; }
    }
}
