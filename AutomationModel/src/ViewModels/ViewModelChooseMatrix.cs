/*
 * Exposes the parent container's matrix entries for a chooser and preselects the first one, so an
 * item is selected whenever the list is non-empty.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelChooseMatrix : SimpleINotifyPropertyChangedImplementation
    {
        
        private List<MatrixEntry> _matrices;
        public List<MatrixEntry> Matrices
        {
            get
            {
                return _matrices;
            }
            set
            {
                _matrices = value;
                OnPropertyChanged("Matrices");
            }
        }
        

        /// <summary>
        /// No notification is raised for OkEnabled itself, so a binding sees a new value only when
        /// it reads the property again.
        /// </summary>
        public bool OkEnabled { get { return Matrices != null && Matrices.Count > 0; } }

        private MatrixEntry _SelectedItem;

        public MatrixEntry SelectedItem { get { return _SelectedItem; } set { _SelectedItem = value; OnPropertyChanged("SelectedItem"); } }




        public ViewModelChooseMatrix(AutomationEntryContainer parent)
        {
            this.Matrices = parent.MatrixEntries;

            // The null-conditional check leaves SelectedItem null, instead of throwing, when the
            // parent has no matrix list or an empty one.
            if (this.Matrices?.Count > 0)
            {
                this.SelectedItem = Matrices.First();
            }
        }
    }
}
