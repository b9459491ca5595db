/*
 * Post-processes a saved brochure PDF with PdfSharp and saves it in place. The page at index 1 and
 * the pages after it get clickable areas over the table-of-contents lines that jump to each
 * entry's page. Every page from index 2 on gets a fixed bottom-right area that links back to page
 * 2.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using System.IO;
using System.Windows;

namespace Evvanor.VR.ViewModel.AppProducer
{
    public static class PDFSharpFunctions
    {
        /// <summary>
        /// Does nothing when the file is missing. Otherwise it opens the PDF, adds both kinds of
        /// links and overwrites the same file.
        /// </summary>
        public static void AddHyperlinks(string path, TableOfContent TOC)
        {
            if (File.Exists(path))
            {
                PdfDocument PDFDoc = OpenDocument(path);
                InsertTOCHyperlinks(PDFDoc, TOC);
                CreateComeBack(PDFDoc, 2);//comeback link
                PDFDoc.Save(path);
            }
        }

        /// <summary>
        /// Converts the rectangle from drawing coordinates to the page's default PDF coordinates
        /// before the link is attached to the page.
        /// </summary>
        public static void AddLinkToPage(XGraphics gfx, XRect rect, int destinationPage)
        {
            PdfRectangle pdfRect = new PdfRectangle(gfx.Transformer.WorldToDefaultPage(rect));
            gfx.PdfPage.AddDocumentLink(pdfRect, destinationPage);
        }

        /// <summary>
        /// Each entry gets a full-width band of `LineHeight`, stacked down from `firstLineY` on
        /// `Pages[1]`. After every `MaxNoLines` entries it continues on the next page from the top
        /// band. With `MaxNoLines` 20, entry 21 goes to `Pages[2]`.
        /// </summary>
        private static void InsertTOCHyperlinks(PdfDocument PDFDoc, TableOfContent TOC)
        {
            if (TOC == null)
                return;
            XGraphics gfx = XGraphics.FromPdfPage(PDFDoc.Pages[1]);
            var rectWidth = PDFDoc.Pages[0].Width;
            float rectHeigt = BrochureWithTOCPrintOutModel.LineHeight;
            int maxNoLines = BrochureWithTOCPrintOutModel.MaxNoLines;

            double firstLineY = BrochureWithTOCPrintOutModel.firstLineY;
            int lineNumber = 0;
            foreach (var TE in TOC.Elements)
            {
                XRect rect = new XRect(0, firstLineY, (double)rectWidth, rectHeigt);
                AddLinkToPage(gfx, rect, TE.PageNr);
                firstLineY += rectHeigt;
                lineNumber++;
                if (lineNumber % maxNoLines == 0)
                {
                    firstLineY = BrochureWithTOCPrintOutModel.firstLineY;
                    gfx.Dispose();
                    gfx = XGraphics.FromPdfPage(PDFDoc.Pages[1 + lineNumber / maxNoLines]);
                }
            }
            gfx.Dispose();
        }

        /// <summary>
        /// Places a 250×70 rectangle in the bottom-right corner, sized from page 0, on each page
        /// from `pageNumber` to the last. Every one of these rectangles links to `pageNumber`.
        /// </summary>
        private static void CreateComeBack(PdfDocument PDFDoc, int pageNumber)
        {
            int width = 250;
            int height = 70;
            double x = PDFDoc.Pages[0].Width - width;
            double y = PDFDoc.Pages[0].Height - height;
            XRect rect = new XRect(x, y, width, height);
            for (int pNum = pageNumber; pNum < PDFDoc.PageCount; pNum++)
            {
                XGraphics gfx = XGraphics.FromPdfPage(PDFDoc.Pages[pNum]);
                AddLinkToPage(gfx, rect, pageNumber);
                gfx.Dispose();
            }
        }

        static PdfDocument OpenDocument(string path)
        {
            return PdfReader.Open(path);
        }
    }
}
