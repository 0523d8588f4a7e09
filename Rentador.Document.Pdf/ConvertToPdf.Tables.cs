/*
 * Builds iTextSharp tables from XML. Table cells read each attribute from the cell node first and
 * then from a default cell node, through GetPdfPTableAttribute and its float, colour and alignment
 * helpers. SetPdfPCellProperties turns one cell node into a PdfPCell with borders, colours,
 * padding and alignment, then fills it through the text, number, import and barcode steps.
 * ProcessVehicleTable builds a plain list table and passes it to ColumnText so it can run over as
 * many pages as needed, moving the caller's offset below it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Rentador.Tools.Conversion;

namespace Rentador.Document.Pdf
{
    public partial class ConvertToPdf : IDisposable
    {
        /// <summary>
        /// The attribute name, else generalName, on node, else the same two on defaultNode.
        /// </summary>
        private XmlAttribute GetPdfPTableAttribute(XmlNode node, XmlNode defaultNode, string name, string generalName)
        {
            // The first node that has either name wins, so a general attribute on the cell beats a
            // specific one on the default node. For example, cell border-width="1" with default
            // border-width-top="2" gives a top width of 1.
            foreach (XmlNode n in new[] { node, defaultNode })
            {
                if (n == null)
                {
                    continue;
                }
                XmlAttribute attr = n.Attributes[name] ?? (generalName == null ? null : n.Attributes[generalName]);
                if (attr != null)
                {
                    return attr;
                }
            }
            return null;
        }

        private float? GetPdfPTableFloatPropertyValue(XmlNode node, XmlNode defaultNode, string name, string generalName, bool zeroIfMissing)
        {
            XmlAttribute attr = GetPdfPTableAttribute(node, defaultNode, name, generalName);
            if (attr == null)
            {
                return zeroIfMissing ? 0 : (float?)null;
            }
            // float.Parse uses the current culture, and a value it cannot read throws
            // FormatException.
            return float.Parse(attr.Value);
        }

        private BaseColor GetPdfPTableColorPropertyValue(XmlNode node, XmlNode defaultNode, string name, string generalName)
        {
            XmlAttribute attr = GetPdfPTableAttribute(node, defaultNode, name, generalName);
            return attr == null ? null : GetColorFromName(attr.Value);
        }

        private int GetAlignHorizontalAttributeValue(XmlNode node, string name, int defaultValue)
        {
            // Matching ignores case; a missing or unknown value returns defaultValue.
            switch (GetAttributeValue(node, name, string.Empty).ToUpper())
            {
                case "LEFT":
                    return Element.ALIGN_LEFT;
                case "CENTER":
                    return Element.ALIGN_CENTER;
                case "RIGHT":
                    return Element.ALIGN_RIGHT;
                case "JUSTIFIED":
                    return Element.ALIGN_JUSTIFIED;
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// A cell of gd:pdftablev2; each attribute comes from the cell node, else from
        /// gd:pdfdefaultcellv2. In the frame modes the cell has no border of its own.
        /// </summary>
        private PdfPCell SetPdfPCellProperties(TextSettings textSettings, OtherSettings otherSettings, PointF offset, PdfPTable table,
            XmlNode cellNode, XmlNode defaultCellNode, bool onlyTableBorder, bool onlyRowBorder)
        {
            // Colspan and rowspan default to 1, and the cast drops any fraction, so "2.7" becomes
            // 2.
            var cell = new PdfPCell
            {
                Colspan = (int)GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "colspan", null, false).GetValueOrDefault(1),
                Rowspan = (int)GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "rowspan", null, false).GetValueOrDefault(1)
            };

            // In the frame modes all four cell borders are zero and no border colours are set.
            if (onlyTableBorder || onlyRowBorder)
            {
                cell.BorderWidth = 0;
            }
            else
            {
                // With zeroIfMissing set, a missing width comes back as 0, so .Value never sees
                // null.
                cell.BorderWidthTop = GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "border-width-top", "border-width", true).Value;
                cell.BorderWidthBottom = GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "border-width-bottom", "border-width", true).Value;
                cell.BorderWidthLeft = GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "border-width-left", "border-width", true).Value;
                cell.BorderWidthRight = GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "border-width-right", "border-width", true).Value;
                cell.BorderColorTop = GetPdfPTableColorPropertyValue(cellNode, defaultCellNode, "border-color-top", "border-color");
                cell.BorderColorBottom = GetPdfPTableColorPropertyValue(cellNode, defaultCellNode, "border-color-bottom", "border-color");
                cell.BorderColorLeft = GetPdfPTableColorPropertyValue(cellNode, defaultCellNode, "border-color-left", "border-color");
                cell.BorderColorRight = GetPdfPTableColorPropertyValue(cellNode, defaultCellNode, "border-color-right", "border-color");
            }

            // Background and padding are set only when given; otherwise the PdfPCell keeps its own
            // defaults.
            BaseColor background = GetPdfPTableColorPropertyValue(cellNode, defaultCellNode, "background-color", null);
            if (background != null)
            {
                cell.BackgroundColor = background;
            }
            float? padding = GetPdfPTableFloatPropertyValue(cellNode, defaultCellNode, "padding", null, false);
            if (padding != null)
            {
                cell.Padding = padding.Value;
            }

            // The cell's own valid value wins, then the default cell's, then left alignment.
            cell.HorizontalAlignment = GetAlignHorizontalAttributeValue(cellNode, "align-horizontal",
                defaultCellNode == null ? Element.ALIGN_LEFT : GetAlignHorizontalAttributeValue(defaultCellNode, "align-horizontal", Element.ALIGN_LEFT));
            // Here a value on the cell, even an unrecognized one, hides the default cell's value;
            // anything other than MIDDLE or BOTTOM means top.
            XmlAttribute vertical = GetPdfPTableAttribute(cellNode, defaultCellNode, "align-vertical", null);
            switch (vertical == null ? string.Empty : vertical.Value.ToUpper())
            {
                case "MIDDLE":
                    cell.VerticalAlignment = Element.ALIGN_MIDDLE;
                    break;
                case "BOTTOM":
                    cell.VerticalAlignment = Element.ALIGN_BOTTOM;
                    break;
                default:
                    cell.VerticalAlignment = Element.ALIGN_TOP;
                    break;
            }

            // The default cell's text attributes are applied first, so the cell's own attributes
            // override them.
            if (defaultCellNode != null)
            {
                GetTextAttributes(ref textSettings, defaultCellNode);
            }
            GetTextAttributes(ref textSettings, cellNode);

            // Children are added in document order. Names other than these four are ignored.
            foreach (XmlNode child in cellNode.ChildNodes)
            {
                switch (child.Name)
                {
                    case "gd:number":
                        // The formatted number is written back into the XML node's InnerText, and
                        // ProcessText then reads it from there.
                        child.InnerText = GetFormattedNumber(child, ref otherSettings);
                        ProcessText(child, cell, textSettings, offset, true);
                        break;
                    case "gd:text":
                        ProcessText(child, cell, textSettings, offset, true);
                        break;
                    case "gd:import":
                        ProcessImport(child, cell, offset);
                        break;
                    case "gd:barcode":
                        ProcessBarcode(child, cell, offset);
                        break;
                }
            }
            return cell;
        }

        /// <summary>
        /// A list table: gd:columns/gd:column give the widths (mm) and the titles, which repeat on
        /// every page; each gd:row's gd:cell texts fill a row.
        /// </summary>
        private void ProcessVehicleTable(XmlNode node, ref PointF offset)
        {
            // The list table starts from the default text settings, not from any inherited ones,
            // and uses one font for all its cells.
            TextSettings textSettings = GetDefaultTextSettings();
            GetTextAttributes(ref textSettings, node);
            iTextSharp.text.Font font = SetTextAttributes(directContent, textSettings);

            var columns = node.SelectNodes("gd:columns/gd:column", namespaceManager).Cast<XmlNode>().ToList();
            // Column widths are read with NumberDimension.MM, and a missing width counts as 0.
            float[] widths = columns.Select(c => NumberConversion.ConvertFromString(GetAttributeValue(c, "width", "0"), NumberDimension.MM, 0f)).ToArray();
            // HeaderRows = 1 makes the title row repeat at the top of each page the table runs
            // onto.
            var table = new PdfPTable(widths.Length) { LockedWidth = true, HeaderRows = 1 };
            table.SetTotalWidth(widths);
            columns.ForEach(c => table.AddCell(new Phrase(c.InnerText, font)));
            // Cells flow row by row across widths.Length slots, whatever gd:row they belong to.
            // With 3 columns, a row of 2 cells lets the next row's first cell take the third slot.
            foreach (XmlNode cell in node.SelectNodes("gd:row/gd:cell", namespaceManager))
            {
                table.AddCell(new Phrase(cell.InnerText, font));
            }

            var ct = new ColumnText(directContent);
            ct.AddElement(table);
            float top = offset.Y;
            while (true)
            {
                // With the origin on top, the space runs from the current Y down to the bottom
                // margin.
                float height = pageSettings.OrigoOnTop ? top - pageSettings.Bottom : pageSettings.Top - top;
                ct.SetSimpleColumn(offset.X, pageSettings.Bottom, offset.X + table.TotalWidth, pageSettings.Bottom + height);
                // The loop ends once ColumnText has written every row; otherwise the rest goes on
                // a new page.
                if (!ColumnText.HasMoreText(ct.Go()))
                {
                    break;
                }
                NewPageInPageNode(ref offset);
                top = offset.Y;
            }
            // The next element starts where the table's last row ended.
            offset.Y = ct.YLine;
        }
    }
}
