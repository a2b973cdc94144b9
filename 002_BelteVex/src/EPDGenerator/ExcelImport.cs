/*
 * Reads the first sheet of an Excel workbook from a stream into result objects, and can also
 * re-save a legacy .xls stream to a file. Each public method copies the input into a MemoryStream
 * and rewinds it before NPOI parses it, so the caller's stream is consumed from its current
 * position. GetCalculationResults finds known columns by matching header text on row 0 in upper
 * case, maps each data row through the private typed cell readers, and then computes each row's
 * share of the summed absolute result. GetWorkBook2 has no fixed columns and stores every present
 * cell under its header text, using GetResult for the value. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeltaDex
{
    public class ExcelImport
    {
        /// <summary>
        /// Parses the stream as an HSSF (.xls) workbook and writes it to filePath, replacing any
        /// existing file because of FileMode.Create. If parsing throws, the file is never opened.
        /// </summary>
        public void WriteExcel(Stream stream, string filePath)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // CopyTo leaves the position at the end, so without this rewind NPOI would see no
                // data.
                ms.Position = 0;
                IWorkbook workbook = new HSSFWorkbook(ms);
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
            }
        }

        /// <summary>
        /// Only the first sheet is read, and the input must be an .xls workbook, since only HSSF is
        /// tried here.
        /// </summary>
        public IEnumerable<CalculationResult> GetCalculationResults(Stream stream)
        {
            var results = new List<CalculationResult>();
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Position = 0;
                var workbook = new HSSFWorkbook(ms);
                var sheet = workbook.GetSheetAt(0);

                // LastRowNum is zero-based, so a value below 1 means there is at most a header row
                // and no data.
                if (sheet.LastRowNum < 1)
                {
                    return results;
                }

                // Header
                var header = sheet.GetRow(0);
                // FindIndex yields -1 when no header cell matches.
                int classIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "CLASS"; });
                int ifcMaterialIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "IFCMATERIAL"; });
                int resultStatusIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "RESULT_STATUS"; });
                int resultAbsoluteIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "RESULT_ABSOLUTE"; });
                int resultByVolumeIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "RESULT_BY_VOLUME"; });
                int idDataIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "DATA_ID"; });
                int dataLabelIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "DATA_LABEL"; });
                int intensityQuintileIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "INTENSITY_QUINTILE"; });
                int absoluteShareQuintileIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "ABSOLUTE_SHARE_QUINTILE"; });
                int warningIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "WARNINGS"; });
                int thicknessIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "THICKNESS"; });
                int unitIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "UNIT"; });
                int typeIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "TYPE"; });
                int userClassificationIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "USERCLASSIFICATION"; });
                int categoryIndex = header.Cells.FindIndex((ICell c) => { return c.StringCellValue.ToUpper() == "CATEGORY"; });

                double totalResultAbsolute = 0;
                for (int i = 1; i < sheet.LastRowNum + 1; i++)
                {
                    var row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }
                    var calculationResult = new CalculationResult();
                    calculationResult.Class = GetStringResult(row.GetCell(classIndex));
                    calculationResult.IFCMaterial = GetStringResult(row.GetCell(ifcMaterialIndex));
                    calculationResult.ResultStatus = GetStringResult(row.GetCell(resultStatusIndex));
                    calculationResult.ResultAbsolute = GetNumericResult(row.GetCell(resultAbsoluteIndex));
                    calculationResult.ResultByVolume = GetNumericResult(row.GetCell(resultByVolumeIndex));
                    calculationResult.IdData = GetStringResult(row.GetCell(idDataIndex));
                    calculationResult.DataLabel = GetStringResult(row.GetCell(dataLabelIndex));
                    // From here on, the row-and-index overloads are used, which return 0 or an
                    // empty string when a column's index is -1.
                    calculationResult.IntensityQuintile = GetNumericResult(row, intensityQuintileIndex);
                    calculationResult.AbsoluteShareQuintile = GetNumericResult(row, absoluteShareQuintileIndex);
                    calculationResult.Warning = GetStringResult(row, warningIndex);
                    // Kept as raw text because it is parsed twice below under different cultures.
                    string thickness = GetStringResult(row, thicknessIndex);
                    calculationResult.Unit = GetStringResult(row, unitIndex);
                    calculationResult.Type = GetStringResult(row, typeIndex);
                    //QA Warnings
                    calculationResult.UserClassification = GetStringResult(row, userClassificationIndex);
                    calculationResult.Category = GetStringResult(row, categoryIndex);

                    double localThickness = 0;
                    // Uses the current culture. A failed parse leaves 0, so blank, non-numeric or
                    // zero thickness all give IsValidThickness false.
                    double.TryParse(thickness, out localThickness);
                    calculationResult.IsValidThickness = !(localThickness == 0);

                    // -1 marks a blank thickness. Commas become dots before an invariant parse, so
                    // "2,5" yields 2.5. A non-blank value that still fails to parse is set to 0 by
                    // TryParse, not -1.
                    double invariantThickness = -1;
                    if (thickness.Trim() != "")
                    {
                        double.TryParse(thickness.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out invariantThickness);
                    }
                    calculationResult.Thickness = invariantThickness;
                    // This running sum is the denominator for PercentOfTotal, so rows with a
                    // missing or non-numeric result add 0.
                    totalResultAbsolute += calculationResult.ResultAbsolute;
                    results.Add(calculationResult);
                }

                // Skipped when the total is zero or negative, which avoids dividing by zero and
                // leaves PercentOfTotal at its default.
                if (totalResultAbsolute > 0D)
                {
                    results.ForEach((CalculationResult r) =>
                    {
                        // Rounded to one decimal, so a row with 1 of a total of 3 gets 33.3.
                        r.PercentOfTotal = Math.Round(r.ResultAbsolute * 100 / totalResultAbsolute, 1);
                    });
                }
                if (totalResultAbsolute > 0D && results.Count > 1)
                {
                    // The last row takes the remainder so the percentages add to 100 despite
                    // rounding. For three equal rows this gives 33.3, 33.3, and about 33.4. A
                    // single row already has 100, so it needs no correction.
                    results.Last().PercentOfTotal = 100 - results.Take(results.Count - 1).Sum((CalculationResult r) => r.PercentOfTotal);
                }

                return results;
            }
        }

        /// <summary>
        /// Returns one CalculationResult2 per non-null data row, holding the row's cell values
        /// indexed by header text.
        /// </summary>
        public IEnumerable<CalculationResult2> GetWorkBook2(Stream stream)
        {
            var results = new List<CalculationResult2>();
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Position = 0;

                // HSSF for xls files, XSSF for xlsx files
                IWorkbook workbook = null;
                // The .xlsx reader is tried first. If its constructor throws, the stream is
                // rewound, because the failed attempt may have moved the stream, and the data is
                // read as .xls. An exception from the .xls reader propagates to the caller.
                try
                {
                    workbook = new XSSFWorkbook(ms); //Xlsx
                }
                catch
                {
                    ms.Position = 0;
                    workbook = new HSSFWorkbook(ms); //Xls
                }

                var sheet = workbook.GetSheetAt(0);
                if (sheet.LastRowNum < 1)
                {
                    return results;
                }

                // Header
                var header = sheet.GetRow(0);

                for (int i = 1; i < sheet.LastRowNum + 1; i++)
                {
                    var row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }
                    var calculationResult = new CalculationResult2();
                    // Only cells physically present in the row are visited, so skipped columns add
                    // no entry. A header cell that is missing or not text yields an empty-string
                    // key.
                    for (int k = 0; k < row.Cells.Count; k++)
                    {
                        calculationResult.Values[GetStringResult(header.GetCell(row.Cells[k].ColumnIndex))] = GetResult(row.Cells[k]);
                    }
                    results.Add(calculationResult);
                }
                return results;
            }
        }

        /// <summary>
        /// Returns 0 for a null cell or any non-numeric cell, including text that looks like a
        /// number and formula cells.
        /// </summary>
        private static double GetNumericResult(ICell cell)
        {
            if (cell != null && cell.CellType == CellType.Numeric)
            {
                return cell.NumericCellValue;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the index is negative, so a header that is not found reads as 0 for every
        /// row.
        /// </summary>
        private static double GetNumericResult(IRow row, int index)
        {
            if (index >= 0)
            {
                var cell = row.GetCell(index);
                if (cell != null && cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns an empty string for a null cell or any cell that is not text. Numbers are not
        /// converted to text.
        /// </summary>
        private static string GetStringResult(ICell cell)
        {
            if (cell != null && cell.CellType == CellType.String)
            {
                return cell.StringCellValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when the index is negative, so a missing header reads as empty
        /// for every row.
        /// </summary>
        private static string GetStringResult(IRow row, int index)
        {
            if (index >= 0)
            {
                var cell = row.GetCell(index);
                if (cell != null && cell.CellType == CellType.String)
                {
                    return cell.StringCellValue;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a double, string or bool depending on the cell type, and an empty string for
        /// every other type. Formula cells give an empty string rather than a computed value. The
        /// cell must not be null, because its CellType is read directly.
        /// </summary>
        public static object GetResult(ICell cell)
        {
            switch (cell.CellType)
            {
                case CellType.Unknown:
                    return string.Empty;

                case CellType.Numeric:
                    return cell.NumericCellValue;

                case CellType.String:
                    return cell.StringCellValue;

                case CellType.Formula:
                    return string.Empty;

                case CellType.Blank:
                    return string.Empty;

                case CellType.Boolean:
                    return cell.BooleanCellValue;

                case CellType.Error:
                    return string.Empty;

                default:
                    return string.Empty;
            }
        }
    }
}
