namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The workholder that holds a leadframe: grippers, mask and vacuum.
    /// </summary>
    public interface IWorkholderForLeadframes
    {
        void ClampGrippers(bool clamp);

        void ClampMask(bool clamp);

        void ClampLeadframeWithVacuum(bool clamp);
    }
}
