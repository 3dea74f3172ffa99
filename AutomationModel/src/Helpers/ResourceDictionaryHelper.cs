using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace AutomationModel.Helpers
{
    public static class ResourceDictionaryHelper
    {
        /// <summary>
        /// Resourcedictionaries store lot of other information inside, beside the datatemplates needed for
        /// datatemplatebased execution.
        /// Returns an IDictionary with key as string of full namespace class
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static IDictionary<string, DataTemplate> ResourceDictionaryToTypeBasedDictionary(string location)
        {
            var newlookuptemplates = new Dictionary<string, DataTemplate>();
            var resourcedictionary = new ResourceDictionary();
            resourcedictionary.Source = new Uri(location, UriKind.RelativeOrAbsolute);
            
            foreach (var item in resourcedictionary)
            {
                if (item is System.Collections.DictionaryEntry entry && entry.Value is DataTemplate dt && dt.DataType != null)
                {
                    string key = dt.DataType.ToString();
                    // On duplicate DataType the first template met wins.
                    if (!newlookuptemplates.ContainsKey(key))
                    {
                        newlookuptemplates.Add(key, dt);
                    }
                }
            }
            
            return newlookuptemplates;
        }
    }
}
