/*
 * Renders small gd: page descriptions through ConvertToPdf in memory, then inspects the PDF with
 * PdfReader. The checks cover page count, content-stream operators (Tj strings, rg/RG colours, Tm
 * positions, Do calls) and XObject resources. Render wraps a body with SetPage, lets a test
 * configure the converter, and renders with a per-test temp folder as the import root. Pages
 * decodes each page so regexes can match shown text, and Count and Y pick out whole strings and
 * their baselines. Each test instance sets hu-HU, creates its own folder and deletes it in
 * Dispose.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using iTextSharp.text.pdf;
using Rentador.Chart;
using Rentador.Document.Pdf;
using Rentador.Tools.Conversion;
using Xunit;

namespace Rentador.Tests
{
    public class PdfTests : IDisposable
    {
        /// <summary>
        /// Version 2 is needed for page-template headers and footers; the header test shows that
        /// version 1 draws no header.
        /// </summary>
        private const string SetPage = "<gd:set-page size=\"A4\" origo-on-top=\"YES\" margin-left=\"20\" margin-top=\"20\" margin-right=\"20\" margin-bottom=\"20\" version=\"2\"/>";
        /// <summary>
        /// A unique folder per test instance keeps files such as in.pdf and t.xslt from clashing
        /// between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public PdfTests()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("hu-HU");
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static XmlDocument Description(string body, string setPage = SetPage)
        {
            var document = new XmlDocument();
            // The gd prefix is bound to urn:test, the same URI that the XSLT test emits.
            document.LoadXml("<gd:document xmlns:gd=\"urn:test\">" + setPage + body + "</gd:document>");
            return document;
        }

        private byte[] Render(string body, string setPage = SetPage, Action<ConvertToPdf> prepare = null)
        {
            // The temp folder is the import root, so a relative src in gd:import resolves against
            // it; the missing-import test expects Path.Combine(folder, "none.pdf").
            using (var converter = new ConvertToPdf(null, folder))
            {
                if (prepare != null)
                {
                    // prepare runs before rendering, so settings such as SetEncryption or
                    // ImagesBase64 take effect for this document.
                    prepare(converter);
                }
                return converter.CreatePdfFromXml(Description(body, setPage)).ToArray();
            }
        }

        /// <summary>
        /// The decoded content stream of each page.
        /// </summary>
        private static string[] Pages(byte[] pdf, string password = null)
        {
            // A PDF encrypted with a user password can only be opened when that password's bytes
            // are passed.
            var reader = password == null ? new PdfReader(pdf) : new PdfReader(pdf, Encoding.ASCII.GetBytes(password));
            return Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.GetEncoding(1250).GetString(reader.GetPageContent(p))).ToArray();
        }

        private static int Count(string content, string text)
        {
            // Only a whole shown string followed by Tj counts; text split over several strings, or
            // part of a longer string, does not match.
            return Regex.Matches(content, Regex.Escape("(" + text + ")Tj")).Count;
        }

        /// <summary>
        /// The baseline of the line that holds the text, from the bottom of the page.
        /// </summary>
        private static float Y(string content, string text)
        {
            // This finds an unrotated, unscaled text matrix followed by a string that contains the
            // text, with no other string in between. Group 1 is y, measured from the bottom, so a
            // lower line has a smaller Y. With no match the group is empty and float.Parse throws.
            var line = Regex.Match(content, @"1 0 0 1 [\d.]+ ([\d.]+) Tm[^()]*\([^()]*" + Regex.Escape(text));
            return float.Parse(line.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void RendersPagesOfTextAndNumbers()
        {
            var pages = Pages(Render(
                "<gd:set-text font-name=\"Times-Roman\" font-size=\"12\"/>" +
                "<gd:page><gd:text x=\"0\" y=\"10\">Hello</gd:text><gd:number x=\"100\" y=\"10\">1234,5</gd:number>" +
                "<gd:number x=\"100\" y=\"20\">12a</gd:number><gd:number x=\"100\" y=\"30\" zero_omission=\"YES\">0</gd:number>" +
                "<gd:text x=\"0\" y=\"40\" width=\"30\" height=\"20\">wrapped over several lines</gd:text></gd:page>" +
                "<gd:page><gd:text x=\"0\" y=\"10\">Page $PAGENUMBER$</gd:text></gd:page>"));
            Assert.Equal(2, pages.Length);
            Assert.Equal(1, Count(pages[0], "Hello"));
            // The hu-HU group separator is a no-break space, so 1234,5 prints as 1 234,5.
            Assert.Equal(1, Count(pages[0], "1\u00a0234,5"));
            // An unreadable number does not stop rendering; the page shows "Not a number: 12a" in
            // its place.
            Assert.Equal(1, Count(pages[0], "Not a number: 12a"));
            // zero_omission="YES" suppresses the output of a zero value.
            Assert.DoesNotContain("(0)Tj", pages[0]);
            // Width 30 wraps the text, and the first line holds only "wrapped over".
            Assert.Contains("(wrapped over)Tj", pages[0]);
            // $PAGENUMBER$ is replaced by the number of the page it is on.
            Assert.Equal(1, Count(pages[1], "Page 2"));

            // With separator "." and en-US culture, the same "1234,5" prints as "1,234.5": the
            // comma in the input is still read as a decimal point, and the output follows the
            // thread culture.
            ConversionContext.Instance.DecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                Assert.Equal(1, Count(Pages(Render("<gd:page><gd:number x=\"0\" y=\"0\">1234,5</gd:number></gd:page>"))[0], "1,234.5"));
            }
            finally
            {
                // The DecimalSeparator is restored because ConversionContext.Instance is shared
                // with every other test.
                ConversionContext.Instance.DecimalSeparator = ",";
            }
        }

        [Fact]
        public void TransformsDataThroughTheXslt()
        {
            string xslt = Path.Combine(folder, "t.xslt");
            File.WriteAllText(xslt,
                "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:gd=\"urn:test\">" +
                "<xsl:template match=\"/DATA\"><gd:document>" + SetPage + "<gd:page><gd:text x=\"0\" y=\"0\">Name: <xsl:value-of select=\"Name\"/></gd:text></gd:page></gd:document></xsl:template></xsl:stylesheet>");
            var data = new XmlDocument();
            data.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><DATA><Name>Kiss</Name></DATA>");
            using (var converter = new ConvertToPdf(xslt, folder))
            {
                Assert.Equal(1, Count(Pages(converter.CreatePdfFromXmlV2(data).ToArray())[0], "Name: Kiss"));
            }

            File.WriteAllText(xslt, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:bogus/></xsl:stylesheet>");
            // The bad stylesheet is not rejected when the converter is built, since that line is
            // outside the assertion. The XsltException surfaces from CreatePdfFromXmlV2.
            using (var converter = new ConvertToPdf(xslt, folder))
            {
                Assert.ThrowsAny<XsltException>(() => converter.CreatePdfFromXmlV2(data));
            }
        }

        [Fact]
        public void UnknownItemsAndMissingImportsFailWithTheirMessages()
        {
            // Assert.Throws<Exception> passes only for exactly System.Exception. An unknown
            // element gives the same message inside a page and at document level.
            Assert.Equal("Unknown item in the page description: gd:bogus",
                Assert.Throws<Exception>(() => Render("<gd:page><gd:bogus/></gd:page>")).Message);
            Assert.Equal("Unknown item in the page description: gd:bogus",
                Assert.Throws<Exception>(() => Render("<gd:bogus/>")).Message);
            // Inside gd:pdftable an unknown element gets a message of its own that names the
            // table.
            Assert.Equal("Unknown item gd:bogus in gd:pdftable",
                Assert.Throws<Exception>(() => Render("<gd:page><gd:pdftable><gd:columns><gd:column width=\"10\"/></gd:columns><gd:bogus/></gd:pdftable></gd:page>")).Message);
            var missing = Assert.Throws<FileNotFoundException>(() => Render("<gd:page><gd:import src=\"none.pdf\"/></gd:page>"));
            Assert.Equal("Import file not found.", missing.Message);
            // FileName carries the full resolved path, not the src attribute as written.
            Assert.Equal(Path.Combine(folder, "none.pdf"), missing.FileName);
            // This uses the same "source:name" message format as the resourcename failure below,
            // with both parts empty here.
            Assert.Equal("Import resource not found: :",
                Assert.Throws<Exception>(() => Render("<gd:page><gd:import hashname=\"nothing\"/></gd:page>")).Message);
        }

        [Fact]
        public void TableCellsDrawFramesBackgroundsAndBorderLines()
        {
            // The attribute is spelled "backrgound-color", and that spelling must be kept for the
            // fill to appear. inline-offset y="400" pushes the next text beyond the page, onto a
            // second page.
            var pages = Pages(Render("<gd:page><gd:table><gd:tr height=\"10\" border-width=\"1\">" +
                "<gd:td width=\"50\" border-width=\"1\" backrgound-color=\"Yellow\"><gd:text x=\"2\" y=\"6\">Cell</gd:text></gd:td>" +
                "<gd:td width=\"50\"><gd:borderline border-width=\"2\" border-color=\"Blue\" on-bottom=\"YES\"/></gd:td></gd:tr></gd:table>" +
                "<gd:inline-offset y=\"400\"/><gd:text>Next page</gd:text></gd:page>"));
            Assert.Equal(2, pages.Length);
            // "1 1 0 rg" is the yellow cell fill and "0 0 1 RG" is the blue stroke of the
            // borderline.
            Assert.Contains("1 1 0 rg", pages[0]);
            Assert.Contains("0 0 1 RG", pages[0]);
            Assert.Equal(1, Count(pages[0], "Cell"));
            Assert.Equal(1, Count(pages[1], "Next page"));
        }

        [Fact]
        public void SetTextAppliesToTheFollowingSiblingsOnly()
        {
            // The set-text inside gd:block reaches only A, its following sibling in the block. B,
            // outside the block, keeps the default size of 10.
            var page = Pages(Render("<gd:page><gd:block><gd:set-text font-name=\"Courier\" font-size=\"20\"/><gd:text>A</gd:text></gd:block><gd:text>B</gd:text></gd:page>"))[0];
            Assert.Matches(@"/F\d+ 20 Tf[^()]*\(A\)Tj", page);
            Assert.Matches(@"/F\d+ 10 Tf[^()]*\(B\)Tj", page);
        }

        [Fact]
        public void ImportsPdfPagesImagesAndBarcodes()
        {
            // The imported PDF is produced by the converter itself.
            File.WriteAllBytes(Path.Combine(folder, "in.pdf"), Render("<gd:page><gd:text>Imported</gd:text></gd:page>"));
            using (var bitmap = new Bitmap(4, 4))
            {
                bitmap.Save(Path.Combine(folder, "in.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            string jpeg = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "in.jpg")));
            byte[] pdf = Render(
                "<gd:page><gd:import src=\"in.pdf\"/><gd:import x=\"0\" y=\"50\" width=\"10\" height=\"10\" src=\"in.jpg\"/>" +
                "<gd:import x=\"0\" y=\"70\" width=\"10\" height=\"10\" innertextsrc=\"base64\">" + jpeg + "</gd:import>" +
                "<gd:checkbox x=\"0\" y=\"90\" checked=\"YES\"/>" +
                "<gd:barcode x=\"0\" y=\"100\" height=\"10\">1234</gd:barcode><gd:barcode x=\"0\" y=\"120\" height=\"10\" code=\"128\">AB12</gd:barcode>" +
                "<gd:offerbarcode x=\"100\" y=\"100\" width=\"50\" height=\"15\">123456789012345678</gd:offerbarcode></gd:page>");
            var reader = new PdfReader(pdf);
            var xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            // The page's resources must hold exactly seven XObjects for the seven imported,
            // checkbox and barcode items.
            Assert.Equal(7, xobjects.Keys.Count);
            // The offer barcode prints digits 8 to 17 of its 18-digit number as text.
            Assert.Equal(1, Count(Pages(pdf)[0], "8901234567"));
        }

        [Fact]
        public void OfferBarcodeOfAnotherLengthIsLoggedAndSkipped()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            // The listener captures what the converter writes through Trace, and it is removed in
            // finally so it does not leak into other tests.
            Trace.Listeners.Add(listener);
            try
            {
                var page = Pages(Render("<gd:page><gd:text>x</gd:text><gd:offerbarcode x=\"100\" y=\"100\" width=\"50\" height=\"15\">12345</gd:offerbarcode></gd:page>"))[0];
                // Flush is needed before reading the StringWriter, or buffered output could be
                // missed.
                listener.Flush();
                Assert.Contains("12345", log.ToString());
                // No Do appears at all, so the 5-digit offer barcode drew nothing, while the rest
                // of the page ("x") still renders.
                Assert.DoesNotContain("Do", page);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void HeaderTemplateIsDrawnOnEveryNewPageAndTemplatesNest()
        {
            var pages = Pages(Render(
                "<gd:page><gd:template id=\"header\" x=\"0\" y=\"0\" width=\"50\" height=\"10\"><gd:text x=\"0\" y=\"5\">Head</gd:text></gd:template><gd:text x=\"0\" y=\"7\">first</gd:text></gd:page>" +
                "<gd:page><gd:text x=\"0\" y=\"7\">second</gd:text></gd:page>"));
            // The template declared on page 1 is drawn as a form XObject (Xf) on the second page
            // as well.
            Assert.All(pages, page => Assert.Matches(@"/Xf\d+ Do", page));
            // The body text is placed at the same height on the page that declares the template
            // and on the page that does not.
            Assert.Equal(Y(pages[0], "first"), Y(pages[1], "second"));

            var nested = Pages(Render("<gd:page><gd:template id=\"outer\" x=\"0\" y=\"0\" width=\"50\" height=\"20\">" +
                "<gd:template id=\"inner\" x=\"0\" y=\"0\" width=\"50\" height=\"10\"><gd:text x=\"0\" y=\"5\">in</gd:text></gd:template>" +
                "<gd:text x=\"0\" y=\"15\">out</gd:text></gd:template></gd:page>"))[0];
            // Exactly one form is invoked from the page stream, and the template's own text stays
            // inside that form, out of the page content.
            Assert.Single(Regex.Matches(nested, @"/Xf\d+ Do").Cast<Match>());
            Assert.Equal(0, Count(nested, "out"));
        }

        private static string PageTemplate(string id, string text, string attributes = "")
        {
            // The id chooses the role (header, footer, declaration footer or first-page footer);
            // the content is a one-column pdftablev2 holding one text.
            return "<gd:page-template id=\"" + id + "\" " + attributes + "><gd:pdftablev2><gd:pdfcolumnsv2><gd:pdfcolumnv2 width=\"400\"/></gd:pdfcolumnsv2>" +
                   "<gd:pdfcellv2><gd:text>" + text + "</gd:text></gd:pdfcellv2></gd:pdftablev2></gd:page-template>";
        }

        [Fact]
        public void PageHeadersFootersAndNumbersFollowThePageType()
        {
            string templates = PageTemplate("headerpagetemplate", "HEAD", "showincover=\"NO\" showindeclaration=\"YES\"") +
                               PageTemplate("footerpagetemplate", "FOOT", "showincover=\"YES\" showindeclaration=\"NO\"") +
                               PageTemplate("footerpagetemplatedeclaration", "DECLFOOT") +
                               PageTemplate("footerpagetemplatefirstpage", "FIRSTFOOT");
            // showpagenumber="YES" prints each page's number, as checked below.
            string setPage = SetPage.Replace("version=\"2\"", "version=\"2\" showpagenumber=\"YES\"");
            var pages = Pages(Render(templates +
                "<gd:page type=\"cover\"><gd:text>c</gd:text></gd:page><gd:page><gd:text>p</gd:text></gd:page>" +
                "<gd:page type=\"declaration\"><gd:text>d</gd:text></gd:page><gd:page><gd:text>f</gd:text></gd:page>", setPage));

            // The header has showincover="NO", so it is missing only on the cover page.
            Assert.Equal(new[] { 0, 1, 1, 1 }, pages.Select(p => Count(p, "HEAD")));
            // The first page uses the first-page footer even though it is a cover, the declaration
            // page uses the declaration footer, and the other pages use the plain one.
            Assert.Equal(new[] { "FIRSTFOOT", "FOOT", "DECLFOOT", "FOOT" },
                pages.Select(p => new[] { "FIRSTFOOT", "DECLFOOT", "FOOT" }.Single(f => Count(p, f) == 1)));
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(1, Count(pages[i], (i + 1).ToString()));
            }

            // With no show attributes, the plain footer is left off both the cover and the
            // declaration page.
            pages = Pages(Render(PageTemplate("footerpagetemplate", "FOOT") + "<gd:page type=\"cover\"/><gd:page type=\"declaration\"><gd:text>d</gd:text></gd:page>"));
            Assert.All(pages, p => Assert.Equal(0, Count(p, "FOOT")));

            pages = Pages(Render(PageTemplate("footerpagetemplatefirstpage", "FIRSTFOOT") + "<gd:page/><gd:page/>"));
            // The first-page footer appears on page 1 only.
            Assert.Equal(new[] { 1, 0 }, pages.Select(p => Count(p, "FIRSTFOOT")));

            // With version 1, page templates are not drawn.
            pages = Pages(Render(PageTemplate("headerpagetemplate", "HEAD") + "<gd:page/>", SetPage.Replace("version=\"2\"", "version=\"1\"")));
            Assert.Equal(0, Count(pages[0], "HEAD"));
        }

        [Fact]
        public void WatermarkIsDrawnOncePerPageOverOrUnderTheContent()
        {
            string page = "<gd:page><gd:table><gd:tr height=\"10\"><gd:td width=\"50\" backrgound-color=\"Yellow\"><gd:text>x</gd:text></gd:td></gd:tr></gd:table></gd:page>";
            foreach (string layout in new[] { "TOP", "BEHIND" })
            {
                var pages = Pages(Render(
                    "<gd:watermark name=\"Helvetica\" size=\"30\" text-color=\"Gray\" horizontal-num=\"2\" vertical-num=\"2\" orientation=\"HORIZONTAL\" layout=\"" + layout + "\">DRAFT</gd:watermark>" +
                    page + page + page));
                // horizontal-num 2 by vertical-num 2 gives four DRAFT strings on every page.
                Assert.Equal(new[] { 4, 4, 4 }, pages.Select(p => Count(p, "DRAFT")));
                // TOP draws the watermark after the yellow cell fill in the stream, so it lies
                // over the content; BEHIND draws it before the fill.
                Assert.All(pages, p => Assert.Equal(layout == "TOP", p.IndexOf("(DRAFT)Tj") > p.IndexOf("1 1 0 rg")));
            }
        }

        [Fact]
        public void EncryptionNeedsThePassword()
        {
            byte[] pdf = Render("<gd:page><gd:text>Secret</gd:text></gd:page>", prepare: c => c.SetEncryption("user", "owner"));
            // Opening without a password must fail with some exception.
            Assert.ThrowsAny<Exception>(() => new PdfReader(pdf));
            var reader = new PdfReader(pdf, Encoding.ASCII.GetBytes("user"));
            Assert.True(reader.IsEncrypted());
            Assert.Equal(1, Count(Pages(pdf, "user")[0], "Secret"));
        }

        [Fact]
        public void ArchiveFieldsComeBackByPage()
        {
            using (var converter = new ConvertToPdf(null, folder))
            {
                converter.CreatePdfFromXml(Description(
                    "<gd:page><gd:archive-field name=\"a\">1</gd:archive-field><gd:archive-field name=\"a\">2</gd:archive-field><gd:clear-archive-fields/></gd:page>" +
                    "<gd:page><gd:archive-field name=\"b\">3</gd:archive-field></gd:page><gd:page/>"));
                // Fields are keyed by page number from 1. The later "a" wins, and
                // clear-archive-fields does not remove it from page 1's record.
                Assert.Equal("2", converter.ArchiveFields[1]["a"]);
                // Page 2 holds only its own "b", and page 3, which has no fields, gets no entry.
                Assert.Equal(new[] { "b" }, converter.ArchiveFields[2].Keys);
                Assert.False(converter.ArchiveFields.ContainsKey(3));
            }
        }
            [Fact]
        public void PdfTableV2RepeatsItsHeaderOverPages()
        {
            // 80 two-cell rows with a right-aligned number column are enough to break the table
            // over two pages.
            string rows = string.Concat(Enumerable.Range(1, 80).Select(i =>
                "<gd:pdfcellv2><gd:text>Row" + i + "</gd:text></gd:pdfcellv2><gd:pdfcellv2 align-horizontal=\"RIGHT\"><gd:number>" + i + ",5</gd:number></gd:pdfcellv2>"));
            var pages = Pages(Render("<gd:page><gd:offset x=\"0\" y=\"10\"><gd:pdftablev2 spacing-before=\"5\" onlytableborder=\"YES\" border-width=\"1\" border-color=\"Blue\">" +
                "<gd:pdfcolumnsv2><gd:pdfcolumnv2 width=\"200\"/><gd:pdfcolumnv2 width=\"100\"/></gd:pdfcolumnsv2><gd:pdfdefaultcellv2 padding=\"2\" font-size=\"9\"/>" +
                "<gd:pdfheadercellv2 colspan=\"2\" background-color=\"#C0C0C0\"><gd:text>Title</gd:text><gd:text>$NBSP$part</gd:text></gd:pdfheadercellv2>" +
                rows + "</gd:pdftablev2><gd:text>After</gd:text></gd:offset></gd:page>"));
            Assert.Equal(2, pages.Length);
            // The header repeats on each page. The two texts of the header cell are joined by a "
            // " string, and $NBSP$ becomes a no-break space.
            Assert.All(pages, p => Assert.Matches(@"\(Title\)Tj\s*\( \)Tj\s*\(\u00a0part\)Tj", p));
            Assert.Equal(1, Count(pages[0], "Row1"));
            Assert.Equal(1, Count(pages[1], "Row80"));
            Assert.Equal(1, Count(pages[1], "80,5"));
            // Text after the table continues below it on the page where the table ends.
            Assert.Equal(1, Count(pages[1], "After"));
            // onlytableborder with border-color Blue strokes the table border in blue.
            Assert.Contains("0 0 1 RG", pages[0]);
        }

        [Fact]
        public void PdfTableV2WidensACellThatOverflowsItsRow()
        {
            // Three columns receive two cells of colspan 2, so the second cell does not fit in the
            // first row.
            var page = Pages(Render("<gd:page><gd:pdftablev2><gd:pdfcolumnsv2><gd:pdfcolumnv2 width=\"100\"/><gd:pdfcolumnv2 width=\"100\"/><gd:pdfcolumnv2 width=\"100\"/></gd:pdfcolumnsv2>" +
                "<gd:pdfcellv2 colspan=\"2\" border-width-top=\"2\" border-color=\"Green\"><gd:text>Wide</gd:text></gd:pdfcellv2><gd:pdfcellv2 colspan=\"2\"><gd:text>Next</gd:text></gd:pdfcellv2>" +
                "</gd:pdftablev2></gd:page>"))[0];
            Assert.Contains("1 0 0 rg", page);
            // 0.50196 is 128/255, the green component of Green (0,128,0), used for the top border
            // stroke.
            Assert.Contains("0 0.50196 0 RG", page);
            // Both the overflowing cell and the one before it are still printed.
            Assert.Equal(1, Count(page, "Wide"));
            Assert.Equal(1, Count(page, "Next"));
        }

        [Fact]
        public void VehicleTableRunsOverPagesWithItsTitles()
        {
            // 60 rows starting 100 units down the page run onto a second page, and the column
            // titles repeat there.
            string rows = string.Concat(Enumerable.Range(1, 60).Select(i => "<gd:row><gd:cell>ABC-" + i + "</gd:cell><gd:cell>Make</gd:cell></gd:row>"));
            var pages = Pages(Render("<gd:page><gd:offset x=\"0\" y=\"100\"><gd:vehicletable font-size=\"9\"><gd:columns><gd:column width=\"40\">Plate</gd:column>" +
                "<gd:column width=\"40\">Maker</gd:column></gd:columns>" + rows + "</gd:vehicletable></gd:offset></gd:page>"));
            Assert.Equal(2, pages.Length);
            Assert.All(pages, p => Assert.Equal(1, Count(p, "Plate")));
            Assert.Equal(1, Count(pages[0], "ABC-1"));
            Assert.Equal(1, Count(pages[1], "ABC-60"));
        }

        [Fact]
        public void ParagraphGoesOnToANewPageWithItsTemplate()
        {
            string pieces = string.Concat(Enumerable.Range(1, 30).Select(i =>
                "<gd:text width=\"170\">Piece" + i + " " + string.Concat(Enumerable.Repeat("words to wrap ", 30)) + "</gd:text>"));
            // The continuation template is drawn on each page after the first but not on the
            // first.
            var pages = Pages(Render("<gd:page><gd:paragraph_new_page_template newx=\"10\" newy=\"20\"><gd:text x=\"0\" y=\"5\">Continued</gd:text></gd:paragraph_new_page_template>" +
                "<gd:paragraph font-size=\"11\">" + pieces + "<gd:number width=\"170\">1234,5</gd:number></gd:paragraph><gd:text>Below</gd:text></gd:page>"));
            Assert.True(pages.Length >= 2);
            Assert.Equal(0, Count(pages[0], "Continued"));
            Assert.All(pages.Skip(1), p => Assert.Equal(1, Count(p, "Continued")));
            // 85.04 pt is 30 mm, the 20 mm left margin plus newx="10"; text on the continuation
            // page starts there.
            Assert.Matches(@"1 0 0 1 85.04 [\d.]+ Tm[^()]*\(Piece", pages[1]);
            Assert.Contains("(Piece30 ", pages.Last());
            // The number inside the paragraph is formatted as hu-HU, like a plain gd:number.
            Assert.Equal(1, Count(pages.Last(), "1\u00a0234,5"));
            Assert.Equal(1, Count(pages.Last(), "Below"));
        }

        [Fact]
        public void ComplexParagraphsRunInReadingOrderAcrossPagesAndEndAboveTheNextText()
        {
            // 400 words at size 20 make the second paragraph span at least two more pages.
            string words = string.Join(" ", Enumerable.Range(0, 400).Select(i => "w" + i));
            var pages = Pages(Render("<gd:page><gd:complex-paragraph><gd:text>" + string.Join(" ", Enumerable.Range(0, 50).Select(i => "v" + i)) + "</gd:text></gd:complex-paragraph><gd:text y=\"5\">After1</gd:text>" +
                "<gd:complex-paragraph font-size=\"20\" space-line=\"20\"><gd:text>" + words + "</gd:text></gd:complex-paragraph><gd:text y=\"5\">After2</gd:text></gd:page>"));
            Assert.True(pages.Length >= 3);
            // Y grows upward, so After1 is placed below the last line of the first paragraph.
            Assert.True(Y(pages[0], "After1") < Y(pages[0], "v49"));
            Assert.True(Y(pages.Last(), "After2") < Y(pages.Last(), "w399"));
            // This collects every shown word after After1. It must be w0 to w399 and then After2,
            // with nothing lost, repeated or reordered across the page breaks.
            var printed = Regex.Matches(string.Join("", pages), @"\((.*?)\)Tj").Cast<Match>().SelectMany(m => m.Groups[1].Value.Split(' ')).SkipWhile(w => w != "After1").Skip(1).ToList();
            Assert.Equal(words.Split(' ').Concat(new[] { "After2" }), printed);

            string texts = string.Concat(Enumerable.Range(1, 40).Select(i => "<gd:text>[" + i + "] " + string.Concat(Enumerable.Repeat("lorem ipsum ", 20)) + "</gd:text>"));
            pages = Pages(Render("<gd:page><gd:complex-paragraph-withcolumns columns=\"3\">" + texts + "</gd:complex-paragraph-withcolumns><gd:text>End</gd:text></gd:page>"));
            Assert.Equal(2, pages.Length);
            string text = string.Join("\n", Regex.Matches(string.Join("", pages), @"\((.*?)\)Tj").Cast<Match>().Select(m => m.Groups[1].Value));
            // Markers must all appear in ascending order in stream order, so the columns are
            // filled one after another in reading order.
            var markers = Enumerable.Range(1, 40).Select(i => text.IndexOf("[" + i + "]")).ToList();
            Assert.DoesNotContain(-1, markers);
            Assert.Equal(markers.OrderBy(i => i), markers);
            Assert.Contains("[40]", pages[1]);
            // The distinct whole-point x positions of text matrices on page 1 must be exactly
            // three, one per column.
            var columnStarts = Regex.Matches(pages[0], @"1 0 0 1 (\d+)(?:\.\d+)? \d+(?:\.\d+)? Tm").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Distinct().ToList();
            Assert.Equal(3, columnStarts.Count);
            Assert.Equal(1, Count(pages[1], "End"));
        }

        [Fact]
        public void ImagesComeFromSvgHashNameAndResource()
        {
            var svg = Convert.ToBase64String(Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"10\" height=\"10\"><rect width=\"10\" height=\"10\" fill=\"red\"/></svg>"));
            var images = new Hashtable();
            using (var bitmap = new Bitmap(2, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // ImagesBase64 maps the hashname "logo" to a base64 PNG of 2×2 pixels.
                images["logo"] = Convert.ToBase64String(stream.ToArray());
            }
            byte[] pdf = Render("<gd:page><gd:import x=\"0\" y=\"0\" width=\"30\" height=\"10\" innertextsrc=\"base64svg\">" + svg + "</gd:import>" +
                "<gd:import x=\"0\" y=\"20\" width=\"10\" height=\"10\" hashname=\"logo\"/><gd:import x=\"0\" y=\"30\" hashname=\"logo\"/>" +
                "<gd:import x=\"0\" y=\"40\" width=\"10\" height=\"10\" innertextsrc=\"resourcename\">placeholder.png</gd:import>" +
                "<gd:chart x=\"0\" y=\"120\" width=\"80\" height=\"60\"><gd:value label=\"A\">1</gd:value></gd:chart></gd:page>",
                prepare: c => c.ImagesBase64 = images);
            // The SVG, the two logo imports, the resource image and the chart each give one /img
            // Do.
            Assert.Equal(5, Regex.Matches(Pages(pdf)[0], @"/img\d+ Do").Count);
            // The logo import with no width or height is placed at its pixel size, as a 2 0 0 2
            // matrix.
            Assert.Matches(@"\b2 0 0 2 [\d.]+ [\d.]+ cm\s*/img\d+ Do", Pages(pdf)[0]);
            // The message uses the form innertextsrc:inner text.
            Assert.Equal("Import resource not found: resourcename:missing.png",
                Assert.Throws<Exception>(() => Render("<gd:page><gd:import innertextsrc=\"resourcename\">missing.png</gd:import></gd:page>")).Message);
        }

        [Fact]
        public void ChartBarsFollowTheValues()
        {
            var chart = new XmlDocument();
            chart.LoadXml("<gd:chart xmlns:gd=\"urn:test\"><gd:value label=\"A\">10</gd:value><gd:value label=\"B\">20</gd:value><gd:value label=\"C\">40</gd:value><gd:value label=\"D\">5</gd:value></gd:chart>");
            using (var bitmap = new Bitmap(new MemoryStream(new RentadorChart().ProcessChart(chart))))
            {
                var heights = Enumerable.Range(0, 4).Select(i =>
                {
                    // The x position is the centre of bar i when the width is split into four
                    // equal slots: (2i+1)/8 of the width.
                    int x = bitmap.Width * (2 * i + 1) / 8;
                    // Bar height is the number of blue pixels (blue over 150, red under 100) in
                    // that column.
                    return Enumerable.Range(0, bitmap.Height).Count(y => bitmap.GetPixel(x, y).B > 150 && bitmap.GetPixel(x, y).R < 100);
                }).ToArray();
                // The bars for 10, 20 and 5 are a quarter, a half and an eighth of the 40 bar,
                // each within a few pixels.
                Assert.InRange(heights[2], 200, bitmap.Height);
                Assert.InRange(heights[1] * 2, heights[2] - 2, heights[2] + 2);
                Assert.InRange(heights[0] * 4, heights[2] - 4, heights[2] + 4);
                Assert.InRange(heights[3] * 8, heights[2] - 8, heights[2] + 8);
            }
        }

        [Fact]
        public void StickerNumberTextAndBarcodeCarryOneCheckedNumber()
        {
            // Worked example: "12345678" weighted 9,7,3,1,9,7,3,1 gives 9+14+9+4+45+42+21+8 = 152,
            // and (10-2)%10 = 8 is appended.
            Assert.Equal("123456788", Cdv.StickerNumber("1234", 5678));
            // The letters and hyphen are skipped. The digits 1,2,3,4,5,6,7 give 9+14+9+4+45+42+21
            // = 144, so the check digit is 6.
            Assert.Equal("AB-12345676", Cdv.StickerNumber("AB-12", 34567));

            var page = Pages(Render("<gd:page><gd:text x=\"0\" y=\"0\" cdv=\"STICKERNUMBER\">1234</gd:text><gd:text x=\"0\" y=\"10\" cdv=\"STICKERNUMBER\">1234</gd:text>" +
                "<gd:text x=\"0\" y=\"20\" cdv=\"NONE\">1234</gd:text><gd:barcode x=\"0\" y=\"30\" height=\"10\" cdv=\"STICKERNUMBER\">1234</gd:barcode></gd:page>"))[0];
            var numbers = Regex.Matches(page, @"\((1234\d*)\)Tj").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // Only the three gd:text strings match; the barcode adds no matching Tj.
            Assert.Equal(3, numbers.Count);
            Assert.Equal(9, numbers[0].Length);
            // Both STICKERNUMBER texts on the page get the same random part and check digit.
            Assert.Equal(numbers[0], numbers[1]);
            // The 4 digits after "1234" are the random part, and recomputing the check digit from
            // them must reproduce the printed number.
            Assert.Equal(Cdv.StickerNumber("1234", int.Parse(numbers[0].Substring(4, 4))), numbers[0]);
            Assert.Equal("1234", numbers[2]);
        }
    }
}
