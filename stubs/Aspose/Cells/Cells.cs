// Stand-in for Aspose.Cells' cells and ranges (see Workbook.cs): the cell values of a sheet by row and column.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Cells
{
    public class Cells
    {
        // 非空单元格的值, 键为 (行, 列), 从0开始
        internal readonly Dictionary<Tuple<int, int>, string> values = new Dictionary<Tuple<int, int>, string>();

        internal Cells()
        {
        }

        // 从 A1 到有值的最后一行、最后一列
        public Range MaxDisplayRange
        {
            get
            {
                int rows = values.Count == 0 ? 1 : values.Keys.Max(key => key.Item1) + 1;
                int columns = values.Count == 0 ? 1 : values.Keys.Max(key => key.Item2) + 1;
                return new Range(this, 0, 0, rows, columns);
            }
        }

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new Range(this, firstRow, firstColumn, totalRows, totalColumns);
        }

        // 逐行一行文字, 单元格之间以制表符分隔
        internal List<string> Lines()
        {
            Range range = MaxDisplayRange;
            List<string> lines = new List<string>();
            for (int row = 0; row < range.RowCount; row++)
            {
                string[] cells = new string[range.ColumnCount];
                for (int column = 0; column < range.ColumnCount; column++)
                {
                    string value;
                    values.TryGetValue(Tuple.Create(row, column), out value);
                    cells[column] = value;
                }
                lines.Add(string.Join("\t", cells).TrimEnd('\t'));
            }
            return lines;
        }
    }

    public class Range
    {
        private readonly Cells cells;

        internal Range(Cells cells, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            this.cells = cells;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int FirstRow { get; private set; }

        public int FirstColumn { get; private set; }

        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }

        // 复制源区域中各单元格的值到本区域的相同相对位置
        public void Copy(Range range, PasteOptions options)
        {
            foreach (KeyValuePair<Tuple<int, int>, string> cell in range.cells.values.ToList())
            {
                int row = cell.Key.Item1 - range.FirstRow;
                int column = cell.Key.Item2 - range.FirstColumn;
                if (row >= 0 && row < range.RowCount && column >= 0 && column < range.ColumnCount)
                    cells.values[Tuple.Create(FirstRow + row, FirstColumn + column)] = cell.Value;
            }
        }
    }

    public class PasteOptions
    {
        public PasteType PasteType { get; set; }
    }

    public enum PasteType
    {
        All
    }
}
