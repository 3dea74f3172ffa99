using System;
using System.Linq;
using System.Xml.Serialization;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Asks the operator, once when it is executed, which cells to test for every enabled
    /// 'select during run' matrix element of the automation. While such an entry is enabled, the
    /// matrix elements count the chosen cells as their repeats instead of asking again, so the
    /// same cells are used for each leadframe.
    /// </summary>
    [Serializable]
    public class AskMatrixLocationsEntry : AutomationEntry
    {
        public AskMatrixLocationsEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.AskMatrixLocations;
        }

        [XmlIgnore]
        public override string TypeName => Resources.Ask_matrix_locations;

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var elements = GetAutomation()?.GetEntriesOfType<MatrixElementEntry>().Where(e => !e.IsDisabled && e.SelectDuringRun).ToList();
            if (elements == null)
            {
                return;
            }
            foreach (MatrixElementEntry element in elements)
            {
                // Earlier choices are dropped, so the selection dialog opens again for this run.
                element.ResetLocations();
                element.PrepareLocations(false);
            }
        }

        public override string ToString() => "Ask matrix locations entry";
    }
}
