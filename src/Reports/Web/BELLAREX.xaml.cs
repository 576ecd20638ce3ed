/*
 * Lets a user pick a sales order line, then a delivery note, then a color, and writes a delivery
 * note into an Excel template from the result. On load a BackgroundWorker fills the shared setUI
 * DataSet with empty VKPOS, VVTLIEF, COLOR and WBBST layouts plus the SALESORDER rows, and its
 * completion handler binds setUI on the UI thread. Each list selection builds a key row (dwWBBST)
 * from the chosen row and asks DeliveryNoteData for the next level, so selections are expected in
 * the order sales order, delivery note, color. btnQuery_Click builds report data from the last key
 * row, copies its keys into the shared parameter dictionary and hands both to DeliveryNoteReport,
 * which fills named cells of a template sheet and then saves and closes it.
 */
#pragma warning disable 1591

namespace WPFExcelReport {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OracleClient;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using ReflectionStudio.Core.Events;
    using ReflectionStudio.Components.UserControls;
    using log4net;
    using log4net.Core;
    using ReflectionStudio.Core;
    using System.Linq;
    using System.Data.OleDb;
    using Labs.Filtering;
    

    /// <summary>
    /// BELLAREX.xaml 的交互逻辑
    /// </summary>
    public partial class BELLAREX : ReflectionStudio.Components.UserControls.DocumentBase {

        /// <summary>
        /// 日志
        /// </summary>
        private ILog m_log_out;
     
        public OracleConnection OracleDB;//数据库连接对象
        public IntexReptServBLClient proxy;//云端连接对象
        /// <summary>
        /// This is the same dictionary object the caller passed to SetUp; btnQuery_Click writes the
        /// selected WBB keys into it before building DeliveryNoteReport, so the caller's dictionary
        /// also holds them afterwards.
        /// </summary>
        private Dictionary<string, object> dicParamater;//参数字典
        public DataSet dsResult;//返回结果集 
        /// <summary>
        /// Reused for every query: each step sets new CommandText on a command from
        /// OracleDB.CreateCommand, so one query must return before the next text is set.
        /// </summary>
        public OracleCommand orlReadCommand = new OracleCommand();//指令对象        
        /// <summary>
        /// Shared UI DataSet holding SALESORDER, VKPOS, VVTLIEF, COLOR and WBBST; the Reload
        /// methods replace it with the DataSet DeliveryNoteData returns and rebind it.
        /// </summary>
        public DataSet setUI = new DataSet();//UI绑定结果集
        private DeliveryNoteData m_DeliveryNoteData; //送货单数据处理程序 
        public DataRow dwVKPOS;//VKPOS数据行
        public DataRow dwVVLIEFSCH;//VVTLIEF数据行
        public DataRow dwCOLOR;//COLOR数据行
        /// <summary>
        /// Key row built by the most recent Reload method in a detached clone of the WBBST table;
        /// btnQuery_Click passes it to BuildDeliveryNoteData, so it reflects the deepest level
        /// selected so far.
        /// </summary>
        public DataRow dwWBBST;//WBBST数据行

        private BackgroundWorker bgWorker;//多线程处理数据

        /// <summary>
        /// Initializes a new instance of the BELLAREX class.
        /// </summary>
        public BELLAREX() {
            InitializeComponent();
           
        }
       
