/*
 * Holds a grid of arbitrary values column by column: the outer list is the columns, and each inner
 * list holds that column's cells from row 0 downward, so columns may differ in length. Values are
 * boxed into object lists by ConvertToCells. The Insert methods pad with null columns and null
 * cells until the target position exists, then insert, which pushes any cell already at that row
 * down instead of overwriting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.Utility
{
    public class AnyTypeData
    {
        private List<List<object>> _data;//columns< rows < cells > >

        public List<List<object>> Data
        {
            get
            {
                return _data;
            }
        }

        public int ColsCount
        {
            get
            {
                return Data.Count;
            }
        }

        /// <summary>
        /// Returns 0 when there are no columns; otherwise the longest column decides, so columns of
        /// 2 and 5 cells give 5.
        /// </summary>
        public int RowsCount
        {
            get
            {
                if (Data.Any())
                    return Data.Max(c => c.Count);
                return 0;
            }
        }

        public AnyTypeData()
        {
            _data = new List<List<object>>();
        }

        /// <summary>
        /// Appends the columns of every given instance, in order, to the right of the existing
        /// ones; the inner lists are added by reference, not copied.
        /// </summary>
        public void AddData(List<AnyTypeData> anyTypeData)
        {
            Data.AddRange(anyTypeData.SelectMany(d => d.Data));
        }

        public void AddData(AnyTypeData anyTypeData)
        {
            Data.AddRange(anyTypeData.Data);
        }

        public void AddDataColumns<T>(IEnumerable<IEnumerable<T>> columns)
        {
            List<List<object>> newCols = ConvertToDataColumns(columns);

            Data.AddRange(newCols);
        }

        public void AddDataColumn<T>(IEnumerable<T> column)
        {
            List<object> newColumn = ConvertToDataColumn(column);

            Data.Add(newColumn);
        }

        /// <summary>
        /// Trace on an empty grid with InsertItem(2, 1, x): two columns of three nulls are added,
        /// and inserting at 2 pushes the null there down, leaving four cells with x at index 2. A
        /// column with one cell and rowIndex 3 gets two nulls appended, and x lands at index 3.
        /// </summary>
        public void InsertItem<T>(int rowIndex, int colIndex, T item)
        {
            var cell = ConvertToCell(item);
            
            // If the column doesnt exist, creat it and all the columns with lower index
            if (Data.Count <= colIndex) 
            {
                Data.AddRange(CreateEmptyColumns(colIndex + 1 - Data.Count, rowIndex + 1));
            }
            var col = Data[colIndex];

            // if the row doesnt exist, create it
            if (col.Count <= rowIndex)
            {
                col.AddRange(CreateEmptyColumn(rowIndex - col.Count));
            }
            col.Insert(rowIndex, cell);

        }

        /// <summary>
        /// Each successive column goes one column further right, and all of them start at the same
        /// rowIndex.
        /// </summary>
        public void InsertDataByCols<T>(int rowIndex, int firstColIndex, IEnumerable<IEnumerable<T>> cols)
        {
            foreach(var col in cols)
            {
                InsertDataByCol(rowIndex, firstColIndex, col);
                firstColIndex++;
            }
        }

        /// <summary>
        /// Padding happens only when the column has fewer than rowIndex cells, and it brings the
        /// column to exactly rowIndex cells. The whole column is then placed starting at rowIndex,
        /// and any cells from that row onward move below it.
        /// </summary>
        public void InsertDataByCol<T>(int rowIndex, int colIndex, IEnumerable<T> col)
        {
            List<object> dataCol = ConvertToDataColumn(col);
            if (Data.Count <= colIndex)
            {
                Data.AddRange(CreateEmptyColumns(colIndex + 1 - Data.Count, rowIndex + 1));
            }
            // if the row doesnt exist, create it
            if (Data[colIndex].Count < rowIndex)
            {
                Data[colIndex].AddRange(CreateEmptyColumn(rowIndex - Data[colIndex].Count));
            }
            Data[colIndex].InsertRange(rowIndex, dataCol);
        }

        public void InsertDataByRows<T>(int firstRowIndex, int colIndex, IEnumerable<IEnumerable<T>> rows)
        {
            foreach(var row in rows)
            {
                InsertDataByRow(firstRowIndex, colIndex, row);
                firstRowIndex++;
            }
        }

        /// <summary>
        /// Walks the row's items left to right from colIndex. Past the last column it appends a
        /// column of rowIndex + 1 nulls, and it pads a shorter column to rowIndex + 1 cells before
        /// inserting. Trace on an empty grid with rowIndex 0 and items a, b: a becomes column 0's
        /// first cell ahead of one null, and b does the same in a newly added column 1.
        /// </summary>
        public void InsertDataByRow<T>(int rowIndex, int colIndex, IEnumerable<T> row)
        {
            var cells = ConvertToCells<T>(row);

            if (Data.Count <= colIndex)
            {
                Data.AddRange(CreateEmptyColumns(colIndex + 1 - Data.Count, rowIndex + 1));
            }

            int currentColIndex = colIndex;
            foreach (var cell in row)
            {
                if (Data.Count <= currentColIndex)
                {
                    Data.Add(CreateEmptyColumn(rowIndex + 1));
                }
                var col = Data[currentColIndex];

                // if the row doesnt exist, create it
                if (col.Count <= rowIndex)
                {
                    col.AddRange(CreateEmptyColumn(rowIndex + 1 - col.Count));
                }
                col.Insert(rowIndex, cell);
                currentColIndex++;
            }
        }

        private List<List<object>> ConvertToDataColumns<T>(IEnumerable<IEnumerable<T>> columns)
        {
            List<List<object>> newCols = new List<List<object>>();
            foreach (var column in columns)
            {
                newCols.Add(ConvertToDataColumn(column));
            }
            return newCols;
        }

        private List<object> ConvertToDataColumn<T>(IEnumerable<T> column)
        {
            return ConvertToCells(column);
        }

        private List<List<object>> CreateEmptyColumns(int numberOfColumns, int numberOfRows)
        {
            List<List<object>> emptyCols = new List<List<object>>();

            for (int i=0; i < numberOfColumns; i++)
            {
                emptyCols.Add(CreateEmptyColumn(numberOfRows));
            }

            return emptyCols;
        }

        private List<object> CreateEmptyColumn(int numberOfRows)
        {
            return CreateSetOfEmptyCells(numberOfRows);
        }

        private List<object> CreateSetOfEmptyCells(int numberOfCells)
        {
            var emptyCells = new object[numberOfCells];
            return ConvertToCells(emptyCells);
        }

        /// <summary>
        /// Cast boxes value types and ToList builds a new list, so later changes to the grid do not
        /// touch the source sequence.
        /// </summary>
        private List<object> ConvertToCells<T>(IEnumerable<T> column)
        {
            return column.Cast<object>().ToList();
        }

        private object ConvertToCell<T>(T item)
        {
            return item;
        }
    }
}
