/*
 * Writes report sheets into .xls workbooks through NPOI. Open keeps the template as bytes.
 * CreateNewSheet then loads either the target file or a new copy of the template, and clones a
 * template sheet under a new name, which all later calls read and write. Cells are found by
 * workbook defined names or by 1-based numbers turned into NPOI's 0-based indexes. Save writes the
 * whole workbook to the file given to CreateNewSheet.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace WPFExcelReport {
    /// <summary>
    /// Excel代理人：用NPOI按模板写.xls工作簿，行列号与Excel一样从1开始
    /// </summary>
    public class ExcelAgent {
        public string Company;//客户简称
        public string strExcelFile;//EXCEL模板文件名称
        /// <summary>
        /// Kept as bytes so that each new workbook is parsed from its own copy and sheets from
        /// earlier workbooks never carry over.
        /// </summary>
        private byte[] template;//模板文件内容
        private IWorkbook workbook;//要保存的工作簿
        private ISheet sheet;//新建的工作表
        private string fileName;//保存的文件

        private static IWorkbook Read(string file) {
            using (FileStream fs = File.OpenRead(file)) {
                return new HSSFWorkbook(fs);
            }
        }

        //打开模板
        public void Open(string file) {
            template = File.ReadAllBytes(file);
        }

        /// <summary>
        /// 文件已存在则在其中，否则在模板的新副本中，复制模板工作表sheetName为newSheetName，替换同名的工作表
        /// </summary>
        public void CreateNewSheet(string file, string sheetName, string newSheetName) {
            fileName = file;
            // An existing file keeps its other sheets, so one file gathers every sheet written to
            // it.
            workbook = File.Exists(file) ? Read(file) : new HSSFWorkbook(new MemoryStream(template));
            int index = workbook.GetSheetIndex(newSheetName);
            if (index >= 0) {
                workbook.RemoveSheetAt(index);
            }
            // The clone is appended with a generated name, so its index is looked up again before
            // it is renamed.
            sheet = workbook.CloneSheet(workbook.GetSheetIndex(sheetName));
            workbook.SetSheetName(workbook.GetSheetIndex(sheet), newSheetName);
        }

        //按模板的名称写单元格，模板没有的名称不写
        public void SetCellValue(string name, string value, bool byName) {
            IName cellName = workbook.GetName(name);
            if (cellName == null) {
                return;
            }
            // Only the name's row and column are used, so the value lands on the cloned sheet
            // whatever sheet the name points at; a name on $B$4 gives row 3, column 1.
            CellReference cr = new CellReference(cellName.RefersToFormula);
            IRow row = sheet.GetRow(cr.Row) ?? sheet.CreateRow(cr.Row);
            (row.GetCell(cr.Col) ?? row.CreateCell(cr.Col)).SetCellValue(value);
        }

        public object GetCellValue(int row, int col) {
            ICell cell = sheet.GetRow(row - 1)?.GetCell(col - 1);
            return cell == null ? "" : cell.ToString();
        }

        //区域内数值之和
        public object GetRangeValue(int row1, int row2, int col1, int col2) {
            // Only numeric cells are added, so text, blank and formula cells are skipped, and an
            // empty range gives "0".
            double sum = 0;
            for (int i = row1 - 1; i < row2; i++) {
                for (int j = col1 - 1; j < col2; j++) {
                    ICell cell = sheet.GetRow(i)?.GetCell(j);
                    if (cell != null && cell.CellType == CellType.Numeric) {
                        sum += cell.NumericCellValue;
                    }
                }
            }
            return sum.ToString();
        }

        public void HideRows(int row1, int col1, int row2, int col2) {
            // Rows row1 to row2 are hidden, inclusive, and missing rows are created so that they
            // can be hidden too.
            for (int i = row1 - 1; i < row2; i++) {
                (sheet.GetRow(i) ?? sheet.CreateRow(i)).ZeroHeight = true;
            }
        }

        public void InsertRows(int row, int count) {
            // For row 5 and count 2, rows from Excel row 5 down move two rows lower, which leaves
            // rows 5 and 6 empty; at or past the last row nothing shifts.
            if (row - 1 <= sheet.LastRowNum) {
                sheet.ShiftRows(row - 1, sheet.LastRowNum, count);
            }
        }

        public void Save() {
            using (FileStream fs = File.Create(fileName)) {
                workbook.Write(fs);
            }
        }

        public void Close() {
            workbook?.Close();
            workbook = null;
            template = null;
            sheet = null;
        }
    }
}