        /// <summary>
        /// Expects the keys m_log_out, OracleDB and proxy; a missing key or wrong type throws
        /// inside the try, is only traced, and leaves every field assigned after that point null.
        /// </summary>
        public override void SetUp(Dictionary<string, object> dicParamater) {
            try {
                InitializeComponent();
                this.dicParamater = dicParamater;
                m_log_out = (log4net.ILog)dicParamater["m_log_out"];
                txt1.Text = "任务书编号";
                OracleDB = (OracleConnection)dicParamater["OracleDB"];
                proxy = (IntexReptServBLClient)dicParamater["proxy"];
                
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                // The four tables are created empty before any query so that later code indexing
                // setUI.Tables by these names finds them; Merge then adds the queried columns to
                // these same-named tables.
                setUI.Tables.Add("VKPOS");//PO数据集表名
                setUI.Tables.Add("VVTLIEF");//任务书数据集表名
                setUI.Tables.Add("COLOR");//颜色数据集表名
                setUI.Tables.Add("WBBST");//详情数据集表名
                // DeliveryNoteData gets the same connection and proxy objects, so its queries go
                // through the same channel as this control's.
                m_DeliveryNoteData = new DeliveryNoteData();
                m_DeliveryNoteData.OracleDB = OracleDB;
                m_DeliveryNoteData.proxy = proxy;              
                // DoWork runs on a thread-pool thread, while RunWorkerCompleted is raised back on
                // the UI thread because the worker is started from it; that is why binding happens
                // in the completion handler and not in DoWork.
                bgWorker = new BackgroundWorker();
                bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
                EventDispatcher.Instance.RaiseStatus("开始准备环境", StatusEventType.Progress);
                bgWorker.RunWorkerAsync();

            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            try {                
                // Marks every merged row as Unchanged so the grids start without pending edits.
                setUI.AcceptChanges();
                VKPOSDataGrid.DataContext = setUI;
                this.DataContext = setUI; 
                EventDispatcher.Instance.RaiseStatus("环境准备好", StatusEventType.Completed);
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }


        }

        /// <summary>
        /// Order matters: InitDataBinding runs first so setUI already holds the empty layouts
        /// before SALESORDER rows arrive. An exception ends the work early, but the completion
        /// handler still binds whatever was merged.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e) {
            try { 
            InitDataBinding();
            //处理销售主单
            orlReadCommand = OracleDB.CreateCommand();
            // Reads VKPOS lines of client '00' with blank VKPSA, VKPAUFART 'NA' and VKPERL other
            // than 'J', joined to KDSTAMM for the customer name; STR joins three trimmed customer
            // reference fields into one string.
            orlReadCommand.CommandText = "SELECT B.KDKUNDNA,A.VKPAUFKRS,A.VKPAUFLFD,A.VKPAUFPOS,A.VKPART, "
                                        + "A.VKPFARBE,A.VKPGROE,A.VKPMENGE1,A.VKPMEEH,A.VKPKDKOMM,A.VKPZUSATZ, "
                                        + "trim(A.VKPKDBEZ)||trim(A.VKPKDARTNR)||trim(VKPKDFARBNR) as STR"
                                        + " FROM INTEX.VKPOS A,INTEX.KDSTAMM B " 
                                        + " WHERE A.VKPMANDANT = B.KDMANDANT "
                                        + " AND A.VKPKUNDNR = B.KDKUNDNR AND VKPMANDANT = '00' "
                                        + " AND TRIM(VKPSA)IS NULL AND VKPAUFART ='NA' AND VKPERL <>'J' ";

            // Connect2Proxy returns a DataSet; only its first table is used, and a result with no
            // tables skips the renaming and conversion below.
            dsResult = m_DeliveryNoteData.Connect2Proxy(orlReadCommand);
            EventDispatcher.Instance.RaiseStatus("读取SALESORDER", StatusEventType.Debug);
            if (dsResult.Tables.Count > 0) {
               
                dsResult.Tables[0].TableName = "SALESORDER";
                Queue que = new Queue();
                // The queue names the columns DivideBy100 processes on this table; here only
                // VKPMENGE1.
                que.Enqueue("VKPMENGE1");
                m_DeliveryNoteData.DivideBy100(dsResult.Tables[0],que);

                byte[] arr;
                string ss,colName;
                // Text columns arrive as code page 936 bytes read as ISO-8859-1 characters; since
                // each such character maps back to exactly one byte, GetBytes(28591) restores the
                // raw bytes and GetString(936) decodes them as Chinese text.
                foreach (DataRow dw in dsResult.Tables[0].Rows) {                
                    colName="KDKUNDNA";
                    arr = Encoding.GetEncoding(28591).GetBytes(dw[colName].ToString().Trim());
                    ss = Encoding.GetEncoding(936).GetString(arr);
                    dw[colName]=ss;
                    colName = "STR";
                    arr = Encoding.GetEncoding(28591).GetBytes(dw[colName].ToString().Trim());
                    ss = Encoding.GetEncoding(936).GetString(arr);
                    dw[colName] = ss;
                    colName="VKPFARBE";
                    arr = Encoding.GetEncoding(28591).GetBytes(dw[colName].ToString().Trim());
                    ss = Encoding.GetEncoding(936).GetString(arr);
                    dw[colName]=ss; 

                }
            }
            // Merge sits outside the table check; when dsResult has no tables nothing is added.
            // The renamed SALESORDER table is new to setUI, so Merge adds it whole.
            setUI.Merge(dsResult);

            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }


        }
    
