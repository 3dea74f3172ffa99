namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The magazine slot to load from holds no leadframe.
    /// </summary>
    public class LeadframeMagazineSlotEmptyException : SubstrateLoadingException
    {
        public LeadframeMagazineSlotEmptyException(int slotNr) : base($"Leadframe magazine slot {slotNr} is empty", SubstrateLoadingErrors.LeadframeMagazineSlotEmpty)
        {
        }
    }
}
