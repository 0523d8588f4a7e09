/*
 * Turns an XML data document into a PDF using iTextSharp. CreatePdfFromXmlV2 runs an XSLT over the
 * data to produce a layout description, then hands that description to CreatePdfFromXml. Layout
 * tables (gd:pdftablev2) become PdfPTable objects in ProcessPdfGdTableV2. Header and footer
 * templates are only built, kept in fields and passed to _pdfPageEventHandler. Body tables are
 * flowed onto the page with ColumnText, which opens new pages while content remains. The members
 * share namespaceManager, pdfDocument, pdfWriter, directContent, pageSettings, _version and the
 * page event handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Rentador.Document.Pdf
{
    public partial class ConvertToPdf : IDisposable
    {
        private const string checkBoxTemplateTrue = "innerCheckBoxTemplate_True";
        private const string checkBoxTemplateFalse = "innerCheckBoxTemplate_False";

        /// <summary>
        /// The four header and footer template tables are each filled only while still null, so the
        /// first template with a given id wins and later ones with the same id are ignored.
        /// </summary>
        private PdfPTable _headerPdfPTable;
        private PdfPTable _footerPdfPTable;
        private PdfPTable _footerPdfPTableDeclaration;
        private PdfPTable _footerPdfPTableFirstPage;

        private bool _doNotCreatePage;

        int currentPageNumberInternal;
        int currentPageNumber;

        /// <summary>
        /// Resolves the "gd:" prefix used by every XPath query in these methods.
        /// </summary>
        protected XmlNamespaceManager namespaceManager;
        iTextSharp.text.Document pdfDocument;
        PdfWriter pdfWriter;

        /// <summary>
        /// The canvas that ColumnText draws body tables onto.
        /// </summary>
        PdfContentByte directContent;

        /// <summary>
        /// Supplies OrigoOnTop, Top and Bottom, which ProcessPdfGdTableV2 uses to work out how much
        /// vertical room a table has.
        /// </summary>
        private PageSettings pageSettings;
        Dictionary<string, PdfReader> pdfReaders;
        Dictionary<string, PdfTemplate> pdfTemplates;

        XmlNode templateForNewPageInParagraph;
        XmlNode newPageForParagraphNode;

        private int randomForCdv;
        private WaterMarkSettings watermarkSettings;
        protected bool logged;
        private readonly XsltArgumentList xsltArguments;
        private XmlUrlResolver xslUrlResolver;

        /// <summary>
        /// Convenience overload that throws away the error message.
        /// </summary>
        public MemoryStream CreatePdfFromXmlV2(XmlDocument xmlDocument)
        {
            string strError;
            return CreatePdfFromXmlV2(xmlDocument, out strError);
        }

        /// <summary>
        /// The out parameter is set only after the transform succeeds. A failure in
        /// CreatePdfFromXml copies its message into strError and is rethrown with its stack trace
        /// kept, so the caller gets both.
        /// </summary>
        public MemoryStream CreatePdfFromXmlV2(XmlDocument xmlDocument, out string strError)
        {
            var documentDescription = new XmlDocument();
            var xsltArgumentList = new XsltArgumentList();
            // Extension functions see the first DATA element anywhere in the input, or null when
            // there is none, and are exposed to the stylesheet under the urn:gjo-func namespace.
            var extensionFunctions = new ExtensionFunctions(xmlDocument.SelectSingleNode("//DATA"));
            xsltArgumentList.AddExtensionObject("urn:gjo-func", extensionFunctions);
            // The two true flags enable the XSLT document() function and embedded script blocks.
            // The stylesheet path comes from the xslFileName field.
            XsltSettings xsltSettings = new XsltSettings(true, true);
            var compiledTransform = new XslCompiledTransform(false);
            compiledTransform.Load(xslFileName, xsltSettings, new XmlUrlResolver());
            XmlReader xmlReader = new XmlNodeReader(xmlDocument.DocumentElement);
            using (MemoryStream stream = new MemoryStream())
            {
                compiledTransform.Transform(xmlReader, xsltArgumentList, stream);
                // Transform leaves the stream positioned at its end, so it must be rewound or Load
                // would read nothing.
                stream.Seek(0, SeekOrigin.Begin);
                documentDescription.Load(stream);
            }

            strError = string.Empty;

            try
            {
                return CreatePdfFromXml(documentDescription);
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                throw;
            }
        }



        /// <summary>
        /// Leaves _version unchanged when there is no root or no set-page node with a version
        /// attribute. A non-numeric value falls back to 1, so version="3" gives 3 and version="x"
        /// gives 1.
        /// </summary>
        private void SetProcessorVersion(XmlDocument documentDescription)
        {
            if (documentDescription.DocumentElement == null)
            {
                return;
            }
            var node = documentDescription.DocumentElement.SelectSingleNode("gd:set-page", namespaceManager);
            if (node != null && (node.Attributes != null && node.Attributes["version"] != null)) 
            {
                int val;
                _version = int.TryParse(node.Attributes["version"].Value, out val) ? val : 1;
            }
        }

        /// <summary>
        /// Only ever turns page numbering on, never off. The XPath comparison is case-sensitive, so
        /// "yes" or "true" do not match. The handler is attached to the writer even when the
        /// description has no root element.
        /// </summary>
        private void PageNumberingHandling(XmlDocument documentDescription)
        {
            if (documentDescription.DocumentElement != null)
            {
                var nodeList = documentDescription.DocumentElement.SelectNodes("gd:set-page[@showpagenumber='YES' or @showpagenumber='TRUE' or @showpagenumber='1']", namespaceManager);

                if (nodeList != null && nodeList.Count > 0)
                {
                    _pdfPageEventHandler.ShowPageNumber = true;
                }
            }
            pdfWriter.PageEvent = _pdfPageEventHandler;
        }

        /// <summary>
        /// Acts only when _version is above 1. The node's id attribute selects which template slot
        /// the nested gd:pdftablev2 fills. The table is built with createOnly set, so nothing is
        /// drawn here. The returned offset is always the one passed in, so handling a header or
        /// footer template never moves the caller's layout position.
        /// </summary>
        private PointF ProcessPdfPTableHeaderFooter(XmlNode rootNode, PointF offset, XmlNode node, TextSettings textSettings, OtherSettings otherSettings)
        {
            if (rootNode.OwnerDocument != null &&
                rootNode.OwnerDocument.DocumentElement != null &&
                _version > 1)
            {
                var originalOffset = offset;
                var pageTypeName = GetAttributeValue(node, "id", string.Empty);

                XmlNode pdfTableNode = node.SelectSingleNode("gd:pdftablev2", namespaceManager);
                if (pdfTableNode != null)
                {
                    // Opens the PDF document first if it is not open yet, before any template
                    // table is built.
                    if (!pdfDocument.IsOpen())
                    {
                        CreatePDFDoc();
                    }

                    if (_headerPdfPTable == null && pageTypeName == "headerpagetemplate")
                    {
                        _headerPdfPTable = ProcessPdfGdTableV2(pdfTableNode, textSettings, otherSettings, ref offset, true);
                        _headerPdfPTable.KeepTogether = true;
                        _pdfPageEventHandler.ShowHeaderInCover = GetAttributeValue(node, "showincover", false);
                        _pdfPageEventHandler.ShowHeaderInDeclaration = GetAttributeValue(node, "showindeclaration", false);
                    }
                    if ((_footerPdfPTable == null && pageTypeName == "footerpagetemplate"))
                    {
                        _footerPdfPTable = ProcessPdfGdTableV2(pdfTableNode, textSettings, otherSettings, ref offset, true);
                        _pdfPageEventHandler.ShowFooterInCover = GetAttributeValue(node, "showincover", false);
                        _pdfPageEventHandler.ShowFooterInDeclaration = GetAttributeValue(node, "showindeclaration", false);
                    }

                    if ((_footerPdfPTableDeclaration == null && pageTypeName == "footerpagetemplatedeclaration"))
                    {
                        _footerPdfPTableDeclaration = ProcessPdfGdTableV2(pdfTableNode, textSettings, otherSettings, ref offset, true);
                    }

                    if ((_footerPdfPTableFirstPage == null && pageTypeName == "footerpagetemplatefirstpage"))
                    {
                        _footerPdfPTableFirstPage = ProcessPdfGdTableV2(pdfTableNode, textSettings, otherSettings, ref offset, true);
                    }

                    //A PdfGdTablev2-nél elõsegítettük a margóra történõ elhelyezést, de itt felülíródással még nem számolunk.
                    offset = originalOffset; // itt csak azt dolgozzuk fel
                }

                // Only non-null tables are copied onto the event handler, so slots already set
                // there by earlier templates are not cleared.
                if (_headerPdfPTable != null || _footerPdfPTable != null || _footerPdfPTableDeclaration != null || _footerPdfPTableFirstPage != null)
                {
                    if (_headerPdfPTable != null)
                    {
                        _pdfPageEventHandler.HeaderPdfPTable = _headerPdfPTable;
                    }

                    if (_footerPdfPTable != null)
                    {
                        _pdfPageEventHandler.FooterPdfPTable = _footerPdfPTable;
                    }
                    if (_footerPdfPTableDeclaration != null)
                    {
                        _pdfPageEventHandler.FooterDeclarationPdfPTable = _footerPdfPTableDeclaration;
                    }
                    if (_footerPdfPTableFirstPage != null)
                    {
                        _pdfPageEventHandler.FooterFirstPagePdfPTable = _footerPdfPTableFirstPage;
                    }
                }
            }

            return offset;
        }

        private Dictionary<int, Dictionary<string, string>> archiveFieldsByPage = new Dictionary<int, Dictionary<string, string>>();

        private bool useEncryption;
        private string userPassword;
        private string ownerPassword;

        protected bool disposed;

        /// <summary>
        /// Builds a PdfPTable from a gd:pdftablev2 node. When createOnly is false it also draws the
        /// table at offset and moves offset.Y below it. The width attribute of each gd:pdfcolumnv2
        /// defaults to 100. For example, widths 50, 100 and 50 give three columns and, because
        /// LockedWidth is set, a table exactly 200 units wide.
        /// </summary>
        private PdfPTable ProcessPdfGdTableV2(XmlNode parentNode, TextSettings textSettings, OtherSettings otherSettings, ref PointF offset, bool createOnly = false)
        {
            var dataCells = parentNode.SelectNodes("gd:pdfcolumnsv2/gd:pdfcolumnv2", namespaceManager);
            if (dataCells == null)
            {
                return null;
            }
            
            var dataCellsCount = dataCells.Count;
            var widths = new float[dataCellsCount];
            var i = 0;
            dataCells.Cast<XmlNode>().ToList().ForEach(n => { widths[i++] = float.Parse(GetAttributeValue(n, "width", "100")); });

            // onlytableborder takes precedence: onlyrowborder is read only when onlytableborder is
            // false, so the two modes never both apply.
            var onlyTableBorder = false;
            if (parentNode.Attributes != null && parentNode.Attributes["onlytableborder"] != null)
            {
                onlyTableBorder = GetAttributeValue(parentNode.Attributes["onlytableborder"], false);
            }

            var onlyRowBorder = false;
            if (!onlyTableBorder && parentNode.Attributes != null && parentNode.Attributes["onlyrowborder"] != null)
            {
                onlyRowBorder = GetAttributeValue(parentNode.Attributes["onlyrowborder"], false);
            }

            var keepTogether = false;
            if (parentNode.Attributes != null && parentNode.Attributes["keeptogether"] != null)
            {
                keepTogether = GetAttributeValue(parentNode.Attributes["keeptogether"], false);
            }

            float? tableBorderTopWidth = null, tableBorderBottomWidth = null, tableBorderLeftWidth = null, tableBorderRightWidth = null;
            BaseColor tableBorderTopColor = null, tableBorderBottomColor = null, tableBorderLeftColor = null, tableBorderRightColor = null;

            // Per-side border widths and colours are read only in one of the two border modes;
            // otherwise they stay null and no frame is applied. Each side is queried with its own
            // attribute name together with the shared border-width or border-color name.
            if (onlyTableBorder || onlyRowBorder)
            {
                tableBorderTopWidth = GetPdfPTableFloatPropertyValue(parentNode, null, "border-width-top", "border-width", false);
                tableBorderBottomWidth = GetPdfPTableFloatPropertyValue(parentNode, null, "border-width-bottom", "border-width", false);
                tableBorderLeftWidth = GetPdfPTableFloatPropertyValue(parentNode, null, "border-width-left", "border-width", false);
                tableBorderRightWidth = GetPdfPTableFloatPropertyValue(parentNode, null, "border-width-right", "border-width", false);

                tableBorderTopColor = GetPdfPTableColorPropertyValue(parentNode, null, "border-color-top", "border-color");
                tableBorderBottomColor = GetPdfPTableColorPropertyValue(parentNode, null, "border-color-bottom", "border-color");
                tableBorderLeftColor = GetPdfPTableColorPropertyValue(parentNode, null, "border-color-left", "border-color");
                tableBorderRightColor = GetPdfPTableColorPropertyValue(parentNode, null, "border-color-right", "border-color");
            }

            var spacingBefore = float.Parse(GetAttributeValue(parentNode, "spacing-before", "0"));
            var spacingAfter = float.Parse(GetAttributeValue(parentNode, "spacing-after", "0"));

            var table = new PdfPTable(dataCellsCount)
            {
                HorizontalAlignment = GetAlignHorizontalAttributeValue(parentNode, "align-horizontal", Element.ALIGN_LEFT),
                LockedWidth = true,
                HeaderRows = GetAttributeValue(parentNode,"header-rows-count", 1),
                SpacingBefore = spacingBefore,
                SpacingAfter = spacingAfter,
                KeepTogether = keepTogether
            };

            table.SetWidths(widths);
            table.SetTotalWidth(widths);
            table.DefaultCell.UseAscender = true;
            table.DefaultCell.UseDescender = true;
            // Keeps iTextSharp from stretching the last row to fill the column, both on
            // intermediate pages and on the final one.
            table.SetExtendLastRow(false, false);

            var defaultCellNode = parentNode.SelectSingleNode("gd:pdfdefaultcellv2", namespaceManager);

            //Titelsorok hozzáadása.
            var headerCellNodes = parentNode.SelectNodes("gd:pdfheadercellv2", namespaceManager);
            // Header cells are added first, so they form the leading rows that header-rows-count
            // (default 1) marks as repeating on every page.
            if (headerCellNodes != null)
            {
                foreach (XmlNode headerCellNode in headerCellNodes)
                {
                    var headerCell = SetPdfPCellProperties(textSettings, otherSettings, offset, table, headerCellNode, defaultCellNode, onlyTableBorder, onlyRowBorder);
                    table.AddCell(headerCell);
                }
            }

            //Ha nem volt HeaderRow, akkor kell majd egy hasadó sor is.
            if (table.HeaderRows == 0)
            {
                table.HeaderRows = 1;

                //Arra nagyon résbe kell odafigyelni, hogy a draw-olási metódus elõtt az összes header-t tartalmazó elemet
                //egyben kell hozzáadni különben az iTextSharpnál egyenként adja hozzá
                var tablespacingCell = new PdfPCell()
                {
                    Colspan = table.NumberOfColumns,
                    FixedHeight = tableBorderTopWidth ?? 1,
                    BorderWidth = 0
                };

                if (tableBorderTopWidth != null)
                {
                    if (onlyTableBorder)
                    {
                        tablespacingCell.BorderColorTop = tableBorderTopColor;
                        tablespacingCell.BorderWidthTop = (float)tableBorderTopWidth;
                    }
                }

                table.AddCell(tablespacingCell);
            }

            // In iTextSharp, footer rows are counted inside HeaderRows as the last FooterRows of
            // them. Adding one and setting FooterRows to 1 makes the blank cell added next a
            // repeating footer. For example, header-rows-count 1 gives HeaderRows 2: row 0 is the
            // header and row 1 is the footer.
            table.HeaderRows += 1;

            table.FooterRows = 1;
            // The footer row's height is the bottom border width, or 1. It carries the bottom
            // frame line only in onlyTableBorder mode, closing the frame at the bottom of each
            // page fragment.
            var  footerCell = new PdfPCell()
            {
                Colspan = table.NumberOfColumns,
                FixedHeight = tableBorderBottomWidth ?? 1,
                BorderWidth = 0
            };

            if (tableBorderBottomWidth != null)
            {
                if (onlyTableBorder)
                {
                    footerCell.BorderColorBottom = tableBorderBottomColor;
                    footerCell.BorderWidthBottom = (float)tableBorderBottomWidth;
                }
            }

            table.AddCell(footerCell);


            var cells = parentNode.SelectNodes("gd:pdfcellv2", namespaceManager);

            if (cells != null)
            {
                var countCells = cells.Count;

                var cellIndex = 0;
                var currentCellColspan = 0;
                PdfPCell nextCell = null;
                // One cell of lookahead: the cell built for the next node is reused as the
                // following iteration's dataCell, so each node after the first is converted only
                // once. currentCellColspan holds the columns already used in the current row.
                foreach (XmlNode cell in cells)
                {
                    var dataCell = nextCell ?? SetPdfPCellProperties(textSettings, otherSettings, offset, table, cell, defaultCellNode, onlyTableBorder, onlyRowBorder);
                    if (cellIndex < countCells - 1)
                    {
                        nextCell = SetPdfPCellProperties(textSettings, otherSettings, offset, table, cells[cellIndex + 1], defaultCellNode, onlyTableBorder, onlyRowBorder);

                        // A row filled exactly resets the counter. If the next cell would not fit,
                        // this cell is widened to the remaining columns and painted red. For
                        // example, with 4 columns and spans 2, 1, 2: the first leaves 2 used; the
                        // second sees 2+1+2 > 4, so it becomes span 2 in red and the row resets.
                        if (currentCellColspan + dataCell.Colspan == dataCellsCount)
                        {
                            currentCellColspan = 0;
                        }
                        else if (currentCellColspan + dataCell.Colspan + nextCell.Colspan > dataCellsCount)
                        {
                            dataCell.Colspan = dataCellsCount - currentCellColspan;
                            dataCell.BackgroundColor = BaseColor.RED;
                            currentCellColspan = 0;
                        }
                        else
                        {
                            currentCellColspan += dataCell.Colspan;
                        }
                    }
                    else
                    {
                        // The final cell (or a lone cell) gets no lookahead. If a completed row
                        // exists past index 0 and that row's last non-null cell has a different ID
                        // than this cell, the final cell spans all columns.
                        var lastCompletedRowIndex = table.getLastCompletedRowIndex();
                        if (lastCompletedRowIndex > 0)
                        {
                            var lastCell =
                                table.GetRow(table.getLastCompletedRowIndex()).GetCells().Last(p => p != null);
                            if (!Equals(dataCell.ID, lastCell.ID))
                            {
                                dataCell.Colspan = dataCellsCount;
                            }
                        }
                    }
                    cellIndex++;

                    table.AddCell(dataCell);
                }
            }

            // Frame borders are applied only after every row exists, because they depend on each
            // row's first and last cells.
            if (onlyTableBorder || onlyRowBorder)
            {
                ProcessPdfPTableFrameBorder(table, tableBorderLeftColor, tableBorderLeftWidth, tableBorderRightColor, tableBorderRightWidth, tableBorderTopColor, tableBorderTopWidth, onlyRowBorder, tableBorderBottomColor, tableBorderBottomWidth);
            }

            table.SetExtendLastRow(false, false);

            if (!createOnly)
            {
                //Vizsgáljuk, hogy több oldalon jelenítjük-e meg
                float nextPageHeight = 0;
                PointF newpageOffset = offset;

                // The available height is measured from the current position toward the page edge.
                // With OrigoOnTop false, Top 800, Bottom 40, offset.Y 100 and spacing-before 10,
                // offset.Y becomes 110 and pageHeight 690, giving a column from 40 to 730.
                float pageHeight;
                if(pageSettings.OrigoOnTop)
                {
                    offset.Y -= spacingBefore;
                    pageHeight = (offset.Y - pageSettings.Bottom);
                }
                else
                {
                    offset.Y += spacingBefore;
                    pageHeight = (pageSettings.Top - offset.Y);
                }

                var hasBeenNewpage = false;
                // go starts at 0, which HasMoreText treats as more text, so the loop runs at least
                // once.
                int go = 0;

                //Mind a ColumnText létrehozása, mind pedig a statikus PdfPTable.draw metódus
                //nem vette jól figyelembe az offset-et, ezért ajánlja iTextSharp
                //a ColumnText használatát.
                var ct = new ColumnText(directContent);
                ct.AddElement(table);
                while (ColumnText.HasMoreText(go))
                {
                    // The column is as wide as the sum of the column widths. Its height is
                    // pageHeight on the first page and nextPageHeight on every later page.
                    ct.SetSimpleColumn(offset.X, pageSettings.Bottom, offset.X + widths.Sum(), pageSettings.Bottom + (hasBeenNewpage ? nextPageHeight : pageHeight));

                    go = ct.Go();
                    if (ColumnText.HasMoreText(go))
                    {
                        // newpageOffset receives the position on the fresh page. nextPageHeight is
                        // worked out from it only once, so all continuation pages reuse the first
                        // new page's height.
                        NewPageInPageNode(ref newpageOffset);

                        if (nextPageHeight == 0)
                        {
                            if (pageSettings.OrigoOnTop)
                            {
                                nextPageHeight = (newpageOffset.Y - pageSettings.Bottom);
                            }
                            else
                            {
                                nextPageHeight = (pageSettings.Top - newpageOffset.Y);
                            }
                        }

                        hasBeenNewpage = true;
                    }
                }

                // Places the caller's position below the last drawn line, minus spacing-after, on
                // whichever page the table ended.
                offset.Y = ct.YLine - spacingAfter;
            }

            return table;
        }

        /// <summary>
        /// Draws an outer frame on rows that hold at least one cell. Left and right borders go on
        /// each row's first and last non-null cells. Every cell in row 0 gets a top border, and in
        /// row-border mode every cell of every counted row gets a bottom border. Colours are
        /// assigned even when null, but widths are assigned only when non-null.
        /// </summary>
        private static void ProcessPdfPTableFrameBorder(PdfPTable table, BaseColor tableBorderLeftColor, float? tableBorderLeftWidth, BaseColor tableBorderRightColor,
            float? tableBorderRightWidth, BaseColor tableBorderTopColor, float? tableBorderTopWidth, bool rowBorderOnly,
            BaseColor tableBorderBottomColor, float? tableBorderBottomWidth)
        {
            // Only the first filledRowCount rows are visited, so rows with no cells are expected
            // at the end of the table.
            var filledRowCount = table.Rows.Count(r => r.GetCells().Any(c => c != null));

            for (int i = 0; i < filledRowCount; i++)
            {
                var row = table.Rows[i].GetCells();
                var firstCell = row.First(c => c != null);
                var lastCell = row.Last(c => c != null);
                if (firstCell != null)
                {
                    firstCell.BorderColorLeft = tableBorderLeftColor;
                    if (tableBorderLeftWidth != null)
                    {
                        firstCell.BorderWidthLeft = (float) tableBorderLeftWidth;
                    }
                }

                if (lastCell != null)
                {
                    lastCell.BorderColorRight = tableBorderRightColor;
                    if (tableBorderRightWidth != null)
                    {
                        lastCell.BorderWidthRight = (float) tableBorderRightWidth;
                    }
                }

                if (i == 0)
                {
                    foreach (var cell in row)
                    {
                        if (cell != null)
                        {
                            cell.BorderColorTop = tableBorderTopColor;
                            if (tableBorderTopWidth != null)
                            {
                                cell.BorderWidthTop = (float) tableBorderTopWidth;
                            }
                        }
                    }
                }

                if (rowBorderOnly)
                {
                    foreach (var cell in row)
                    {
                        if (cell != null)
                        {
                            cell.BorderColorBottom = tableBorderBottomColor;
                            if (tableBorderBottomWidth != null)
                            {
                                cell.BorderWidthBottom = (float) tableBorderBottomWidth;
                            }
                        }
                    }
                }
            }
        }
    }
}
