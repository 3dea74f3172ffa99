using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Helpers for the XML the program reads and writes.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// The object as XML: an element with the name, carrying the type of the object in its
        /// "type" attribute, holding the object's own XML (IXmlSerializable) or else what the
        /// XmlSerializer writes for it.
        /// </summary>
        public static string XmlWriteWithTypeInfo(string elementName, object value)
        {
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                WriteWithTypeInfo(writer, elementName, value);
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes the object as in <see cref="XmlWriteWithTypeInfo"/> to the file.
        /// </summary>
        public static void XmlWriteWithTypeInfoFile(string fileName, string elementName, IXmlSerializable value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            using (XmlWriter writer = XmlWriter.Create(fileName, Utils.MyXmlWriterSettings))
            {
                WriteWithTypeInfo(writer, elementName, value);
            }
        }

        /// <summary>
        /// Handles an element a ReadXml does not know (e.g. from a newer version): it is reported,
        /// and with skip the reader is moved to its end tag, so reading goes on after it. With
        /// throwException an XmlException is thrown instead.
        /// </summary>
        public static void HandleUnhandledElement(XmlReader reader, string elementName, Type readingType, bool throwException, bool skip)
        {
            string message = string.Format("{0}: unknown XML element '{1}'", readingType?.Name, elementName);
            if (throwException)
            {
                throw new XmlException(message);
            }
            Trace.WriteLine(message + (skip ? " is skipped" : string.Empty));
            if (skip && reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
                {
                }
            }
        }

        private static void WriteWithTypeInfo(XmlWriter writer, string elementName, object value)
        {
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("type", value.GetType().AssemblyQualifiedName);
            if (value is IXmlSerializable serializable)
            {
                serializable.WriteXml(writer);
            }
            else
            {
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
            }
            writer.WriteEndElement();
        }
    }
}
