/*
 * Base for data handlers that run queries through the report service rather than the Oracle
 * connection: Connect2Proxy copies a command's SQL and parameter values into a dictionary and
 * hands both to proxy.ExecuteQuery. The dictionary constructor fills OracleDB and proxy from the
 * shared parameters, while the parameterless one leaves them null, so proxy must be set before
 * Connect2Proxy is called. The remaining helpers merge a table into a result set and scale chosen
 * columns down by 100.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    /// <summary>
    /// 数据处理程序基类：经报表服务(proxy)读取Intex数据
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;//数据库连接对象
        public IntexReptServBLClient proxy;//云端连接对象
        public OracleCommand orlReadCommand;//指令对象
        public DataSet dsResult;//返回结果集

        public BaseFunction()
        {
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            // A missing key throws KeyNotFoundException, and a value of another type throws
            // InvalidCastException.
            OracleDB = (OracleConnection)DicGlobalPara["OracleDB"];
            proxy = (IntexReptServBLClient)DicGlobalPara["proxy"];
        }

        /// <summary>
        /// 把指令的SQL和参数交给报表服务执行，返回结果集，第一个表为查询结果
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand orlCommand)
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            foreach (OracleParameter para in orlCommand.Parameters)
            {
                // Indexer assignment means a repeated parameter name keeps its last value instead
                // of throwing.
                dicParamater[para.ParameterName] = para.Value;
            }
            return proxy.ExecuteQuery(orlCommand.CommandText, dicParamater);
        }

        /// <summary>
        /// 把dt的行并入目标结果集的同名表，没有该表或缺少的列一并加上
        /// </summary>
        public DataSet ImportDataTable(DataSet dsTarget, DataTable dt)
        {
            dsTarget.Merge(dt);
            return dsTarget;
        }

        /// <summary>
        /// 队列中列名的各列数值除以100
        /// </summary>
        public void DivideBy100(DataTable dt, Queue que)
        {
            foreach (DataRow dw in dt.Rows)
            {
                foreach (object colName in que)
                {
                    // Each listed column is converted to decimal and overwritten in place, so 1250
                    // becomes 12.5; a DBNull value makes Convert.ToDecimal throw.
                    dw[colName.ToString()] = Convert.ToDecimal(dw[colName.ToString()]) / 100;
                }
            }
        }
    }
}
