using AutomationModel.Entries;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Edits the visualisation bounds of an indexed automation.
    /// </summary>
    public class ViewModelSetVisualisationBounds : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelSetVisualisationBounds(IndexedAutomation indexedAutomation)
        {
        }
    }
}
