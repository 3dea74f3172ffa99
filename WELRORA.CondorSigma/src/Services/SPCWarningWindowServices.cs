using System.Windows;
using WELRORA.SPCModel;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma.Services
{
    /// <summary>
    /// Shows the SPC warnings of the SPC model in a message box.
    /// </summary>
    public class SPCWarningWindowServices : ISPCWarningWindowServices
    {
        public void ShowSPCWarning(Window owner, string warning)
        {
            Utils.MessageBoxImpl.MessageBoxShow(owner, warning, CondorSigma.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
        }
    }
}
