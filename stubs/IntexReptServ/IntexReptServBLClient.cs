// 替身：Intex报表服务(IntexReptServ)客户端的替身。真正的服务及其Oracle数据库无法获得，
// 这里在本机MariaDB(sql_mode=ORACLE，库INTEX，见intex.sql与start-db.sh)上执行报表查询。
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        //本机替身数据库的连接字符串
        public const string LocalConnectionString = "Server=localhost;Port=3306;Database=INTEX;User ID=intex;Password=intex";

        private string connectionString;

        public IntexReptServBLClient(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 执行报表查询(Oracle SQL，:NAME参数)，返回结果集；查询失败时抛出异常
        /// </summary>
        public DataSet ExecuteQuery(string strSQL, Dictionary<string, object> dicParamater)
        {
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SET SESSION sql_mode = 'ORACLE'";
                cmd.ExecuteNonQuery();
                //:NAME绑定为MySqlConnector的@NAME参数
                cmd.CommandText = Regex.Replace(strSQL, @":(\w+)", "@$1");
                foreach (KeyValuePair<string, object> para in dicParamater)
                {
                    cmd.Parameters.AddWithValue("@" + para.Key, para.Value);
                }
                DataSet ds = new DataSet();
                new MySqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }
    }
}
