/*
 * Takes a picture at the tester's current absolute position during a run. With
 * StorePictureForLatestMeasurement set and a sample definition present, the file name comes from
 * the current measurement and the on-screen pictures are refreshed for that sample afterwards.
 * Otherwise, or if that name is empty, the machine parameters suggest a name. Without any name, no
 * picture is taken.
 */
using AutomationModel.Services;
using System;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
	[Serializable]
	public class TakePictureEntry : AutomationEntryWithSampleDefinition
	{
		private bool _storePictureForLatestMeasurement = false;
		[System.Xml.Serialization.XmlIgnore]
		public override string TypeName
		{
			get
			{
				return Resources.TakePicture;
			}
		}

		public bool StorePictureForLatestMeasurement
		{
			get
			{
				return _storePictureForLatestMeasurement;
			}
			set
			{
				if (_storePictureForLatestMeasurement != value)
				{
					_storePictureForLatestMeasurement = value;
					OnPropertyChanged(GetPropertyName(() => StorePictureForLatestMeasurement));
				}
			}
		}

		public override void Execute(IndexedAutomationEntry entry, bool useSafeZHeight = true, bool error = false)
		{
			// The indexed entry is set for the duration of Execute and cleared at the end.
			SetIndexedAutomationEntry(entry);
			ITester tester = GetTester();
			RunSettings runSettings = GetActiveRunSettings();
			string mediafile = null;

			SampleDefinition sampleDefinition = GetSampleDefinition();
			if (StorePictureForLatestMeasurement && sampleDefinition != null)
			{
				mediafile = runSettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(sampleDefinition.GetCurrentSampleNr(), sampleDefinition.CurrentSequenceNrForSampleNr(sampleDefinition.GetCurrentSampleNr()));
			}

			// Also the fallback when the measurement-based name comes back empty.
			if (string.IsNullOrEmpty(mediafile))
			{
				mediafile = GetAutomation()?.AutomationModelServices?.GetMachineParameters()?.SuggestMediaFilename();
			}

			if (!string.IsNullOrEmpty(mediafile))
			{
				TakePictureDuringAutomationService.TakePicture(tester, mediafile, runSettings, tester.GetPosition(false, true));
			}

			if (StorePictureForLatestMeasurement && sampleDefinition != null)
			{
				runSettings.BaseControl.UpdatePicturesOnScreen(sampleDefinition.GetCurrentSampleNr());
			}

			ClearIndexedAutomationEntry();
		}
	}



}
