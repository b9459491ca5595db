using ClosedXML.Excel;

namespace Evvanor.Common.Utility
{
    public abstract class AnyTypeExcelSheet : IExcelSheet
    {
        /// <summary>
        /// Must return a name for the Excel sheet, or return string.Empty() to use the default naming convenction
        /// given by the ExcelUtilty.
        /// </summary>
        public abstract string SheetName { get; }
        /// <summary>
        /// Method called while creating a .xlsx file. Responsible for creating a data 
        /// which format will be inserted into the created file.
        /// </summary>
        /// <returns></returns>
        public abstract AnyTypeData CreateData();
        /// <summary>
        /// Method called while creating a .xlsx file. Responsible for formating the created file.
        /// </summary>
        /// <param name="ws">Worksheet to format</param>
        public abstract void FormatWorksheet(IXLWorksheet ws);

        /// <summary>
        /// Method called while creating a .xlsx file. Responsible for inserting previously created data 
        /// into a cretaed Worksheet. It also calls a FormatWorkheet Method to further process file 
        /// after it has been filled with data.
        /// </summary>
        /// <param name="ws">Worksheet for data insertion</param>
        public void InsertData(IXLWorksheet ws)
        {
            var data = CreateData();

            // Put the data into the excel file
            int row = 1;
            foreach(var dataRow in data.Data)
            {
                int col = 1;
                foreach (var dataCell in dataRow)
                {
                    InsertCell(ws, dataCell, row, col);
                    col++;
                }
                row++;
            }

            // Modify the file according to the desired format
            FormatWorksheet(ws);
        }

        private void InsertCell(IXLWorksheet ws, object cell, int colIndex, int rowIndex)
        {
            // NULL is considered as a valid cell - insert an empty cell instead
            if (cell == null)
            {
                ws.Cell(rowIndex, colIndex).Value = string.Empty;
                return;
            }

            var dataType = cell.GetType();
            if(dataType == typeof(byte[]))
            {
                ws.AddPicture(ExcelHelpers.ConvertImageToXLPicture((byte[])cell, rowIndex, colIndex)).MoveTo(ws.Cell(rowIndex, colIndex));
            }
            else if(dataType == typeof(string) && ExcelHelpers.CheckIfValueIsImage((string)cell))
            {
                ws.AddPicture(ExcelHelpers.ConvertImageToXLPicture((string)cell, rowIndex, colIndex)).MoveTo(ws.Cell(rowIndex, colIndex));
            }
            else if(dataType == typeof(string))
            {
                ws.Cell(rowIndex, colIndex).Value = (string)cell;
            }
            else
            {
                ws.Cell(rowIndex, colIndex).Value = cell.ToString();
            }
        }

    }
}
