using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Offers the resolvable errors found during set-up; the operator selects the ones to resolve
    /// (all are selected at first) and confirms. The selection is left in <see cref="SelectedBaseErrors"/>.
    /// </summary>
    public partial class WindowResolveErrors : Window
    {
        /// <summary>
        /// The errors chosen when the dialog was confirmed, in the order of the list; empty otherwise.
        /// </summary>
        public List<BaseError> SelectedBaseErrors { get; private set; } = new List<BaseError>();

        public WindowResolveErrors(Window owner, IList<BaseError> resolvableErrors)
        {
            InitializeComponent();
            Owner = owner;
            listErrors.ItemsSource = resolvableErrors;
            listErrors.SelectAll();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            SelectedBaseErrors = listErrors.Items.Cast<BaseError>().Where(error => listErrors.SelectedItems.Contains(error)).ToList();
            DialogResult = true;
        }
    }
}
