/// <summary>
/// Represents the method that receives data from the target.
/// data contains the received data
/// startoffset describes the beginning in the array
/// datalength describes the length of the fixed data part
/// recordno describes the recordnumber for packetoverflowwarnings
/// overflow true if a packetoverflow was detected
/// </summary>
namespace OnlineEvnofen
{
    /// <summary>
    /// Handlers should read only data[startoffset] through data[startoffset + datalength - 1];
    /// bytes outside that range are not the fixed part.
    /// </summary>
    public delegate void DataQueueReceiverDelegate(
		byte[] data,
		uint startoffset, uint datalength, uint recordno, bool overflow);
} 
