/*
 * Starts a WPF application that builds a BELLAREX document from a parameter dictionary and shows
 * it as the content of a single window.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.IO;
using System.Windows;
using log4net;
using ReflectionStudio.Core;
using WPFExcelReport;

namespace BellarexHost
{
    /// <summary>
    /// 示例：代替报表程序创建BELLAREX文档，传入参数字典并在窗口中显示
    /// </summary>
    class Program
    {
        /// <summary>
        /// WPF windows must be created on a single-threaded apartment thread, so Main carries
        /// STAThread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //第一个参数为报表服务的连接字符串，默认为本机替身数据库
            string connectionString = args.Length > 0 ? args[0] : IntexReptServBLClient.LocalConnectionString;
            // BaseFunction's dictionary constructor casts the OracleDB and proxy entries to
            // OracleConnection and IntexReptServBLClient, so these keys must be present with those
            // types.
            Dictionary<string, object> dicParamater = new Dictionary<string, object> {
                { "m_log_out", LogManager.GetLogger(typeof(Program)) },
                { "OracleDB", new OracleConnection() },
                { "proxy", new IntexReptServBLClient(connectionString) },
                { "DocType", "EXCEL" },
                { "Company", "BELLAREX" },
                { "ExcelFile", Path.Combine(PathHelper.ApplicationPath, "Report", "DeliveryNote.xls") } };
            BELLAREX document = new BELLAREX();
            // SetUp runs before Run, so the document already has its parameters when the window
            // shows it; Run blocks until the window closes.
            document.SetUp(dicParamater);
            new Application().Run(new Window { Title = "BELLAREX", Content = document });
        }
    }
}
