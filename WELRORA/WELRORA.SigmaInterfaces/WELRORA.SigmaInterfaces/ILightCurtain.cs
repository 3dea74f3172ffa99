using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The light curtain that guards the working area.
    /// </summary>
    public interface ILightCurtain
    {
        void TurnOn();

        /// <summary>
        /// Prepares the light curtain; it calls detectionFailed when it cannot detect any more.
        /// </summary>
        void Initialize(Action detectionFailed);

        /// <summary>
        /// True when nothing interrupts the light curtain.
        /// </summary>
        bool IsSafe();
    }
}
