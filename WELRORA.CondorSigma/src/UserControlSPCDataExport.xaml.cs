/*
 * Binds the export types of the machine parameters to a list once the control has loaded; the
 * parameters come from the shared context when the control is built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lists the SPC data export types composed into the program (the automatic exports).
    /// </summary>
    public partial class UserControlSPCDataExport : UserControl
    {
        private readonly MachineParameters machineParameters;

        public UserControlSPCDataExport()
        {
            InitializeComponent();
            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
        }

        private void UserControlSPCDataExport_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure while reading the types is reported through the common handler, and
                // the list gets no items.
                listExportTypes.ItemsSource = machineParameters.AvailableExportTypes;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
