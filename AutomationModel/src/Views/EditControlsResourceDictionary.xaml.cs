/*
 * Code-behind for a WPF resource dictionary; its constructor adds no setup of its own.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace AutomationModel.Views
{
    public partial class EditControlsResourceDictionary : ResourceDictionary
    {
        public EditControlsResourceDictionary() 
        {
        }
    }
}
