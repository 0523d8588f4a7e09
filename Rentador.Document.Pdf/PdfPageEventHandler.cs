/*
 * Draws a page's header table, footer table and page number when iTextSharp ends the page. Outside
 * code fills the public fields; PageType decides which header and footer flags apply, with "cover"
 * and "declaration" treated specially and any other value treated as an ordinary page.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Rentador.Document.Pdf
{
    /// <summary>
    /// Draws the page header and footer tables and the page number at the end of each page.
    /// PageType is the type attribute of the gd:page being written ("cover", "declaration" or
    /// none).
    /// </summary>
    public class PdfPageEventHandler : PdfPageEventHelper
    {
        public bool ShowPageNumber;
        public bool ShowHeaderInCover;
        public bool ShowHeaderInDeclaration;
        public bool ShowFooterInCover;
        public bool ShowFooterInDeclaration;
        public PdfPTable HeaderPdfPTable;
        public PdfPTable FooterPdfPTable;
        public PdfPTable FooterDeclarationPdfPTable;
        public PdfPTable FooterFirstPagePdfPTable;
        public string PageType;

        public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document document)
        {
            var content = writer.DirectContent;
            bool cover = PageType == "cover";
            bool declaration = PageType == "declaration";

            // A cover page shows the header only if ShowHeaderInCover is set, and a declaration
            // page only if ShowHeaderInDeclaration is set; all other pages always show it.
            // WriteSelectedRows takes the table's top edge, so the table's bottom rests on the top
            // margin line.
            if (HeaderPdfPTable != null && (cover ? ShowHeaderInCover : !declaration || ShowHeaderInDeclaration))
            {
                HeaderPdfPTable.WriteSelectedRows(0, -1, document.Left, document.Top + HeaderPdfPTable.TotalHeight, content);
            }

            PdfPTable footer;
            // Footer choice: the first-page table on page 1, then the declaration table on
            // declaration pages, then the general footer subject to the cover and declaration
            // flags. The footer's top edge is placed on the bottom margin line.
            if (writer.PageNumber == 1 && FooterFirstPagePdfPTable != null)
            {
                footer = FooterFirstPagePdfPTable;
            }
            else if (declaration && FooterDeclarationPdfPTable != null)
            {
                footer = FooterDeclarationPdfPTable;
            }
            else
            {
                footer = (cover ? ShowFooterInCover : !declaration || ShowFooterInDeclaration) ? FooterPdfPTable : null;
            }
            if (footer != null)
            {
                footer.WriteSelectedRows(0, -1, document.Left, document.Bottom, content);
            }

            if (ShowPageNumber)
            {
                var font = new Font(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1250, BaseFont.NOT_EMBEDDED), 10);
                // The number is centred between the left and right margins, at half the bottom
                // margin's height.
                ColumnText.ShowTextAligned(content, Element.ALIGN_CENTER, new Phrase(writer.PageNumber.ToString(), font),
                                           (document.Left + document.Right) / 2, document.Bottom / 2, 0);
            }
        }
    }
}
