using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A module (assembly) that MEF composes: its name, its path relative to the program folder and
    /// the group it is listed under.
    /// </summary>
    public class MEFAssemblyNameAndPath : IXmlSerializable
    {
        public string AssemblyName { get; set; }

        public string RelativePath { get; set; }

        /// <summary>
        /// The group the module is shown in, e.g. "Cameras".
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// The relative paths of all the modules; none for no list.
        /// </summary>
        public static List<string> GetAllRelativePaths(IEnumerable<MEFAssemblyNameAndPath> assemblies)
        {
            return assemblies == null
                ? new List<string>()
                : assemblies.Where(a => !string.IsNullOrEmpty(a.RelativePath)).Select(a => a.RelativePath).ToList();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element the reader is on, up to and including its end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                ReadElement(reader);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the content of the module's element; the caller writes the element itself.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("AssemblyName", AssemblyName ?? string.Empty);
            writer.WriteElementString("RelativePath", RelativePath ?? string.Empty);
            writer.WriteElementString("GroupName", GroupName ?? string.Empty);
        }

        /// <summary>
        /// Reads one child element (the reader is on its start tag) and moves past it; unknown ones are skipped.
        /// </summary>
        protected virtual void ReadElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "AssemblyName":
                    AssemblyName = reader.ReadElementContentAsString();
                    break;
                case "RelativePath":
                    RelativePath = reader.ReadElementContentAsString();
                    break;
                case "GroupName":
                    GroupName = reader.ReadElementContentAsString();
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        public override string ToString()
        {
            return AssemblyName + " (" + RelativePath + ")";
        }
    }
}
