using System.Xml;

namespace Rentador.Document.Pdf
{
    /// <summary>
    /// The XSLT extension object under urn:gjo-func; it keeps the DATA node of the input.
    /// </summary>
    public class ExtensionFunctions
    {
        protected XmlNode data;

        public ExtensionFunctions(XmlNode data)
        {
            this.data = data;
        }
    }
}
