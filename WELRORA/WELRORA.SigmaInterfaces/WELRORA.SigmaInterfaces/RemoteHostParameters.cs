using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// What a remote host handed over for the next run: its connection and the form to fill in
    /// for new samples.
    /// </summary>
    public class RemoteHostParameters
    {
        /// <summary>
        /// The connection to the host; it may implement IRemoteHost and IRemoteErrorDisplay.
        /// </summary>
        public object RemoteOnline { get; set; }

        public string FormName { get; set; }

        public IDictionary<string, string> FormKeyValuePairs { get; set; }
    }
}
