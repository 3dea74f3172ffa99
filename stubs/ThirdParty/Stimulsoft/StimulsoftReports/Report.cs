// Stand-in for Stimulsoft Reports' report engine (not served by any registry here): a report is its .mrt
// template plus the data registered for it, written out as XML or plain text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace StimulsoftReports
{
    /// <summary>
    /// A report: the template file it was loaded from and named data sources.
    /// </summary>
    public class Report
    {
        private readonly List<KeyValuePair<string, object>> dataSources = new List<KeyValuePair<string, object>>();

        private Report(string templateFile, string template)
        {
            TemplateFile = templateFile;
            Template = template;
        }

        /// <summary>
        /// The .mrt file the report was loaded from.
        /// </summary>
        public string TemplateFile { get; }

        /// <summary>
        /// The template's text.
        /// </summary>
        public string Template { get; private set; }

        /// <summary>
        /// Loads the template <paramref name="templateFile"/>; a missing file throws FileNotFoundException.
        /// </summary>
        public static Report Load(string templateFile)
        {
            return new Report(templateFile, File.ReadAllText(templateFile));
        }

        /// <summary>
        /// Adds the data source <paramref name="name"/>: one object or a list of them.
        /// </summary>
        public void RegData(string name, object data)
        {
            dataSources.Add(new KeyValuePair<string, object>(name, data));
        }

        /// <summary>
        /// Replaces the template and writes it to the template file.
        /// </summary>
        public void SaveTemplate(string template)
        {
            Template = template;
            File.WriteAllText(TemplateFile, template);
        }

        /// <summary>
        /// The data as XML: per data source its items, per item its fields.
        /// </summary>
        public XDocument ToXml()
        {
            var root = new XElement("Report", new XAttribute("Template", Path.GetFileName(TemplateFile ?? string.Empty)));
            foreach (var source in dataSources)
            {
                var element = new XElement("DataSource", new XAttribute("Name", source.Key));
                foreach (var item in Items(source.Value))
                {
                    element.Add(new XElement("Item",
                        Fields(item).Select(field => new XElement("Field", new XAttribute("Name", field.Key), field.Value))));
                }
                root.Add(element);
            }
            return new XDocument(root);
        }

        /// <summary>
        /// The data as text: per data source a heading, per item a line of "field: value" pairs.
        /// </summary>
        public string ToText()
        {
            var text = new StringBuilder();
            text.AppendLine(Path.GetFileNameWithoutExtension(TemplateFile ?? string.Empty));
            foreach (var source in dataSources)
            {
                text.AppendLine().AppendLine(source.Key);
                foreach (var item in Items(source.Value))
                {
                    text.AppendLine(string.Join("; ", Fields(item).Select(field => field.Key + ": " + field.Value)));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes the data to <paramref name="fileName"/>: as plain text for a .txt file, else as XML.
        /// </summary>
        public void Export(string fileName)
        {
            if (string.Equals(Path.GetExtension(fileName), ".txt", StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllText(fileName, ToText());
            }
            else
            {
                ToXml().Save(fileName);
            }
        }

        private static IEnumerable<object> Items(object data)
        {
            if (data is IEnumerable list && !(data is string))
            {
                return list.Cast<object>();
            }
            return new[] { data };
        }

        /// <summary>
        /// A simple value is one field "Value"; an object gives its public readable properties of simple type.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> Fields(object item)
        {
            if (item == null || IsSimple(item.GetType()))
            {
                yield return new KeyValuePair<string, string>("Value", Format(item));
                yield break;
            }

            foreach (var property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0 && IsSimple(property.PropertyType))
                {
                    yield return new KeyValuePair<string, string>(property.Name, Format(property.GetValue(item)));
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static string Format(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