        /// <summary>
        /// Each query ends in RowNum&lt;1, which returns no rows, so only column layouts reach
        /// setUI; the four tables thus carry computed columns such as QUANTITY, KG, DES and ACTYAND
        /// for the lists to bind to before any selection.
        /// </summary>
        private void InitDataBinding() {
            try {
                //处理销售主单初始化数据
                orlReadCommand = OracleDB.CreateCommand();
                // QUANTITY is VKPMENGE1 divided by 100 to three decimals, e.g. 12345 gives 123.45.
                orlReadCommand.CommandText = "SELECT B.KDKUNDNA,A.VKPAUFKRS,A.VKPAUFLFD,A.VKPAUFPOS,A.VKPART, "
                                            + "A.VKPFARBE,A.VKPGROE,round(A.VKPMENGE1/100,3) AS QUANTITY,A.VKPMEEH, A.VKPKDBEZ,A.VKPKDARTNR,A.VKPKDKOMM,A.VKPZUSATZ"
                                            + " FROM VKPOS A,KDSTAMM B " 
                                            + " WHERE A.VKPMANDANT = B.KDMANDANT "
                                            + " AND A.VKPKUNDNR = B.KDKUNDNR AND RowNum<1";
                dsResult = m_DeliveryNoteData.Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0) {

                    dsResult.Tables[0].TableName = "VKPOS";
                    setUI.Merge(dsResult);
                }
                EventDispatcher.Instance.RaiseStatus("读取销售单", StatusEventType.Debug);

                //处理任务书初始化数据
                orlReadCommand.CommandText = "SELECT VVTLIEFSCH,VVTLIEFSCHPOS,VVSTATUS,VVVERSART,"
                                           + "VVSPED,VVTRENR, VVAVISNR,VVVERSDAT,round(VVTMTR/100/0.9144,3) AS QUANTITY,VVTKG/1000 AS KG,VVTAUFKRS,VVTAUFLFD,VVTAUFPOS "
                                           + " FROM VVTLIEF A,VVLIEF B WHERE A.VVTMANDANT = B.VVMANDANT "
                                           + " AND A.VVTLIEFSCH = B.VVLIEFSCH AND vvtmandant = '00' AND RowNum<1";

                dsResult = m_DeliveryNoteData.Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0) {

                    dsResult.Tables[0].TableName = "VVTLIEF";
                    setUI.Merge(dsResult);
                }
                EventDispatcher.Instance.RaiseStatus("读取VVTLIEF", StatusEventType.Debug);
                //处理织物颜色初始化数据
                orlReadCommand.CommandText = "select substr(sdkey,3,3) as COLOR,substr(sddaten,2,10) as DES "
                                             + " from sddat "
                                             + " where sdsa = '0201' and substr(sdkey,1,2) = '00' AND substr(sdkey,24,1)= 'V'AND RowNum<1";
                dsResult = m_DeliveryNoteData.Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0) {
                    dsResult.Tables[0].TableName = "COLOR";
                    setUI.Merge(dsResult);
                }
                EventDispatcher.Instance.RaiseStatus("读取COLOR", StatusEventType.Debug);

