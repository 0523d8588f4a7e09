using System.Drawing;
using Rectangle = iTextSharp.text.Rectangle;

namespace Rentador.Document.Pdf
{
    /// <summary>
    /// Page size and margins in points; the origin of a page is its top left margin corner when
    /// OrigoOnTop, else its bottom left one.
    /// </summary>
    public class PageSettings
    {
        public PageSettings(Rectangle size, float left, float top, float right, float bottom)
        {
            Size = size;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Rectangle Size { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public bool OrigoOnTop { get; set; }

        public PointF GetOrigo()
        {
            return new PointF(Left, OrigoOnTop ? Top : Bottom);
        }
    }
}
