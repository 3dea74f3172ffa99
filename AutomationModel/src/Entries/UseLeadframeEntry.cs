/*
 * Holds the magazine slot settings that a SetLeadframeEntry in the same container reads; executing
 * this entry does nothing. A positive SlotNr names one slot, while the constants
 * cSlotNrRemotelyControlled, cSlotNrSelectDuringRun and cSlotNrAllMagazineSlots, plus -1, choose
 * other modes. The derived flags and the slot choice list are XmlIgnore, so only the stored
 * settings are serialized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
	[Serializable]
	public partial class UseLeadframeEntry : AutomationEntry
	{
		public UseLeadframeEntry() {
			CommandType = (byte)ENAutomationCommandTypes.UseLeadframe;
		}

		[XmlIgnore]
		public override string TypeName { get { return Resources.UseLeadframe; } }

		[XmlIgnore]
		public Dictionary<int, string> SlotNrsItemsSource { get { return GetSlotNrSelectors(); } }

		[XmlIgnore]
		public bool SelectDuringRun { get { return SlotNr == cSlotNrSelectDuringRun; } }

		[XmlIgnore]
		public bool TestAllLeadframes { get { return SlotNr == cSlotNrAllMagazineSlots; } }

		/// <summary>
		/// Defaults to slot 1.
		/// </summary>
		private int _slotNr = 1;
		public int SlotNr {
			get { return _slotNr; }
			// Also notifies the two flags derived from SlotNr, so bound views refresh them with
			// it.
			set {
				if (_slotNr != value)
				{
					_slotNr = value;
					OnPropertyChanged(GetPropertyName(() => SlotNr));
					OnPropertyChanged(GetPropertyName(() => TestAllLeadframes));
					OnPropertyChanged(GetPropertyName(() => SelectDuringRun));
				}
			}
		}

		private bool _useMagazineBasedBookkeeping = false;
		public bool UseMagazineBasedBookkeeping {
			get { return _useMagazineBasedBookkeeping; }
			set {
				if (_useMagazineBasedBookkeeping != value)
				{
					_useMagazineBasedBookkeeping = value;
					OnPropertyChanged(GetPropertyName(() => UseMagazineBasedBookkeeping));
				}
			}
		}

		private int _numberOfSlots = 1;
		public int NumberOfSlots {
			get { return _numberOfSlots; }
			set {
				if (_numberOfSlots != value)
				{
					_numberOfSlots = value;
					OnPropertyChanged(GetPropertyName(() => NumberOfSlots));
				}
			}
		}

		/// <summary>
		/// Applied by SetLeadframeEntry only when EnforceMaxNrOfUnitsToTest is true.
		/// </summary>
		public int MaxNrOfUnitsToTest { get; set; } = int.MaxValue;

		private bool _enforceMaxNrOfUnitsToTest = false;
		public bool EnforceMaxNrOfUnitsToTest {
			get { return _enforceMaxNrOfUnitsToTest; }
			set {
				if (_enforceMaxNrOfUnitsToTest != value)
				{
					_enforceMaxNrOfUnitsToTest = value;
					OnPropertyChanged(GetPropertyName(() => EnforceMaxNrOfUnitsToTest));
				}
			}
		}

		public override void Execute(IndexedAutomationEntry indexedentry,
			bool useSafeZHeight,
			bool error){
			// do nothing, information is used in SetLeadframeEntry
		}

		public override string ToString() {
			return $"Use leadframe entry";
		}

		/// <summary>
		/// Builds a new dictionary on every read. The four special values get labels from
		/// MatrixElementNrToString using the invariant culture, and slots 1 to 100 get their plain
		/// numbers. Dictionary.Add throws on a duplicate key, so the special values must differ
		/// from each other and from 1 to 100.
		/// </summary>
		private Dictionary<int, string> GetSlotNrSelectors() {
			MatrixElementNrToString converter = new MatrixElementNrToString();

			Dictionary<int, string> slotNrSelectors = new Dictionary<int, string>{
				{UseLeadframeEntry.cSlotNrRemotelyControlled, converter.Convert(UseLeadframeEntry.cSlotNrRemotelyControlled, typeof(string), null, CultureInfo.InvariantCulture).ToString()},
				{UseLeadframeEntry.cSlotNrSelectDuringRun, converter.Convert(UseLeadframeEntry.cSlotNrSelectDuringRun, typeof(string), null, CultureInfo.InvariantCulture).ToString()},
				{-1, converter.Convert(-1, typeof(string), null, CultureInfo.InvariantCulture).ToString()},
				{UseLeadframeEntry.cSlotNrAllMagazineSlots, converter.Convert(UseLeadframeEntry.cSlotNrAllMagazineSlots, typeof(string), null, CultureInfo.InvariantCulture).ToString()}
			};
			for (int i = 1; i <= 100; i++) { 
				slotNrSelectors.Add(i, $"{i}");
			}

			return slotNrSelectors;
		}
	}
}
