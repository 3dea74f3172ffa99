using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AutomationModel.Entries;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Wizards.ViewModels
{
    /// <summary>
    /// One image-processing entry in the wizard: its stored tool to camera offset and the offset the
    /// tester's calibration gives now.
    /// </summary>
    public class ToolCameraOffsetItem : SimpleINotifyPropertyChangedImplementation
    {
        private BaseXYZVector _newOffset;
        private string _message;

        public ToolCameraOffsetItem(IndexedAutomationEntry indexedentry)
        {
            IndexedEntry = indexedentry;
        }

        public IndexedAutomationEntry IndexedEntry { get; }

        public TestImageProcessingEntry Entry { get { return IndexedEntry.Item as TestImageProcessingEntry; } }

        public string Index { get { return IndexedEntry.Index; } }

        public BaseXYZVector CurrentOffset { get { return Entry.ProgrammedToolToCameraOffset; } }

        public BaseXYZVector NewOffset
        {
            get { return _newOffset; }
            set { _newOffset = value; OnPropertyChanged(nameof(NewOffset)); }
        }

        /// <summary>
        /// The serial number of the sensor the new offset belongs to.
        /// </summary>
        public string SensorSerialNr { get; set; }

        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged(nameof(Message)); }
        }
    }

    /// <summary>
    /// Wizard that looks up the present tool to camera offset for each selected image-processing
    /// entry and, when the operator applies it, stores it as the entry's programmed offset.
    /// </summary>
    public class ViewModelUpdateToolCameraOffsets : ViewModelBase
    {
        private readonly Window _window;

        /// <summary>
        /// Entries that are not image-processing entries are left out.
        /// </summary>
        public ViewModelUpdateToolCameraOffsets(Window window, List<IndexedAutomationEntry> entries)
        {
            _window = window;
            Items = entries.Where(e => e?.Item is TestImageProcessingEntry).Select(e => new ToolCameraOffsetItem(e)).ToList();
            InitCommands();
        }

        public List<ToolCameraOffsetItem> Items { get; }

        public ICommand CalculateCommand { get; private set; }

        public ICommand ApplyCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public override void InitCommands()
        {
            CalculateCommand = new RelayCommand(Calculate, $"{nameof(ViewModelUpdateToolCameraOffsets)}.{nameof(Calculate)}");
            ApplyCommand = new RelayCommand(Apply, $"{nameof(ViewModelUpdateToolCameraOffsets)}.{nameof(Apply)}");
            CancelCommand = new RelayCommand(() => _window.Close(), $"{nameof(ViewModelUpdateToolCameraOffsets)}.Cancel");
        }

        /// <summary>
        /// Asks the tester for the offset at each entry's programmed tool position, for the entry's
        /// camera and sensor. An entry whose offset cannot be found keeps no new offset and shows why.
        /// </summary>
        private void Calculate()
        {
            foreach (var item in Items)
            {
                try
                {
                    var entry = item.Entry;
                    Position position = entry.CalculateStartPosition(item.IndexedEntry, true);
                    item.NewOffset = TesterServices.GetToolToCameraOffset(entry.GetTester(), entry.SensorSerialNr, entry.SensorType, entry.ForceRange, entry.StagePosition, position, true, out string sensorSerialNr);
                    item.SensorSerialNr = sensorSerialNr;
                    item.Message = null;
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                    item.NewOffset = null;
                    item.Message = exc.Message;
                }
            }
        }

        /// <summary>
        /// Stores the calculated offsets in their entries and closes the wizard.
        /// </summary>
        private void Apply()
        {
            int nupdated = 0;
            foreach (var item in Items.Where(i => i.NewOffset != null))
            {
                item.Entry.ProgrammedToolToCameraOffset = item.NewOffset;
                item.Entry.SensorSerialNr = item.SensorSerialNr;
                nupdated++;
            }
            Utils.ReportProgress($"{nupdated} of {Items.Count} selected image processing entries have been given the new tool to camera offset");
            _window.Close();
        }
    }
}
