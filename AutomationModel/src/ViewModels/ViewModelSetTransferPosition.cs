using AutomationModel.Properties;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Holds the relative position by which the selected entries are shifted. It starts at the
    /// transfer position saved last time; the caller saves the confirmed value again.
    /// </summary>
    public class ViewModelSetTransferPosition : SimpleINotifyPropertyChangedImplementation
    {
        private bool _includeRelativePositions;

        public ViewModelSetTransferPosition(int nrOfItems)
        {
            NrOfItems = nrOfItems;
            TransferPosition = new Position()
            {
                x = Settings.Default.transferPos_x,
                y = Settings.Default.transferPos_y,
                z = Settings.Default.transferPos_z,
                p = Settings.Default.transferPos_p
            };
        }

        /// <summary>
        /// The number of selected entries the position is transferred to.
        /// </summary>
        public int NrOfItems { get; }

        public string TransferMessage { get { return $"{Resources.ViewModelSetTransferPosition_TransferMessage} ({NrOfItems})"; } }

        /// <summary>
        /// The offset added to each selected position; the dialog edits its axes in place.
        /// </summary>
        public Position TransferPosition { get; }

        /// <summary>
        /// Whether entries with relative positions are shifted as well; absolute ones always are.
        /// </summary>
        public bool IncludeRelativePositions
        {
            get { return _includeRelativePositions; }
            set { _includeRelativePositions = value; OnPropertyChanged(nameof(IncludeRelativePositions)); }
        }
    }
}
