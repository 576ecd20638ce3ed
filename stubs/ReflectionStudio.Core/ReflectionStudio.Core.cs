// 替身：报表程序宿主框架ReflectionStudio.Core程序集的替身，只含BELLAREX调用的成员。
// 真正的框架无法获得；过滤行(FilteringDataGrid)不重建，跟踪与状态消息只写到错误输出和跟踪输出。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>
    /// 报表文档基类，报表程序创建文档后调用SetUp传入参数字典
    /// </summary>
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}

namespace Labs.Filtering
{
    public class FilteringDataGrid : DataGrid
    {
    }
}

namespace ReflectionStudio.Core
{
    public static class PathHelper
    {
        //程序所在目录
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType
    {
        Progress,
        Completed,
        Debug
    }

    public static class Tracer
    {
        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine(ex.Message + Environment.NewLine + message);
        }
    }

    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        public void RaiseStatus(string message, StatusEventType type)
        {
            Trace.WriteLine(type + ": " + message);
        }
    }
}
