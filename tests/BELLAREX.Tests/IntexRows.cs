/*
 * Sets up test data. AddOrder writes one order's rows straight into the local MariaDB with
 * MySqlConnector, Data wires DeliveryNoteData to an IntexReptServBLClient, and Key builds the
 * WBBST row the UI passes in. Parallel test runs are switched off for the assembly, since all
 * tests share the database and the Report folder, and AddOrder clears SDDAT rows common to every
 * order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;
using MySqlConnector;
using WPFExcelReport;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BELLAREX.Tests
{
    /// <summary>
    /// 在替身数据库中写入一张订单的测试行：一张送货单，红A两匹(备注B02、A01)，蓝B一匹
    /// </summary>
    static class IntexRows
    {
        public const string Red = "红A", Blue = "蓝B";

        //Intex把GB2312字节按Latin-1存放
        public static string Latin1(string text)
        {
            // Each Chinese character gives two code page 936 bytes and each byte gives one Latin-1
            // character, so Red, "红A", becomes a three-character string.
            return Encoding.GetEncoding(28591).GetString(Encoding.GetEncoding(936).GetBytes(text));
        }

        public static DeliveryNoteData Data(string connectionString = IntexReptServBLClient.LocalConnectionString)
        {
            // The OracleConnection has no connection string and is never opened here.
            return new DeliveryNoteData(new Dictionary<string, object> {
                { "OracleDB", new OracleConnection() },
                { "proxy", new IntexReptServBLClient(connectionString) } });
        }

        //界面传给数据处理程序的WBBST行
        public static DataRow Key(string lfd, string liefsch = "", string tax = "")
        {
            DataTable dt = new DataTable("WBBST");
            foreach (string col in new[] { "WBBAUFKRS", "WBBAUFLFD", "WBBAUFPOS", "WBBALIEFSCH", "WBBTAX" })
            {
                dt.Columns.Add(col);
            }
            // Rows.Add returns the new row. WBBAUFKRS "01" and WBBAUFPOS "001" are fixed to match
            // AddOrder, and empty note and colour are the defaults for the earlier selection
            // steps.
            return dt.Rows.Add("01", lfd, "001", liefsch, tax);
        }

        public static void AddOrder(string lfd)
        {
            // For 700001 the note number is 70000101.
            string liefsch = lfd + "01";
            // Deletes come first so that reruns start clean; the SDDAT rows for '5555' and '0201'
            // belong to no order, so every AddOrder resets them. The inserts give one VKPOS line
            // of 123450, one note line and three pieces: red B02XX 200000 and A01XX 100000, and
            // blue C03 300000. Colour keys are "00", the colour, 18 spaces and "V", 24 characters
            // for Red. Status and colour descriptions carry a leading space.
            Execute("DELETE FROM VKPOS WHERE VKPAUFLFD = @lfd; DELETE FROM VVTLIEF WHERE VVTAUFLFD = @lfd;"
                + "DELETE FROM VVLIEF WHERE VVLIEFSCH = @liefsch; DELETE FROM WBBST WHERE WBBAUFLFD = @lfd;"
                + "DELETE FROM KDSTAMM WHERE KDKUNDNR = @lfd; DELETE FROM SDDAT WHERE SDSA IN ('5555', '0201');"
                + "INSERT INTO KDSTAMM VALUES ('00', @lfd, @kunde, @name);"
                + "INSERT INTO VKPOS (VKPMANDANT, VKPAUFKRS, VKPAUFLFD, VKPAUFPOS, VKPKUNDNR, VKPAUFART, VKPERL, VKPMENGE1, VKPKDKOMM)"
                + " VALUES ('00', '01', @lfd, '001', @lfd, 'NA', 'N', 123450, 'PO-1');"
                + "INSERT INTO VVLIEF (VVMANDANT, VVLIEFSCH, VVSTATUS) VALUES ('00', @liefsch, '01');"
                + "INSERT INTO VVTLIEF VALUES ('00', @liefsch, '0001', '01', @lfd, '001', 10000, 5000);"
                + "INSERT INTO SDDAT VALUES ('5555', '0001', @status), ('0201', @redkey, @reddes), ('0201', @bluekey, @bluedes);"
                + "INSERT INTO WBBST (WBBMANDANT, WBBAUFKRS, WBBAUFLFD, WBBAUFPOS, WBBALIEFSCH, WBBTAX, WBBBEM, WBBISTKLG) VALUES"
                + " ('00', '01', @lfd, '001', @liefsch, @red, 'B02XX', 200000), ('00', '01', @lfd, '001', @liefsch, @red, 'A01XX', 100000),"
                + " ('00', '01', @lfd, '001', @liefsch, @blue, 'C03', 300000);",
                new Dictionary<string, string> {
                    { "@lfd", lfd }, { "@liefsch", liefsch }, { "@kunde", Latin1("华纺") }, { "@name", Latin1("华纺贸易有限公司") },
                    { "@status", Latin1(" 已发货") }, { "@red", Latin1(Red) }, { "@blue", Latin1(Blue) },
                    { "@redkey", "00" + Latin1(Red) + new string(' ', 18) + "V" }, { "@reddes", Latin1(" 大红色") },
                    { "@bluekey", "00" + Latin1(Blue) + new string(' ', 18) + "V" }, { "@bluedes", Latin1(" 宝蓝色") } });
        }

        /// <summary>
        /// Opens its own connection on each call and sends all statements as one command text, with
        /// every value bound as a string.
        /// </summary>
        static void Execute(string sql, Dictionary<string, string> values)
        {
            using (MySqlConnection conn = new MySqlConnection(IntexReptServBLClient.LocalConnectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                foreach (KeyValuePair<string, string> value in values)
                {
                    cmd.Parameters.AddWithValue(value.Key, value.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
