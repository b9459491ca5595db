/*
 * Contracts for Excel sheets that name themselves and fill a ClosedXML worksheet, optionally with
 * a separate first page.
 */
using ClosedXML.Excel;

namespace Evvanor.Common.Utility
{
    public interface IExcelSheet
    {
        public string SheetName { get; }

        public void InsertData(IXLWorksheet ws);
    }

    public interface IExcelSheetWithFirstPage : IExcelSheet
    {
        public IExcelSheet FirstPage { get; }
    }
}
