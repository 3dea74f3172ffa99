using System.ComponentModel.Composition.Hosting;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The program's single context: what the parts of the program share.
    /// </summary>
    public class Context
    {
        private static readonly Context _s_instance = new Context();
        private MachineParameters _machineParameters;

        public static Context GetInstance()
        {
            return _s_instance;
        }

        /// <summary>
        /// Made at first use.
        /// </summary>
        public MachineParameters MachineParameters
        {
            get { return _machineParameters ?? (_machineParameters = new MachineParameters()); }
        }

        /// <summary>
        /// The MEF container the main window composed; null until it has been composed.
        /// </summary>
        public CompositionContainer CompositionContainer { get; set; }
    }
}
