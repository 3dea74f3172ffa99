/*
 * Forces the active autohook parameters of a run's settings on while a caller's action runs, then
 * puts them back, and supplies active parameters from a pull or loopheight method when the
 * settings have none. WrapAroundOverrule saves the four flags it changes, sets them, runs the
 * action and restores them. SetAutohookForRunsettings fills ActiveAutohookParameters only while it
 * is unset, so calling it first lets WrapAroundOverrule find parameters to change.
 */
using System;
using WELRORA.CondorSigma;

namespace AutomationModel.Helpers
{
    public static class AutohookSettings
    {
        /// <summary>
        /// Temporarily overrides autohook settings based on the given clockwise flag.
        /// </summary>
        public static void WrapAroundOverrule(Action action, RunSettings runsettings, bool clockwise)
        {
            // With a null action or null settings nothing runs at all.
            if (runsettings == null || action == null)
                return;

            var autoHook = runsettings.ActiveAutohookParameters;
            // Without active parameters the action is skipped too, not run unmodified.
            if (autoHook == null)
                return;

            // Store current values
            bool originalEnableAutoHook = autoHook.EnableAutoHook;
            bool originalEnablePositionAlongWire = autoHook.EnablePositionAlongWire;
            bool originalEnableAutoHookZHeight = autoHook.EnableAutoHookZHeight;
            bool originalEnableRotateClockwise = autoHook.EnableRotateClockwise;

            // Set common overridden values
            autoHook.EnableAutoHook = true;
            autoHook.EnablePositionAlongWire = true;
            autoHook.EnableAutoHookZHeight = true;

            // Set clockwise-specific value
            autoHook.EnableRotateClockwise = clockwise;


            // The finally block restores the saved flags even when the action throws, and the
            // exception still reaches the caller.
            try
            {
                action.Invoke();
            }
            finally
            {
                // Restore everything afterward
                autoHook.EnableAutoHook = originalEnableAutoHook;
                autoHook.EnablePositionAlongWire = originalEnablePositionAlongWire;
                autoHook.EnableAutoHookZHeight = originalEnableAutoHookZHeight;
                autoHook.EnableRotateClockwise = originalEnableRotateClockwise;

            }
        }

        public static void SetAutohookForRunsettings(IMethod method, RunSettings runsettings)
        {
            if (method != null && runsettings != null)
            {
                // Parameters that are already set are kept, so repeated calls never replace them.
                if (runsettings.ActiveAutohookParameters == null)
                {
                    // Any other method type leaves ActiveAutohookParameters null.
                    if (method is IMethodPull pullmethod)
                    {
                        runsettings.ActiveAutohookParameters = pullmethod.AutoHookParameters;
                    }
                    else if (method is IMethodLoopheight loopheightmethod)
                    {
                        runsettings.ActiveAutohookParameters = loopheightmethod.AutoHookParameters;
                    }
                }
            }
        }
    }
}
