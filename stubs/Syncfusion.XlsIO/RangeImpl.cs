// Stand-in for Syncfusion.XlsIO (paid, not served): the one helper ExcelGenerator calls, on NPOI's cell references.
using NPOI.SS.Util;

namespace Syncfusion.XlsIO.Implementation
{
    public class RangeImpl
    {
        /// <summary>
        /// One-based index of a column given by its letters: "A" is 1, "R" is 18.
        /// </summary>
        public static int GetColumnIndex(string column)
        {
            return CellReference.ConvertColStringToIndex(column) + 1;
        }
    }
}
