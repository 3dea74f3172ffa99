using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AutomationModel.Entries;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Lets the operator choose the fiducial the second bond (end point) of a test is relative to.
    /// The first entry of the list, "No fiducial", means the end point follows the start point.
    /// </summary>
    public sealed class ViewModelFirstBondSecondBondFiducial : ViewModelBase
    {
        private readonly List<SetFiducialEntry> _fiducials;

        /// <summary>
        /// The current second bond fiducial is preselected; without one, "No fiducial" is.
        /// </summary>
        public ViewModelFirstBondSecondBondFiducial(List<SetFiducialEntry> fiduciallist, SetFiducialEntry firstbondfiducial, SetFiducialEntry secondbondfiducial)
        {
            _fiducials = fiduciallist ?? new List<SetFiducialEntry>();
            FirstBondFiducialName = firstbondfiducial?.Name;
            SecondBondFiducialNames = new List<string> { Resources.ViewModelFirstBondSecondBondFiducial_No_Fiducial };
            SecondBondFiducialNames.AddRange(_fiducials.Select(f => f.Name));
            SelectedIndex = secondbondfiducial == null ? 0 : _fiducials.IndexOf(secondbondfiducial) + 1;
            InitCommands();
        }

        /// <summary>Gets the name of the fiducial of the first bond (start point)</summary>
        public string FirstBondFiducialName { get; private set; }

        /// <summary>Gets the names to choose from, "No fiducial" first</summary>
        public List<string> SecondBondFiducialNames { get; private set; }

        private int _selectedIndex;
        /// <summary>Gets or sets the index of the chosen name in SecondBondFiducialNames</summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    OnPropertyChanged(nameof(SelectedIndex));
                }
            }
        }

        /// <summary>Gets the chosen fiducial; null for "No fiducial"</summary>
        public SetFiducialEntry SecondBondFiducial
        {
            get { return SelectedIndex > 0 && SelectedIndex <= _fiducials.Count ? _fiducials[SelectedIndex - 1] : null; }
        }

        /// <summary>Gets whether the choice was confirmed with OK</summary>
        public bool Confirmed { get; private set; }

        /// <summary>Confirms the choice and closes the window given as parameter</summary>
        public ICommand ConfirmCommand { get; private set; }

        public override void InitCommands()
        {
            ConfirmCommand = new DelegateCommand(x =>
            {
                Confirmed = true;
                (x as Window)?.Close();
            }, nameof(ViewModelFirstBondSecondBondFiducial) + ".Confirm");
        }
    }
}
