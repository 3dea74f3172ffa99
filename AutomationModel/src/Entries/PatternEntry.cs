/*
 * Groups entries as a pattern: running it records the tester's current position as the pattern's
 * start. PreparePatternEntry sets the start position and a PatternReference. The image-processing
 * and fiducial position tables are then read from and written to that reference. Before a
 * reference is set, both tables read as null and assignments are dropped.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
	[System.Serializable]
	public class PatternEntry : AutomationContainerWithNameAndDescription, IAmContainer
	{
		public PatternEntry()
		{
			CommandType = (byte)ENAutomationCommandTypes.Pattern;
		}

		public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
		{
			var t = GetTester();
			SetStartPosition(t.GetPosition(true, true));
		}
      public override string ToString()
		{
			return "Pattern entry, Name: " + Name + ", Description: " + Description;
		}

		[XmlIgnore]
		public override string TypeName { get { return Resources.Pattern; } }

		private PatternReference _currentReference;

      /// <summary>
      /// Forwards to the current reference; returns null and ignores the value when none is set.
      /// </summary>
      [XmlIgnore]
      public override Dictionary<string, WELRORA.CondorSigma.TestImageProcessingPosition> TestImageProcessingPositions
      {
         get { return _currentReference?.TestImageProcessingPositions; }
         set {
            if (_currentReference != null)
            {
               _currentReference.TestImageProcessingPositions=value;
            }
         }
      }

      [XmlIgnore]
      public override Dictionary<string, FiducialPosition> FiducialPositions
      {
         get { return _currentReference?.FiducialPositions; }
         set
         {
            if (_currentReference != null)
            {
               _currentReference.FiducialPositions = value;
            }
         }
      }

      /// <summary>
      /// Must run before the position tables are used, since they are stored on the given
      /// reference.
      /// </summary>
      public void PreparePatternEntry(Position position, PatternReference reference)
      {
         SetStartPosition(position);
         _currentReference = reference;

      }
   }
}
