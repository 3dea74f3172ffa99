namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A tweezer that picks up samples.
    /// </summary>
    public interface ITweezer
    {
        void SanityCheck(string firmwareDirectory);
    }
}
