// Stand-in for Aspose.Cells (a paid library that is not served): only the members NorneRio calls. Workbooks are read
// through NPOI (xls, xlsx) as the cell values of each sheet; saved as PDF, a page per sheet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
    // Licenses nothing and never throws: without a key the library works as unlicensed.
    public class License
    {
        public void SetLicense(Stream stream)
        {
        }
    }

    public enum SaveFormat
    {
        Pdf
    }

    public enum SheetType
    {
        Worksheet
    }

    public class Workbook : IDisposable
    {
        public WorksheetCollection Worksheets { get; private set; }

        // 新工作簿: 一个空的 Sheet1
        public Workbook()
        {
            Worksheets = new WorksheetCollection();
            Worksheets.Insert(0, SheetType.Worksheet);
        }

        public Workbook(string file)
        {
            Worksheets = new WorksheetCollection();
            try
            {
                Read(file);
            }
            catch (Exception ex)
            {
                // 读不了的文件计为一个工作表, 取工作表时报错, 转换失败
                Worksheets.unreadable = new NotSupportedException("无法读取工作簿: " + file, ex);
                Worksheets.sheets.Clear();
                Worksheets.Insert(0, SheetType.Worksheet);
            }
        }

        private void Read(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                IWorkbook workbook = WorkbookFactory.Create(stream);
                // 公式单元格取文件中保存的计算结果
                DataFormatter formatter = new DataFormatter();
                formatter.UseCachedValuesForFormulaCells = true;
                IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    ISheet sheet = workbook.GetSheetAt(i);
                    Worksheet worksheet = Worksheets.Insert(i, SheetType.Worksheet);
                    worksheet.Name = sheet.SheetName;
                    foreach (IRow row in sheet)
                    {
                        foreach (ICell cell in row.Cells)
                        {
                            string value = formatter.FormatCellValue(cell, evaluator);
                            if (value.Length > 0)
                                worksheet.Cells.values[Tuple.Create(cell.RowIndex, cell.ColumnIndex)] = value;
                        }
                    }
                }
                workbook.Close();
            }
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            TextPages.Save(Worksheets.sheets.Select(sheet => sheet.Cells.Lines()).ToList(), fileName);
        }

        public void Dispose()
        {
        }
    }

    public class WorksheetCollection
    {
        internal readonly List<Worksheet> sheets = new List<Worksheet>();
        internal Exception unreadable;

        internal WorksheetCollection()
        {
        }

        public int Count
        {
            get { return sheets.Count; }
        }

        public Worksheet this[int index]
        {
            get
            {
                if (unreadable != null)
                    throw unreadable;
                return sheets[index];
            }
        }

        public void RemoveAt(int index)
        {
            sheets.RemoveAt(index);
        }

        public Worksheet Insert(int index, SheetType sheetType)
        {
            Worksheet sheet = new Worksheet("Sheet" + (sheets.Count + 1));
            sheets.Insert(index, sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        internal Worksheet(string name)
        {
            Name = name;
            Cells = new Cells();
        }

        public string Name { get; set; }

        public Cells Cells { get; private set; }
    }
}
