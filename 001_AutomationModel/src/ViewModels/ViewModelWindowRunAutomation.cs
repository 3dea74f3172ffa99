using AutomationModel.Entries;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Runs an automation in the run window.
    /// </summary>
    public class ViewModelWindowRunAutomation : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelWindowRunAutomation(Automation automation, string startIndex, bool x = true)
        {
        }

        public bool CloseWithoutSave { get; set; }

        public void PerformAutomation()
        {
        }
    }
}
