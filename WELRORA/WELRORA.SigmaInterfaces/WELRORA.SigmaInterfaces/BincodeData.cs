namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The bincode of one unit of a strip and whether the unit has been tested.
    /// </summary>
    public class BincodeData
    {
        public char Bincode { get; set; }

        public bool IsTested { get; set; }
    }
}
