using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;

namespace Rentador.Document.Pdf
{
    /// <summary>
    /// BaseFonts by name, each made once, in code page CP1250 so that Hungarian letters print. The
    /// standard PDF fonts are taken by name; any other name is a font file under the import root.
    /// </summary>
    public class Fonts
    {
        private static readonly string[] standardFonts =
        {
            "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique",
            "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic",
            "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique"
        };

        private readonly Dictionary<string, BaseFont> fonts = new Dictionary<string, BaseFont>();
        private readonly string importRoot;

        public Fonts(string importRoot)
        {
            this.importRoot = importRoot;
        }

        public BaseFont GetFont(string name)
        {
            BaseFont font;
            if (!fonts.TryGetValue(name, out font))
            {
                if (Array.IndexOf(standardFonts, name) >= 0)
                {
                    font = BaseFont.CreateFont(name, BaseFont.CP1250, BaseFont.NOT_EMBEDDED);
                }
                else
                {
                    font = BaseFont.CreateFont(Path.Combine(importRoot ?? string.Empty, name), BaseFont.CP1250, BaseFont.EMBEDDED);
                }
                fonts.Add(name, font);
            }
            return font;
        }
    }
}
