using AutomationModel.Entries;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Lists the automation entry types that can be added to a container.
    /// </summary>
    public class ViewModelWindowChooseAutomationEntryType : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelWindowChooseAutomationEntryType(AutomationEntryContainer parent, IWireDetect wireDetect)
        {
        }

        public static AutomationEntry GetSelectedEntryType()
        {
            return null;
        }
    }
}
