using System;
using System.IO;
using Evvanor.VR.ViewModel;
using Evvanor.VR.ViewModel.AppProducer;
using Evvanor.VR.ViewModel.Helpers;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    public class PdfTableOfContentLinksTests
    {
        [Fact]
        public void TableOfContentLinesAndComeBackLinksAreAdded()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                var document = new PdfDocument();
                for (int i = 0; i < 4; i++)
                    document.AddPage();
                document.Save(path);

                var toc = new TableOfContent();
                toc.Add("Introduction", 3, TOCLevels.First);
                toc.Add("Workouts", 4, TOCLevels.Second);
                PDFSharpFunctions.AddHyperlinks(path, toc);

                var read = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                Assert.Equal(0, read.Pages[0].Annotations.Count);
                Assert.Equal(2, read.Pages[1].Annotations.Count);
                Assert.Equal(1, read.Pages[2].Annotations.Count);
                Assert.Equal(1, read.Pages[3].Annotations.Count);

                double height = read.Pages[1].Height.Point;
                var first = read.Pages[1].Annotations[0].Rectangle;
                var second = read.Pages[1].Annotations[1].Rectangle;
                Assert.Equal(height - BrochureWithTOCPrintOutModel.firstLineY, first.Y2, 1);
                Assert.Equal(first.Y1, second.Y2, 1);
                Assert.Equal(BrochureWithTOCPrintOutModel.LineHeight, first.Y2 - first.Y1, 1);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
