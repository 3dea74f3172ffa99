/*
 * Backs a name editor: it holds the proposed name, a heading built from Resources.F1_Edit_name,
 * and a list of names that may not be used, and enables OK only for a non-blank name that is not
 * in that list.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelEditElement : SimpleINotifyPropertyChangedImplementation
    {
        private readonly List<string> _unavailableNames = new List<string>();

        public ViewModelEditElement(string suggestedName, string elementName, IEnumerable<string> unavailableNames = null)
        {
            if (unavailableNames != null)
            {
                _unavailableNames.AddRange(unavailableNames);
            }
            SelectedName = suggestedName;
            ElementName = string.Format(Resources.F1_Edit_name, elementName);
        }

        private string _selectedName;

        /// <summary>
        /// Also raises OkEnabled, which has no setter and depends on SelectedName.
        /// </summary>
        public string SelectedName { get { return _selectedName; } set { _selectedName = value; OnPropertyChanged("SelectedName"); OnPropertyChanged(nameof(OkEnabled)); } }

        /// <summary>
        /// Contains is an exact, case-sensitive comparison, so a name differing from a taken one
        /// only in case or surrounding spaces is accepted.
        /// </summary>
        public bool OkEnabled { get { return !string.IsNullOrWhiteSpace(SelectedName) && !_unavailableNames.Contains(SelectedName); } }
        
        private string _elementName;

        public string ElementName { get { return _elementName; } set { _elementName = value; OnPropertyChanged("ElementName"); } }
    }
}
