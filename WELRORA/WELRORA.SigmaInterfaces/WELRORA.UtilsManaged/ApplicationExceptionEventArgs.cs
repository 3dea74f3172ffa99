using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The error given to <see cref="Utils.ReportError"/>.
    /// </summary>
    public class ApplicationExceptionEventArgs : EventArgs
    {
        public ApplicationExceptionEventArgs(Exception ex)
        {
            this.ex = ex;
        }

        public Exception ex { get; }
    }
}
