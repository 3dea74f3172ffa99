/*
 * Holds a display name, a tooltip and an AutomationEntry instance together as one item; all three
 * are plain auto-properties and raise no change notifications.
 */
using AutomationModel.Entries;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class AutomationEntryWithTypeName : SimpleINotifyPropertyChangedImplementation
    {
        public string EntryTypeName { get; set; }
        public string EntryTypeTooltip { get; set; }
        public AutomationEntry NewEntry { get; set; }

        public AutomationEntryWithTypeName()
        {
        }
    }
}
