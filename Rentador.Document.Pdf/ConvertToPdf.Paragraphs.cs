/*
 * Lays paragraph text out on the page, moving the caller's offset by ref so the next element
 * starts after the text. ProcessParagraph stacks a paragraph's pieces one below another, asking
 * SetNewPageIfNeed before each one and redrawing a template on a fresh page.
 * ProcessComplexParagraphWithColumns joins all children into one Phrase and lets iTextSharp's
 * ColumnText flow it through side-by-side columns, starting new pages as they fill.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Rentador.Tools.Conversion;
using Font = iTextSharp.text.Font;

namespace Rentador.Document.Pdf
{
    public partial class ConvertToPdf : IDisposable
    {
        /// <summary>
        /// Sets the pieces of a gd:paragraph (its gd:text and gd:number children, or its own text)
        /// one below the other, starting a new page for a piece that does not fit.
        /// </summary>
        private void ProcessParagraph(XmlNode node, PdfPCell cell, ref TextSettings textSettings, ref OtherSettings otherSettings, ref PointF offset)
        {
            // The paragraph's attributes are applied to a copy, so the caller's settings are left
            // as they were.
            var paragraphSettings = new TextSettings(textSettings);
            GetTextAttributes(ref paragraphSettings, node);
            // Inside a table cell, the whole node goes to the cell in one call, with no stacking
            // or paging.
            if (cell != null)
            {
                ProcessText(node, cell, paragraphSettings, offset);
                return;
            }

            var pieces = node.SelectNodes("gd:text|gd:number", namespaceManager).Cast<XmlNode>().ToList();
            // Pieces are the gd:text and gd:number children, in document order. A node with no
            // element children is itself the only piece. A node with only other element children
            // yields no pieces and draws nothing.
            if (node.SelectNodes("*").Count == 0)
            {
                pieces.Add(node);
            }
            // The sign turns "move away from the origin" into a Y change. With the origin on top,
            // offset.Y 700 and height 12 give 688; with the origin at the bottom, 100 becomes 112.
            float direction = pageSettings.OrigoOnTop ? 1 : -1;
            foreach (XmlNode piece in pieces)
            {
                float height = GetParagraphHeight(piece, paragraphSettings);
                // The template is drawn only when a page break actually happened and one is set.
                // Otherwise the offset stays as SetNewPageIfNeed left it.
                if (SetNewPageIfNeed(ref offset, height) && templateForNewPageInParagraph != null)
                {
                    PointF origo = pageSettings.GetOrigo();
                    ProcessGd(templateForNewPageInParagraph, null, paragraphSettings, otherSettings, origo);
                    offset = new PointF(origo.X + newOrigoForNewPageInParagraph.X, origo.Y - direction * newOrigoForNewPageInParagraph.Y);
                }
                if (piece.Name == "gd:number")
                {
                    ProcessNumber(piece, null, paragraphSettings, otherSettings, offset);
                }
                else
                {
                    ProcessText(piece, null, paragraphSettings, offset);
                }
                offset.Y -= direction * height;
            }
        }

        /// <summary>
        /// Sets the children of the node as one phrase in columns="N" (2) side by side, column-gap
        /// (5 mm) apart, filling each column down to the bottom margin before the next and going
        /// on to new pages.
        /// </summary>
        private void ProcessComplexParagraphWithColumns(XmlNode rootNode, TextSettings textSettings, OtherSettings otherSettings, ref PointF offset)
        {
            GetTextAttributes(ref textSettings, rootNode);
            var phrase = new Phrase();
            foreach (XmlNode childNode in rootNode.ChildNodes)
            {
                if (!(childNode is XmlElement))
                {
                    continue;
                }
                // Each child starts from the paragraph's settings, so one child's attributes do
                // not carry over to the next.
                var childTextSettings = new TextSettings(textSettings);
                GetTextAttributes(ref childTextSettings, childNode);
                Font font = SetTextAttributes(directContent, childTextSettings);
                string text = childNode.Name.Equals("gd:number", StringComparison.Ordinal) ? GetFormattedNumber(childNode, ref otherSettings) : childNode.InnerText;
                phrase.Add(new Chunk(ProcessIgnoredChars(childNode, text), font));
            }

            int columns = GetAttributeValue(rootNode, "columns", 2);
            float gap = NumberConversion.ConvertFromString(GetAttributeValue(rootNode, "column-gap", "5"), NumberDimension.MM, 0f);
            float width = NumberConversion.ConvertFromString(GetAttributeValue(rootNode, "width", "0"), NumberDimension.MM, 0f);
            if (width == 0)
            {
                // A width of 0 means the columns span from the current X to the right margin.
                width = pageSettings.Right - offset.X;
            }
            // For example, width 400, gap 14 and 2 columns give (400 - 14) / 2 = 193 per column.
            float columnWidth = (width - gap * (columns - 1)) / columns;

            var ct = new ColumnText(directContent) { Alignment = textSettings.Alignment, Leading = textSettings.LineSpacing };
            ct.AddText(phrase);
            float lowest = offset.Y;
            int column = 0;
            while (true)
            {
                // The space left runs from the current Y to the bottom margin when the origin is
                // on top, else to the top margin.
                float height = pageSettings.OrigoOnTop ? offset.Y - pageSettings.Bottom : pageSettings.Top - offset.Y;
                float x = offset.X + column * (columnWidth + gap);
                ct.SetSimpleColumn(x, offset.Y, x + columnWidth, offset.Y + height * (pageSettings.OrigoOnTop ? -1 : 1));
                // Go writes as much of the phrase as fits in the column, and HasMoreText reports
                // whether any is left over.
                bool more = ColumnText.HasMoreText(ct.Go());
                // The first column on each page resets lowest; later columns keep the smallest
                // YLine. This leaves offset below the deepest column of the last page.
                lowest = column == 0 ? ct.YLine : Math.Min(lowest, ct.YLine);
                if (!more)
                {
                    break;
                }
                // After the last column on a page, a new page begins and filling restarts at
                // column 0 from the new offset.
                if (++column == columns)
                {
                    NewPageInPageNode(ref offset);
                    column = 0;
                }
            }
            offset.Y = lowest;
        }
    }
}
