/*
 * Writes a list of sheet definitions into a new ClosedXML workbook and saves it under the given
 * file name. Each non-null entry gets its own worksheet and fills it through its InsertData. If
 * the first entry also offers a first page, that page is added after all the data sheets and then
 * repositioned by setting its Position to 0.
 */
using Evvanor.Common.Services;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.Utility
{
    public class ExcelUtility
    {
        XLWorkbook workBook;
        List<IExcelSheet> data;
        string fileName;

        IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();

        public ExcelUtility(List<IExcelSheet> data,  string fileName)
        {
            workBook = new XLWorkbook();
            this.data = data;
            this.fileName = fileName;
        }

        public void CreateWorkbook()
        {
            AddPages(data);

            // An empty list yields null here, so no first page is added.
            if(data.FirstOrDefault() is IExcelSheetWithFirstPage)
            {
                InsertFirstPage(data.FirstOrDefault() as IExcelSheetWithFirstPage);
            }
            
            workBook.SaveAs(fileName);
        }

        private void InsertFirstPage(IExcelSheetWithFirstPage examplePage)
        {
            IXLWorksheet firstPage = workBook.Worksheets.Add(examplePage.FirstPage.SheetName);
            examplePage.FirstPage.InsertData(firstPage);
            firstPage.Position = 0;
        }

        private void AddPages(List<IExcelSheet> pages)
        {
            foreach (var page in pages.Where(x => x != null))
            {
                string sheetName = EnsureWorksheetName(page);
                var sheet = workBook.Worksheets.Add(sheetName);
                page.InsertData(sheet);
            }
        }

        /// <summary>
        /// A null or empty sheet name falls back to the localized "data" text plus one more than
        /// the current worksheet count, so with two sheets already present the new one is numbered
        /// 3. Skipped null entries do not advance the number.
        /// </summary>
        private string EnsureWorksheetName(IExcelSheet page)
        {
            if (!string.IsNullOrEmpty(page.SheetName)) return page.SheetName;
            return string.Format("{0} {1}", dialogService.GetText("data"), workBook.Worksheets.Count() + 1);
        }
    }
}
