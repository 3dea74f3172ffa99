namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The auto-hook settings of a pull or loop-height test: whether the hook is placed
    /// automatically, along the wire, at the auto-hook z height, and turned clockwise.
    /// </summary>
    public class AutoHookParameters
    {
        public bool EnableAutoHook { get; set; }

        public bool EnablePositionAlongWire { get; set; }

        public bool EnableAutoHookZHeight { get; set; }

        public bool EnableRotateClockwise { get; set; }

        /// <summary>
        /// Copies every setting from source into target.
        /// </summary>
        public static void Copy(AutoHookParameters source, AutoHookParameters target)
        {
            target.EnableAutoHook = source.EnableAutoHook;
            target.EnablePositionAlongWire = source.EnablePositionAlongWire;
            target.EnableAutoHookZHeight = source.EnableAutoHookZHeight;
            target.EnableRotateClockwise = source.EnableRotateClockwise;
        }

        public override string ToString()
        {
            return $"auto hook {EnableAutoHook}, along wire {EnablePositionAlongWire}, z height {EnableAutoHookZHeight}, clockwise {EnableRotateClockwise}";
        }
    }
}
