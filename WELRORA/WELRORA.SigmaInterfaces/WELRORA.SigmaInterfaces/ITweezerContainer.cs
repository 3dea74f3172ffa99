using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A driver that offers the tweezers connected to the PC.
    /// </summary>
    public interface ITweezerContainer
    {
        List<ITweezer> GetAll();
    }
}
