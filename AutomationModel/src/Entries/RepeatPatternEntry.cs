/*
 * A pattern repeated NrRepeats times. The repeat count scales GetNrOfRepeats and CountEntries,
 * while execution reuses the base pattern's start-position capture.
 */
using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
	[Serializable]
	public class RepeatPatternEntry : PatternEntry, IAmContainer
	{
		public RepeatPatternEntry()
		{
			CommandType = (byte)ENAutomationCommandTypes.RepeatPattern;
		}
		private int _NrRepeats;
		private bool _RepeatDuringVerify;

		[XmlIgnore] public override string TypeName { get { return Resources.Repeat_pattern; } }
		public int NrRepeats
		{
			get { return _NrRepeats; }
			set
			{
				_NrRepeats = value;
				OnPropertyChanged("NrRepeats");
			}
		}

		public bool RepeatDuringVerify
		{
			get { return _RepeatDuringVerify; }
			set
			{
				_RepeatDuringVerify = value;
				OnPropertyChanged("RepeatDuringVerify");
			}
		}

		public override int GetNrOfRepeats()
		{
			return NrRepeats;
		}

		/// <summary>
		/// Always passes true for useSafeZHeight, whatever the caller supplied, and the error flag
		/// is left at its default.
		/// </summary>
		public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error=false)
		{
         base.Execute(indexedentry, true);
      }

      /// <summary>
      /// The child count is multiplied by NrRepeats, e.g. 3 repeats of 5 entries gives 15, and zero
      /// repeats gives 0.
      /// </summary>
      public override int CountEntries()
		{
			return NrRepeats*base.CountEntries();
		}

		public override string ToString()
		{
			return string.Format("Repeat pattern entry: Name {0}, Description: {1}, Repeats: {2}, Repeat during verify: {3}", Name, Description, NrRepeats, RepeatDuringVerify);
		}
	}
}
