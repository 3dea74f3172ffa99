/*
 * Dialog that lets the operator pick one of the container's fiducial entries. It returns the
 * picked name, and whether OK confirmed it, through static fields reset at each construction.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AutomationModel.Entries;

namespace AutomationModel.Views
{
    partial class WindowCreateOrSelectFiducial
    {
        /// <summary>
        /// Static so the result stays readable after the window closes; it holds the entry's Name,
        /// not the entry itself.
        /// </summary>
        public static string SelectedFiducial;
        public static bool   SelectionConfirmed;

        public WindowCreateOrSelectFiducial()
        {
            InitializeComponent();
            SelectedFiducial   = null;
            SelectionConfirmed = false;
        }
        public WindowCreateOrSelectFiducial(Window owner, AutomationEntryContainer container):this()
            {
            Owner = owner;
            var fiducials = container.FiducialEntries.ToList();
            this.comboFiducials.ItemsSource = fiducials;
            this.comboFiducials.Visibility = Visibility.Visible;
            // Pre-set to the first name, so an empty list leaves it null. Setting SelectedIndex
            // below raises SelectionChanged, which keeps the field in step with the combo.
            SelectedFiducial = fiducials.FirstOrDefault()?.Name;
            comboFiducials.SelectionChanged += (object s, SelectionChangedEventArgs e) =>
            {
                SelectedFiducial = (comboFiducials.SelectedItem as SetFiducialEntry).Name;
            };
            comboFiducials.SelectedIndex = 0;

            buttonOK.Click += (s, e) =>
            {
                // With no fiducials the name stays null, so OK closes without confirming.
                if (SelectedFiducial != null)
                {
                    SelectionConfirmed = true;
                }
                Close();
            };
            buttonCancel.Click += (s, e) =>
            {
                SelectionConfirmed = false;
                Close();
            };
        }
    }
}
