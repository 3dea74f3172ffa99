using System;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The barcode parser of the automations: it takes the automation's part out of a scanned
    /// barcode. It is kept Base64-encoded in the machine parameters, as the database reads it.
    /// </summary>
    public class AutomationBarcodeParserData
    {
        private readonly MachineParameters machineParameters;
        private readonly IDataRepository repository;

        /// <summary>
        /// Reads the stored parser; a new one when none is stored.
        /// </summary>
        public AutomationBarcodeParserData(MachineParameters machineParameters)
        {
            this.machineParameters = machineParameters;
            repository = DataRepository.GetInstance();

            string stored = machineParameters.AutomationBarcodeParser;
            Parser = string.IsNullOrEmpty(stored)
                ? null
                : repository.GetBarcodeStringParser(Convert.FromBase64String(stored));
            Parser = Parser ?? new BarcodeStringParser();
        }

        public BarcodeStringParser Parser { get; }

        /// <summary>
        /// The part of the barcode the parser picks.
        /// </summary>
        public string Parse(string barcode)
        {
            return Parser.Parse(barcode);
        }

        /// <summary>
        /// Stores the parser in the machine parameters and hands it to the database, which picks
        /// the automation's part of a barcode with it.
        /// </summary>
        public void Store()
        {
            machineParameters.AutomationBarcodeParser = Convert.ToBase64String(repository.SetBarcodeStringParser(Parser));
        }
    }
}
