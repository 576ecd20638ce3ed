/*
 * Base for Excel-template reports: every constructor creates an ExcelAgent, and dsSource holds the
 * report data.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace WPFExcelReport {
    /// <summary>
    /// Excel模板报表基类
    /// </summary>
    public class BaseReport {
        public DataSet dsSource;//报表数据集
        public ExcelAgent exAgent;//操作Excel的代理人

        public BaseReport() {
            exAgent = new ExcelAgent();
        }

        public BaseReport(Dictionary<string, object> dicParamater)
            : this() {
        }

        //取字符串右边n个字符
        public string Right(string str, int n) {
            // Math.Max keeps the start index at zero, so Right("AB", 5) returns "AB".
            return str.Substring(Math.Max(0, str.Length - n));
        }
    }
}
