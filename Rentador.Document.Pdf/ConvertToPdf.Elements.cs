/*
 * Renders an XML layout tree of gd: elements onto iTextSharp PDF output, placing text, numbers,
 * images, imported PDF pages, templates and table frames either at absolute coordinates on the
 * current direct content or inside PdfPCell objects. ProcessGd is the recursive dispatcher, and
 * every handler here is reached from it while a PointF cursor moves through sibling elements.
 * Shared instance state ties the calls together: directContent and pageSettings are swapped while
 * a template is built, and pdfTemplates and pdfReaders cache work by key. The node stored for
 * new-page imports is replayed by NewPageInPageNode on each later page break.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Drawing.Imaging;
using System.Text;

using iTextSharp.text;
using iTextSharp.text.pdf;
using Rentador.Document.BarcodeConverter;
using Rentador.Tools.Conversion;


namespace Rentador.Document.Pdf
{
    /// <summary>
    /// Converts and XML to a PDF document, using a supplied XSLT.
    /// </summary>
    public partial class ConvertToPdf : IDisposable
    {
        #region Process GD
        /// <summary>
        /// Walks the children of rootNode in document order and dispatches on element name. The
        /// offset is a local copy, so handlers that change it only move the cursor for later
        /// siblings and never for the caller. A cell is non-null when content should flow into a
        /// table cell instead of being placed by coordinates. Names that no case matches go to
        /// ProcessCommon, which may update the settings for the siblings that follow, and anything
        /// it rejects throws.
        /// </summary>
        private void ProcessGd(XmlNode rootNode, PdfPCell cell, TextSettings textSettings, OtherSettings otherSettings, PointF offset)
        {
            foreach (XmlNode node in rootNode.ChildNodes)
            {

                switch (node.Name)
                {
                    case "gd:import":
                        ProcessImport(node, cell, offset);
                        break;
                    case "gd:text":
                        ProcessText(node, cell, textSettings, offset);
                        break;
                    case "gd:number":
                        ProcessNumber(node, cell, textSettings, otherSettings, offset);
                        break;
                    case "gd:barcode":
                        ProcessBarcode(node, cell, offset);
                        break;
                    case "gd:offerbarcode":
                        ProcessOfferNumberWithBarcode(node, cell, textSettings, offset);
                        break;
                    case "gd:offset":
                        // Children of gd:offset are drawn at the shifted position, but the shift
                        // stays inside the block; the next sibling still uses the unshifted
                        // offset.
                        var newOffset = GetPosition(node, offset);
                        ProcessGd(node, cell, textSettings, otherSettings, newOffset);
                        break;
                    case "gd:pdftable":
                        var tableOffset = GetPosition(node, offset);
                        ProcessPdfGdTable(node, cell, textSettings, otherSettings, tableOffset);
                        break;
                    case "gd:pdftablev2":
                        // Handlers that take offset by ref can move the cursor for all later
                        // siblings, for example after laying out rows that may span pages.
                        ProcessPdfGdTableV2(node, textSettings, otherSettings, ref offset);
                        break;
                    case "gd:block":
                        ProcessGd(node, cell, textSettings, otherSettings, offset);
                        break;
                    case "gd:leader":
                        break;
                    case "gd:static-content":
                        break;
                    case "gd:inline":
                        break;
                    case "gd:layout-master-set":
                        break;
                    case "gd:inline-offset":
                        var y = NumberConversion.ConvertFromString(GetAttributeValue(node, "y", "0"), NumberDimension.Scale, 0f);
                        // SetNewPageIfNeed returns true only when it has started a new page and
                        // reset offset to the new page's origin. In that case only the x shift is
                        // applied, because the y position has already been set by the page break.
                        if (y > 0 && SetNewPageIfNeed(ref offset, y))
                        {
                            offset.X += NumberConversion.ConvertFromString(GetAttributeValue(node, "x", "0"), NumberDimension.Scale, 0f);
                        }
                        else
                        {
                            // Runs when y is zero or negative, or when the element fits, so the
                            // cursor simply moves to the node's position relative to the current
                            // offset.
                            offset = GetPosition(node, offset);
                        }
                        break;
                    case "gd:template":
                        var templateHeight = ProcessTemplate(node, cell, textSettings, otherSettings, offset);
                        // Advances the cursor past the drawn template: downward by lowering Y when
                        // the origin is on top, otherwise by raising Y.
                        offset.Y -= templateHeight * (pageSettings.OrigoOnTop ? 1 : -1);
                        break;
                    case "gd:paragraph_new_page_import":
                        // Stored instead of drawn; NewPageInPageNode imports this node on every
                        // later page break until it is replaced.
                        newPageForParagraphNode = node;
                        break;
                    case "gd:paragraph_new_page_template":
                        templateForNewPageInParagraph = node;
                        // The newx and newy values are stored as the origin to use after a page
                        // break inside a paragraph, together with the template node.
                        newOrigoForNewPageInParagraph.X = NumberConversion.ConvertFromString(GetAttributeValue(node, "newx", "0"), NumberDimension.Scale, 0f);
                        newOrigoForNewPageInParagraph.Y = NumberConversion.ConvertFromString(GetAttributeValue(node, "newy", "0"), NumberDimension.Scale, 0f);
                        break;
                    case "gd:vehicletable":
                        ProcessVehicleTable(node, ref offset);
                        break;
                    case "gd:table":
                        {
                            // The whole table height is measured before any row is drawn, so a
                            // table that does not fit starts on a new page instead of being split.
                            float elementHeight = GetTableHeight(node);
                            SetNewPageIfNeed(ref offset, elementHeight);
                            ProcessGd(node, cell, textSettings, otherSettings, offset);
                            // After the rows are drawn at the pre-table offset, the cursor skips
                            // the full table height for the next sibling.
                            offset.Y -= elementHeight * (pageSettings.OrigoOnTop ? 1 : -1);
                        }
                        break;
                    case "gd:tr":
                        ProcessTableRow(node, cell, textSettings, otherSettings, ref offset);
                        break;
                    case "gd:td":
                        ProcessTableColumn(node, cell, textSettings, otherSettings, ref offset);
                        break;
                    case "gd:borderline":
                        ProcessBorderLine(node, offset);
                        break;
                    case "gd:paragraph":
                        ProcessParagraph(node, cell, ref textSettings, ref otherSettings, ref offset);
                        break;
                    case "gd:complex-paragraph":
                        ProcessComplexParagraph(node, textSettings, otherSettings, ref offset);
                        break;
                    case "gd:complex-paragraph-withcolumns":
                        ProcessComplexParagraphWithColumns(node, textSettings, otherSettings, ref offset);
                        break;
                    case "gd:checkbox":
                        ProcessCheckBox(node, cell, offset);
                        break;
                    case "gd:reset-offset":
                        // Moves the cursor back to the page origin as given by the current
                        // pageSettings; inside a template this is the template's own origin.
                        offset = pageSettings.GetOrigo();
                        break;
                    case "#comment":
                        break;
                    case "#text":
                        break;
                    case "gd:chart":
                        ProcessGDChart(node, cell, offset);
                        break;
                    case "gd:archive-field":
                        ProcessGDArchiveField(node);
                        break;
                    case "gd:clear-archive-fields":
                        ClearArchiveFields();
                        break;
                    default:
                        // ProcessCommon returns false for names it does not handle; because the
                        // settings are passed by ref, any change it makes carries over to the
                        // remaining siblings.
                        if (!ProcessCommon(node, ref textSettings, ref otherSettings))
                        {
                            throw new Exception(string.Format(Resources.UnknownItemInProcessGd, node.Name));
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Checks whether an element of the given height still fits between offset.Y and the page
        /// edge, and breaks the page when it does not. With the origin on top, Y grows downward as
        /// it falls: Y=100, height=80, Bottom=36 gives 20, which is below 36, so a page break
        /// happens. The local newPage flag is true when the element fits; the method returns its
        /// inverse, so true means a page was started and offset was reset.
        /// </summary>
        private bool SetNewPageIfNeed(ref PointF offset, float elementHeight)
        {

            var newPage = false;
            if (pageSettings.OrigoOnTop)
            {
                newPage = offset.Y - elementHeight >= pageSettings.Bottom;
            }
            else
            {
                newPage = offset.Y + elementHeight <= pageSettings.Top;
            }

            if (!newPage)
            {
                NewPageInPageNode(ref offset);
            }

            return !newPage;
        }

        private void NewPageInPageNode(ref PointF offset)
        {
            NewPageInPageNode(ref offset, true);
        }

        /// <summary>
        /// Starts a new page and repositions offset at its content start. The watermark is applied
        /// before NewPage for every layout except Behind, and after it for Behind;
        /// useWaterMark=false skips it entirely. The horizontal position of the old cursor is kept
        /// so that indented content continues at the same x on the new page.
        /// </summary>
        private void NewPageInPageNode(ref PointF offset, bool useWaterMark)
        {

            if (watermarkSettings.Layout != WaterMarkLayout.Behind)
            {
                if (useWaterMark)
                    ApplyWaterMark();
            }

            NewPage();

            if (watermarkSettings.Layout == WaterMarkLayout.Behind)
            {
                if (useWaterMark)
                    ApplyWaterMark();
            }

            var oldOffset = new PointF(offset.X, offset.Y); //save old x, to apply it to new page
            offset = pageSettings.GetOrigo();

            if (newPageForParagraphNode != null)
            {
                // Replays the stored new-page import at the page's left-bottom corner. A null cell
                // makes the image or page be drawn by coordinates.
                ProcessImport(newPageForParagraphNode, null,
                              new PointF(pageSettings.Left, pageSettings.Bottom));

            }

            offset = pageSettings.GetOrigo();

            PdfTemplate template = null;
            // A cached "header" template is stamped on every new page. With the origin on top it
            // is drawn under the top edge and the cursor starts below it. Otherwise it is drawn at
            // the origin and the cursor moves up past it.
            if (pdfTemplates.TryGetValue("header", out template))
            {
                if (pageSettings.OrigoOnTop)
                {
                    offset.Y -= template.Height;
                }

                directContent.AddTemplate(template, offset.X, offset.Y);

                if (!pageSettings.OrigoOnTop)
                {
                    offset.Y += template.Height;
                }
            }
            offset.X = oldOffset.X;
        }


        /// <summary>
        /// Renders a node's children into a reusable PdfTemplate instead of the page. directContent
        /// and pageSettings are swapped for a canvas the size of the template, so coordinates
        /// inside start from the template's own origin. Both are restored afterwards, and this
        /// order matters: if they were not restored, later elements would be drawn into the
        /// template or measured against its bounds.
        /// </summary>
        private PdfTemplate CreateTemplateFromXml(XmlNode node, PdfPCell cell, TextSettings textSettings, OtherSettings otherSettings)
        {
            var oldDirectContent = directContent;

            var width = GetTemplateWidth(node);
            var height = GetTemplateHeight(node);

            var oldPageSettings = pageSettings;

            var r = new iTextSharp.text.Rectangle(0, 0, width, height);
            pageSettings = new PageSettings(r, 0, height, width, 0)
            {
                OrigoOnTop = pageSettings.OrigoOnTop
            };

            PointF offset = pageSettings.GetOrigo();

            var template = directContent.CreateTemplate(width, height);
            directContent = template;

            ProcessGd(node, cell, textSettings, otherSettings, offset);
            directContent = oldDirectContent;

            pageSettings = oldPageSettings;
            return template;
        }

        /// <returns>Elementheight</returns>
        private float ProcessTemplate(XmlNode node, PdfPCell cell, TextSettings textSettings, OtherSettings otherSettings, PointF offset)
        {
            PdfTemplate template = null;
            string id = GetAttributeValue(node, "id", string.Empty);
            if (!pdfTemplates.TryGetValue(id, out template))
            {
                template = CreateTemplateFromXml(node, cell, textSettings, otherSettings);
                pdfTemplates.Add(id, template);
            }

            var pos = GetPosition(node, offset);
            if (pageSettings.OrigoOnTop)
            {
                pos.Y -= template.Height;
            }

            directContent.AddTemplate(template, pos.X, pos.Y);
            return template.Height;
        }

        private void ProcessPdfGdTable(XmlNode parentNode, PdfPCell parentCell, TextSettings textSettings, OtherSettings otherSettings, PointF offset)
        {
            // Each gd:column width is converted and passed to PdfPTable.SetWidths, which treats
            // the values as relative proportions, not absolute sizes. For example, widths 1 and 3
            // give columns of 25% and 75% of the table width.
            var columnNodes = parentNode.SelectNodes("gd:columns/gd:column", namespaceManager);
            var columnCount = columnNodes.Count;

            var columnsWidths = new Int32[columnCount];

            int index = 0;
            foreach (XmlNode colNode in columnNodes)
            {
                columnsWidths[index++] = NumberConversion.ConvertFromString(GetAttributeValue(colNode, "width", "0"), NumberDimension.Scale, 0);
            }
            var table = new PdfPTable(columnCount);
            table.SetWidths(columnsWidths);

            foreach (XmlNode childNode in parentNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "gd:columns":
                        break;
                    case "gd:cell":
                        // Each gd:cell becomes a PdfPCell filled in place; the table places cells
                        // in column order and wraps to a new row when a row is full, taking
                        // rowspan and colspan into account.
                        PdfPCell cell = new PdfPCell();

                        foreach (XmlAttribute attribute in childNode.Attributes)
                        {
                            switch (attribute.Name)
                            {
                                case "rowspan":
                                    cell.Rowspan = Convert.ToInt32(attribute.InnerText);
                                    break;
                                case "colspan":
                                    cell.Colspan = Convert.ToInt32(attribute.InnerText);
                                    break;
                                case "border-width":
                                    cell.BorderWidth = NumberConversion.ConvertFromString(attribute.InnerText, NumberDimension.Scale, 0f);
                                    break;
                            }
                        }

                        // The offset is PointF.Empty because content given a non-null cell is
                        // added to that cell and not positioned by coordinates.
                        ProcessGd(childNode, cell, textSettings, otherSettings, PointF.Empty);
                        table.AddCell(cell);
                        break;
                    default:
                        if (!ProcessCommon(childNode, ref textSettings, ref otherSettings))
                        {
                            throw new Exception(string.Format(Resources.UnknownItemInProcessGdTable, childNode.Name, parentNode.Name));
                        }
                        break;
                }
            }
            // The finished table goes to AddElement with the parent cell, which may be null at top
            // level.
            this.AddElement(parentCell, table);
        }

        /// <summary>
        /// Draws one gd:tr at the cursor and then moves the cursor to the start of the next row.
        /// The height is negated when the origin is on top, so adding it moves downward. For
        /// example, Y=700 with height 20 gives Y=680 for the next row. The border-width default of
        /// -1 marks an absent border, so a frame is drawn only when a border width or a background
        /// color is given. X is restored so that each row starts at the same left edge, even though
        /// the gd:td children advance x.
        /// </summary>
        private void ProcessTableRow(XmlNode rowNode, PdfPCell cell, TextSettings textSettings, OtherSettings otherSettings, ref PointF offset)
        {
            var newPosition = new PointF(offset.X, offset.Y);

            var elementHeight = NumberConversion.ConvertFromString(GetAttributeValue(rowNode, "height", "0"), NumberDimension.Scale, 0);
            var elementBorderWidth = NumberConversion.ConvertFromString(GetAttributeValue(rowNode, "border-width", "-1"), NumberDimension.Scale, 0);
            var elementBkgColor = GetAttributeValue(rowNode, "backrgound-color", string.Empty);

            if (pageSettings.OrigoOnTop)
            {
                elementHeight *= -1;
            }

            if (elementBorderWidth > -1 || !String.IsNullOrEmpty(elementBkgColor))
            {
                var rowWidth = GetTableWidth(rowNode);
                this.ApplyTableFrame(elementBorderWidth, elementBkgColor, offset, rowWidth, elementHeight);
            }

            ProcessGd(rowNode, cell, textSettings, otherSettings, offset);
            offset.X = newPosition.X;
            offset.Y = newPosition.Y + elementHeight;
        }

        /// <summary>
        /// Draws one gd:td and then moves the cursor right by the column width, keeping Y, so the
        /// next cell sits beside this one. For example, X=50 with width 120 gives X=170.
        /// </summary>
        private void ProcessTableColumn(XmlNode columnNode, PdfPCell cell, TextSettings textSettings, OtherSettings otherSettings, ref PointF offset)
        {
            var newPosition = new PointF(offset.X, offset.Y);

            var elementWidth = NumberConversion.ConvertFromString(GetAttributeValue(columnNode, "width", "0"), NumberDimension.Scale, 0);
            var elementBorderWidth = NumberConversion.ConvertFromString(GetAttributeValue(columnNode, "border-width", "-1"), NumberDimension.Scale, 0);
            var elementBkgColor = GetAttributeValue(columnNode, "backrgound-color", string.Empty);

            if (elementBorderWidth > -1 || !String.IsNullOrEmpty(elementBkgColor))
            {
                // A column has no height of its own, so its frame uses the height of the nearest
                // enclosing gd:tr, found by walking up the parents.
                var rowNode = columnNode;
                while (rowNode.Name != "gd:tr")
                {
                    rowNode = rowNode.ParentNode;
                }

                var rowHeight = NumberConversion.ConvertFromString(GetAttributeValue(rowNode, "height", "0"), NumberDimension.Scale, 0);
                if (pageSettings.OrigoOnTop)
                {
                    rowHeight *= -1;
                }

                this.ApplyTableFrame(elementBorderWidth, elementBkgColor, offset, elementWidth, rowHeight);
            }

            ProcessGd(columnNode, cell, textSettings, otherSettings, offset);
            offset.X = newPosition.X + elementWidth;
            offset.Y = newPosition.Y;
        }

        /// <summary>
        /// Draws selected edges of a frame sized by the parent row. The width is taken from the
        /// parent, and the height from the parent when it is a gd:tr, otherwise from the
        /// grandparent. All requested edges are added to one path and drawn with a single Stroke
        /// call. The line width and stroke color set here remain on directContent afterwards.
        /// </summary>
        private void ProcessBorderLine(XmlNode cellNode, PointF offset)
        {
            var rowNode = cellNode.ParentNode;

            float tableWidth = GetTableWidth(rowNode);
            float tableHeight = GetTableHeight(rowNode.Name.Equals("gd:tr") ? rowNode : rowNode.ParentNode);
            if (pageSettings.OrigoOnTop)
            {
                tableHeight *= -1;
            }

            this.directContent.SetLineWidth(NumberConversion.ConvertFromString(GetAttributeValue(cellNode, "border-width", "0"), NumberDimension.Scale, 0));
            var borderColorName = GetAttributeValue(cellNode, "border-color", string.Empty);
            if (!String.IsNullOrEmpty(borderColorName))
            {
                var color = GetColorFromName(borderColorName);
                this.directContent.SetRGBColorStroke(color.R, color.G, color.B);
            }

            if (GetAttributeValue(cellNode, "on-top", false))
            {
                this.directContent.MoveTo(offset.X, offset.Y);
                this.directContent.LineTo(offset.X + tableWidth, offset.Y);
            }
            if (GetAttributeValue(cellNode, "on-bottom", false))
            {
                this.directContent.MoveTo(offset.X, offset.Y + tableHeight);
                this.directContent.LineTo(offset.X + tableWidth, offset.Y + tableHeight);
            }
            if (GetAttributeValue(cellNode, "on-left", false))
            {
                this.directContent.MoveTo(offset.X, offset.Y);
                this.directContent.LineTo(offset.X, offset.Y + tableHeight);
            }
            if (GetAttributeValue(cellNode, "on-right", false))
            {
                this.directContent.MoveTo(offset.X + tableWidth, offset.Y);
                this.directContent.LineTo(offset.X + tableWidth, offset.Y + tableHeight);
            }
            
            this.directContent.Stroke();
        }

        /// <summary>
        /// Outlines, and optionally fills, a rectangle whose corner is at offset. The rowHeight is
        /// already signed by the caller, so the rectangle extends up or down to match the page's
        /// origin. When borderWidth is -1, callers always pass a background color, so that branch
        /// draws a 1-point edge in the fill color. With a real border width the current stroke
        /// color is used.
        /// </summary>
        private void ApplyTableFrame(float borderWidth, string bkgColorName, PointF offset, float columnWidth, float rowHeight)
        {
            var bkgColor = GetColorFromName(bkgColorName);

            if (borderWidth > -1)
            {
                this.directContent.SetLineWidth(borderWidth);
            }
            else
            {
                this.directContent.SetLineWidth(1);
                this.directContent.SetRGBColorStroke(bkgColor.R, bkgColor.G, bkgColor.B);
            }

            this.directContent.MoveTo(offset.X, offset.Y);
            this.directContent.LineTo(offset.X + columnWidth, offset.Y);
            this.directContent.LineTo(offset.X + columnWidth, offset.Y + rowHeight);
            this.directContent.LineTo(offset.X, offset.Y + rowHeight);
            this.directContent.LineTo(offset.X, offset.Y);

            // Without a background only the outline is stroked. Otherwise the path is closed,
            // filled and stroked in one operation, and the fill color is then reset so that later
            // text is not drawn in the background color.
            if (String.IsNullOrEmpty(bkgColorName))
            {
                this.directContent.Stroke();
            }
            else 
            {
                this.directContent.SetRGBColorFill(bkgColor.R, bkgColor.G, bkgColor.B);
                this.directContent.ClosePathFillStroke();
                this.directContent.ResetRGBColorFill();
            }
        }

        /// <summary>
        /// Returns null for an empty name. A value starting with # is passed to ColorConverter as a
        /// 0x hexadecimal number, and any other value is looked up as a named System.Drawing color.
        /// </summary>
        private static BaseColor GetColorFromName(string colorName)
        {
            if (String.IsNullOrEmpty(colorName))
            {
                return null;
            }
            if (colorName.StartsWith("#"))
            {
                var converter = new System.Drawing.ColorConverter();
                var color = (System.Drawing.Color)converter.ConvertFromString("0x" + colorName.Substring(1));
                return new BaseColor(color);
            }
            else
            {
                var color = System.Drawing.Color.FromName(colorName);
                return new BaseColor(color);
            }
        }

        /// <summary>
        /// Finds the largest font size that fits the node's text on one line within width. It
        /// starts at the configured size and lowers it by 0.2 until the effective string width
        /// fits. For example, text 110 wide at size 10 in a 100-wide box scales to about 99 at size
        /// 9.0, so 9.0 is returned. It measures the raw InnerText and leaves the tried font and
        /// size set on directContent.
        /// </summary>
        private float GetFontSizeForCompressedText(XmlNode node, TextSettings textSettings, float width)
        {
            float elementSize = textSettings.Size;
            SetTextAttributes(this.directContent, textSettings);
            while (true)
            {
                this.directContent.SetFontAndSize(textSettings.BaseFont, elementSize);

                if (this.directContent.GetEffectiveStringWidth(node.InnerText, true) <= width)
                {
                    break;
                }
                elementSize -= 0.2f;
            }
            return elementSize;
        }

        /// <summary>
        /// Renders a text node either at absolute coordinates on directContent, when cell is null,
        /// or into the given cell. Before drawing, node attributes override a local copy of the
        /// text settings, and placeholders are replaced. Absolute placement uses one of four
        /// methods: a single aligned line, one character per fixed-width slot, a single line shrunk
        /// to a width, or a wrapped ColumnText box.
        /// </summary>
        private void ProcessText(XmlNode node, PdfPCell cell, TextSettings textSettings, PointF offset, bool doNotUseParagraph = false)
        {
            if (string.IsNullOrEmpty(node.InnerText))
            {
                return;
            }
            GetTextAttributes(ref textSettings, node);

            var font = SetTextAttributes(directContent, textSettings);

            var elementContent = node.InnerText;

            //Process replace of content
            elementContent = ProcessCdv(node, elementContent);
            elementContent = ProcessIgnoredChars(node, elementContent);

            // The page number is inserted as it is at the moment this element is processed.
            elementContent = elementContent.Replace("$PAGENUMBER$", currentPageNumber.ToString());

            if (cell == null)
            {
                var position = GetPosition(node, offset);

                var widthUndefined = false;
                var elementWidthStr = GetAttributeValue(node, "width", "0", ref widthUndefined);
                var phrase = new Phrase(elementContent, font);
                // Without a width the text is not wrapped; it is drawn as one line, or character
                // by character when fix-char-space is given.
                if (widthUndefined)
                {
                    var fixedCharSpaceUndefined = false;
                    var elementFixedCharSpaceStr = GetAttributeValue(node, "fix-char-space", "0", ref fixedCharSpaceUndefined);
                    if (fixedCharSpaceUndefined)
                    {
                        if (node.Name.Equals("gd:number", StringComparison.Ordinal)
                            && node.ParentNode.Name.Equals("gd:paragraph", StringComparison.Ordinal))
                        {
                            // A number inside a paragraph is shifted by the paragraph height, with
                            // the sign set by the origin side, and aligned to the bottom so it
                            // lines up with the paragraph's text baseline.
                            float paragraphHeight = this.GetParagraphHeight(node, textSettings);
                            if (pageSettings.OrigoOnTop)
                            {
                                paragraphHeight *= -1;
                            }
                            ColumnText.ShowTextAligned(directContent, textSettings.Alignment + PdfPCell.ALIGN_BOTTOM, phrase,
                                                       position.X, position.Y + paragraphHeight, textSettings.Rotation);
                        }
                        else
                        {
                            ColumnText.ShowTextAligned(directContent, textSettings.Alignment, phrase,
                                                       position.X, position.Y, textSettings.Rotation);
                        }

                    }
                    else
                    {
                        var elementFixedCharSpace =
                            NumberConversion.ConvertFromString(elementFixedCharSpaceStr, NumberDimension.Scale, 0f);

                        // Each character is centered in its own slot spaced elementFixedCharSpace
                        // apart. For right alignment the loop runs from the last character
                        // leftward, so the position marks the last slot. For example, "123" with
                        // spacing 5 at X=100 puts 3 at 100, 2 at 95 and 1 at 90.
                        if (textSettings.Alignment == PdfPCell.ALIGN_RIGHT)
                        {
                            for (int i = elementContent.Length - 1; i >= 0; i--)
                            {
                                phrase = new Phrase(elementContent.Substring(i, 1), font);
                                ColumnText.ShowTextAligned(directContent, PdfPCell.ALIGN_CENTER, phrase,
                                                           position.X, position.Y, textSettings.Rotation);
                                position.X -= elementFixedCharSpace;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < elementContent.Length; i++)
                            {
                                phrase = new Phrase(elementContent.Substring(i, 1), font);
                                ColumnText.ShowTextAligned(directContent, PdfPCell.ALIGN_CENTER, phrase,
                                                           position.X, position.Y, textSettings.Rotation);
                                position.X += elementFixedCharSpace;
                            }
                        }
                    }
                }
                else
                {
                    var elementWidth = NumberConversion.ConvertFromString(elementWidthStr, NumberDimension.Scale, 0f);

                    if (GetAttributeValue(node, "compress", false))
                    {
                        // Only the phrase's font size is changed; the text is still drawn on a
                        // single line at the position.
                        phrase.Font.Size = this.GetFontSizeForCompressedText(node, textSettings, elementWidth);

                        if (node.Name.Equals("gd:text", StringComparison.Ordinal)
                            && node.ParentNode.Name.Equals("gd:paragraph", StringComparison.Ordinal))
                        {
                            position.Y -= (pageSettings.OrigoOnTop ? 1 : -1) * this.GetParagraphHeight(node, textSettings);
                        }
                        ColumnText.ShowTextAligned(directContent, textSettings.Alignment, phrase, position.X, position.Y, textSettings.Rotation);
                    }
                    else
                    {
                        var column = new ColumnText(directContent);
                        float elementHeight;
                        // Text belonging to a paragraph takes its box height from
                        // GetParagraphHeight and uses the first-line indent. Other text uses its
                        // own height attribute, which is 0 when absent.
                        if ((node.Name.Equals("gd:paragraph", StringComparison.Ordinal))
                            || ((node.Name.Equals("gd:text", StringComparison.Ordinal) || node.Name.Equals("gd:number", StringComparison.Ordinal))
                               && node.ParentNode.Name.Equals("gd:paragraph", StringComparison.Ordinal)))
                        {
                            elementHeight = this.GetParagraphHeight(node, textSettings);
                            column.Indent = textSettings.firstLineIndent;
                        }
                        else
                        {
                            elementHeight = NumberConversion.ConvertFromString(GetAttributeValue(node, "height", "0"), NumberDimension.Scale, 0f);
                        }

                        // Negating the height makes the column box extend downward from the
                        // position when the origin is on top.
                        if (pageSettings.OrigoOnTop)
                        {
                            elementHeight *= -1;
                        }

                        column.SetSimpleColumn(position.X, position.Y, position.X + elementWidth, position.Y + elementHeight);
                        column.Alignment = textSettings.Alignment;
                        column.Leading = textSettings.LineSpacing;
                        column.AddText(phrase);
                        column.Go();
                    }
                }
            }
            else
            {
                // By default each text node becomes its own Paragraph element in the cell, with
                // its own alignment.
                if (!doNotUseParagraph)
                {
                    var paragraph = new Paragraph(elementContent, font);
                    paragraph.Alignment = textSettings.Alignment;
                    cell.AddElement(paragraph);
                }
                else
                {
                    // In this mode text nodes are joined into the cell's single Phrase. A space is
                    // inserted unless the existing content ends in a newline, and the following
                    // lines are indented 6 units more than the first line. Only the first chunk of
                    // the new phrase is appended.
                    elementContent = elementContent.Replace("$NBSP$", _nonBreakableSpace.ToString());
                    var phrase = cell.Phrase;
                    var newPhrase = new Phrase(elementContent, font);

                    cell.SetLeading(textSettings.LineSpacing, 0);
                    if (textSettings.firstLineIndent != 0)
                    {
                        cell.Indent = textSettings.firstLineIndent;
                        cell.FollowingIndent = cell.Indent + 6;
                    }


                    cell.UseAscender = true;
                    cell.UseDescender = true;

                    if (phrase == null)
                    {
                        phrase = newPhrase;
                    }
                    else
                    {
                        if (!phrase.Content.EndsWith("\n"))
                        {
                            phrase.Add(" ");
                        }
                        phrase.Add(newPhrase.Chunks.FirstOrDefault());
                    }
                    cell.Phrase = phrase;
                }
            }
        }

        /// <summary>
        /// Formats the node's text as a number and renders it right-aligned through ProcessText.
        /// The formatted value is written back into the node's InnerText, so the XML document
        /// itself is changed. The alignment change applies only to the local copy of the settings.
        /// An empty result, such as an omitted zero, draws nothing.
        /// </summary>
        private void ProcessNumber(XmlNode node, PdfPCell cell, TextSettings textSettings, OtherSettings otherSettings, PointF offset)
        {
            if (string.IsNullOrEmpty(node.InnerText))
            {
                return;
            }
            string formattedNumber = GetFormattedNumber(node, ref otherSettings);
            if (!string.IsNullOrEmpty(formattedNumber))
            {
                node.InnerText = formattedNumber;
                var settings = textSettings;                
                settings.Alignment = PdfPCell.ALIGN_RIGHT;
                ProcessText(node, cell, settings, offset);
            }
        }

        /// <summary>
        /// Normalizes both '.' and ',' to the current decimal separator, then keeps as many
        /// decimals as follow the last separator. With separator ',' the input "12.50" becomes
        /// "12,50", so 2 decimals are kept and it is formatted with N2. Unparsable input becomes an
        /// error text instead of throwing. Zero omission is read from the node, falling back to the
        /// incoming setting. It blanks only an exact "0", so "0,00" is still shown.
        /// </summary>
        private string GetFormattedNumber(XmlNode node, ref OtherSettings otherSettings)
        {
            string value = string.Empty;
            try
            {
                var str = new StringBuilder(node.InnerText);

                str.Replace(".", ConversionContext.Instance.DecimalSeparator).Replace(",", ConversionContext.Instance.DecimalSeparator);
                var number = str.ToString();

                double numberValue = Convert.ToDouble(number);

                var noOfDecimals = 0;
                var lastDecimalDelimiter = number.LastIndexOf(ConversionContext.Instance.DecimalSeparator);
                if (-1 < lastDecimalDelimiter)
                {
                    noOfDecimals = str.Length - lastDecimalDelimiter - 1;
                }

                value = numberValue.ToString(string.Format("N{0}", noOfDecimals.ToString()));
            }
            catch (Exception)
            {
                value = string.Format(Resources.NumberFormatError, node.InnerText);
            }

            otherSettings.ZeroOmission = GetAttributeValue(node.Attributes["zero_omission"], otherSettings.ZeroOmission);
            if (otherSettings.ZeroOmission && value.Equals("0"))
            {
                value = string.Empty;
            }

            return value;
        }

        private void ProcessImport(XmlNode node, PdfPCell cell, PointF offset)
        {
            string path;
            var src = GetAttributeValue(node, "innertextsrc", string.Empty);
            string hashname = GetAttributeValue(node, "hashname", string.Empty);

            // The attribute text is upper-cased before Convert.ToBoolean, which accepts true and
            // false in any case; other text throws.
            var dropPageIfDuplexPrinting = GetAttributeValue(node, "drop-page-if-duplex-printing", "false");
            var dropPageIfDuplex = Convert.ToBoolean(dropPageIfDuplexPrinting.ToUpper());

            // Images given inline as base64 or SVG, taken from an embedded resource, or looked up
            // by hashname in _imagesBase64 are decoded in memory. The rest of the method resolves
            // a file path instead.
            if (src.Equals("resourcename", StringComparison.Ordinal)
                || src.Equals("base64", StringComparison.Ordinal)
                || src.Equals("base64svg", StringComparison.Ordinal)
                || !string.IsNullOrEmpty(hashname))
            {
                iTextSharp.text.Image image = null;

                Bitmap bitmapImage = null;

                byte[] byteImage = null;

                if (src.Equals("resourcename", StringComparison.Ordinal))
                {
                    path = node.InnerText;
                    // Resource names are taken relative to the Rentador.Document.Pdf.Resources
                    // namespace in this assembly.
                    var resourceUri = string.Format("Rentador.Document.Pdf.Resources.{0}", path);

                    var assembly = Assembly.GetAssembly(typeof(ConvertToPdf));
                    var stream = assembly.GetManifestResourceStream(resourceUri);
                    if (stream != null)
                    {
                        bitmapImage = new Bitmap(stream);
                    }
                }
                else
                {
                    path = "";

                    if (!string.IsNullOrEmpty(hashname))
                    {
                        if (_imagesBase64 != null && _imagesBase64.Values != null && _imagesBase64.ContainsKey(hashname))
                        {

                            var tempImage = _imagesBase64[hashname].ToString().ToCharArray();
                            byteImage = Convert.FromBase64CharArray(tempImage, 0, tempImage.Length);
                        }

                    }
                    else
                    {
                        var tempImage = node.InnerText.ToCharArray();
                        byteImage = Convert.FromBase64CharArray(tempImage, 0, tempImage.Length);
                    }

                    if (src == "base64svg")
                    {
                        // SVG data is rasterized to an 800 by 240 bitmap before it is turned into
                        // a PDF image.
                        bitmapImage = SvgToBitmapConverter.SvgToBitmap(byteImage, 800, 240);
                    }
                }

                // A missing resource, or a hashname that is not in the dictionary, leaves both
                // sources null and is reported with the source kind and path.
                if (bitmapImage == null && byteImage == null)
                {
                    throw new Exception(string.Format(Resources.ImportResourceNotFound, src + ":" + path));
                }

                if (bitmapImage != null)
                {
                    // The bitmap can be disposed here because its content has already been copied
                    // into the iTextSharp image.
                    image = iTextSharp.text.Image.GetInstance(bitmapImage, ImageFormat.Bmp);
                    bitmapImage.Dispose();
                }
                else
                {
                    image = iTextSharp.text.Image.GetInstance(byteImage);
                }
                AddImage(node, cell, offset, image);
                return;
            }

            else if (src.Equals("filename", StringComparison.Ordinal))
            {
                path = node.InnerText;
            }
            else
            {
                path = GetAttributeValue(node, "src", string.Empty);
            }


            // A path without a colon is treated as relative and combined with importRoot; one
            // containing a drive or scheme separator is used as it is.
            if (!path.Contains(":"))
            {
                path = Path.Combine(importRoot, path);
            }

            if (XslUrlResolver != null)
            {
                // When a resolver is set, its local path for the file wins over the combined path.
                path = XslUrlResolver.ResolveUri(null, path).LocalPath;
            }
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(Resources.ImportFileNotFound, path);
            }

            writeLog(string.Format("processImport: {0}", path));

            switch (Path.GetExtension(path).Substring(1).ToUpper())
            {
                case "PDF":
                    if (dropPageIfDuplex)
                    { // Pages are duplexprinted
                        // For duplex output, a PDF import that would start on an even internal
                        // page first gets a blank page: an empty table forces a page to be emitted
                        // before NewPage.
                        if ((currentPageNumberInternal % 2) == 0)
                        {
                            pdfDocument.Add(new PdfPTable(1));
                            pdfDocument.NewPage();
                            currentPageNumberInternal++;
                        }
                    }
                    PdfReader pdfReader = null;
                    // One PdfReader is kept per path in pdfReaders, so repeated imports of the
                    // same file reuse it.
                    if (!pdfReaders.TryGetValue(path, out pdfReader))
                    {
                        pdfReader = new PdfReader(path);
                        pdfReaders.Add(path, pdfReader);
                    }
                    var pageNumber = GetAttributeValue(node, "page_number", 1);
                    var pdfPageContent = pdfWriter.GetImportedPage(pdfReader, pageNumber);

                    var rotation = pdfReader.GetPageRotation(pageNumber);
                    // Pages rotated by 90 or 270 degrees are drawn with a rotating transform
                    // anchored at the page's rotated height, and the node position is ignored.
                    // Other pages are placed at the node's position.
                    if (rotation == 90 || rotation == 270)
                    {
                        directContent.AddTemplate(pdfPageContent, 0, -1f, 1f, 0, 0, pdfReader.GetPageSizeWithRotation(pageNumber).Height);
                    }
                    else
                    {
                        var position = GetPosition(node, offset);
                        directContent.AddTemplate(pdfPageContent, position.X, position.Y);
                    }
                    break;
                case "GIF":
                case "JPG":
                case "JPEG":
                case "BMP":
                case "WMF":
                case "EMF":
                    // Raster and metafile formats are added as images; files with any other
                    // extension are skipped without output.
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(path);
                    AddImage(node, cell, offset, image);
                    break;
            }
        }
    }
}
