using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// The right of a user group on one element of a user control: whether the element is
    /// visible and enabled. The software keeps one per element; a group stores its own copy.
    /// </summary>
    public class UIAuthorisation : INotifyPropertyChanged
    {
        private Visibility _uaVisibility = Visibility.Visible;
        private bool _uaEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For the XmlSerializer.
        /// </summary>
        public UIAuthorisation()
        {
        }

        public UIAuthorisation(string ucName, string elementName, string ucText, string elementType, string elementText, FrameworkElement element = null)
        {
            UCName = ucName;
            UAName = elementName;
            UCText = ucText;
            UAType = elementType;
            UAText = elementText;
            Element = element;
        }

        /// <summary>
        /// The name of the user control (or window) that holds the element.
        /// </summary>
        public string UCName { get; set; }

        /// <summary>
        /// The text of the user control shown to the user.
        /// </summary>
        public string UCText { get; set; }

        /// <summary>
        /// The name of the element.
        /// </summary>
        public string UAName { get; set; }

        /// <summary>
        /// The type name of the element (e.g. CheckBox).
        /// </summary>
        public string UAType { get; set; }

        /// <summary>
        /// The text of the element shown to the user.
        /// </summary>
        public string UAText { get; set; }

        public Visibility UAVisibility
        {
            get { return _uaVisibility; }
            set { _uaVisibility = value; OnPropertyChanged(nameof(UAVisibility)); }
        }

        public bool UAEnabled
        {
            get { return _uaEnabled; }
            set { _uaEnabled = value; OnPropertyChanged(nameof(UAEnabled)); }
        }

        /// <summary>
        /// The element itself when it is not found by name in the control (e.g. a tab item).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public FrameworkElement Element { get; set; }

        /// <summary>
        /// True for the authorisation of the same element of the same control.
        /// </summary>
        public bool IsSameElement(UIAuthorisation other)
        {
            return other != null && other.UCName == UCName && other.UAName == UAName;
        }

        /// <summary>
        /// Applies the authorisations to the elements of the control (found by name, else the
        /// element given with the authorisation).
        /// </summary>
        public static void SetUIElementsWithAuthorisations(FrameworkElement control, IEnumerable<UIAuthorisation> authorisations)
        {
            if (control == null || authorisations == null)
            {
                return;
            }
            foreach (UIAuthorisation authorisation in authorisations.Where(a => a != null))
            {
                var element = (string.IsNullOrEmpty(authorisation.UAName) ? null : control.FindName(authorisation.UAName) as FrameworkElement) ?? authorisation.Element;
                if (element != null)
                {
                    element.Visibility = authorisation.UAVisibility;
                    element.IsEnabled = authorisation.UAEnabled;
                }
            }
        }

        /// <summary>
        /// One authorisation per element of the control, named after the element; its text is the
        /// element's caption (content text) or, without one, its name.
        /// </summary>
        public static List<UIAuthorisation> AddFrameworkElements(IEnumerable<FrameworkElement> elements, string ucName, string ucText)
        {
            return elements.Where(e => e != null)
                .Select(e => new UIAuthorisation(ucName, e.Name, ucText, e.GetType().Name, ((e as System.Windows.Controls.ContentControl)?.Content as string) ?? e.Name, e))
                .ToList();
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} ({2}): {3}, {4}", UCName, UAName, UAType, UAVisibility, UAEnabled ? "enabled" : "disabled");
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
