namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A bond tester that a remote host can control.
    /// </summary>
    public interface IRemotelyControllableBondTester
    {
        void UnloadMagazine();
    }
}
