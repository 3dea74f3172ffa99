/*
 * Lists the parent's patterns whose TypeName equals a filter, plus a Create new item, and turns
 * the chosen item into a PatternEntry. NameAndDescription holds only the text shown for each row.
 * GetSelectedEntry either looks an existing pattern up by name in the parent, or builds a new
 * PatternEntry or RepeatPatternEntry with a suggested free name and opens a modal name dialog;
 * cancelling that dialog yields null.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Windows;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public struct NameAndDescription
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ViewModelCreateChoosePattern : SimpleINotifyPropertyChangedImplementation
    {
        private string _filter;
        private AutomationEntryContainer _parent;
        /// <summary>
        /// GetSelectedEntry compares by Name only, so an existing pattern named exactly like
        /// Resources.Create_new is treated as this create-new item.
        /// </summary>
        private NameAndDescription _createnew = new NameAndDescription() { Name = Resources.Create_new };
        public bool SelectOnly
        {
            get
            {
                return _selectOnly;
            }
            set
            {
                if (_selectOnly != value)
                {
                    _selectOnly = value;
                    OnPropertyChanged("SelectOnly");
                }
            }
        }



        private bool _selectOnly = false;
        public PatternEntry SelectedPattern
        {
            get
            {
                return _selectedPattern;
            }
            set
            {
                if (_selectedPattern != value)
                {
                    _selectedPattern = value;
                    OnPropertyChanged("SelectedPattern");
                }
            }
        }

        private PatternEntry _selectedPattern;

        private NameAndDescription _selectedItem;
        public NameAndDescription SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public List<NameAndDescription> NameAndDescriptions { get; set; }

        public ViewModelCreateChoosePattern(AutomationEntryContainer parent, string filter)
        {
            this._filter = filter;
            this._parent = parent;
            this.NameAndDescriptions = new List<NameAndDescription>();
            // With a null parent the list stays empty and SelectedItem keeps the struct default,
            // whose Name is null.
            if (_parent != null)
            {
                var foundpatterns = _parent.PatternEntries.FindAll(p => p.TypeName == _filter);
                if (foundpatterns != null && foundpatterns.Count > 0)
                {
                    foreach (var pattern in foundpatterns)
                    {
                        this.NameAndDescriptions.Add(new NameAndDescription() { Name = pattern.Name, Description = pattern.Description });
                    }
                }
                // SelectOnly is still false here, since it can only be set after construction, so
                // with a parent the create-new item is always listed last and preselected.
                if (!SelectOnly)
                {
                    SelectedItem = _createnew;
                    this.NameAndDescriptions.Add(_createnew);
                }
            }
        }

        public PatternEntry GetSelectedEntry()
        {
            // create a new pattern
            if (SelectedItem.Name == Resources.Create_new)
            {
                // determine what to show as naming suggestion
                string patternOrRepeatPattern = Resources.Pattern_lowercase;
                // Only an exact match with Resources.Repeat_pattern yields a RepeatPatternEntry;
                // any other filter yields a plain PatternEntry.
                if (_filter == Resources.Repeat_pattern)
                {
                    SelectedPattern = new RepeatPatternEntry() { Name = _parent.GetNextAvailableName(Resources.Repeat_pattern) };
                    patternOrRepeatPattern = Resources.RepeatPattern_lowercase;
                }
                else
                {
                    SelectedPattern = new PatternEntry() { Name = _parent.GetNextAvailableName(Resources.Pattern) };
                }

                // ask for validation
                var vme = new ViewModelEditElement(SelectedPattern.Name, patternOrRepeatPattern, _parent.GetUnavailableNames());
                var v = new Views.ViewWindowEditElement(vme);
                v.ShowDialog();
                if (v.DialogResult == true)
                {
                    // On cancel SelectedPattern still holds the new object, but only the OK path
                    // returns it, renamed to the confirmed name.
                    SelectedPattern.Name = vme.SelectedName;
                    return SelectedPattern;
                }
                else
                {
                    return null;
                }
            }
            // return selected pattern
            else
            {
                // The as cast gives null if the entry found under that name is not a PatternEntry.
                return _parent.GetPattern(SelectedItem.Name) as PatternEntry;
            }
        }

    }
}
