using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// An automation output entry
    /// </summary>
    [Serializable]
    public class OutputEntry : AutomationEntry
    {
        /// <summary>
        /// Desired value of the output
        /// </summary>
        private double _OutputValue;

        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Output; }
        }

        /// <summary>
        /// Gets a value indicating whether the entry may be edited
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Desired general purpose output channel
        /// </summary>
        private ENGeneralPurposeOutPut _OutputChannel = ENGeneralPurposeOutPut.Channel2;

        /// <summary>
        /// Gets or sets the general purpose output channel
        /// </summary>
        public ENGeneralPurposeOutPut OutputChannel
        {
            get
            {
                return _OutputChannel;
            }
            set
            {
                ENGeneralPurposeOutPut val = value;
                if (val != _OutputChannel)
                {
                    _OutputChannel = val;
                    OnPropertyChanged("OutputChannel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the desired channel output value
        /// </summary>
        public double OutputValue
        {
            get
            {
                return _OutputValue;
            }
            set
            {
                double val = value;
                // Values outside 0..1 are ignored silently and the previous value stays, e.g.
                // setting 1.5 leaves OutputValue unchanged.
                if (val != _OutputValue && 0d <= val && val <= 1d)
                {
                    _OutputValue = val;
                    OnPropertyChanged("OutputValue");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the OutputEntry class
        /// </summary>
        public OutputEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.Output;
        }

        /// <summary>
        /// Execute entry, Do general purpose output
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester() as ITester;
            // The channel enum is passed to the tester as its integer value.
            tester.SetGeneralPurposeOutput((int)OutputChannel, OutputValue);
        }

        public override string ToString()
        {
            return $"Output entry, channel {OutputChannel}, value {OutputValue}";
        }
    }
}