                //处理详情初始化数据
                orlReadCommand.CommandText = "SELECT rownum AS CODE,WBBRWLFD AS CARD,WBBPOS AS ITM,WBBSTKNR AS PIECENO, "
                                            + "WBBART AS ARTICLE,WBBVAR AS VAR,WBBFARBE AS COLOR,WBBCOLORIT AS COLORIT, "
                                            + "ROUND(WBBISTKLG/1000/0.9144,1) AS ACTYAND,ROUND(WBBIGEW/1000,1) AS ACTWEI,WBBURLIEFSCH, "
                                            + "ROUND(WBBIBRT/1000,0) AS WIDTH,WBBDPART AS LOT,WBBZENSUR||WBBZENSURKZ AS QUALITY, "
                                            + "WBBAUFKRS,WBBAUFLFD,WBBAUFPOS,WBBALIEFSCH,WBBTAX "
                                            + " FROM WBBST WHERE WBBMANDANT = '00' AND RowNum<1 ";
                dsResult = m_DeliveryNoteData.Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0) {
                    dsResult.Tables[0].TableName = "WBBST";
                    setUI.Merge(dsResult);
                }
                EventDispatcher.Instance.RaiseStatus("读取WBBST", StatusEventType.Debug);


            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }


        }

        /// <summary>
        /// Clearing runs before the empty-selection check, so even a deselection empties VKPOS,
        /// VVTLIEF, COLOR and WBBST; SALESORDER is kept because it feeds this grid.
        /// </summary>
        private void MainDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            foreach (DataTable dt in setUI.Tables) {
                if (dt.TableName != "SALESORDER") {

                    dt.Clear();
                }
            }
            setUI.AcceptChanges();
            try {
                if (e.AddedItems.Count == 0) {
                    return;
                }
                // Only the first added row is used; the displayed order number joins VKPAUFKRS and
                // VKPAUFLFD with no separator, e.g. '12' and '3456' show as '123456'.
                DataRowView dRowView = e.AddedItems[0] as DataRowView;
                dwVKPOS = dRowView.Row;
                txtVKPAUFLFD.Text = dwVKPOS["VKPAUFKRS"].ToString() + dwVKPOS["VKPAUFLFD"].ToString();
                ReloadVVTLIEF(dwVKPOS);
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Unlike the sales-order handler, this one clears no tables; the chosen row is kept in
        /// dwVVLIEFSCH because listCOLOR_SelectionChanged later writes into it.
        /// </summary>
        private void listVVTLIEF_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (e.AddedItems.Count == 0) {
                    return;
                }
                DataRowView dRowView = e.AddedItems[0] as DataRowView;
                dwVVLIEFSCH = dRowView.Row;
                txtVVLIEFSCH.Text = dwVVLIEFSCH["VVTLIEFSCH"].ToString();
                ReloadCOLOR(dwVVLIEFSCH);

            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        private void listCOLOR_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {                
                if (e.AddedItems.Count == 0) {
                    return;
                }
                DataRowView dRowView = e.AddedItems[0] as DataRowView;
                dwCOLOR = dRowView.Row;
                txtCOLOR.Text = dwCOLOR["COLOR"].ToString();
                // The color's COLORSD value is stored on the delivery-note row under WBBTAX, which
                // is how ReloadWBBST receives it as its WBBTAX key; this needs a delivery note
                // selected first and a WBBTAX column in that row's table, otherwise the indexer
                // throws and the catch only traces it.
                dwVVLIEFSCH["WBBTAX"] = dwCOLOR["COLORSD"].ToString();
                ReloadWBBST(dwVVLIEFSCH);

            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// 返回VVTLIEF数据并绑定
        /// </summary>
        /// <param name="dwVKPOS"></param>
        private void ReloadVVTLIEF(DataRow dwVKPOS) {
            // Clone copies the WBBST columns without rows and Rows.Add() with no values appends an
            // empty row to that clone, so the key row never becomes part of setUI; here only the
            // three order keys are filled.
            dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();
            dwWBBST["WBBAUFKRS"] = dwVKPOS["VKPAUFKRS"];
            dwWBBST["WBBAUFLFD"] = dwVKPOS["VKPAUFLFD"];
            dwWBBST["WBBAUFPOS"] = dwVKPOS["VKPAUFPOS"];

            // setUI is replaced by the returned DataSet and rebound, so later code must read setUI
            // again instead of holding the old reference.
            setUI = m_DeliveryNoteData.GetVVTLIEF(setUI, dwWBBST);
            listVVTLIEF.DataContext = setUI;

        }

        /// <summary>
        /// 返回COLOR数据并绑定
        /// </summary>
        /// <param name="dwVVLIEFSCH"></param>
        private void ReloadCOLOR(DataRow dwVVLIEFSCH) {
            // Same key row as in ReloadVVTLIEF, with the delivery note number VVTLIEFSCH added as
            // WBBALIEFSCH to narrow the lookup to one note.
            dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();
            dwWBBST["WBBAUFKRS"] = dwVVLIEFSCH["VVTAUFKRS"];
            dwWBBST["WBBAUFLFD"] = dwVVLIEFSCH["VVTAUFLFD"];
            dwWBBST["WBBAUFPOS"] = dwVVLIEFSCH["VVTAUFPOS"];
            dwWBBST["WBBALIEFSCH"] = dwVVLIEFSCH["VVTLIEFSCH"];

            setUI = m_DeliveryNoteData.GetCOLOR(setUI, dwWBBST);
            listCOLOR.DataContext = setUI;

        }
        /// <summary>
        /// 返回WBBST数据并绑定
        /// </summary>
        /// <param name="dwVVLIEFSCH"></param>
        private void ReloadWBBST(DataRow dwVVLIEFSCH) {
            // Adds WBBTAX, set from the color selection, to the four keys ReloadCOLOR uses; this
            // is the key row btnQuery_Click later reports on.
            dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();
            dwWBBST["WBBAUFKRS"] = dwVVLIEFSCH["VVTAUFKRS"];
            dwWBBST["WBBAUFLFD"] = dwVVLIEFSCH["VVTAUFLFD"];
            dwWBBST["WBBAUFPOS"] = dwVVLIEFSCH["VVTAUFPOS"];
            dwWBBST["WBBALIEFSCH"] = dwVVLIEFSCH["VVTLIEFSCH"]; 
            dwWBBST["WBBTAX"] = dwVVLIEFSCH["WBBTAX"];
            
            setUI = m_DeliveryNoteData.GetWBBST(setUI, dwWBBST);
            listWBBST.DataContext = setUI;

        }

        
        /// <summary>
        /// Uses dwWBBST from the most recent Reload, so the report covers whatever level was
        /// selected last. Only the first WBBST row's keys are copied into dicParamater, and with no
        /// WBBST rows nothing is produced.
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e) {
            DataSet ds = new DataSet();
            ds = m_DeliveryNoteData.BuildDeliveryNoteData(ds, dwWBBST);
            if (ds.Tables["WBBST"].Rows.Count > 0) {
                DataRow dwRow = ds.Tables["WBBST"].Rows[0];
                dicParamater["WBBAUFKRS"] = dwRow["WBBAUFKRS"].ToString();
                dicParamater["WBBAUFLFD"] = dwRow["WBBAUFLFD"].ToString();
                dicParamater["WBBAUFPOS"] = dwRow["WBBAUFPOS"].ToString();
                dicParamater["WBBALIEFSCH"] = dwRow["WBBALIEFSCH"].ToString();
                dicParamater["WBBTAX"] = dwRow["WBBTAX"].ToString();
                // The constructor also reads DocType, Company and ExcelFile from this same
                // dictionary, so the caller must already have supplied those keys.
                DeliveryNoteReport deliveryNoteReport = new DeliveryNoteReport(dicParamater);
                deliveryNoteReport.dsSource = ds;
                // GetDeliveryNoteReport fills the sheet only for "EXCEL" and then saves and closes
                // the agent.
                deliveryNoteReport.GetDeliveryNoteReport("EXCEL");
            }
        }


    }

    /// <summary>
    /// 送货单Excel模板打印类
    /// </summary>
    class DeliveryNoteReport : BaseReport {
        //定义私有变量
        string MultiRowTable = "WASTGA;WASTPASS;BASTGA;GASTGA;WTLEIST;BASTKE;";
        byte[] b;
        string CellName = "";
        string CellValue = "";
        int WarpBeamEnds11;
        int TotalEnds;
        int TotalSelvage;
        double Warpdensity = 1.0;
        double Weftdensity = 1.0;
        double WeftEnds = 1.0;
        string orderComments = "备注：";
        //报表入参比DataSet报表多几个变量
        string WBBAUFKRS;
        string WBBAUFLFD;
        string WBBAUFPOS;
        string WBBALIEFSCH;
        string WBBTAX;
        string DocType;
        string strCompany; //客户简称
        string strExcelFile;//EXCEL文件名称
        double Totalends;
        double Jdense;
        double Wdense;
        double TotalDense;
        //定义构造函数，使参数列表传递数据报表
        public DeliveryNoteReport() { }
        /// <summary>
        /// Each key read here must exist, or the Dictionary indexer throws KeyNotFoundException; a
        /// null value fails on ToString. The WBB keys come from btnQuery_Click, the rest from
        /// whoever built the dictionary, and every value is stored trimmed.
        /// </summary>
        public DeliveryNoteReport(Dictionary<string, object> dicParamater)
            : base(dicParamater) {
            WBBAUFKRS = dicParamater["WBBAUFKRS"].ToString().Trim();
            WBBAUFLFD = dicParamater["WBBAUFLFD"].ToString().Trim();
            WBBAUFPOS = dicParamater["WBBAUFPOS"].ToString().Trim();
            WBBALIEFSCH = dicParamater["WBBALIEFSCH"].ToString().Trim();
            WBBTAX = dicParamater["WBBTAX"].ToString().Trim();
            DocType = dicParamater["DocType"].ToString().Trim();
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
        }
        //字节数组转换为十六进制字符串
        private string Byte2String(byte[] arrByte) {
            StringBuilder SB = new StringBuilder();
            foreach (byte LngByte in arrByte)
                SB.Append(LngByte > 15 ? Convert.ToString(LngByte, 16) : '0' + Convert.ToString(LngByte, 16));
            return SB.ToString();
                  
        }

        private void HideNullRow() {

            try {
                int i = 0;
                int RowFrom = 1;
                int RowTo = 1;
                int j, k;
                object CellValue = exAgent.GetCellValue(1, 1);
                object CellValue2 = exAgent.GetCellValue(1, 1);
                object RangeValue = exAgent.GetCellValue(1, 1);

                //隐藏表格中没有数据的行
                RowFrom = 30;
                RowTo = 51;
                j = 3;
                for (k = RowFrom; k <= RowTo; k++) {
                    CellValue = exAgent.GetRangeValue(k, k, 9, 38);
                    if ((string)CellValue == "0") {
                        i = i + 1;
                        exAgent.HideRows(k, j, k, j);
                    }
                }

                RowFrom = 53;
                RowTo = 56;
                j = 2;
                int l;
                for (l = RowFrom; l <= RowTo; l++) {
                    CellValue = exAgent.GetRangeValue(l, l, 9, 38);
                    if ((string)CellValue == "0" && (string)CellValue == "0") {
                        i = i + 1;
                        exAgent.HideRows(l, j, l, j);
                    }
                }

                RowFrom = 341;
                RowTo = 351;
                j = 17;  //A LIST
                l = 23;
                int m;
                for (m = RowFrom; m <= RowTo; m++) {
                    CellValue = exAgent.GetRangeValue(m, m, 3, 4);
                    CellValue2 = exAgent.GetRangeValue(m, m, 34, 35);
                    if ((string)CellValue == "0" && (string)CellValue2 == "0") {
                        i = i + 1;
                        exAgent.HideRows(m, j, m, l);
                    }

                }

                int dif = i - 18;
                if (i > 0) {
                    RowFrom = 359;
                    exAgent.InsertRows(RowFrom, i - 18);
                }


                RowFrom = 433 + dif; //B LIST   
                RowTo = 1800 + dif;

                //从本版块的起始行隐藏到后续的空行
                for (int n = RowFrom; n <= RowTo; n++) {
                    CellValue = exAgent.GetRangeValue(n, n, 8, 34);
                    if ((string)CellValue == "0") {

                        if (n == RowFrom) {
                            n--;
                        }
                        exAgent.HideRows(n, j, RowTo, j);
                        n = RowTo;
                    }
                }

            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }
        /// <summary>
        /// Each row targets the same four named cells, so several rows write over one another.
        /// SAL_ORDER joins the order keys with a slash, e.g. '12' and '3456' give '12/3456'.
        /// </summary>
        private void FillInVKPOS(DataTable dtSource) {
            try {
                Queue que = new Queue();
                que.Clear();

                foreach (DataRow dw in dtSource.Rows) {
                    CellName = "SAL_ORDER";
                    CellValue = dw["VKPAUFKRS"].ToString().Trim() + "/" + dw["VKPAUFLFD"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);
                    CellName = "CUSTOMER";
                    // The VKPOS table in dsSource must contain KDNAME1, VKPKDKOMM, VKPKDBEZ,
                    // VKPKDARTNR and VKPKDFARBNR, or the indexer throws and the catch ends the
                    // whole fill.
                    CellValue = dw["KDNAME1"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);
                    CellName = "PO";
                    CellValue = dw["VKPKDKOMM"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);
                    CellName = "SAL_ARTICLE_DES";
                    CellValue = dw["VKPKDBEZ"].ToString().Trim() + dw["VKPKDARTNR"].ToString().Trim() + dw["VKPKDFARBNR"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);
                }
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// For each row, VVTLIEFSCH goes to the single named cell deliverynote.
        /// </summary>
        private void FillInVVTLIEF(DataTable dtSource) {
            try {
                Queue que = new Queue();
                que.Clear();

                foreach (DataRow dw in dtSource.Rows) {

                   
                    CellName = "deliverynote";
                    CellValue = dw["VVTLIEFSCH"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);

                }
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }
        private void FillInCOLOR(DataTable dtSource) {
            try {
                Queue que = new Queue();
                que.Clear();

                foreach (DataRow dw in dtSource.Rows) {

                    
                    CellName = "SAL_COLOR";
                    CellValue = dw["DES"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);

                }
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }
        /// <summary>
        /// cur counts rows from 1 and base.Right turns "000" plus cur into the cell-name suffix
        /// (row 7 passes "0007"), so each row addresses its own PIECE and CODE cells while
        /// SAL_COLOR is shared by all rows. The WBBST table must carry DES, ACTYAND and WBBBEM.
        /// </summary>
        private void FillInWBBST(DataTable dtSource) {
            try {
                Queue que = new Queue();
                que.Clear();

                string cnt = "000";
                int cur = 0;
                foreach (DataRow dw in dtSource.Rows) {
                    CellName = "SAL_COLOR";
                    CellValue = dw["DES"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);
                    cur=cur+1;
                    cnt = base.Right("000" + cur.ToString(), 3);
                    string strPiece = dw["ACTYAND"].ToString();
                    string strCode = dw["WBBBEM"].ToString();
                    CellName = "PIECE" + cnt;
                    CellValue = strPiece;
                    exAgent.SetCellValue(CellName, CellValue, true);
                    CellName = "CODE" + cnt;
                    CellValue = strCode;
                    exAgent.SetCellValue(CellName, CellValue, true);
                }
            } catch (Exception ex) {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// Only fileType "EXCEL" fills a sheet; any other value skips the switch and goes straight
        /// to Save and Close.
        /// </summary>
        public void GetDeliveryNoteReport(String fileType) {
            //将数据集展开为单行实体
            dsSource.Tables["WBBST"].AsEnumerable().Select(dwWBBST => dwWBBST);
            Queue que = new Queue();
            string temp = "";
            string str1 = "", str2 = "";
            string sheetName = "DeliveryNote";
            switch (fileType) {
                case "EXCEL":
                    //新建Excel,所有的报表都要用到模板，创建exAgent代理人来操作Excel
                    string fileName = Path.Combine(PathHelper.ApplicationPath, "Report\\" + strExcelFile);
                    fileName = strExcelFile; 
                    exAgent.Open(fileName);//必须先打开模板，才能创建工作簿
                        
                    exAgent.Company = strCompany;
                    exAgent.strExcelFile = strExcelFile;
                    //以合同号作为Excel文件名，合同号加送货单号和颜色作为工作表名
                    str1 = Path.Combine(PathHelper.ApplicationPath, "Report\\" + WBBAUFKRS + "_" + WBBAUFLFD + ".xls");
                    
                    // The sheet name joins all four keys with underscores, e.g. 12, 3456, 789 and
                    // A01 give 12_3456_789_A01, while the workbook path uses only the first two,
                    // so every delivery note and color of one order shares the path
                    // Report\12_3456.xls.
                    str2 =WBBAUFKRS + "_" + WBBAUFLFD+"_" + WBBALIEFSCH+"_"+WBBTAX;

                    exAgent.CreateNewSheet(str1, sheetName, str2);
                    //import data
                    //日期标注
                    CellName = "PrintDate";
                    // ToShortDateString follows the current culture, so the PrintDate text depends
                    // on machine settings; YEAR, MONTH and DAY are written without zero padding,
                    // e.g. 5 rather than 05.
                    temp = DateTime.Today.ToShortDateString();
                    exAgent.SetCellValue(CellName, temp, true);
                    CellName = "PageNum";
                    temp = "1";
                    exAgent.SetCellValue(CellName, temp, true);
                    CellName = "YEAR";
                    temp = DateTime.Today.Year.ToString();
                    exAgent.SetCellValue(CellName, temp, true);
                    CellName = "MONTH";
                    temp = DateTime.Today.Month.ToString();
                    exAgent.SetCellValue(CellName, temp, true);
                    CellName = "DAY";
                    temp = DateTime.Today.Day.ToString();
                    exAgent.SetCellValue(CellName, temp, true);
                   
                   // These fills run after the header cells; a table missing from dsSource is
                   // passed as null, and the resulting exception is caught inside that fill
                   // method, leaving its cells empty.
                   FillInVKPOS(dsSource.Tables["VKPOS"]);            
                   FillInVVTLIEF(dsSource.Tables["VVTLIEF"]);                   
                   FillInWBBST(dsSource.Tables["WBBST"]);
                   break;
            }
            // Save and Close run for every fileType, including values the switch ignores.
            if (exAgent != null) {
                exAgent.Save();
                exAgent.Close();

            }

        }
    }
}
