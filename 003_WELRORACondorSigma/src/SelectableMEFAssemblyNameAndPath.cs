using System.Xml;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An optional module: composed only when it is selected on this PC.
    /// </summary>
    public class SelectableMEFAssemblyNameAndPath : MEFAssemblyNameAndPath
    {
        public bool IsSelected { get; set; }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString("IsSelected", XmlConvert.ToString(IsSelected));
        }

        protected override void ReadElement(XmlReader reader)
        {
            if (reader.Name == "IsSelected")
            {
                IsSelected = XmlConvert.ToBoolean(reader.ReadElementContentAsString().Trim().ToLowerInvariant());
            }
            else
            {
                base.ReadElement(reader);
            }
        }

        public override string ToString()
        {
            return (IsSelected ? "[x] " : "[ ] ") + base.ToString();
        }
    }
}
