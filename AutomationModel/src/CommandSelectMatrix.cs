namespace AutomationModel
{
    /// <summary>
    /// Matrix selection modes as stored in a matrix element's Row/Column (and a leadframe's SlotNr):
    /// the matrices whose cells the stripmap from the host sets.
    /// </summary>
    public enum CommandSelectMatrix
    {
        MatricesInStripmap = Entries.UseLeadframeEntry.cSlotNrRemotelyControlled
    }
}
