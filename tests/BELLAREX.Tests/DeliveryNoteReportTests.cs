/*
 * Runs the delivery-note report end to end and reads the result back with NPOI. Query hands the
 * first piece's keys to DeliveryNoteReport, which writes into Report\01_<order>.xls under the
 * application directory. Cells are found through the template's defined names, the same way
 * ExcelAgent writes them. The tests cover one new sheet's contents, sheets gathering and replacing
 * within one contract's workbook, and ExcelAgent starting each new workbook from the template.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using ReflectionStudio.Core;
using WPFExcelReport;
using Xunit;

namespace BELLAREX.Tests
{
    public class DeliveryNoteReportTests
    {
        //送货单模板
        static readonly string Template = Path.Combine(PathHelper.ApplicationPath, "Report", "DeliveryNote.xls");

        //同BELLAREX的查询按钮：取送货单数据，按模板写Excel
        static void Query(string lfd, string color)
        {
            // The note number is the order number plus "01", as AddOrder writes it, and the colour
            // is passed in its stored Latin-1 form.
            DataSet ds = IntexRows.Data().BuildDeliveryNoteData(new DataSet(), IntexRows.Key(lfd, lfd + "01", IntexRows.Latin1(color)));
            // Rows[0] is the first piece of the chosen colour; its WBBTAX holds the decoded
            // colour, which later appears in the sheet name.
            DataRow dwRow = ds.Tables["WBBST"].Rows[0];
            Dictionary<string, object> dicParamater = new Dictionary<string, object> {
                { "DocType", "EXCEL" }, { "Company", "BELLAREX" },
                { "ExcelFile", Template } };
            foreach (string col in new[] { "WBBAUFKRS", "WBBAUFLFD", "WBBAUFPOS", "WBBALIEFSCH", "WBBTAX" })
            {
                dicParamater[col] = dwRow[col].ToString();
            }
            DeliveryNoteReport deliveryNoteReport = new DeliveryNoteReport(dicParamater);
            deliveryNoteReport.dsSource = ds;
            deliveryNoteReport.GetDeliveryNoteReport("EXCEL");
        }

        //报表以合同号命名的工作簿
        static string FileOf(string lfd)
        {
            // For 700004 this gives the application directory, then Report\01_700004.xls.
            return Path.Combine(PathHelper.ApplicationPath, "Report\\01_" + lfd + ".xls");
        }

        static IWorkbook Open(string lfd)
        {
            using (FileStream fs = File.OpenRead(FileOf(lfd)))
            {
                return new HSSFWorkbook(fs);
            }
        }

        /// <summary>
        /// Like SetCellValue, this uses only the name's row and column, so it reads the same
        /// position on any sheet; StringCellValue needs a text cell, so numbers such as 109.4 must
        /// have been written as text.
        /// </summary>
        static string Cell(IWorkbook wb, string sheetName, string name)
        {
            CellReference cr = new CellReference(wb.GetName(name).RefersToFormula);
            return wb.GetSheet(sheetName).GetRow(cr.Row).GetCell(cr.Col).StringCellValue;
        }

        [Fact]
        public void GetDeliveryNoteReport_WritesTheNoteIntoANewSheet()
        {
            IntexRows.AddOrder("700004");
            // Deleting the workbook first makes the report start from the template rather than
            // from an earlier run's file.
            File.Delete(FileOf("700004"));

            Query("700004", IntexRows.Red);

            IWorkbook wb = Open("700004");
            // Sheet names follow 01_<order>_<note>_<colour>.
            string sheet = "01_700004_70000401_" + IntexRows.Red;
            Assert.NotNull(wb.GetSheet(sheet));
            Assert.Equal("01/700004", Cell(wb, sheet, "SAL_ORDER"));
            Assert.Equal("华纺贸易有限公司", Cell(wb, sheet, "CUSTOMER"));
            Assert.Equal("70000401", Cell(wb, sheet, "deliverynote"));
            Assert.Equal("大红色", Cell(wb, sheet, "SAL_COLOR"));
            // Pieces are numbered 001 and 002 in remark order, so A01 with 109.4 comes first.
            Assert.Equal("109.4", Cell(wb, sheet, "PIECE001"));
            Assert.Equal("A01", Cell(wb, sheet, "CODE001"));
            Assert.Equal("218.7", Cell(wb, sheet, "PIECE002"));
        }

        [Fact]
        public void NotesOfOneContract_GatherInOneWorkbook()
        {
            IntexRows.AddOrder("700005");
            File.Delete(FileOf("700005"));

            Query("700005", IntexRows.Red);
            Query("700005", IntexRows.Blue);
            Query("700005", IntexRows.Red);

            IWorkbook wb = Open("700005");
            // The three sheets are the template sheet plus one red and one blue sheet, so the
            // third query replaced the red sheet instead of adding another.
            Assert.Equal(3, wb.NumberOfSheets);
            Assert.Equal("宝蓝色", Cell(wb, "01_700005_70000501_" + IntexRows.Blue, "SAL_COLOR"));
            // The template's B4 stays empty, so values went only to the cloned sheets.
            Assert.Null(wb.GetSheet("DeliveryNote").GetRow(3).GetCell(1));
        }

        [Fact]
        public void NewWorkbooksOfOneTemplate_HoldOnlyTheirOwnSheet()
        {
            File.Delete(FileOf("700006"));
            File.Delete(FileOf("700007"));
            ExcelAgent exAgent = new ExcelAgent();
            exAgent.Open(Template);
            exAgent.CreateNewSheet(FileOf("700006"), "DeliveryNote", "A");
            exAgent.Save();
            exAgent.CreateNewSheet(FileOf("700007"), "DeliveryNote", "B");
            exAgent.Save();
            exAgent.Close();

            // Workbook 700007 lacks sheet A, so the second CreateNewSheet built on the template
            // and not on the workbook saved as 700006.
            IWorkbook wb = Open("700007");
            Assert.NotNull(wb.GetSheet("B"));
            Assert.Null(wb.GetSheet("A"));
        }
    }
}
