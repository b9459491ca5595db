using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Evvanor.Common.Utility;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    public class ExcelExportTests
    {
        // 1x1 PNG
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        private class Sheet : AnyTypeExcelSheet
        {
            public override string SheetName => "Results";

            public override AnyTypeData CreateData()
            {
                var data = new AnyTypeData();
                data.AddDataColumn(new object[] { "Task", "Balance" });
                data.AddDataColumn(new object[] { "Score", Png });
                return data;
            }

            public override void FormatWorksheet(IXLWorksheet ws)
            {
                ws.Row(1).Style.Font.Bold = true;
            }
        }

        [Fact]
        public void SheetWithTextAndPictureIsReadBack()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                new ExcelUtility(new List<IExcelSheet> { new Sheet() }, path).CreateWorkbook();

                using (var wb = new XLWorkbook(path))
                {
                    var ws = wb.Worksheet("Results");
                    Assert.Equal("Task", ws.Cell(1, 1).GetString());
                    Assert.Equal("Balance", ws.Cell(2, 1).GetString());
                    Assert.Equal("Score", ws.Cell(1, 2).GetString());
                    Assert.True(ws.Cell(1, 1).Style.Font.Bold);
                    var picture = ws.Pictures.Single();
                    Assert.Equal(2, picture.TopLeftCell.Address.RowNumber);
                    Assert.Equal(2, picture.TopLeftCell.Address.ColumnNumber);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
