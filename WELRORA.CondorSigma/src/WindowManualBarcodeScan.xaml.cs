using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Takes a barcode from a hand scanner (which types it, followed by Enter) or from the
    /// keyboard. The code is left in <see cref="BarcodeScanned"/> when the dialog is confirmed.
    /// </summary>
    public partial class WindowManualBarcodeScan : Window
    {
        /// <summary>
        /// The code entered, without surrounding white space; null until the dialog is confirmed.
        /// </summary>
        public string BarcodeScanned { get; private set; }

        public WindowManualBarcodeScan(Window owner)
        {
            InitializeComponent();
            // An owner that is not shown cannot own a window.
            if (owner != null && owner.IsLoaded)
                Owner = owner;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textInstruction.Text = CondorSigma.Resources.WindowNewSample_PerformingManualBarcodeScan;
            Loaded += (s, e) => textBarcode.Focus();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            string barcode = textBarcode.Text.Trim();
            if (barcode.Length == 0)
            {
                // An empty code is not accepted; the operator scans again or cancels.
                Utils.MessageBoxImpl.MessageBoxShow(this, CondorSigma.Resources.WindowNewSample_ScannedCodeEmpty, CondorSigma.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                textBarcode.Focus();
                return;
            }
            BarcodeScanned = barcode;
            DialogResult = true;
        }
    }
}
