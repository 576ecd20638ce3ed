/*
 * Checks DeliveryNoteData against rows that IntexRows.AddOrder writes into the local database, and
 * each test uses its own order number. The tests expect BuildDeliveryNoteData to fill four tables
 * with decoded, trimmed text and converted numbers. They expect the Get calls to replace a data
 * set's tables step by step as the selections change. A failed connection must throw from
 * Connect2Proxy, while GetVVTLIEF hands the data set back unchanged.
 */
using System;
using System.Data;
using System.Linq;
using MySqlConnector;
using WPFExcelReport;
using Xunit;

namespace BELLAREX.Tests
{
    public class DeliveryNoteDataTests
    {
        [Fact]
        public void BuildDeliveryNoteData_FillsOneOrderNoteAndColour()
        {
            IntexRows.AddOrder("700001");
            DataRow key = IntexRows.Key("700001", "70000101", IntexRows.Latin1(IntexRows.Red));

            DataSet ds = IntexRows.Data().BuildDeliveryNoteData(new DataSet(), key);

            DataRow vkpos = ds.Tables["VKPOS"].Rows.Cast<DataRow>().Single();
            Assert.Equal("华纺贸易有限公司", vkpos["KDNAME1"]);
            // VKPMENGE1 is stored as 123450, so the expected 1234.5 is the stored value divided by
            // 100.
            Assert.Equal(1234.5m, Convert.ToDecimal(vkpos["QUANTITY"]));
            Assert.Equal("已发货", ds.Tables["VVTLIEF"].Rows.Cast<DataRow>().Single()["STATUS"]);
            // OrderBy puts false before true, so red comes first whatever order the query returns.
            Assert.Equal(new[] { "大红色", "宝蓝色" }, ds.Tables["COLOR"].Rows.Cast<DataRow>().Select(dw => (string)dw["DES"]).OrderBy(s => s == "宝蓝色"));
            DataRow[] pieces = ds.Tables["WBBST"].Rows.Cast<DataRow>().ToArray();
            // The stored remarks B02XX and A01XX come back cut to three characters and in sorted
            // order, and the colour key leaves out the blue piece C03.
            Assert.Equal(new[] { "A01", "B02" }, pieces.Select(dw => dw["WBBBEM"]));
            Assert.All(pieces, dw => Assert.Equal("大红色", dw["DES"]));
            Assert.All(pieces, dw => Assert.Equal(IntexRows.Red, dw["WBBTAX"]));
            // WBBISTKLG 100000 is expected as 109.4 here, and 200000 as 218.7 in the report test,
            // each rounded to one decimal.
            Assert.Equal(109.4m, Convert.ToDecimal(pieces[0]["ACTYAND"]));
        }

        [Fact]
        public void ReloadOneAfterAnother_ReplacesRowsAndAddsColumns()
        {
            IntexRows.AddOrder("700002");
            DeliveryNoteData data = IntexRows.Data();
            DataSet setUI = new DataSet();
            // Each table starts with an OLD column and one old row, so the assertions show that
            // the Get calls replace rows rather than add to them.
            foreach (string name in new[] { "VVTLIEF", "COLOR", "WBBST" })
            {
                setUI.Tables.Add(name).Columns.Add("OLD");
                setUI.Tables[name].Rows.Add("old");
            }

            //选订单、送货单，再先后选两个颜色，同BELLAREX的Reload*
            setUI = data.GetVVTLIEF(setUI, IntexRows.Key("700002"));
            DataRow dwVVLIEFSCH = setUI.Tables["VVTLIEF"].Rows.Cast<DataRow>().Single();
            setUI = data.GetCOLOR(setUI, IntexRows.Key("700002", dwVVLIEFSCH["VVTLIEFSCH"].ToString()));
            Assert.Equal(2, setUI.Tables["COLOR"].Rows.Count);
            // Blue goes first, so a final WBBST that holds only red pieces shows that each
            // GetWBBST replaces the previous colour's rows.
            foreach (string color in new[] { IntexRows.Blue, IntexRows.Red })
            {
                DataRow dwCOLOR = setUI.Tables["COLOR"].Rows.Cast<DataRow>().Single(dw => (string)dw["COLOR"] == color);
                dwVVLIEFSCH["WBBTAX"] = dwCOLOR["COLORSD"].ToString();
                setUI = data.GetWBBST(setUI, IntexRows.Key("700002", "70000201", dwVVLIEFSCH["WBBTAX"].ToString()));
            }

            DataTable wbbst = setUI.Tables["WBBST"];
            Assert.Equal(new object[] { "A01", "B02" }, wbbst.Rows.Cast<DataRow>().Select(dw => dw["WBBBEM"]));
            Assert.Equal("大红色", wbbst.Rows[0]["DES"]);
            Assert.Equal("70000201", setUI.Tables["VVTLIEF"].Rows[0]["VVTLIEFSCH"]);
        }

        [Fact]
        public void FailedQuery_ThrowsAndGetLeavesTheRowsAsTheyWere()
        {
            DeliveryNoteData data = IntexRows.Data("Server=localhost;Database=INTEX;User ID=intex;Password=wrong");
            DataSet setUI = new DataSet();
            setUI.Tables.Add("VVTLIEF").Columns.Add("OLD");
            setUI.Tables["VVTLIEF"].Rows.Add("old");

            // The OracleConnection only serves to create a command; the expected MySqlException
            // shows the command goes through the proxy, which has the wrong password.
            data.orlReadCommand = data.OracleDB.CreateCommand();
            data.orlReadCommand.CommandText = "SELECT 1 FROM DUAL";
            Assert.ThrowsAny<MySqlException>(() => data.Connect2Proxy(data.orlReadCommand));
            // The same instance comes back with its old row, so the failure inside GetVVTLIEF is
            // not thrown and the tables stay as they were.
            Assert.Same(setUI, data.GetVVTLIEF(setUI, IntexRows.Key("700003")));
            Assert.Equal("old", setUI.Tables["VVTLIEF"].Rows.Cast<DataRow>().Single()["OLD"]);
        }
    }
}
