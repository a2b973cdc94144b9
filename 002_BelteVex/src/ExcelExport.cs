/*
 * Writes a material take-off to an .xlsx workbook with NPOI: a header row, one row per material
 * and an optional gross-area row. FillSheet first decides which optional columns exist from the
 * whole list. It then fixes a shared layout and writes the header and data rows against it, saving
 * some indices so that volume, quantity and comment cells can be overwritten after the sequential
 * pass. The thread culture is switched to en-US while writing and restored on both exits. The
 * result is the string "success" or an exception message.
 */
using System;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace SeltaDex
{
    public class ExcelExport
    {
        public static readonly IEnumerable<string> RESERVED_WORDS = new List<string> { "CLASS", "MATERIAL", "QUANTITY", "QTY_TYPE", "THICKNESS_MM", "THICKNESS_IN",
                "STRUCTURAL", "UNIT_PCS", "LENGTH_M", "AREA_M2", "VOLUME_M3", "COMMENT", "CATEGORY", "FAMILY", "TYPE", "costPerUnit", "maintenanceCostPerUnit",
                "serviceLife", "OCLID", "SOLIDITY", "specialRuleId", "specialRuleShare", "WARNINGS", "MATERIALGROUP", "USERCLASSIFICATION", "LENGTH_FT", "AREA_SQ_FT", "VOLUME_CU_FT", "VOLUME_CU_YD" };


        /// <summary>
        /// Builds the whole layout from materialList, so an empty list still yields a workbook with
        /// only the header and, if grossArea is positive, the gross-area row.
        /// </summary>
        public string FillSheet(string name, List<MaterialInfo> materialList, string revitVersion, List<String> additionalPropertiesNames, double grossArea, UnitTypes thicknessUnits)
        {
            // Saved so that both the success path and the catch block can put the caller's culture
            // back.
            var originalculture = System.Threading.Thread.CurrentThread.CurrentCulture;

            try
            {
                // Holds the index of the last fixed column (SOLIDITY), or of WARNINGS when
                // present; extra properties start one after it. The 22 always-present columns
                // before OCLID take indices 0 to 21, so with no options OCLID is 22 and SOLIDITY
                // is 23. Each optional column pushes this index by one, and the rule pair pushes
                // it by two.
                int materialRowTitle = 23;

                // Each flag is decided over the whole list, so every row carries the same columns
                // even when a given entry has no value for them.
                bool isWarnings = materialList.Any(m => !string.IsNullOrEmpty(m.Warning));
                bool hasSpecialRuleId = materialList.Any(m => !string.IsNullOrEmpty(m.SpecificationKey));
                bool hasCostPerUnit = materialList.Any(m => m.UnitCost.HasValue);
                bool hasMaintenanceCostPerUnit = false;
                bool hasServiceLife = materialList.Any(m => m.ServiceLife.HasValue);

                if (isWarnings)
                    materialRowTitle++;

                if (hasSpecialRuleId)
                    materialRowTitle += 2;

                if (hasCostPerUnit)
                    materialRowTitle++;

                if (hasMaintenanceCostPerUnit)
                    materialRowTitle++;

                if (hasServiceLife)
                    materialRowTitle++;

                // Example: warnings present, no other options and two extra properties give
                // materialRowTitle 24, WARNINGS in column 24, the properties in 25 and 26, and a
                // columnCount of 27.
                int columnCount = materialRowTitle + additionalPropertiesNames.Count() + 1;

                // Gives %AppData%\SeltaDex\LCA<revitVersion>\<name>.xlsx; FileMode.Create below
                // replaces any file already there.
                string fileName = System.Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex\\LCA" + revitVersion + "\\" + name + ".xlsx";

                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(fileName));

                using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    // The en-US culture applies to the solidity comments formatted with
                    // string.Format below, so their numbers use a dot as the decimal separator.
                    System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    var workbook = new XSSFWorkbook();
                    var sheet = (XSSFSheet)workbook.CreateSheet("Material");
                    int rowNumber = 0;
                    var row = sheet.CreateRow(rowNumber);

                    // NPOI's GetCell returns null for a cell that was never created, so every cell
                    // up to columnCount is made first and the later writes can index freely.
                    for (int c = 0; c < columnCount; c++) row.CreateCell(c);

                    int cellNumber = 0;

                    row.GetCell(cellNumber++).SetCellValue("CLASS");
                    row.GetCell(cellNumber++).SetCellValue("MATERIAL");

                    // Remembered so the quantity can be replaced by its solidity-scaled value
                    // after the row has been filled in order.
                    var quantityIndex = cellNumber;

                    row.GetCell(cellNumber++).SetCellValue("QUANTITY");
                    row.GetCell(cellNumber++).SetCellValue("QTY_TYPE");

                    // Inches first for UnitTypes.In; millimetres first for MM and for any other
                    // value.
                    switch (thicknessUnits)
                    {
                        case UnitTypes.MM:
                            row.GetCell(cellNumber++).SetCellValue("THICKNESS_MM");
                            row.GetCell(cellNumber++).SetCellValue("THICKNESS_IN");
                            break;
                        case UnitTypes.In:
                            row.GetCell(cellNumber++).SetCellValue("THICKNESS_IN");
                            row.GetCell(cellNumber++).SetCellValue("THICKNESS_MM");
                            break;
                        default:
                            row.GetCell(cellNumber++).SetCellValue("THICKNESS_MM");
                            row.GetCell(cellNumber++).SetCellValue("THICKNESS_IN");
                            break;
                    }


                    row.GetCell(cellNumber++).SetCellValue("STRUCTURAL");
                    row.GetCell(cellNumber++).SetCellValue("COMPOSITE");
                    row.GetCell(cellNumber++).SetCellValue("LENGTH_M");
                    row.GetCell(cellNumber++).SetCellValue("LENGTH_FT");
                    row.GetCell(cellNumber++).SetCellValue("AREA_M2");
                    row.GetCell(cellNumber++).SetCellValue("AREA_SQ_FT");

                    // The VOLUME_M3 cell is filled after the sequential pass, because its value
                    // depends on Solidity.
                    var volumeIndex = cellNumber;

                    row.GetCell(cellNumber++).SetCellValue("VOLUME_M3");
                    row.GetCell(cellNumber++).SetCellValue("VOLUME_CU_FT");
                    row.GetCell(cellNumber++).SetCellValue("VOLUME_CU_YD");
                    row.GetCell(cellNumber++).SetCellValue("UNIT_PCS");

                    // COMMENT is also filled after the sequential pass, because its text depends
                    // on Solidity.
                    var commentIndex = cellNumber;

                    row.GetCell(cellNumber++).SetCellValue("COMMENT");
                    row.GetCell(cellNumber++).SetCellValue("CATEGORY");
                    row.GetCell(cellNumber++).SetCellValue("FAMILY");
                    row.GetCell(cellNumber++).SetCellValue("TYPE");
                    row.GetCell(cellNumber++).SetCellValue("MATERIALGROUP");
                    row.GetCell(cellNumber++).SetCellValue("USERCLASSIFICATION");

                    if (hasCostPerUnit)
                        row.GetCell(cellNumber++).SetCellValue("UNIT_COST");
                    if (hasMaintenanceCostPerUnit)
                        row.GetCell(cellNumber++).SetCellValue("maintenanceCostPerUnit");
                    if (hasServiceLife)
                        row.GetCell(cellNumber++).SetCellValue("serviceLife");

                    row.GetCell(cellNumber++).SetCellValue("OCLID");

                    row.GetCell(cellNumber++).SetCellValue("SOLIDITY");

                    if (hasSpecialRuleId)
                    {
                        row.GetCell(cellNumber++).SetCellValue("specialRuleId");
                        // No increment is needed after the last fixed header, since WARNINGS and
                        // the extra properties are placed from materialRowTitle rather than from
                        // cellNumber.
                        row.GetCell(cellNumber).SetCellValue("specialRuleShare");
                    }

                    if (isWarnings)
                        row.GetCell(materialRowTitle).SetCellValue("WARNINGS");
                    // Extra headers are upper-cased for display; the row loop still looks values
                    // up by the original-case name.
                    int currentProperty = materialRowTitle;

                    foreach (var extraInfoKey in additionalPropertiesNames)
                    {
                        row.GetCell(++currentProperty).SetCellValue(extraInfoKey.ToUpper());
                    }

                    ++rowNumber;

                    foreach (var entry in materialList)
                    {
                        // Every row restarts at column 0 and walks the same order as the header,
                        // so each increment below must match one header cell.
                        cellNumber = 0;
                        var materialRow = sheet.CreateRow(rowNumber);
                        for (int c = 0; c < columnCount; c++) materialRow.CreateCell(c);

                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Class);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Material);
                        // Raw quantity; for M3 entries with a Solidity it is overwritten further
                        // down.
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Quantity);

                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Unit);

                        // Matches the header order for MM and In: the metric value goes first for
                        // MM, the inch value first for In.
                        if (thicknessUnits.Equals(UnitTypes.MM))
                        {
                            materialRow.GetCell(cellNumber++).SetCellValue(entry.Thickness);
                            materialRow.GetCell(cellNumber++).SetCellValue(entry.ThicknessIn);
                        }
                        else
                        {
                            materialRow.GetCell(cellNumber++).SetCellValue(entry.ThicknessIn);
                            materialRow.GetCell(cellNumber++).SetCellValue(entry.Thickness);
                        }

                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Structural);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Composite);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Length);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.LengthFt);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Area);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.AreaSqFt);
                        // Skips VOLUME_M3, which is written after the Solidity check.
                        cellNumber++;
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.VolumeCuFt);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.VolumeCuYd);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Pcs);
                        // Skips COMMENT, which is written after the Solidity check.
                        cellNumber++;
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Category);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Family);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.Type);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.MaterialGroup);
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.UserClassification);

                        // The index advances even when this entry has no cost, leaving the cell
                        // blank so that later columns stay aligned with the header.
                        if (hasCostPerUnit)
                        {
                            if (entry.UnitCost.HasValue)
                                materialRow.GetCell(cellNumber).SetCellValue(entry.UnitCost.Value);

                            cellNumber++;
                        }

                        if (hasMaintenanceCostPerUnit)
                        {
                            if (entry.AnnualMaintanceCost.HasValue)
                                materialRow.GetCell(cellNumber).SetCellValue(entry.AnnualMaintanceCost.Value);

                            cellNumber++;
                        }

                        if (hasServiceLife)
                        {
                            if (entry.ServiceLife.HasValue)
                                materialRow.GetCell(cellNumber).SetCellValue(entry.ServiceLife.Value);

                            cellNumber++;
                        }

                        // ResourceId goes under the OCLID header.
                        materialRow.GetCell(cellNumber++).SetCellValue(entry.ResourceId);

                        if (entry.Solidity.HasValue)
                            materialRow.GetCell(cellNumber).SetCellValue(entry.Solidity.Value);

                        cellNumber++;

                        // The share is written without advancing, since nothing after it is placed
                        // by cellNumber.
                        if (hasSpecialRuleId)
                        {
                            materialRow.GetCell(cellNumber++).SetCellValue(entry.SpecificationKey);

                            if (entry.SpecificationValue.HasValue)
                                materialRow.GetCell(cellNumber).SetCellValue(entry.SpecificationValue.Value);
                        }

                        if (isWarnings)
                            materialRow.GetCell(materialRowTitle).SetCellValue(entry.Warning);

                        // Solidity is a percentage. For example, Volume 2.0 with Solidity 80 gives
                        // 2.0 × 80 / 100 = 1.6 in VOLUME_M3. Only that cell and, for M3 entries,
                        // QUANTITY are scaled; the cubic-foot and cubic-yard cells keep their raw
                        // values.
                        if (entry.Solidity.HasValue)
                        {
                            materialRow.GetCell(volumeIndex).SetCellValue(entry.Volume * entry.Solidity.Value / 100d);

                            // Case-sensitive comparison on Unit, which must be non-null here or
                            // the call throws and the export ends in the catch block.
                            if (entry.Unit.Equals("M3"))
                                materialRow.GetCell(quantityIndex).SetCellValue(entry.Quantity * entry.Solidity.Value / 100d);

                            // Both resource formats take the Solidity value, and the non-empty
                            // case also takes the original comment.
                            if (string.IsNullOrEmpty(entry.Comment))
                                materialRow.GetCell(commentIndex).SetCellValue(string.Format(Resource.CommentSolidityEmptyFormat, entry.Solidity.Value));
                            else
                                materialRow.GetCell(commentIndex).SetCellValue(string.Format(Resource.CommentSolidityFormat, entry.Comment, entry.Solidity.Value));
                        }
                        else
                        {
                            materialRow.GetCell(volumeIndex).SetCellValue(entry.Volume);
                            materialRow.GetCell(commentIndex).SetCellValue(entry.Comment);
                        }

                        // Reset for each row so the extra properties land in the same columns as
                        // their headers.
                        currentProperty = materialRowTitle;

                        foreach (var extraInfoKey in additionalPropertiesNames)
                        {
                            ++currentProperty;

                            // A name missing from this entry's ExtraInfo leaves that cell blank
                            // instead of throwing.
                            if (entry.ExtraInfo.ContainsKey(extraInfoKey))
                                materialRow.GetCell(currentProperty).SetCellValue(entry.ExtraInfo[extraInfoKey]);
                        }

                        ++rowNumber;
                    }

                    // Appends one blank row and then the gross-area row directly below the last
                    // material row; this does nothing when grossArea is zero or negative.
                    FillGross(rowNumber, sheet, grossArea, thicknessUnits);

                    rowNumber += 2;

                    workbook.Write(fileStream);

                }

                // Re-reads the saved file; an empty file is logged, but the method still returns
                // "success".
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    if (fileStream.Length == 0)
                    {
                        ErrorLogger.LogError("Error creating excel file.", "SeltaDex.ExcelExport.FillSheet(string name, List<MaterialInfo> materialList, string revitVersion, List<string> additionalPropertiesNames, double grossArea, UnitTypes thicknessUnits)");
                    }
                }

                System.Threading.Thread.CurrentThread.CurrentCulture = originalculture;
                return "success";
            }
            catch (Exception ex)
            {
                // Restores the culture here as well, since the assignment at the end of the try
                // block is skipped when an exception is thrown.
                System.Threading.Thread.CurrentThread.CurrentCulture = originalculture;
                MessageBox.Show(ex.Message, nameof(FillSheet));

                // Logged only when Interface.Filename is set, because ErrorLogger builds its log
                // path from that value.
                if (!string.IsNullOrEmpty(Interface.Filename))
                    ErrorLogger.LogError(ex);

                // The message is returned so the caller can tell a failure from the "success"
                // string.
                return ex.Message;
            }
        }

        /// <summary>
        /// Leaves row rowNumber empty and writes four cells in the row below it. The area is always
        /// labelled m2, and the method returns without adding rows when the area is not positive.
        /// </summary>
        private void FillGross(int rowNumber, XSSFSheet sheet, double grossArea)
        {
            if (grossArea <= 0)
                return;

            int nCol = 4;

            sheet.CreateRow(rowNumber);
            var grossAreaRow = sheet.CreateRow(rowNumber + 1);

            for (int c = 0; c < nCol; c++) grossAreaRow.CreateCell(c);

            grossAreaRow.GetCell(0).SetCellValue("SURFACE");
            grossAreaRow.GetCell(1).SetCellValue("Gross Internal Floor Area");
            grossAreaRow.GetCell(2).SetCellValue(grossArea);
            grossAreaRow.GetCell(3).SetCellValue("m2");
        }

        /// <summary>
        /// Same layout as the other overload, but the unit label follows unitType: "sq ft" for In,
        /// "m2" for every other value.
        /// </summary>
        private void FillGross(int rowNumber, XSSFSheet sheet, double grossArea, UnitTypes unitType)
        {
            if (grossArea <= 0)
                return;

            int nCol = 4;

            // The empty row separates the gross-area line from the material rows above it.
            sheet.CreateRow(rowNumber);
            var grossAreaRow = sheet.CreateRow(rowNumber + 1);

            for (int c = 0; c < nCol; c++) grossAreaRow.CreateCell(c);

            grossAreaRow.GetCell(0).SetCellValue("SURFACE");
            grossAreaRow.GetCell(1).SetCellValue("Gross Internal Floor Area");
            grossAreaRow.GetCell(2).SetCellValue(grossArea);

            if (unitType == UnitTypes.In)
                grossAreaRow.GetCell(3).SetCellValue("sq ft");
            else
                grossAreaRow.GetCell(3).SetCellValue("m2");
        }

    }
}
