/*
 * Builds an Excel dictionary export by copying the Region.xlsx template from the Reports folder
 * under the current directory to a new file and filling the first worksheet of the copy. Callers
 * construct the object, write the header into row 1 with AddHeaderForDictionary and add one row
 * per record with AddRecordForDictionary. They then point the workbook's first defined name at the
 * filled range with AddDocumentNames and finally dispose it. All writes go to the SheetData and
 * Workbook captured by the constructor, and InsertCellValue is the shared helper that finds or
 * creates a row and a cell.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UInt32Value = DocumentFormat.OpenXml.UInt32Value;
using StringValue = DocumentFormat.OpenXml.StringValue;

namespace IPO_SO.Logic
{
    public class ExcelOpenXML : IDisposable
    {
        /// <summary>
        /// The cloned, editable document, owned by this object and released by Dispose or by a
        /// failing constructor.
        /// </summary>
        private SpreadsheetDocument Document;
        /// <summary>
        /// Rows of the first sheet listed in the workbook; every cell write in this class lands
        /// here.
        /// </summary>
        private SheetData SheetData;
        private Workbook Workbook;
        /// <summary>
        /// The template is opened read-only and closed right after Clone writes the editable copy
        /// to path, so only the copy stays open.
        /// </summary>
        public ExcelOpenXML(string path, string sheetName = "sheet1")
        {
            try
            {
                string curDir = Directory.GetCurrentDirectory();
                string templatePath = System.IO.Path.Combine(curDir, "Reports", "Region.xlsx");
                using (SpreadsheetDocument templateDocument = SpreadsheetDocument.Open(templatePath, false))
                    Document = (SpreadsheetDocument)templateDocument.Clone(path, true);
                Workbook = Document.WorkbookPart.Workbook;
                Sheet sheet = Document.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>();
                Worksheet worksheet = (Document.WorkbookPart.GetPartById(sheet.Id.Value) as WorksheetPart).Worksheet;
                SheetData = worksheet.GetFirstChild<SheetData>();
            }
            catch (Exception e)
            {
                // Document is assigned only once Clone succeeds, so a failure while locating the
                // sheet still releases the copy.
                if (Document != null)
                    Document.Dispose();
                // The full text of the inner exception, stack trace included, is placed into the
                // message of the new exception.
                throw new Exception($"Ошибка при создании обьекта Excel - {e}");
            }
        }

        /// <summary>
        /// Fills A1 to J1 with the column names that AddRecordForDictionary writes beneath them;
        /// applyCellFormat is true with the default cellFormatId, so each header cell gets
        /// StyleIndex 0.
        /// </summary>
        public void AddHeaderForDictionary()
        {
            InsertCellValue(SheetData, 1, $"A{1}", "NAME"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"B{1}", "ISN"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"C{1}", "ISN_HIGH"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"D{1}", "IS_NODE"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"E{1}", "WEIGHT"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"F{1}", "PROTECTED"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"G{1}", "DELETED"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"H{1}", "CODE"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"I{1}", "NOTES"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
            InsertCellValue(SheetData, 1, $"J{1}", "COD_OKATO"
                , DocumentFormat.OpenXml.Spreadsheet.CellValues.String, true);
        }

        /// <summary>
        /// Builds a whole new row in memory and appends it to the end of SheetData without looking
        /// for an existing row. Because spreadsheet rows must stay in ascending order, rowNumber
        /// should be higher than any row already present, for example 2, 3, 4 after the header in
        /// row 1.
        /// </summary>
        public void AddRecordForDictionary(UInt32Value rowNumber, string name
            , int isn, int isn_high, bool isNode, int weight, string code, string notes, string okatoCode)
        {
            try
            {
                Row row = new Row() { RowIndex = rowNumber };
                Cell cell_1 = new Cell()
                {
                    CellReference = $"A{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(ReplaceHexadecimalSymbols(name)),
                    DataType = CellValues.String
                };
                Cell cell_2 = new Cell()
                {
                    CellReference = $"B{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(isn),
                    DataType = CellValues.Number
                };
                Cell cell_3 = new Cell()
                {
                    CellReference = $"C{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(isn_high),
                    DataType = CellValues.Number
                };
                // IS_NODE is stored as the number 1 or 0 rather than as a boolean cell.
                Cell cell_4 = new Cell()
                {
                    CellReference = $"D{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(isNode ? 1 : 0),
                    DataType = CellValues.Number
                };
                Cell cell_5 = new Cell()
                {
                    CellReference = $"E{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(weight),
                    DataType = CellValues.Number
                };
                // PROTECTED and DELETED are always written as 0 for every record.
                Cell cell_6 = new Cell()
                {
                    CellReference = $"F{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(0),
                    DataType = CellValues.Number
                };
                Cell cell_7 = new Cell()
                {
                    CellReference = $"G{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(0),
                    DataType = CellValues.Number
                };
                Cell cell_8 = new Cell()
                {
                    CellReference = $"H{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(code),
                    DataType = CellValues.String
                };
                Cell cell_9 = new Cell()
                {
                    CellReference = $"I{rowNumber}",
                    StyleIndex = 0,
                    CellValue = new CellValue(notes),
                    DataType = CellValues.String
                };
                // Only this column uses StyleIndex 1, an index into the cell formats of the
                // template's stylesheet.
                Cell cell_10 = new Cell()
                {
                    CellReference = $"J{rowNumber}",
                    StyleIndex = 1,
                    CellValue = new CellValue(okatoCode),
                    DataType = CellValues.String

                };
                row.AppendChild(cell_1);
                row.AppendChild(cell_2);
                row.AppendChild(cell_3);
                row.AppendChild(cell_4);
                row.AppendChild(cell_5);
                row.AppendChild(cell_6);
                row.AppendChild(cell_7);
                row.AppendChild(cell_8);
                row.AppendChild(cell_9);
                row.AppendChild(cell_10);
                SheetData.AppendChild(row);
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// заполняет ячейку новыми данными
        /// </summary>
        /// <param name="sheetData"></param>
        /// <param name="cellRowNumber">номер строки</param>
        /// <param name="cellReference">номер ячейки</param>
        /// <param name="value">значение вставляемое в ячейку</param>
        /// <param name="valueType">тип вставляемого значения</param>
        /// <param name="applyCellFormat"></param>
        /// <param name="cellFormatId"></param>
        /// <returns></returns>
        public static bool InsertCellValue(SheetData sheetData, UInt32Value cellRowNumber,
                                                       StringValue cellReference,
                                                       object value,
                                                       CellValues valueType,
                                                       bool applyCellFormat = false, uint cellFormatId = 0)
        {
            // Finds the row by RowIndex and the cell by CellReference, creating either when
            // missing. New cells go to the end of the row and new rows to the end of the sheet, so
            // cells should be inserted left to right and rows top to bottom. Returns true on
            // success; any exception reaches the caller.
            try
            {
                bool createNewRow = false;
                bool createNewCell = false;

                IEnumerable<Row> rowsInFile = sheetData.Descendants<Row>();
                Row row = sheetData.Descendants<Row>().FirstOrDefault(x => x.RowIndex == cellRowNumber);

                if (row == null)
                {
                    row = new Row { RowIndex = cellRowNumber };
                    createNewRow = true;
                }

                Cell cell = row.Descendants<Cell>().FirstOrDefault(x => x.CellReference == cellReference);

                if (cell == null)
                {
                    cell = new Cell { CellReference = cellReference };
                    createNewCell = true;
                }
                // StyleIndex is changed only on request, so otherwise an existing cell keeps its
                // previous style.
                if (applyCellFormat)
                    cell.StyleIndex = cellFormatId;

                // Strings are cleaned of control characters first; any other valueType requires
                // value to be a boxed int, so a boxed long or a string passed with a numeric type
                // throws InvalidCastException.
                if (valueType == CellValues.String)
                {
                    cell.CellValue = new CellValue(ReplaceHexadecimalSymbols((string)value));
                    cell.DataType = valueType;
                }
                else
                {
                    cell.CellValue = new CellValue((int)value);
                    cell.DataType = valueType;
                }

                if (createNewCell)
                    row.AppendChild(cell);

                if (createNewRow)
                    sheetData.AppendChild(row);

                return true;
            }
            catch (Exception) { throw; }
        }


        /// <summary>
        /// удаляет некорректные символы
        /// </summary>
        /// <remarks>http://stackoverflow.com/questions/5137479/c-sharp-openxml-spreadsheetml-invalidcastexception</remarks>
        private static string ReplaceHexadecimalSymbols(string txt)
        {
            // Matches the control characters U+0000 to U+0008, U+000B, U+000C and U+000E to
            // U+001F, which XML 1.0 does not allow, while tab, line feed and carriage return are
            // kept; each match is replaced by the text NONPC.
            string r = "[\x00-\x08\x0B\x0C\x0E-\x1F]";
            return Regex.Replace(txt, r, "NONPC", RegexOptions.Compiled);
        }
        /// <summary>
        /// Overwrites the text of the workbook's first defined name with the range A1:J{counter} on
        /// the REGION sheet, so counter should be the last filled row. For example, a header plus
        /// five records in rows 2 to 6 gives REGION!$A$1:$J$6. The template must contain at least
        /// one defined name.
        /// </summary>
        public void AddDocumentNames(UInt32Value counter)
        {
            DefinedNames _definedNames = Workbook.GetFirstChild<DefinedNames>();
            DefinedName _name = _definedNames.GetFirstChild<DefinedName>();
            _name.Text = $"REGION!$A$1:$J${counter}";
            Workbook.Save();
        }
        public void Dispose()
        {
            if (Document != null)
                Document.Dispose();
        }
    }
}
