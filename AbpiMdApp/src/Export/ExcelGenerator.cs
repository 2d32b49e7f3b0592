/*
 * Writes a measurement history into a copy of an Excel 97-2003 template that is embedded in the
 * assembly, then saves it to the given path. Export opens the template and hands AddData the
 * records sorted oldest first. It then stamps the document properties, saves and closes. AddData
 * fills one row per record from row 12 downward, newest first, and then sets localized headings,
 * column widths, number formats and page fitting. The WriteCell extensions decide for each cell
 * whether a string is stored as a number or as text. Any exception along the way ends in a warning
 * box instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AbpiMdApp.Converters;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

namespace AbpiMdApp.Export
{
    public class ExcelGenerator
    {
        /// <summary>
        /// OrderBy builds a new sorted list, so the caller's history is left in its own order.
        /// filePath goes straight to SaveAs.
        /// </summary>
        public static void Export(IList<MeasurementData> history, string filePath)
        {
            try
            {
                ExcelEngine excelEngine = new ExcelEngine();

                IApplication application = excelEngine.Excel;
                // Sets the engine's default format to Excel 97-2003, which matches the .xls
                // template loaded below.
                application.DefaultVersion = ExcelVersion.Excel97to2003;
                IWorkbook workbook;
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var resourceName = "AbpiMdApp.PelraDex-Exported2.xls";
                // The template is read from the manifest resource named above.
                // GetManifestResourceStream returns null when no resource with that name is
                // embedded.
                workbook = application.Workbooks.Open(assembly.GetManifestResourceStream(resourceName));
                // The records are sorted ascending by start time. AddData reads them from the end,
                // so the newest record lands in the first data row.
                AddData(workbook, history.OrderBy(d => d.MeasureStart).ToList());
                CreateDocumentProperties(workbook);
                workbook.SaveAs(filePath);
                workbook.Close();
                excelEngine.Dispose();
            }
            catch (Exception ex)
            {
                // Export returns normally after showing this warning, and no exception reaches the
                // caller.
                MessageBox.Show(Localization.Get("CouldNotSaveFile"), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// Expects data ordered oldest first. The code treats the template as having six prepared
        /// data rows, 12 to 17, and inserts more rows only beyond that.
        /// </summary>
        private static void AddData(IWorkbook workbook, IList<MeasurementData> data)
        {
            ABPIMeasurementErrorConverter abpiConverter = new ABPIMeasurementErrorConverter();
            IfMeasurementErrorConverter pressureConverter = new IfMeasurementErrorConverter();
            ALAMFormatConverter alamConverter = new ALAMFormatConverter();
            IWorksheet sheet = workbook.Worksheets[0];
            if (data.Count() > 6)
            {
                // For 10 records, 4 rows are inserted starting at row 13, so data fills rows 12 to
                // 21. Inserting below row 12 lets FormatAsBefore copy that row's format into the
                // new rows.
                sheet.InsertRow(13, data.Count() - 6, ExcelInsertOptions.FormatAsBefore);
            }
            for (int itemno = 0; itemno < data.Count(); itemno++)
            {
                int i = itemno + 12;
                // Reverse index: itemno 0 takes the last, newest element, so sheet order is newest
                // to oldest.
                MeasurementData item = data[data.Count() - 1 - itemno];
                // The running number starts at 1 for the newest record and follows the written
                // order, not the stored order.
                sheet.WriteCell(i, 'A', (itemno + 1).ToString());
                sheet.WriteCell(i, 'B', item.MeasureStart.ToShortDateString());
                sheet.WriteCell(i, 'C', item.MeasureStart.ToShortTimeString());
                sheet.WriteCell(i, 'D', item.Patient.IdNumber);
                sheet.WriteCell(i, 'E', item.Patient.FirstName);
                sheet.WriteCell(i, 'F', item.Patient.LastName);
                // A missing date of birth or gender yields null, which the char WriteCell overload
                // writes as an empty cell.
                sheet.WriteCell(i, 'G', item.Patient.DateOfBirth?.ToShortDateString());
                sheet.WriteCell(i, 'H', item.Patient.Gender?.Description);
                // Each pressure value is passed to the converter together with the brachial error,
                // using invariant culture. The converter's result is cast to string and then
                // stored as a number or as text by WriteCell.
                sheet.WriteCell(i, 'I', (string)pressureConverter.Convert(new object[] { item.EndBrachialPressure.SystolicPressure, item.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Systolic", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'J', (string)pressureConverter.Convert(new object[] { item.EndBrachialPressure.MeanPressure, item.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Mean", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'K', (string)pressureConverter.Convert(new object[] { item.EndBrachialPressure.DiastolicPressure, item.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Diastolic", CultureInfo.InvariantCulture));
                // The arm columns above still use the original brachial error. The zeroed copy
                // is used only after them, so the ankle, ABI, DCBP and SPAMP columns of a
                // brachial-only record are formatted as if error-free; the record keeps its errors.
                ErrorData errors = item.IsBrachialOnly ? new ErrorData() : item.MeasurementErrors;
                sheet.WriteCell(i, 'L', (string)pressureConverter.Convert(new object[] { item.EndLeftAnklePressure.SystolicPressure, errors.LeftAnkleError }, typeof(string), "{0,3}/Systolic", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'M', (string)pressureConverter.Convert(new object[] { item.EndLeftAnklePressure.MeanPressure, errors.LeftAnkleError }, typeof(string), "{0,3}/Mean", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'N', (string)pressureConverter.Convert(new object[] { item.EndLeftAnklePressure.DiastolicPressure, errors.LeftAnkleError }, typeof(string), "{0,3}/Diastolic", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'O', (string)pressureConverter.Convert(new object[] { item.EndRightAnklePressure.SystolicPressure, errors.RightAnkleError }, typeof(string), "{0,3}/Systolic", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'P', (string)pressureConverter.Convert(new object[] { item.EndRightAnklePressure.MeanPressure, errors.RightAnkleError }, typeof(string), "{0,3}/Mean", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'Q', (string)pressureConverter.Convert(new object[] { item.EndRightAnklePressure.DiastolicPressure, errors.RightAnkleError }, typeof(string), "{0,3}/Diastolic", CultureInfo.InvariantCulture));
                // Each ABI cell combines the brachial error with the error of the ankle on the
                // same side.
                sheet.WriteCell(i, 'R', (string)abpiConverter.Convert(new object[] { item.LeftAbpi, errors.BrachialError, errors.LeftAnkleError }, typeof(string), "{0,3}", CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'S', (string)abpiConverter.Convert(new object[] { item.RightAbpi, errors.BrachialError, errors.RightAnkleError }, typeof(string), "{0,3}", CultureInfo.InvariantCulture));
                // DCBP passes a null format parameter while SPAMP passes "{0}". Both take the
                // brachial diastolic pressure as the third value.
                sheet.WriteCell(i, 'T', (string)alamConverter.Convert(new object[] { item.DCBP, errors.BrachialError, item.EndBrachialPressure.DiastolicPressure }, typeof(string), null, CultureInfo.InvariantCulture));
                sheet.WriteCell(i, 'U', (string)alamConverter.Convert(new object[] { item.SPAMP, errors.BrachialError, item.EndBrachialPressure.DiastolicPressure }, typeof(string), "{0}", CultureInfo.InvariantCulture));

                // When PWVData is null, these cells are written empty.
                sheet.WriteCell(i, 'V', item.PWVData?.baPWVValue?.ToString());
                sheet.WriteCell(i, 'W', item.PWVData?.PWVValue?.ToString());
                sheet.WriteCell(i, 'X', item.PWVData?.ArterialAge?.ToString());
                // The PWV height wins. The patient's height is used when PWVData or its Height is
                // null.
                sheet.WriteCell(i, 'Y', (item.PWVData?.Height ?? item.Patient.Height)?.ToString());

            }

            // Headings in rows 7, 10 and 11 lie above row 13, so inserting rows does not move
            // them. Each one falls back to English text when the localization lookup returns null.
            sheet["A7"].Text = Localization.Get("ExportedHistory") ?? "PelraDex exported history";
            sheet["A10"].Text = Localization.Get("Number") ?? "Number";
            sheet["B10"].Text = Localization.Get("Date") ?? "Date";
            sheet["C10"].Text = Localization.Get("Time") ?? "Time";
            sheet["D10"].Text = Localization.Reports.Get("Patient") ?? "Patient";
            sheet["D11"].Text = Localization.Reports.Get("PatientId") ?? "Id";
            sheet["E11"].Text = Localization.Get("PatientName") ?? "Patient's name";
            sheet["F11"].Text = Localization.Get("PatientLastname") ?? "Patient's lastname";
            sheet["G11"].Text = Localization.Reports.Get("PatientDateOfBirth") ?? "Date of birth";
            sheet["H11"].Text = Localization.Reports.Get("PatientGender") ?? "Gender";
            sheet["I10"].Text = Localization.Get("Arm") ?? "Arm";
            sheet["L10"].Text = Localization.Get("LeftAnkle") ?? "Left leg";
            sheet["O10"].Text = Localization.Get("RightAnkle") ?? "Right leg";
            // The chained assignment writes one heading into the matching column of the arm, left
            // ankle and right ankle groups.
            sheet["I11"].Text = sheet["L11"].Text = sheet["O11"].Text = Localization.Get("SystolicPressure") ?? "Systolic";
            sheet["J11"].Text = sheet["M11"].Text = sheet["P11"].Text = Localization.Get("MeanPressure") ?? "Mean";
            sheet["K11"].Text = sheet["N11"].Text = sheet["Q11"].Text = Localization.Get("DiastolicPressure") ?? "Diastolic";
            sheet["R10"].Text = Localization.Get("LeftAbpi") ?? "Left ABI";
            sheet["S10"].Text = Localization.Get("RightAbpi") ?? "Right ABI";
            sheet["T11"].Text = Localization.Get("DCBP") ?? "DCBP";
            sheet["U11"].Text = Localization.Get("SPAMP") ?? "SPAMP";
            sheet["V11"].Text = Localization.Get("talbeZa") ?? "talbeZa";
            sheet["W11"].Text = Localization.Get("cfPWV") ?? "cfPWV";
            sheet["X11"].Text = Localization.Reports.Get("ArterialAge") ?? "Art. age";
            sheet["Y11"].Text = Localization.Reports.Get("PatientHeight") ?? "Pat. height";

            // Autofits columns 1 through 29, that is A to AC, after all data and headings are in
            // place.
            for (int i = 1; i < 30; i++) sheet.AutofitColumn(i);
            // GetColumnIndex is 1-based ("R" gives 18), while Columns is indexed from zero, hence
            // the -1. The 0.00 format only changes how numeric cells display.
            sheet.Columns[RangeImpl.GetColumnIndex("R") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("S") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("T") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("U") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("V") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("W") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("X") - 1].NumberFormat = "0.00";
            sheet.Columns[RangeImpl.GetColumnIndex("Y") - 1].NumberFormat = "0.00";

            // Printing is scaled to one page wide and at most five pages tall.
            workbook.ActiveSheet.PageSetup.FitToPagesWide = 1;
            workbook.ActiveSheet.PageSetup.FitToPagesTall = 5;
        }

        private static void CreateDocumentProperties(IWorkbook workbook)
        {
            // Author, last author and company are set to empty strings. The creation date is the
            // local time of the export.
            workbook.BuiltInDocumentProperties.Author = "";
            workbook.BuiltInDocumentProperties.LastAuthor = "";
            workbook.BuiltInDocumentProperties.CreationDate = System.DateTime.Now;
            workbook.BuiltInDocumentProperties.ApplicationName = "PelraDex";
            workbook.BuiltInDocumentProperties.Company = "";
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Parses with the current culture. A numeric string goes to the double overload, and
        /// anything else is stored as text unchanged.
        /// </summary>
        public static void WriteCell(this IWorksheet sheet, int row, int column, string Data)
        {
            double val;
            if (double.TryParse(Data, out val)) WriteCell(sheet, row, column, val);
            else sheet[row, column].Text = Data;
        }
        /// <summary>
        /// Builds an A1-style address, for example row 12 and 'D' give "D12", so only single-letter
        /// columns A to Z can be reached. Parsing uses the current culture. Null, empty or
        /// whitespace-only text is written as an empty string.
        /// </summary>
        public static void WriteCell(this IWorksheet sheet, int row, char column, string Data)
        {
            double val;
            if (double.TryParse(Data, out val)) sheet[$"{column}{row}"].Number = val;
            else sheet[$"{column}{row}"].Text = string.IsNullOrWhiteSpace(Data) ? "" : Data;
        }
        /// <summary>
        /// Writes the value as a numeric cell at the given row and column indices.
        /// </summary>
        public static void WriteCell(this IWorksheet sheet, int row, int column, double Data)
        {
            sheet[row, column].Number = Data;
        }
    }
}
