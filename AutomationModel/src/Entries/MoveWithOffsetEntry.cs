using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using AutomationModel.Helpers;
    using AutomationModel.Services;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// An automation move with offset entry
    /// </summary>
    [Serializable]
    public class MoveWithOffsetEntry : MoveEntry
    {
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Move_with_offset; }
        }

        /// <summary>
        /// Initializes a new instance of the MoveWithOffsetEntry class
        /// </summary>
        public MoveWithOffsetEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.MoveWithOffset;
        }

        /// <summary>
        /// Execute entry, move stage to position
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Whether the safe Z height is used for the move</param>
        /// <param name="error">Not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = false, bool error = false)
        {
            // Unlike the base Execute, this does not set or clear the indexed automation entry,
            // and it does not apply the alignment height adjustment.
            var tester = GetTester() as ITester;
            var activeRunSettings = GetActiveRunSettings();

            SetLogAutomationMessage($"Moving from stage position {tester.CurrentStagePosition} to tool position");

            Parent.ToolPosition(false);

            // The offset comes from the active run settings, usually set by an earlier offset
            // entry; without one the run stops with OffsetNotSet.
            Position offset = this.GetActiveRunSettings().CurrentOffset;
            if (offset == null)
                throw new RunAutomationException("No Offset defined for MoveWithOffset", AutomationApplicationErrors.OffsetNotSet);

            var XYZPos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
            if (XYZPos != null)
            {
                // The offset is added to the calculated target, e.g. a target of (10, 5, 2) with
                // offset (1, 0, -0.5) moves to (11, 5, 1.5).
                TesterServices.GotoPosition(tester, activeRunSettings, Parent.EasyAutomation, this, Position.Add(XYZPos, offset),
                    HighSpeedMove ? activeRunSettings.MaxSpeed : activeRunSettings.LowSpeed,
                    useSafeZHeight, Spread, HomePAxis, true);
            }
        }


        public override string ToString()
        {
            return $"Move with offset entry, {Parameters()}";
        }
    }
}
