using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Datatemplateselector implementation that is currently used in Sigma for edit controls.
    /// </summary>
    public class DataTemplateSelectorForEditControls : DataTemplateSelector
    {
        private IDictionary<string, DataTemplate> _resourcetemplates;

        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate" /> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate" /> or <see langword="null" />. The default value is <see langword="null" />.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Templates are loaded once, on first use, and reused for every later selection.
            if (_resourcetemplates == null)
            {
                string path = Utils.TypeToResourceDirectoryInPackNotation(typeof(Model)) + "/Views/EditControlsResourceDictionary.xaml";
                _resourcetemplates = ResourceDictionaryHelper.ResourceDictionaryToTypeBasedDictionary(path);
            }
            if (container is ContentPresenter presenter)
            {
                System.Type type = presenter.Content?.GetType();
                // Templates are keyed by the full type name of the presented content, so a
                // subclass without its own template is not matched and falls back to the default
                // selection.
                if (type != null && _resourcetemplates.TryGetValue(type.FullName, out DataTemplate datatemplate))
                {
                    return datatemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
