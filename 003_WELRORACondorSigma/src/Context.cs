using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The program's single context: what the parts of the program share.
    /// </summary>
    public class Context
    {
        private static readonly Context _s_instance = new Context();
        private IMachineParameters _machineParameters;

        public static Context GetInstance()
        {
            return _s_instance;
        }

        /// <summary>
        /// Made at first use.
        /// </summary>
        public IMachineParameters MachineParameters
        {
            get { return _machineParameters ?? (_machineParameters = new MachineParameters()); }
        }
    }
}
