using System.Xml.Xsl;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Applies an XSLT style sheet to an XML file.
    /// </summary>
    public static class XsltTransform
    {
        /// <summary>
        /// Writes the result of transforming the XML file with the style sheet to the output file.
        /// </summary>
        public static void ApplyTransform(string xsltFile, string xmlFile, string outputFile)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xsltFile);
            transform.Transform(xmlFile, outputFile);
        }
    }
}
