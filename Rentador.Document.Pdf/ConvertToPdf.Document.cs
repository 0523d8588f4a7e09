/*
 * Turns an XML description in the "gd" namespace into a PDF held in a MemoryStream.
 * CreatePdfFromXml reads page size and margins from gd:set-page and builds the iTextSharp document
 * and writer. It then walks the root's child elements, handing gd:page-template, gd:page,
 * gd:set-text and gd:watermark to their own steps and throwing on any other name. The fields it
 * sets (pdfDocument, pdfWriter, namespaceManager, pageSettings, and directContent once the
 * document is open) are the shared state that the other parts of this partial class draw with. The
 * document opens only once, at the first gd:page or at the end, so encryption and check-box
 * templates are set up exactly once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Rentador.Tools.Conversion;

namespace Rentador.Document.Pdf
{
    public partial class ConvertToPdf : IDisposable
    {
        private readonly string xslFileName;
        private readonly string importRoot;
        private readonly Fonts fonts;
        private readonly PdfPageEventHandler _pdfPageEventHandler;
        private int _version = 1;
        private readonly char _nonBreakableSpace = '\u00A0';
        /// <summary>
        /// Where content resumes after ProcessParagraph starts a new page, measured from the page
        /// origin: X to the right, Y away from the origin edge into the page.
        /// </summary>
        private PointF newOrigoForNewPageInParagraph;
        private Hashtable _imagesBase64;

        public ConvertToPdf(string xslFileName, string importRoot)
        {
            // Paths for gd:import lookups and font files both start from importRoot; a null root
            // makes Fonts combine file names with an empty string.
            this.xslFileName = xslFileName;
            this.importRoot = importRoot;
            pdfReaders = new Dictionary<string, PdfReader>();
            pdfTemplates = new Dictionary<string, PdfTemplate>();
            watermarkSettings = new WaterMarkSettings();
            fonts = new Fonts(importRoot);
            _pdfPageEventHandler = new PdfPageEventHandler();
            // One number for the whole document, so its texts and barcodes agree.
            randomForCdv = new Random().Next(1000, 10000);
        }

        public XmlUrlResolver XslUrlResolver
        {
            get { return xslUrlResolver; }
            set { xslUrlResolver = value; }
        }

        /// <summary>
        /// Images for gd:import hashname="...", as base64 text by name.
        /// </summary>
        public Hashtable ImagesBase64
        {
            get { return _imagesBase64; }
            set { _imagesBase64 = value; }
        }

        /// <summary>
        /// The gd:archive-field values by page number, after CreatePdfFromXml.
        /// </summary>
        public IReadOnlyDictionary<int, Dictionary<string, string>> ArchiveFields
        {
            get { return archiveFieldsByPage; }
        }

        /// <summary>
        /// Encrypts the next PDF (128 bit, printing allowed).
        /// </summary>
        public void SetEncryption(string userPassword, string ownerPassword)
        {
            // CreatePDFDoc reads these values when it opens the document, so they only take effect
            // if set before CreatePdfFromXml reaches its first gd:page.
            this.useEncryption = true;
            this.userPassword = userPassword;
            this.ownerPassword = ownerPassword;
        }

        public MemoryStream CreatePdfFromXml(XmlDocument documentDescription)
        {
            XmlElement root = documentDescription.DocumentElement;
            namespaceManager = new XmlNamespaceManager(documentDescription.NameTable);
            // Every later XPath query with the "gd:" prefix resolves through this manager, against
            // whatever namespace the root element declares for "gd".
            namespaceManager.AddNamespace("gd", root.GetNamespaceOfPrefix("gd"));

            XmlNode setPage = root.SelectSingleNode("gd:set-page", namespaceManager) ?? documentDescription.CreateElement("set-page");
            iTextSharp.text.Rectangle size = PageSize.GetRectangle(GetAttributeValue(setPage, "size", "A4"));
            if (GetAttributeValue(setPage, "landscape", false))
            {
                // Rotate swaps width and height, so the edges computed below use the landscape
                // size.
                size = size.Rotate();
            }
            // Margin strings are read with NumberDimension.MM, and a missing attribute counts as
            // zero.
            float left = NumberConversion.ConvertFromString(GetAttributeValue(setPage, "margin-left", "0"), NumberDimension.MM, 0f);
            float top = NumberConversion.ConvertFromString(GetAttributeValue(setPage, "margin-top", "0"), NumberDimension.MM, 0f);
            float right = NumberConversion.ConvertFromString(GetAttributeValue(setPage, "margin-right", "0"), NumberDimension.MM, 0f);
            float bottom = NumberConversion.ConvertFromString(GetAttributeValue(setPage, "margin-bottom", "0"), NumberDimension.MM, 0f);
            // PageSettings stores edge coordinates, not distances: Top is the height minus the top
            // margin and Right is the width minus the right margin. For example, a top margin
            // converting to 50 on an 842-high page gives Top 792.
            pageSettings = new PageSettings(size, left, size.Height - top, size.Width - right, bottom)
            {
                OrigoOnTop = GetAttributeValue(setPage, "origo-on-top", false)
            };

            var stream = new MemoryStream();
            // iTextSharp's Document takes the margins as distances, in left, right, top, bottom
            // order, unlike PageSettings above.
            pdfDocument = new iTextSharp.text.Document(size, left, right, top, bottom);
            pdfWriter = PdfWriter.GetInstance(pdfDocument, stream);
            // Closing the document would otherwise close the MemoryStream, and it must stay
            // readable so it can be rewound and returned.
            pdfWriter.CloseStream = false;
            SetProcessorVersion(documentDescription);
            PageNumberingHandling(documentDescription);

            TextSettings textSettings = GetDefaultTextSettings();
            OtherSettings otherSettings = new OtherSettings();
            bool firstPage = true;
            PointF offset = pageSettings.GetOrigo();

            foreach (XmlNode node in root.ChildNodes)
            {
                // Whitespace, comments and other non-element nodes are skipped, as is gd:set-page,
                // which has already been read.
                if (!(node is XmlElement) || node.Name == "gd:set-page")
                {
                    continue;
                }
                if (node.Name == "gd:page-template")
                {
                    offset = ProcessPdfPTableHeaderFooter(root, offset, node, textSettings, otherSettings);
                }
                else if (node.Name == "gd:page")
                {
                    // The document is opened lazily, so root-level elements that come before the
                    // first gd:page run before Open.
                    if (!pdfDocument.IsOpen())
                    {
                        CreatePDFDoc();
                    }
                    // Every page starts drawing from the page origin, wherever the previous page's
                    // content ended.
                    offset = pageSettings.GetOrigo();
                    if (firstPage)
                    {
                        // On the first page, NewPage does not call pdfDocument.NewPage, because
                        // CreatePDFDoc set _doNotCreatePage and the freshly opened document
                        // already has its first page. A watermark with layout Behind is applied
                        // here, once.
                        NewPage();
                        if (watermarkSettings.Layout == WaterMarkLayout.Behind)
                        {
                            ApplyWaterMark();
                        }
                        firstPage = false;
                    }
                    else
                    {
                        NewPageInPageNode(ref offset);
                    }
                    // The type is set after the page break, so any end-of-page work done inside
                    // that break still sees the previous page's type.
                    _pdfPageEventHandler.PageType = GetAttributeValue(node, "type", string.Empty);
                    ProcessGd(node, null, textSettings, otherSettings, offset);
                }
                else if (!ProcessCommon(node, ref textSettings, ref otherSettings))
                {
                    throw new Exception(string.Format(Resources.UnknownItemInProcessGd, node.Name));
                }
            }

            // Opening here lets the document be closed even when the description has no gd:page.
            if (!pdfDocument.IsOpen())
            {
                CreatePDFDoc();
            }
            // A watermark with layout Top is applied once, after all content is written.
            if (watermarkSettings.Layout == WaterMarkLayout.Top)
            {
                ApplyWaterMark();
            }
            // Closing writes the finished PDF into the stream. The stream itself stays open
            // because CloseStream is false.
            pdfDocument.Close();
            // The stream is rewound so the caller reads from the first byte.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Helvetica 10 pt, 12 pt line spacing, left aligned.
        /// </summary>
        private TextSettings GetDefaultTextSettings()
        {
            return new TextSettings
            {
                BaseFont = fonts.GetFont("Helvetica"),
                Size = 10,
                LineSpacing = 12,
                Alignment = Element.ALIGN_LEFT
            };
        }

        private void CreatePDFDoc()
        {
            // Encryption has to be set on the writer before the document is opened. Null passwords
            // become empty ones.
            if (useEncryption)
            {
                pdfWriter.SetEncryption(Encoding.UTF8.GetBytes(userPassword ?? string.Empty), Encoding.UTF8.GetBytes(ownerPassword ?? string.Empty),
                                        PdfWriter.ALLOW_PRINTING, PdfWriter.STRENGTH128BITS);
            }
            pdfDocument.Open();
            // DirectContent exists only after Open, which is why the check-box templates are
            // created here rather than in the constructor.
            directContent = pdfWriter.DirectContent;

            pdfTemplates[checkBoxTemplateFalse] = CreateCheckBoxTemplate(false);
            pdfTemplates[checkBoxTemplateTrue] = CreateCheckBoxTemplate(true);
            _doNotCreatePage = true;
        }

        private PdfTemplate CreateCheckBoxTemplate(bool isChecked)
        {
            // The box is 10 by 10 units with a 0.8 line width. Insetting the rectangle by 0.5
            // keeps its stroke inside the template. A checked box also gets a tick from (2,5)
            // through (4,2.5) to (8,8), and a single Stroke draws both shapes.
            PdfTemplate template = directContent.CreateTemplate(10, 10);
            template.SetLineWidth(0.8f);
            template.Rectangle(0.5f, 0.5f, 9, 9);
            if (isChecked)
            {
                template.MoveTo(2, 5);
                template.LineTo(4, 2.5f);
                template.LineTo(8, 8);
            }
            template.Stroke();
            return template;
        }

        private void NewPage()
        {
            if (_doNotCreatePage)
            {
                _doNotCreatePage = false;
            }
            else
            {
                pdfDocument.NewPage();
            }
            // Each page is kept even when nothing is drawn on it.
            pdfWriter.PageEmpty = false;
            currentPageNumber++;
            currentPageNumberInternal++;
        }

        private bool ProcessCommon(XmlNode node, ref TextSettings textSettings, ref OtherSettings otherSettings)
        {
            // The return value tells the caller whether the node was handled; false for gd:page
            // makes CreatePdfFromXml throw. gd:set-text changes the caller's settings through ref,
            // so it affects every following sibling, and a missing zero_omission attribute keeps
            // the current value.
            switch (node.Name)
            {
                case "gd:set-text":
                    GetTextAttributes(ref textSettings, node);
                    otherSettings.ZeroOmission = GetAttributeValue(node, "zero_omission", otherSettings.ZeroOmission);
                    return true;
                case "gd:watermark":
                    GetWMAttributes(node);
                    return true;
                default:
                    return false;
            }
        }

        private void GetTextAttributes(ref TextSettings textSettings, XmlNode node)
        {
            GetTextAttributes(ref textSettings, node, string.Empty);
        }

        private void writeLog(string message)
        {
            Trace.WriteLine(message);
            // The logged flag records that at least one message has gone to Trace.
            logged = true;
        }

        public void Dispose()
        {
            // A second call returns at once, so readers are closed only once.
            if (disposed)
            {
                return;
            }
            foreach (PdfReader reader in pdfReaders.Values)
            {
                reader.Close();
            }
            disposed = true;
            if (pdfDocument != null && pdfDocument.IsOpen())
            {
                try
                {
                    pdfDocument.Close();
                }
                catch (Exception)
                {
                    // A document left open by an error may have no page or an unfinished one; the
                    // error that left it open is the one to report.
                }
            }
        }
    }
}
