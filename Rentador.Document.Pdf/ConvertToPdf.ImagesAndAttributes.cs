/*
 * Turns layout XML nodes into iTextSharp PDF output: check boxes drawn from stored templates, Code
 * 128 and Code 39 barcodes, images, charts, watermarks and paragraphs that flow across pages, and
 * it collects named archive fields for each page. Attribute values are read through the
 * GetAttributeValue overloads and converted by NumberConversion into drawing units, with MM, PT or
 * DEGREE input. Positions come from GetPosition, which adds an offset and flips the Y axis when
 * pageSettings.OrigoOnTop is set. An image is drawn at an absolute position on directContent when
 * no PdfPCell is given, and is added to the cell otherwise. Text is first laid out on a scratch
 * PdfContentByte to measure it, and only then drawn on directContent.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using iTextSharp;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.Drawing;

using Rentador.Tools.Conversion;
using iTextSharp.text;
using iTextSharp.text.pdf.draw;
using System.Linq;
using Rentador.Chart;
using Image = iTextSharp.text.Image;
using Font = iTextSharp.text.Font;

namespace Rentador.Document.Pdf
{
    public partial class ConvertToPdf : IDisposable
    {
        #region Methods

        // Private Methods

        private static object syncRoot = new object();

        /// <summary>
        /// Draws one check box at the node's position by stamping a prepared template, picking the
        /// true or false template by the node's checked attribute (missing means unchecked).
        /// </summary>
        private void ProcessCheckBox(XmlNode node, PdfPCell cell, PointF offset)
        {
            // template-ek tömbjéből az aktuális visszaadása
            PdfTemplate template = pdfTemplates[GetAttributeValue(node, "checked", false) ? checkBoxTemplateTrue : checkBoxTemplateFalse];

            // position
            PointF position = GetPosition(node, offset);

            // The height attribute sets the drawn size and defaults to 3.5 mm. It is divided by
            // the template's own height to get one uniform scale. Example: if the converted value
            // is twice the template height, the template is drawn at factor 2 on both axes.
            float width = NumberConversion.ConvertFromString(GetAttributeValue(node, "height", "3.5"), NumberDimension.MM, 0);
            // The a and d matrix entries carry the same factor and b and c are zero, so the
            // template is only scaled and moved, never skewed or rotated.
            directContent.AddTemplate(template, width / template.Height, 0, 0, width / template.Height, position.X, position.Y);
        }

        /// <summary>
        /// Returns the source text unchanged unless the cdv attribute is STICKERNUMBER. In that
        /// case Cdv.StickerNumber rewrites it using the shared randomForCdv value. Any other value,
        /// or no attribute, behaves like NONE.
        /// </summary>
        private string ProcessCdv(XmlNode node, string source)
        {
            string result = source;
            string cdv = GetAttributeValue(node, "cdv", "NONE");
            switch (cdv)
            {
                case "NONE":
                    break;
                case "STICKERNUMBER":
                    result = Cdv.StickerNumber(source, randomForCdv);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Removes every occurrence of each character listed in ignored_chars. Example:
        /// ignored_chars "-/" turns "12-34/5" into "12345". With no attribute the loop never runs
        /// and the text comes back as it was.
        /// </summary>
        private string ProcessIgnoredChars(XmlNode node, string source)
        {
            StringBuilder resultSb = new StringBuilder(source);
            string ignoredChars = GetAttributeValue(node, "ignored_chars", string.Empty);
            for (int i = 0; i < ignoredChars.Length; i++)
            {
                // StringBuilder.Replace removes all occurrences at once, so a character listed
                // twice does no extra work.
                resultSb.Replace(ignoredChars.Substring(i, 1), string.Empty);
            }
            return resultSb.ToString();
        }

        /// <summary>
        /// Draws an 18-character offer number as a Code 128 barcode and replaces the barcode's own
        /// caption with a three-part caption in mixed sizes. Anything that is not exactly 18
        /// characters after trimming is logged and nothing is drawn.
        /// </summary>
        private void ProcessOfferNumberWithBarcode(XmlNode node, PdfPCell cell, TextSettings textSettings, PointF offset)
        {
            string barcode = node.InnerText.Trim();
            if (barcode.Length != 18)
            {
                writeLog("Nem megfelelő ajánlatsorszám a vonalkód készítése során, nem 18 karakter hosszú: " + barcode);
                return;
            }
            // Splits the number 7 + 10 + 1. Example: "ABCDEFGHIJKLMNOPQR" gives "ABCDEFG",
            // "HIJKLMNOPQ" and "R".
            string left = barcode.Substring(0, 7);
            string center = barcode.Substring(7, 10);
            string right = barcode.Substring(17, 1);

            PointF position = GetPosition(node, offset);

            // The white background is 10% wider than the width attribute, so it extends a little
            // past the barcode on both sides.
            float width = NumberConversion.ConvertFromString(GetAttributeValue(node, "width", "0"), NumberDimension.MM, 0) * 1.1f;
            float height = NumberConversion.ConvertFromString(GetAttributeValue(node, "height", "0"), NumberDimension.MM, 0);

            directContent.SetColorFill(BaseColor.WHITE);
            // The rectangle is centred on the position: it starts half a width to the left and
            // half a height above, and the negative height makes it extend downward.
            directContent.Rectangle(position.X - width / 2, position.Y + height / 2, width, -height);
            directContent.Fill();
            directContent.ResetRGBColorFill();
            directContent.ResetRGBColorStroke();

            // The barcode itself is placed by AddImage, which reads the same width, height and
            // alignment attributes of the node.
            AddImage(node, cell, offset, CreateImageBarcode128(18f, barcode));

            directContent.SetColorFill(BaseColor.WHITE);
            // This second white strip starts 27 units below the top of the background and is 10
            // units tall, inset 1 unit on each side. It covers the caption that
            // CreateImageWithBarcode printed, so the custom caption below can replace it.
            directContent.Rectangle(position.X - width / 2 + 1, position.Y + height / 2 - 27, width - 2, -10);
            directContent.Fill();
            directContent.ResetRGBColorFill();

            // Text attributes of the node override the incoming settings. The font size is then
            // forced to 6 for the leading part and 10 for the rest, whatever font-size says.
            GetTextAttributes(ref textSettings, node, string.Empty);
            Font baseFont = SetTextAttributes(directContent, textSettings);
            baseFont.Size = 6;
            // All three caption parts share one anchor 17 units below the position, 12 units in
            // from the left edge of the background. The small part is lifted 1.5 units, the middle
            // part starts 40 units in and the last character 110 units in.
            PointF fontOffset = new PointF(position.X - width / 2 + 12, position.Y - 17);
            Phrase phrase = new Phrase(left, baseFont);

            ColumnText.ShowTextAligned(directContent, Element.ALIGN_LEFT, phrase, fontOffset.X, fontOffset.Y + 1.5f, textSettings.Rotation);





            baseFont.Size = 10;
            phrase = new Phrase(center, baseFont);
            ColumnText.ShowTextAligned(directContent, Element.ALIGN_LEFT, phrase, fontOffset.X + 40, fontOffset.Y, textSettings.Rotation);
            phrase = new Phrase(right, baseFont);
            ColumnText.ShowTextAligned(directContent, Element.ALIGN_LEFT, phrase, fontOffset.X + 110, fontOffset.Y, textSettings.Rotation);

        }

        /// <summary>
        /// Builds a Code 128 barcode image of the given bar height for text. ChecksumText false
        /// keeps the checksum out of the printed caption.
        /// </summary>
        private Image CreateImageBarcode128(float height, string text)
        {
            Barcode128 barcode128 = new Barcode128();
            barcode128.Code = text;
            barcode128.ChecksumText = false;
            barcode128.BarHeight = height;

            return barcode128.CreateImageWithBarcode(directContent, null, null);
        }

        /// <summary>
        /// Adds a barcode for the node's inner text, and does nothing when the text is empty.
        /// code="128" selects Code 128 with the height attribute (10 mm default) as bar height. Any
        /// other value or no code attribute selects Code 39. Only the Code 39 path runs the text
        /// through ProcessCdv.
        /// </summary>
        private void ProcessBarcode(XmlNode node, PdfPCell cell, PointF offset)
        {
            if (String.IsNullOrEmpty(node.InnerText))
            { return; }

            Image image;
            if (GetAttributeValue(node, "code", string.Empty) == "128")
            {
                image = CreateImageBarcode128(NumberConversion.ConvertFromString(GetAttributeValue(node, "height", "10"), NumberDimension.MM, 0), node.InnerText);
            }
            else
            {
                Barcode39 barcode39 = new Barcode39();
                barcode39.Code = ProcessCdv(node, node.InnerText);
                barcode39.ChecksumText = false;
                // Fixed Code 39 geometry: wide bars three times the narrow bar, narrow bar width
                // 0.8.
                barcode39.N = 3;
                barcode39.X = 0.8f;
                barcode39.AltText = string.Empty;
                image = barcode39.CreateImageWithBarcode(directContent, null, null);
            }
            // Sizing and placement, whether absolute or into the cell, are handled by AddImage for
            // both barcode kinds.
            AddImage(node, cell, offset, image);
        }

        /// <summary>
        /// Lays out the child nodes of rootNode as one flowing paragraph starting at offset, and
        /// breaks to new pages when the text does not fit. Each child becomes a chunk with its own
        /// text settings. The chunks build up in one shared phrase. After each chunk is added, the
        /// phrase is measured on the scratch content. If it overflows, the last chunk is cut back
        /// at a space or line break, the part that fits is drawn, a new page is started and the
        /// cut-off tail carries on there. On return, offset.Y is the line just below the last drawn
        /// text.
        /// </summary>
        private void ProcessComplexParagraph(XmlNode rootNode, TextSettings textSettings, OtherSettings otherSettings, ref PointF offset)
        {
            Phrase phrase = new Phrase();
            // Scratch content that is never placed on a page. Running ColumnText.Go on it only
            // measures whether the text fits.
            PdfContentByte virtContent = new PdfContentByte(pdfWriter);

            float width = NumberConversion.ConvertFromString(GetAttributeValue(rootNode, "width", "0"), NumberDimension.MM, 0);
            // A width of 0 or no width attribute means the text runs from offset.X to the right
            // margin.
            if (width == 0)
            {
                width = pageSettings.Right - offset.X;
            }

            GetTextAttributes(ref textSettings, rootNode, string.Empty);
            TextSettings childTextSettings = new TextSettings(textSettings);

            phrase.Leading = childTextSettings.LineSpacing;
            ColumnText ct;
            float height;
            // Available height is the distance from the current Y to the bottom margin when Y
            // grows downward (origin on top), and to the top margin otherwise.
            if (pageSettings.OrigoOnTop)
            {
                height = offset.Y - pageSettings.Bottom;
            }
            else
            { height = pageSettings.Top - offset.Y; }

            foreach (XmlNode childNode in rootNode.ChildNodes)
            {
                childTextSettings = new TextSettings(textSettings);
                GetTextAttributes(ref childTextSettings, childNode, string.Empty);

                Font baseFont = SetTextAttributes(directContent, childTextSettings);
                SetTextAttributes(virtContent, childTextSettings);

                // gd:number children are formatted through GetFormattedNumber, which may update
                // otherSettings. Every other child contributes its raw inner text.
                string text = childNode.Name.Equals("gd:number", StringComparison.Ordinal) ? GetFormattedNumber(childNode, ref otherSettings) : childNode.InnerText;
                string nextLinesOrSentences = string.Empty;
                text = ProcessIgnoredChars(childNode, text);
                Chunk chunk = new Chunk(text, baseFont);
                // The phrase keeps all chunks added so far on this page, so each measurement
                // checks the whole page's text, not just this child's text.
                phrase.Add(chunk);

                ct = new ColumnText(virtContent);
                ct.SetSimpleColumn(0, 0, width, height);
                // The alignment is offset by PdfPCell.ALIGN_BOTTOM, as in ProcessText; the same
                // offset is used for every ColumnText in this class.
                ct.Alignment = childTextSettings.Alignment + PdfPCell.ALIGN_BOTTOM;
                ct.Indent = childTextSettings.firstLineIndent;
                ct.Leading = childTextSettings.LineSpacing;
                ct.AddElement(phrase);
                // Go(false) on the scratch content returns a status; HasMoreText reports whether
                // text was left over because the column was full.
                int over = ct.Go(false);

                while (ColumnText.HasMoreText(over))
                {
                    while (ColumnText.HasMoreText(over))
                    {
                        ct = new ColumnText(virtContent);
                        ct.SetSimpleColumn(0, 0, width, height);
                        ct.Alignment = childTextSettings.Alignment + PdfPCell.ALIGN_BOTTOM;
                        ct.Indent = childTextSettings.firstLineIndent;
                        ct.Leading = childTextSettings.LineSpacing;

                        // Takes the current child's chunk back out, so it can be re-added in
                        // shortened form. Chunks from earlier children stay as they are.
                        phrase.RemoveAt(phrase.Count - 1);
                        // The break point is whichever comes later, the last space or the last
                        // CRLF. Example: with "aa bb cc" the text becomes "aa bb" and " cc" is put
                        // in front of the carried-over tail. Cutting repeats until the phrase
                        // fits.
                        int indexOfSpace = Math.Max(text.LastIndexOf(" "), text.LastIndexOf("\r\n"));
                        if (indexOfSpace > -1)
                        {
                            nextLinesOrSentences = text.Substring(indexOfSpace) + nextLinesOrSentences;
                            text = text.Substring(0, indexOfSpace);
                            chunk = new Chunk(text, baseFont);
                            phrase.Add(chunk);
                            ct.AddElement(phrase);
                            over = ct.Go(false);
                        }
                        else
                        {
                            // With no space or line break left, the text cannot be shortened. The
                            // inner loop stops and the current phrase is drawn as it is.
                            over = ColumnText.NO_MORE_TEXT;
                        }
                    }

                    ct = new ColumnText(directContent);
                    // Draws the part that fits into the real column, which starts at offset and
                    // reaches down to the bottom margin or up to the top margin, depending on
                    // OrigoOnTop.
                    ct.SetSimpleColumn(offset.X, offset.Y, offset.X + width, offset.Y + height * (pageSettings.OrigoOnTop ? (-1) : 1));
                    ct.Alignment = childTextSettings.Alignment + PdfPCell.ALIGN_BOTTOM;
                    ct.Indent = childTextSettings.firstLineIndent;
                    ct.Leading = childTextSettings.LineSpacing;
                    ct.AddElement(phrase);
                    ct.Go();

                    // NewPageInPageNode moves offset to the start of the new page. From then on
                    // the whole area between the margins is available.
                    NewPageInPageNode(ref offset);
                    height = pageSettings.Top - pageSettings.Bottom;
                    phrase.RemoveRange(0, phrase.Count);
                    // TrimStart with an empty array trims whitespace, so the space or CRLF where
                    // the text was cut does not begin the next page.
                    text = nextLinesOrSentences.TrimStart(new char[] { });
                    nextLinesOrSentences = string.Empty;
                    chunk = new Chunk(text, baseFont);
                    phrase.Add(chunk);

                    ct = new ColumnText(virtContent);
                    ct.SetSimpleColumn(0, 0, width, height);
                    ct.Alignment = childTextSettings.Alignment + PdfPCell.ALIGN_BOTTOM;
                    ct.Indent = childTextSettings.firstLineIndent;
                    ct.Leading = childTextSettings.LineSpacing;
                    ct.AddElement(phrase);
                    // The carried-over text is measured again. If it still overflows a full page,
                    // the outer loop cuts and breaks pages again.
                    over = ct.Go(false);
                }
            }
            // Draws whatever is still in the phrase after the last child, using the alignment and
            // spacing of the last child's settings.
            ct = new ColumnText(directContent);
            ct.SetSimpleColumn(offset.X, offset.Y, offset.X + width, offset.Y + height * (pageSettings.OrigoOnTop ? (-1) : 1));
            ct.Alignment = childTextSettings.Alignment + PdfPCell.ALIGN_BOTTOM;
            ct.Indent = childTextSettings.firstLineIndent;
            ct.Leading = childTextSettings.LineSpacing;
            ct.AddElement(phrase);
            ct.Go();
            // YLine after drawing is where the text ended, so the caller continues below the
            // paragraph.
            offset.Y = ct.YLine;
        }

        /// <summary>
        /// Position of the node's x and y attributes with no offset.
        /// </summary>
        private PointF GetPosition(XmlNode node)
        {
            return GetPosition(node, PointF.Empty);
        }

        private PointF GetPosition(XmlNode node, PointF offset)
        {
            bool undefined = false;
            return GetPosition(node, offset, ref undefined);
        }

        /// <summary>
        /// Reads the x and y attributes in millimetres and returns them relative to offset.
        /// undefined is set only when both attributes are missing; the position is then the offset
        /// itself. When only one is missing, it counts as 0.
        /// </summary>
        private PointF GetPosition(XmlNode node, PointF offset, ref bool undefined)
        {
            PointF result = PointF.Empty;
            bool undefX = false;
            bool undefY = false;
            string xAttr = GetAttributeValue(node, "x", "0", ref undefX);
            string yAttr = GetAttributeValue(node, "y", "0", ref undefY);
            undefined = undefX & undefY;

            if (!undefined)
            {
                result = new PointF(NumberConversion.ConvertFromString(xAttr, NumberDimension.MM, 0), NumberConversion.ConvertFromString(yAttr, NumberDimension.MM, 0));
            }
            result.X += offset.X;
            if (pageSettings.OrigoOnTop)
            {
                // With the origin on top, y is measured downward from the offset. Example:
                // offset.Y 800 and a converted y of 20 give 780.
                result.Y = offset.Y - result.Y;
            }
            else
            {
                result.Y += offset.Y;
            }
            return result;
        }

        /// <summary>
        /// Sizes an image from the node's attributes, or from the enclosing table cell and row,
        /// then places it. With no cell it is drawn at an absolute position on directContent; with
        /// a cell it is added to that cell. It also applies alignment, a transparent colour, aspect
        /// ratio and fit-to-cell options.
        /// </summary>
        private void AddImage(XmlNode node, PdfPCell cell, PointF offset, Image image)
        {
            bool explicitWidth = false;
            bool explicitHeight = false;
            float width = 0f;
            float height = 0f;
            int horz_align = 0;
            int vert_align = 0;
            bool keepRatio = false;
            bool fitToCell = false;
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "width":
                        explicitWidth = true;
                        width = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.MM, 0);
                        break;
                    case "height":
                        explicitHeight = true;
                        height = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.MM, 0);
                        break;
                    case "align-horizontal":
                        switch (attr.InnerText.ToUpper())
                        {
                            case "RIGHT":
                                // These iText constants are 0 for left, 1 for middle and 2 for
                                // right. The placement code further down multiplies them by half
                                // the width.
                                horz_align = Image.RIGHT_ALIGN;
                                break;
                            case "CENTER":
                                horz_align = Image.MIDDLE_ALIGN;
                                break;
                            case "LEFT":
                                horz_align = Image.LEFT_ALIGN;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "align-vertical":
                        switch (attr.InnerText.ToUpper())
                        {
                            case "BOTTOM":
                                // Same 0, 1, 2 scheme for the vertical shift: bottom 0, middle
                                // half the height, top the full height.
                                vert_align = 0;
                                break;
                            case "MIDDLE":
                                vert_align = 1;
                                break;
                            case "TOP":
                                vert_align = 2;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "fit-to-cell":
                        fitToCell = GetAttributeValue(attr, false);
                        break;
                    case "ratio-keep":
                        keepRatio = GetAttributeValue(attr, false);
                        break;
                    case "transparent-color":
                        string color = attr.InnerText;
                        if (!String.IsNullOrEmpty(color))
                        {
                            // Packs the colour as 0xRRGGBB. Example: pure red gives 255 << 16 =
                            // 16711680.
                            BaseColor baseColor = GetColorFromName(color);
                            int colorValue = baseColor.R << 16;
                            colorValue += baseColor.G << 8;
                            colorValue += baseColor.B;
                            // An iText transparency array holds low and high pairs per colour
                            // component of the image. Giving the same value for both makes only
                            // that exact value transparent.
                            image.Transparency = new int[] { colorValue, colorValue };
                        }
                        break;
                    default:
                        break;
                }
            }
            // When the node sets no size, the size comes from the enclosing gd:td width and the
            // gd:tr height, each reduced by 2. A dimension counts as set only if that ancestor
            // carries the attribute.
            if (!explicitWidth && !explicitHeight)
            {
                XmlNode parent = node;
                // searching parent td
                while ((parent != null) && (parent.Name != "gd:td"))
                {
                    parent = parent.ParentNode;
                }
                if (parent != null)
                {
                    bool undefined = true;
                    // undefined is overwritten by GetAttributeValue, so its starting value does
                    // not matter.
                    width = NumberConversion.ConvertFromString(GetAttributeValue(parent, "width", "0", ref undefined), NumberDimension.MM, 0) - 2;
                    explicitWidth = !undefined;

                    //searching parent tr
                    while ((parent != null) && (parent.Name != "gd:tr"))
                    {
                        parent = parent.ParentNode;
                    }
                    if (parent != null)
                    {
                        height = NumberConversion.ConvertFromString(GetAttributeValue(parent, "height", "0", ref undefined), NumberDimension.MM, 0) - 2;
                        explicitHeight = !undefined;
                    }
                }
            }
            // Setting both dimensions without ratio-keep stretches the image to exactly that box
            // and may change its aspect ratio.
            if (explicitWidth && explicitHeight && !keepRatio)
            {
                image.ScaleAbsoluteWidth(width);
                image.ScaleAbsoluteHeight(height);
            }
            else
            {
                // 9999 percent acts as "no limit" for an unset dimension, so Math.Min picks the
                // constraining one. Example: 50 mm width on a 100 unit wide image gives 50
                // percent. With neither dimension set the image keeps its size outside a cell and
                // is scaled to 9999 percent in one.
                float h = 9999, w = 9999;
                if (explicitWidth)
                {
                    w = width / image.Width * 100;
                }
                if (explicitHeight)
                {
                    h = height / image.Height * 100;
                }
                image.ScalePercent(cell == null && !explicitWidth && !explicitHeight ? 100 : Math.Min(w, h));
            }
            if (cell == null)
            {
                PointF position = GetPosition(node, offset);
                // Moves the anchor so that x names the left edge, the centre or the right edge,
                // and y names the bottom, the middle or the top, as the alignment says.
                position.X -= horz_align * image.ScaledWidth / 2;
                position.Y -= vert_align * image.ScaledHeight / 2;
                image.SetAbsolutePosition(position.X, position.Y);
                // The false argument means the image is drawn as it is, not as an inline image.
                directContent.AddImage(image, false);
            }
            else
            {
                // fit-to-cell rescales the image to fit the width or height box through ScaleToFit
                // and pads the cell by 20 on the left. When neither size is positive, the image is
                // added without this step.
                if (fitToCell)
                {
                    if (height > 0 || width > 0)
                    {
                        float h = 9999, w = 9999;
                        if (explicitWidth)
                        {
                            w = width / image.Width * 100;
                        }
                        if (explicitHeight)
                        {
                            h = height / image.Height * 100;
                        }
                        // The percentages are based on the image's original Width and Height, so
                        // multiplying them by scale gives the target box passed to ScaleToFit.
                        float scale = Math.Min(w, h) / 100;
                        image.ScaleToFit(image.Width * scale, image.Height * scale);
                        cell.PaddingLeft = 20;
                    }
                    AddElement(cell, image);
                }
                else
                {
                    AddElement(cell, image);
                }
            }
        }

        /// <summary>
        /// Adds to the document flow when there is no cell, otherwise to the cell's content.
        /// </summary>
        private void AddElement(PdfPCell cell, IElement element)
        {
            if (cell == null)
            {
                pdfDocument.Add(element);
            }
            else
            {
                cell.AddElement(element);
            }
        }

        /// <summary>
        /// Integer attribute, or defValue when the attribute is missing. Convert.ToInt32 throws on
        /// text that is not a number.
        /// </summary>
        private int GetAttributeValue(XmlNode node, string attributeName, int defValue)
        {
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr != null)
            {
                return Convert.ToInt32(attr.InnerText);
            }
            else
            {
                return defValue;
            }
        }

        private string GetAttributeValue(XmlNode node, string attributeName, string defValue, ref bool undefined)
        {
            XmlAttribute attr = node.Attributes[attributeName];
            // The assignment inside the condition reports to the caller whether the attribute was
            // missing, on every call.
            if (undefined = (attr == null))
            {
                return defValue;
            }
            else
            {
                return attr.InnerText;
            }
        }

        private string GetAttributeValue(XmlNode node, string attributeName, string defValue)
        {
            bool undefined = false;
            return GetAttributeValue(node, attributeName, defValue, ref undefined);
        }

        private bool GetAttributeValue(XmlNode node, string attributeName, bool defValue)
        {
            return GetAttributeValue(node.Attributes[attributeName], defValue);
        }

        /// <summary>
        /// Reads yes, true or 1 as true, without regard to case. Any other value that is present
        /// reads as false, even when defValue is true. Only a missing attribute yields defValue.
        /// </summary>
        private bool GetAttributeValue(XmlAttribute attr, bool defValue)
        {
            bool result = defValue;
            if (attr != null)
            {
                switch (attr.InnerText.ToUpper())
                {
                    case "YES":
                    case "TRUE":
                    case "1":
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// A paraméterként kapott node attributumait beállítja a szövegformázási beállítások osztályban
        /// </summary>
        private void GetTextAttributes(ref TextSettings textSettings, XmlNode node, string prefix)
        {
            // The prefix is put before each attribute name before matching, so a caller can pass a
            // prefix and only attributes whose combined name matches a known key take effect.
            // Unknown attributes are ignored and settings that are not mentioned keep their
            // values.
            foreach (XmlAttribute attr in node.Attributes)
            {
                string attributeName = prefix + attr.Name;
                switch (attributeName)
                {
                    case "font-name":
                        textSettings.BaseFont = fonts.GetFont(attr.InnerText);
                        break;
                    case "font-size":
                        // Font size is read in points, and spacing and indent in millimetres.
                        textSettings.Size = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.PT, 0);
                        break;
                    case "space-char":
                        textSettings.CharacterSpacing = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.MM, 0);
                        break;
                    case "space-word":
                        textSettings.WordSpacing = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.MM, 0);
                        break;
                    case "space-line":
                        textSettings.LineSpacing = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.MM, 0);
                        break;
                    case "style-bold":
                        textSettings.Bold = GetAttributeValue(attr, false);
                        break;
                    case "style-italic":
                        textSettings.Italic = GetAttributeValue(attr, false);
                        break;
                    case "firstline-ident":
                        textSettings.firstLineIndent = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.MM, 0);
                        break;
                    case "color":
                        textSettings.fontColorName = attr.InnerText;
                        break;
                    case "align-horizontal":
                        switch (attr.InnerText.ToUpper())
                        {
                            case "RIGHT":
                                textSettings.Alignment = Element.ALIGN_RIGHT;
                                break;
                            case "CENTER":
                                textSettings.Alignment = Element.ALIGN_CENTER;
                                break;
                            case "JUSTIFIED":
                                textSettings.Alignment = Element.ALIGN_JUSTIFIED;
                                break;
                            default:
                                // Any align-horizontal value that is not listed resets the
                                // alignment to left; it does not keep the inherited value.
                                textSettings.Alignment = Element.ALIGN_LEFT;
                                break;
                        }
                        break;
                    case "rotation":
                        textSettings.Rotation = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.DEGREE, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the font, size and spacing on the given content, which may be the real or the
        /// scratch one, and returns a matching Font for Phrase and Chunk objects. Bold and italic
        /// are bit flags, so both together give bold italic.
        /// </summary>
        private Font SetTextAttributes(PdfContentByte directContent, TextSettings textSettings)
        {
            directContent.SetFontAndSize(textSettings.BaseFont, textSettings.Size);
            directContent.SetCharacterSpacing(textSettings.CharacterSpacing);
            directContent.SetWordSpacing(textSettings.WordSpacing);

            int fontAttrs = 0;
            if (textSettings.Bold)
            {
                fontAttrs += Font.BOLD;
            }
            if (textSettings.Italic)
            {
                fontAttrs += Font.ITALIC;
            }
            return new Font(textSettings.BaseFont, textSettings.Size, fontAttrs)
            {
                Color = GetColorFromName(textSettings.fontColorName)
            };
        }

        /// <summary>
        /// Returns the node's own size attribute in millimetres. If the node has none, it returns
        /// the sum of that attribute over the children that the XPath selects, and a child without
        /// it adds 0.
        /// </summary>
        private float GetSize(XmlNode node, string nameOfSize, string xPathOfChildren)
        {
            float sum = 0;
            string sizeXml = GetAttributeValue(node, nameOfSize, string.Empty);
            if (String.IsNullOrEmpty(sizeXml))
            {
                XmlNodeList tds = node.SelectNodes(xPathOfChildren, namespaceManager);
                foreach (XmlNode td in tds)
                {
                    sum += NumberConversion.ConvertFromString(GetAttributeValue(td, nameOfSize, "0"), NumberDimension.MM, 0);
                }
            }
            else
            {
                sum = NumberConversion.ConvertFromString(sizeXml, NumberDimension.MM, 0);
            }
            return sum;
        }

        private float GetTemplateWidth(XmlNode node)
        {
            // A template's width is the sum of the cell widths in the first row of its table.
            return GetSize(node, "width", "gd:table/gd:tr[position() = 1]/gd:td");
        }

        private float GetTableWidth(XmlNode node)
        {
            // Row width is the sum of its cells' widths.
            return GetSize(node, "width", "gd:td");
        }

        private float GetTemplateHeight(XmlNode node)
        {
            float result = 0;
            string heightXml = GetAttributeValue(node, "height", string.Empty);
            if (String.IsNullOrEmpty(heightXml))
            {
                // Without a height attribute, the template's height is taken from its gd:table
                // child as the sum of the row heights.
                result = GetTableHeight(node.SelectSingleNode("gd:table", namespaceManager));
            }
            else
            {
                result = NumberConversion.ConvertFromString(heightXml, NumberDimension.MM, 0);
            }
            return result;
        }

        private float GetTableHeight(XmlNode node)
        {
            return GetSize(node, "height", "gd:tr");
        }

        /// <summary>
        /// Measures how tall the node's text will be by laying it out in a very tall column on
        /// scratch content and taking the space used. The text gets the same CDV and
        /// ignored-character processing as drawn text.
        /// </summary>
        private float GetParagraphHeight(XmlNode node, TextSettings textSettings)
        {
            GetTextAttributes(ref textSettings, node, string.Empty);
            Font baseFont = SetTextAttributes(directContent, textSettings);
            string text = node.InnerText;
            text = ProcessCdv(node, text);
            text = ProcessIgnoredChars(node, text);
            Phrase phrase = new Phrase(text, baseFont);
            ColumnText ct = new ColumnText(new PdfContentByte(pdfWriter));

            // 9999 mm serves as a column height the text never fills, so YLine at the end marks
            // how far down it went.
            float height = NumberConversion.ConvertFromString("9999", NumberDimension.MM, 0);
            float width = NumberConversion.ConvertFromString(GetAttributeValue(node, "width", "0"), NumberDimension.MM, 0);
            // A gd:number without a width is measured 1000 units wide, so it stays on one line.
            if (width == 0 && node.Name.Equals("gd:number", StringComparison.Ordinal))
                width = 1000;
            if (GetAttributeValue(node, "compress", false))
            {
                // With compress set, the font size is reduced by GetFontSizeForCompressedText
                // before measuring, to fit the width.
                phrase.Font.Size = GetFontSizeForCompressedText(node, textSettings, width);
            }
            ct.SetSimpleColumn(0, 0, width, height);
            ct.Alignment = textSettings.Alignment + PdfPCell.ALIGN_BOTTOM;
            ct.Indent = textSettings.firstLineIndent;
            ct.Leading = textSettings.LineSpacing;
            ct.AddText(phrase);
            ct.Go(false);
            // Text flows down from the top of the column, so the height used is the top minus the
            // final line.
            return height - ct.YLine;
        }

        /// <summary>
        /// Copies watermark attributes into watermarkSettings and takes the text from the node's
        /// content. Attributes that are not present keep their previous values.
        /// </summary>
        private void GetWMAttributes(XmlNode node)
        {
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "name":
                        watermarkSettings.fontName = attr.InnerText;
                        break;
                    case "size":
                        watermarkSettings.fontSize = NumberConversion.ConvertFromString(attr.InnerText, NumberDimension.PT, 0);
                        break;
                    case "style-bold":
                        watermarkSettings.Bold = GetAttributeValue(attr, false);
                        break;
                    case "style-italic":
                        watermarkSettings.Italic = GetAttributeValue(attr, false);
                        break;
                    case "horizontal-num":
                        watermarkSettings.numHorizontal = Convert.ToInt32(attr.InnerText);
                        break;
                    case "vertical-num":
                        watermarkSettings.numVertical = Convert.ToInt32(attr.InnerText);
                        break;
                    case "text-color":
                        watermarkSettings.fontColorName = attr.InnerText;
                        break;
                    case "orientation":
                        switch (attr.InnerText.ToUpper())
                        {
                            case "HORIZONTAL":
                                // ALIGN_LEFT here only marks a horizontal watermark.
                                // ApplyWaterMark computes a diagonal angle only for ALIGN_CENTER.
                                watermarkSettings.Alignment = Element.ALIGN_LEFT;
                                break;
                            case "DIAGONAL":
                            default:
                                watermarkSettings.Alignment = Element.ALIGN_CENTER;
                                break;
                        }
                        break;
                    case "layout":
                        switch (attr.InnerText.ToUpper())
                        {
                            case "TOP":
                                watermarkSettings.Layout = WaterMarkLayout.Top;
                                break;
                            case "BEHIND":
                            default:
                                watermarkSettings.Layout = WaterMarkLayout.Behind;
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            watermarkSettings.text = node.InnerText;
        }

        /// <summary>
        /// Draws the watermark text in each cell of a grid that divides the page into numHorizontal
        /// by numVertical cells. It does nothing without text or a font name. Behind goes under the
        /// page content at full opacity. Top goes over it at 38% opacity inside a saved graphics
        /// state, which is restored afterwards so later drawing is not faded.
        /// </summary>
        private void ApplyWaterMark()
        {
            if (String.IsNullOrEmpty(watermarkSettings.text) || String.IsNullOrEmpty(watermarkSettings.fontName))
            { return; }

            bool behind = watermarkSettings.Layout == WaterMarkLayout.Behind;
            PdfContentByte cb = behind ? pdfWriter.DirectContentUnder : pdfWriter.DirectContent;
            PdfGState state;
            if (!behind)
            {
                state = new PdfGState();
                state.StrokeOpacity = state.FillOpacity = 0.38f;
                cb.SaveState();
                cb.SetGState(state);
            }
            // Character spacing is set to 0, so spacing from earlier text does not carry over into
            // the watermark.
            cb.SetCharacterSpacing(0);
            cb.BeginText();

            BaseFont bf = fonts.GetFont(watermarkSettings.fontName);
            cb.SetFontAndSize(bf, watermarkSettings.fontSize);
            cb.SetColorFill(GetColorFromName(watermarkSettings.fontColorName));
            float angle = 0f;
            float pageHeight = pageSettings.Size.Height / watermarkSettings.numVertical;
            float pageWidth = pageSettings.Size.Width / watermarkSettings.numHorizontal;
            if (watermarkSettings.Alignment == Element.ALIGN_CENTER)
            {
                // The diagonal angle follows the diagonal of one grid cell. Example: a 595 by 842
                // page with a 1 by 1 grid gives atan2(842, 595), about 54.8 degrees.
                double radian = Math.Atan2(pageHeight, pageWidth);
                angle = (float)radian * 180 / (float)Math.PI;
            }
            for (int i = 0; i < watermarkSettings.numHorizontal; i++)
            {
                for (int j = 0; j < watermarkSettings.numVertical; j++)
                {
                    // Each copy is centred in its cell: cell i, j has its centre half a cell in
                    // from that cell's corner.
                    cb.ShowTextAligned(Element.ALIGN_CENTER, watermarkSettings.text, pageWidth * i + pageWidth / 2, pageHeight * j + pageHeight / 2, angle);
                }
            }
            cb.EndText();
            if (!behind)
            {
                cb.RestoreState();
            }
        }

        /// <summary>
        /// Renders the chart described by the node to PNG through RentadorChart and places it like
        /// any other image. The node is copied into a new XmlDocument of its own so the renderer
        /// receives a complete document. If the image's height does not fit, a new page may be
        /// started first, and that can move offset.
        /// </summary>
        private void ProcessGDChart(XmlNode node, PdfPCell cell, PointF offset)
        {
            RentadorChart chart = new RentadorChart();
            XmlDocument doc = new System.Xml.XmlDocument();
            doc.AppendChild(doc.ImportNode(node, true));
            byte[] png = chart.ProcessChart(doc);
            Image image = Image.GetInstance(png);
            SetNewPageIfNeed(ref offset, image.Height);

            AddImage(node, cell, offset, image);
        }

        /// <summary>
        ///   Processes the GD archive field.
        /// </summary>
        /// <param name="node">
        ///   The node.
        /// </param>
        private void ProcessGDArchiveField(XmlNode node)
        {
            // The name attribute must be present; the indexer returns null otherwise, and reading
            // Value then throws.
            string name = node.Attributes["name"].Value;
            string value = node.InnerText;
            
            AddArchiveField(name, value);
        }

        /// <summary>
        /// Adds ArchiveField to current pageNumber-es dictionary by key
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void AddArchiveField(string name, string value)
        {
            Dictionary<string, string> dictionary;
            // Fields are stored per page, keyed by the current internal page number. A page's
            // dictionary is created on its first field, and a repeated name replaces the earlier
            // value.
            if (!this.archiveFieldsByPage.TryGetValue(this.currentPageNumberInternal, out dictionary))
            {
                dictionary = new Dictionary<string, string>();
                this.archiveFieldsByPage.Add(this.currentPageNumberInternal, dictionary);
            }

            dictionary[name] = value;
        }

        /// <summary>
        /// Starts an empty ArchiveFields dictionary for the next page
        /// </summary>
        private void ClearArchiveFields()
        {
            // Replaces the next page's dictionary with an empty one, dropping any fields already
            // stored for that page number.
            archiveFieldsByPage[currentPageNumberInternal + 1] = new Dictionary<string, string>();
        }

        #endregion Methods

    }
}
