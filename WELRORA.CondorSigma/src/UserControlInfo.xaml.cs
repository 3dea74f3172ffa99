/*
 * A WPF control that can show any element passed to its constructor inside a placeholder from its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    public partial class UserControlInfo : UserControl
    {
        public UserControlInfo()
        {
            InitializeComponent();
        }

        public UserControlInfo(UIElement overview)
            : this()
        {
            // The chained parameterless constructor must run first, because InitializeComponent
            // creates placeHolderOverview.
            placeHolderOverview.Content = overview;
        }
    }
}
