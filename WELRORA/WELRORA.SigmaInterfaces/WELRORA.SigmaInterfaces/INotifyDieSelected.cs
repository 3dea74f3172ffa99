namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Told by a wafer map control which die the operator selected.
    /// </summary>
    public interface INotifyDieSelected
    {
        void SelectDie(IDie die);
    }
}
