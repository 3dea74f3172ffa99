using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The few moves a settings screen needs: read the position, move to a sensor specific
    /// position, with the joysticks kept out of the way.
    /// </summary>
    public interface ISimpleMoveApi
    {
        /// <summary>
        /// The current position; relative to the start position when isRelative is set.
        /// </summary>
        Position GetPosition(bool isRelative = false, bool includeStartPosition = false, bool bClampPosition = false);

        /// <summary>
        /// Runs the action with the joysticks disabled, and enables them again when they were
        /// enabled before. warning: the operator is warned that the stage is going to move; abort:
        /// the action does not start while an abort is in progress; cancel: the operator may cancel
        /// before the action starts; join: wait for the action to finish (false: it runs in the background).
        /// </summary>
        void WrapAroundJoyStick(Action action, bool warning = false, bool abort = false, bool cancel = false, bool join = true);

        /// <summary>
        /// Moves to a taught position (e.g. initial, unload, clean) via the safe Z height; the
        /// description names it in the log and in errors.
        /// </summary>
        void MoveToSensorSpecificPosition(BaseXYZVector position, string description);
    }
}
