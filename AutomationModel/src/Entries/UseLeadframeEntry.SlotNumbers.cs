namespace AutomationModel.Entries
{
	public partial class UseLeadframeEntry
	{
		/// <summary>
		/// Special SlotNr values. They match the Row/Column modes of a matrix element (see
		/// MatrixElementNrToString): 0 all, -2 select during run, -4 set remotely; -1 is random.
		/// </summary>
		public const int cSlotNrAllMagazineSlots = 0;
		public const int cSlotNrSelectDuringRun = -2;
		public const int cSlotNrRemotelyControlled = -4;
	}
}
