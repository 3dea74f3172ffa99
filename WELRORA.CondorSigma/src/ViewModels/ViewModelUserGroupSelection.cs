/*
 * Bindable view model for picking a user group. It holds no state and adds no members.
 */
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.ViewModels
{
   public class ViewModelUserGroupSelection : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelUserGroupSelection()
        {
        }
    }
}
