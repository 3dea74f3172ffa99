using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lets the user pick one of the methods (automation methods included) that are not deleted and
    /// not excluded for the tester; the choice is left in <see cref="MethodNr"/>.
    /// </summary>
    public partial class WindowSelectMethod : Window
    {
        /// <summary>
        /// The number of the method chosen in the last dialog; null when it was cancelled.
        /// </summary>
        public static int? MethodNr { get; private set; }

        public WindowSelectMethod(Window owner, ITester tester)
        {
            InitializeComponent();
            Owner = owner;
            Title = CondorSigma.Resources.Method_selection;
            MethodNr = null;

            try
            {
                IDataRepository repository = DataRepository.GetInstance();
                int? testerSettingNr = (tester == null) ? null : repository.TryGetTesterSettingNrFromSerialNr(tester.SerialNumber);
                listMethods.ItemsSource = repository.GetAllMethods(true)
                    .Where(m => !testerSettingNr.HasValue || !repository.IsMethodTesterExcluded(m.METH_MethodNr, testerSettingNr.Value))
                    .OrderBy(m => m.METH_MethodName)
                    .ToList();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Accept();
        }

        private void ListMethods_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Accept();
        }

        private void Accept()
        {
            var method = listMethods.SelectedItem as METH_Methods;
            if (method != null)
            {
                MethodNr = method.METH_MethodNr;
                DialogResult = true;
            }
        }
    }
}
