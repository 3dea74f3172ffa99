using System;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A resizable window that shows one element above a Close button. When the window closes the
    /// element is taken out of it, so the same element can be shown again later.
    /// </summary>
    public partial class WindowResizableWithClose : Window
    {
        public WindowResizableWithClose()
        {
            InitializeComponent();
        }

        public WindowResizableWithClose(UIElement content)
            : this()
        {
            contentPlaceHolder.Content = content;
        }

        protected override void OnClosed(EventArgs e)
        {
            contentPlaceHolder.Content = null;
            base.OnClosed(e);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
