// Stand-in for Syncfusion.XlsIO (paid, not served): only the members ExcelGenerator calls, handing on to NPOI's
// HSSF for Excel 97-2003 workbooks (.xls). Syncfusion's interfaces are plain classes here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel97to2003
    }

    public enum ExcelInsertOptions
    {
        FormatAsBefore
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new IApplication();

        public void Dispose()
        {
        }
    }

    public class IApplication
    {
        /// <summary>
        /// Only Excel97to2003 is known; workbooks are always read and written as .xls.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; }

        public IWorkbooks Workbooks { get; } = new IWorkbooks();
    }

    public class IWorkbooks
    {
        public IWorkbook Open(Stream stream)
        {
            return new IWorkbook(new HSSFWorkbook(stream));
        }
    }

    public class IWorkbook
    {
        private readonly HSSFWorkbook book;

        internal IWorkbook(HSSFWorkbook book)
        {
            this.book = book;
        }

        public IWorksheets Worksheets => new IWorksheets(book);

        public IWorksheet ActiveSheet => new IWorksheet(book.GetSheetAt(book.ActiveSheetIndex));

        public IBuiltInDocumentProperties BuiltInDocumentProperties
        {
            get
            {
                book.CreateInformationProperties();
                return new IBuiltInDocumentProperties(book);
            }
        }

        public void SaveAs(string fileName)
        {
            using (FileStream file = File.Create(fileName))
            {
                book.Write(file);
            }
        }

        public void Close()
        {
            book.Close();
        }
    }

    public class IWorksheets
    {
        private readonly HSSFWorkbook book;

        internal IWorksheets(HSSFWorkbook book)
        {
            this.book = book;
        }

        public IWorksheet this[int index] => new IWorksheet(book.GetSheetAt(index));
    }

    public class IWorksheet
    {
        private readonly ISheet sheet;
        // Styles made for a number format, by the style they were copied from, so that formatting many cells reuses
        // a few styles (an .xls holds at most 4000).
        private readonly Dictionary<(short, string), ICellStyle> formatStyles = new Dictionary<(short, string), ICellStyle>();

        internal IWorksheet(ISheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// One cell by its A1 name; the cell is made if it is missing.
        /// </summary>
        public IRange this[string name]
        {
            get
            {
                CellReference reference = new CellReference(name);
                return this[reference.Row + 1, reference.Col + 1];
            }
        }

        /// <summary>
        /// One cell by one-based row and column; the cell is made if it is missing.
        /// </summary>
        public IRange this[int row, int column]
        {
            get
            {
                IRow sheetRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
                return new IRange(this, new[] { sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1) });
            }
        }

        /// <summary>
        /// The columns of the used range from column A, each holding the cells that exist in it.
        /// </summary>
        public IRange[] Columns
        {
            get
            {
                List<IRow> rows = Enumerable.Range(sheet.FirstRowNum, sheet.LastRowNum - sheet.FirstRowNum + 1).Select(sheet.GetRow).Where(r => r != null).ToList();
                int width = rows.Select(r => (int)r.LastCellNum).DefaultIfEmpty(0).Max();
                return Enumerable.Range(0, width).Select(c => new IRange(this, rows.Select(r => r.GetCell(c)).Where(cell => cell != null).ToList())).ToArray();
            }
        }

        public IPageSetup PageSetup => new IPageSetup(sheet);

        /// <summary>
        /// Inserts rowCount rows before the one-based rowIndex; with FormatAsBefore each new row takes the height and
        /// cell styles of the row above.
        /// </summary>
        public void InsertRow(int rowIndex, int rowCount, ExcelInsertOptions insertOptions)
        {
            if (rowIndex - 1 <= sheet.LastRowNum)
            {
                sheet.ShiftRows(rowIndex - 1, sheet.LastRowNum, rowCount, true, false);
            }
            IRow above = sheet.GetRow(rowIndex - 2);
            for (int i = 0; i < rowCount; i++)
            {
                IRow row = sheet.CreateRow(rowIndex - 1 + i);
                if (above == null || insertOptions != ExcelInsertOptions.FormatAsBefore) continue;
                row.Height = above.Height;
                foreach (ICell cell in above.Cells)
                {
                    row.CreateCell(cell.ColumnIndex).CellStyle = cell.CellStyle;
                }
            }
        }

        public void AutofitColumn(int columnIndex)
        {
            sheet.AutoSizeColumn(columnIndex - 1);
        }

        internal ICellStyle StyleWithFormat(ICellStyle style, string format)
        {
            if (!formatStyles.TryGetValue((style.Index, format), out ICellStyle formatted))
            {
                formatted = sheet.Workbook.CreateCellStyle();
                formatted.CloneStyleFrom(style);
                formatted.DataFormat = sheet.Workbook.CreateDataFormat().GetFormat(format);
                formatStyles[(style.Index, format)] = formatted;
            }
            return formatted;
        }
    }

    public class IRange
    {
        private readonly IWorksheet sheet;
        private readonly IList<ICell> cells;

        internal IRange(IWorksheet sheet, IList<ICell> cells)
        {
            this.sheet = sheet;
            this.cells = cells;
        }

        public string Text
        {
            set
            {
                foreach (ICell cell in cells) cell.SetCellValue(value);
            }
        }

        public double Number
        {
            set
            {
                foreach (ICell cell in cells) cell.SetCellValue(value);
            }
        }

        public string NumberFormat
        {
            set
            {
                foreach (ICell cell in cells) cell.CellStyle = sheet.StyleWithFormat(cell.CellStyle, value);
            }
        }
    }

    public class IPageSetup
    {
        private readonly ISheet sheet;

        internal IPageSetup(ISheet sheet)
        {
            this.sheet = sheet;
        }

        public int FitToPagesWide
        {
            set
            {
                sheet.FitToPage = true;
                sheet.PrintSetup.FitWidth = (short)value;
            }
        }

        public int FitToPagesTall
        {
            set
            {
                sheet.FitToPage = true;
                sheet.PrintSetup.FitHeight = (short)value;
            }
        }
    }

    public class IBuiltInDocumentProperties
    {
        private readonly HSSFWorkbook book;

        internal IBuiltInDocumentProperties(HSSFWorkbook book)
        {
            this.book = book;
        }

        public string Author { set => book.SummaryInformation.Author = value; }
        public string LastAuthor { set => book.SummaryInformation.LastAuthor = value; }
        public DateTime CreationDate { set => book.SummaryInformation.CreateDateTime = value; }
        public string ApplicationName { set => book.SummaryInformation.ApplicationName = value; }
        public string Company { set => book.DocumentSummaryInformation.Company = value; }
    }
}
