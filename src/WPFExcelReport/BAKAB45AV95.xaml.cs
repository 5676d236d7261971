/*
 * Hosts the query screen of the sizing production status report: the user enters order, article
 * and factory criteria, and the control loads the matching positions into setUI and hands each row
 * off by event for background processing. SetUp must run first to supply the connection, proxy and
 * setUI and to load a column template from an Excel file into setANINFOR. Window_Loaded then
 * creates the criteria row that btnQuery_Click fills. GenerateReport copies setUI rows into the
 * template table by VWORDERNUM and column name, adds any GAAUF table, and passes the result to the
 * report writer with the chosen print type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.OracleClient;
using Labs.Filtering;

using ExcelX.ExcelLib;

using ReflectionStudio.Core.Database;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Helpers;


namespace WPFExcelReport
{
    public partial class BAKAB45AV95 : ReflectionStudio.Components.UserControls.DocumentBase
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        private Dictionary<string, object> dicParamater;
        public INTEXDataSet setUI;
        BAKAB45AV95Data m_Data;
        BAKAB45AV95Data m_DataX;
        private BAKAB45AV95Report m_rpt;
        public DataSet setResult;
        /// <summary>
        /// Criteria row created in Window_Loaded from setUI.ABPOS; btnQuery_Click overwrites its
        /// fields on each query.
        /// </summary>
        private DataRow dwUIABPOS;
        ExcelAgent m_exAgent;
        /// <summary>
        /// ThreadCount counts rows dispatched for background work and is not reset between queries;
        /// finishedcount is reset on each query, and totalrecord holds the row count of the latest
        /// query.
        /// </summary>
        private int ThreadCount = 0;
        private int finishedcount = 0;
        private int totalrecord = 0;
        public OracleCommand orlReadCommand = new OracleCommand();
        public INTEXDataSet setWorker = new INTEXDataSet();
        /// <summary>
        /// Holds the report table built from the Excel template in SetUp, which GenerateReport
        /// refills on each run.
        /// </summary>
        private DataSet setANINFOR = new DataSet();
        public BAKAB45AV95()
        {
            InitializeComponent();

            this.Name = "浆纱生产状态报表";
        }
        //初始化
        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            base.SetUp(dicParamater);
            InitializeComponent();
            this.dicParamater = dicParamater;
            this.OracleDB = (OracleConnection)dicParamater["OracleDB"];
            proxy = (IntexReptServBLClient)dicParamater["proxy"];
            // The read command gets a single OrdNum parameter set to an empty string.
            this.orlReadCommand = this.OracleDB.CreateCommand();
            this.orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";
            // setUI is the INTEXDataSet declared as a resource of the control; TryFindResource
            // returns null if that resource is absent.
            this.setUI = (INTEXDataSet)this.TryFindResource("iNTEXDataSet");
            this.m_Data = new BAKAB45AV95Data(OracleDB, proxy);

            string strExcel = @"C:\intex.w\Report\Planning\浆纱\SBAB45INFO.xls";
            // When the template file is missing, m_exAgent stays null and setANINFOR has no table,
            // yet GenerateReport needs that table at index 0.
            if (System.IO.File.Exists(strExcel))
            {
                m_exAgent = new ExcelAgent(strExcel);
                m_exAgent.iStart = 2;
                int ItemColIndex = 0;
                // ItemColIndex is passed by ref, and its value after this call is used as a bound
                // for the range read next.
                m_exAgent.loadDataTableColumns("", ref ItemColIndex, 100);
                m_exAgent.ReadRangeValue2DataTable(3, 3, 1, ItemColIndex, "");

                // The loaded columns are also written as XML beside the template, under dataset
                // BAB45INFO and table ABPOS, the table name GenerateReport looks up.
                strExcel = strExcel.Replace("SBAB45INFO.xls", "SBAB45INFO.XML");
                m_exAgent.DataSource.DataSetName = "BAB45INFO";
                m_exAgent.DataSource.Tables[0].TableName = "ABPOS";
                m_exAgent.DataSource.WriteXml(strExcel);
                // Clear then Merge leaves setANINFOR holding a copy of the template table.
                setANINFOR.Clear();
                setANINFOR.Merge(m_exAgent.DataSource.Tables[0]);
               }
        }
        /// <summary>
        /// 查询操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                finishedcount = 0;
                //必须清一遍！
                this.setUI.Clear();
                this.zoneQueryCond.IsExpanded = false;
                // Clearing and then calling AcceptChanges drops the rows of any earlier query
                // before the new load.
                this.setUI.AcceptChanges();

                ///组织查询
                dwUIABPOS["ABPAUFART"] = "VW";
                ///准备查询的CODE
                string strKRS = this.txtKRS.Text.Trim();
                string strLFD = this.txtLFD.Text.Trim();
                string strPOS = this.txtPOS.Text.Trim();
                // A checked box maps to ABPERLKZ 'J', and an unchecked box to a single space.
                string strERLKZ = this.txtERLKZ.IsChecked.Value.ToString();
                if (strERLKZ == "True")
                {
                    dwUIABPOS["ABPERLKZ"] = "J";
                }
                else
                {
                    dwUIABPOS["ABPERLKZ"] = " ";
                }

                dwUIABPOS["ABPAUFKRS"] = strKRS;
                dwUIABPOS["ABPAUFLFD"] = "";
                if (strLFD.Trim().Length > 0)
                {
                    // LFD is left-padded to six digits with Right, so '123' becomes '000123'; POS
                    // below is padded to three, so '7' becomes '007', and the factory code to
                    // eight; empty inputs stay empty.
                    dwUIABPOS["ABPAUFLFD"] = m_Data.Right(("000000" + strLFD), 6);
                }
                dwUIABPOS["ABPAUFPOS"] = "";
                if (strPOS.Trim().Length > 0)
                {
                    dwUIABPOS["ABPAUFPOS"] = m_Data.Right(("000" + strPOS), 3);
                }

                dwUIABPOS["ABPZUGET"] = "0";
                dwUIABPOS["ABPART"] = this.txtArticle.Text.Trim();
                string strWEBER = this.txtFACTORY.Text.Trim();
                dwUIABPOS["LSNAME1"] = "";
                if (strWEBER.Trim().Length > 0)
                {
                    // The factory code is left-padded with zeros to eight characters before it is
                    // stored in LSNAME1.
                    dwUIABPOS["LSNAME1"] = m_Data.Right(("00000000" + strWEBER), 8);
                }
                // LoadABPOS receives the whole criteria row and returns the matching positions.
                setResult = m_Data.LoadABPOS(dwUIABPOS);
                //先清除旧记录
                this.setUI.Clear();
                //主文档-订单面料
                this.setUI.Merge(setResult);
                // totalrecord is taken before dispatch, so it counts the rows about to be handed
                // off.
                totalrecord = this.setUI.ABPOS.Rows.Count;
                foreach (System.Data.DataRow dr in this.setUI.ABPOS.Rows)
                {
                    //加工后台，分担计算任务
                    ThreadCount = ThreadCount + 1;
                    // Each row is raised as a UI message named BAKAB45AV95Data, together with the
                    // connection, proxy and setUI, for a registered handler to process; this loop
                    // does not wait for that work.
                    EventDispatcher.Instance.RaiseUIMessage("BAKAB45AV95Data", dr, OracleDB, proxy, this.setUI);
                }
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
        }
        //加载
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The criteria row must exist before btnQuery_Click writes into it.
                dwUIABPOS = setUI.ABPOS.NewRow();
                if (this.setUI != null)
                {
                    setResult = m_Data.GetWASTAMM(null);
                    this.setUI.Merge(setResult);
                }


            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }

        }
        /// <summary>
        /// 输出操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The three buttons differ only in the print type string they pass on: JustExcel
                // here, DirectPrint for print and OpenExcel for preview.
                GenerateReport("JustExcel");
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
        }
        /// <summary>
        /// 打印操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            GenerateReport("DirectPrint");
        }
        /// <summary>
        /// 预览操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            GenerateReport("OpenExcel");
        }
        /// <summary>
        /// 组织打印
        /// </summary>
        /// <param name="PrintType"></param>
        public void GenerateReport(string PrintType)
        {
            //先把EXCEL关闭，否则产生的文档会锁死
            Process[] pro = Process.GetProcessesByName("EXCEL");

            //生成XML之前差那一DataSet与 类似 setUI 一样支持
            DataRow dwANINFO = null;
            bool boRowAdd = false;
            using (LongOperation operation = new LongOperation(this, "读取符合条件的记录"))
            {

                if (setANINFOR.Tables.Contains("ABPOS"))
                {
                    // The report table is emptied but keeps its columns, so every run rebuilds its
                    // rows from the current setUI.
                    setANINFOR.Tables["ABPOS"].Clear();
                }

                string wVWORDERNUM = "";
                foreach (DataRow dwABPOS in setUI.Tables[0].Rows)
                {
                    wVWORDERNUM = dwABPOS["VWORDERNUM"].ToString();

                    // Since the table was just cleared, a match can only be a row added earlier in
                    // this loop, so setUI rows that share a VWORDERNUM all write into one report
                    // row, and with several matches the last one is used.
                    var ABPOSResult = from dwExist in setANINFOR.Tables[0].AsEnumerable()
                                      where dwExist["VWORDERNUM"].ToString() == wVWORDERNUM
                                      select dwExist;
                    if (ABPOSResult.Count() > 0)
                    {
                        foreach (DataRow dw in ABPOSResult)
                        {
                            dwANINFO = dw;
                        }
                    }
                    else
                    {
                        // With no match, a new detached row is created and flagged, so it is added
                        // only after it has been filled.
                        dwANINFO = setANINFOR.Tables["ABPOS"].NewRow();
                        boRowAdd = true;
                    }


                    // Only columns present in both tables are copied, matched by the trimmed
                    // template column name; other columns keep their values.
                    foreach (DataColumn dwCol in dwANINFO.Table.Columns)
                    {
                        string strColumnName = dwCol.ColumnName;
                        if (dwABPOS.Table.Columns.Contains(strColumnName.Trim()))
                        {
                            dwANINFO[strColumnName] = dwABPOS[strColumnName.Trim()];
                        }

                    }

                    if (boRowAdd == true)
                    {
                        boRowAdd = false;
                        setANINFOR.Tables[0].Rows.Add(dwANINFO);
                    }
                }
            }

            if (setANINFOR.Tables.Contains("GAAUF"))
            {
                setANINFOR.Tables["GAAUF"].Clear();
            }
            // Any GAAUF table from setUI is merged in fresh after the previous copy is cleared.
            if (setUI.Tables.Contains("GAAUF"))
            {
                setANINFOR.Merge(setUI.Tables["GAAUF"]);
            }
            // A new data object and report are built on each call, and the report reuses the data
            // object's Excel agent with the Excel window hidden.
            m_DataX = new BAKAB45AV95Data(this.dicParamater);
            m_DataX.exAgent._app.Visible = false;
            m_DataX.OracleDB = OracleDB;
            m_DataX.proxy = proxy;
            m_rpt = new BAKAB45AV95Report(this.dicParamater);
            m_rpt.dsSource = setANINFOR;
            m_rpt.PrintType = PrintType;

            m_rpt.exAgent = m_DataX.exAgent;
            m_rpt.WriteExcelReport("EXCEL");


        }

        #region 事件处理函数

        /// <summary>
        /// 列表项选择改变的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ItemsControls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView selectedRow = null;
            try
            {
                ItemsControl itemsControl = sender as ItemsControl;
                ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
                // Only the first added item is examined, and selectedRow stays null unless that
                // item is a DataRowView.
                if (e.AddedItems.Count > 0) { selectedRow = e.AddedItems[0] as DataRowView; }
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
        }
        #endregion

    }
}
