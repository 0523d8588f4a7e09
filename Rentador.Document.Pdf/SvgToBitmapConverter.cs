using System.Drawing;
using System.IO;
using Svg;

namespace Rentador.Document.BarcodeConverter
{
    /// <summary>
    /// Draws an SVG image into a bitmap of the given size.
    /// </summary>
    public static class SvgToBitmapConverter
    {
        public static Bitmap SvgToBitmap(byte[] svg, int width, int height)
        {
            using (var stream = new MemoryStream(svg))
            {
                return SvgDocument.Open<SvgDocument>(stream).Draw(width, height);
            }
        }
    }
}
