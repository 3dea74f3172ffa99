using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A remote host asked to run, pause, resume or export the selected automation (recipe) when
    /// that is not possible: none selected, the tester not online-remote, the run aborted, ….
    /// </summary>
    [Serializable]
    public class RemotelyExecutableRecipeException : CondorSigmaException
    {
        public RemotelyExecutableRecipeException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
        }
    }
}
