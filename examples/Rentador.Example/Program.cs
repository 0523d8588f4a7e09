using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Rentador.Document.Pdf;

namespace Rentador.Example
{
    /// <summary>
    /// Renders a page description to PDF: description.xml out.pdf, or data.xml template.xslt
    /// out.pdf through the XSLT. Imports are looked up beside the input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: Rentador.Example.exe description.xml out.pdf | data.xml template.xslt out.pdf");
                return 1;
            }
            // The documents are Hungarian: numbers are read and printed in hu-HU.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            var input = new XmlDocument();
            input.Load(args[0]);
            string importRoot = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            using (var converter = new ConvertToPdf(args.Length == 3 ? args[1] : null, importRoot))
            using (MemoryStream pdf = args.Length == 3 ? converter.CreatePdfFromXmlV2(input) : converter.CreatePdfFromXml(input))
            {
                File.WriteAllBytes(args[args.Length - 1], pdf.ToArray());
            }
            return 0;
        }
    }
}
