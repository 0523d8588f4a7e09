// Stand-in: the iTextSharp 5 members that the ConvertToPdf files call and that the served port,
// iTextSharp.LGPLv2.Core, names otherwise or lacks. Each one hands on to the port.
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;

namespace iTextSharp.text.pdf
{
    public static class PdfCompatExtensions
    {
        private static readonly ConditionalWeakTable<PdfPCell, object> cellIds = new ConditionalWeakTable<PdfPCell, object>();

        extension(PdfContentByte content)
        {
            public void SetRGBColorStroke(int red, int green, int blue) => content.SetRgbColorStroke(red, green, blue);
            public void SetRGBColorFill(int red, int green, int blue) => content.SetRgbColorFill(red, green, blue);
            public void ResetRGBColorFill() => content.ResetRgbColorFill();
            public void ResetRGBColorStroke() => content.ResetRgbColorStroke();
        }

        extension(PdfPTable table)
        {
            // The extendFinalRow argument is ignored here, and only ExtendLastRow takes
            // extendLastRows. iTextSharp 5's SetExtendLastRow sets last-row and final-row
            // extension separately.
            public void SetExtendLastRow(bool extendLastRows, bool extendFinalRow) => table.ExtendLastRow = extendLastRows;
            public int getLastCompletedRowIndex() => table.Rows.Count - 1;
        }

        extension(PdfPCell cell)
        {
            public object ID => cellIds.GetValue(cell, key => new object());
        }
    }
}

namespace iTextSharp.text
{
    public static class TextCompatExtensions
    {
        extension(BaseColor)
        {
            public static BaseColor WHITE => BaseColor.White;
            public static BaseColor RED => BaseColor.Red;
        }

        extension(Phrase phrase)
        {
            public bool Add(string text) => phrase.Add(new Chunk(text, phrase.Font));
        }

        extension(Image)
        {
            public static Image GetInstance(System.Drawing.Image image, ImageFormat format)
            {
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, format);
                    return Image.GetInstance(stream.ToArray());
                }
            }
        }
    }
}
