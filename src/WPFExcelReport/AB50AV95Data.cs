/*
 * Fills in derived report columns for one order-position row: BuildABPOS copies the row, runs
 * three Oracle queries through Connect2Proxy, and writes the combined results back to the caller's
 * row. GetABFOLGE turns supplier names into YPRODUCER, GetYARNUSAGE turns linked sub-orders into
 * YARNUSAGE, SPRODUCER and GPRODUCER, and GetMATYARNINFO condenses yarn requirement figures into
 * GWARPYARNINFO. GetABPOS is a separate search that returns matching positions as an ABPOS table.
 * Each query method re-decodes text columns from Latin-1 bytes to GB2312 and catches and logs its
 * own exceptions, returning an empty DataSet when no table was read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Data.OracleClient;

using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Database;


namespace WPFExcelReport
{
    /// <summary>
    /// 浆纱生产指示单
    /// </summary>
    public class AB50AV95Data : BaseFunction
    {
        //线程计数
        public int ThreadCount;
        /// <summary>
        /// Label of the order currently being built, the prefix of trace messages; set in BuildABPOS.
        /// </summary>
        private string ABPOS = "";
        /// <summary>
        /// 空白构造函数
        /// </summary>
        public AB50AV95Data()
        {

        }
        /// <summary>
        /// 带参构造
        /// </summary>
        /// <param name="DicGlobalPara"></param>
        public AB50AV95Data(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {

        }
        /// <summary>
        /// 带参构造
        /// </summary>
        /// <param name="_OracleDB"></param>
        public AB50AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            : base(_OracleDB, _proxy, "        ")
        {

        }

        /// <summary>
        /// 释放资源
        /// </summary>
        ~AB50AV95Data()
        {
            // Runs when the object is finalized, so the connection held in OracleDB is closed on
            // the finalizer thread at a time the garbage collector chooses, including a connection
            // that was passed in by the caller.
            if (OracleDB != null)
            {
                OracleDB.Close();
            }
        }
        /// <summary>
        /// 查询ABPOS表
        /// </summary>
        /// <param name="dwABPOS">detail of order position</param>
        /// <returns>DataSet</returns>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            // setAll is what the caller receives; it stays empty when the query yields no table or
            // throws.
            DataSet setAll = new DataSet();
            DataSet setResult = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand orlCMD = OracleDB.CreateCommand();

                // The key fields are read as strings, and DBNull becomes an empty string, which
                // the LIKE patterns below turn into a match on every row.
                string wAUFKRS = dwABPOS["ABPAUFKRS"].ToString();  
                string wAUFLFD = dwABPOS["ABPAUFLFD"].ToString(); 
                string wAUFPOS = dwABPOS["ABPAUFPOS"].ToString(); 
                string wABPART = dwABPOS["ABPART"].ToString();

                //订单品号描述 不要品别描述丢在之前                
                orlCMD.CommandText = @"SELECT P.ABPAUFKRS,P.ABPAUFLFD,P.ABPAUFPOS,P.ABPART, P.ABPVAR, P.ABPFARBE, '#' AS GAART,'#' AS GAVAR,'#' AS GAFARBE,P.ABPSOLLMENGE1,P.ABPSOLLMENGE5,"
                                    + @"  P.ABPSOLLMENGE8,P.ABPLIEFDAT,P.ABPSTARTDAT,B.GSAGARNNR AS HLTNUM,P.ABPERLKZ,P.ABPERLDAT "
                                    + @"FROM ABPOS P LEFT JOIN GSDAT B "
                                    + @" ON P.ABPMANDANT = B.GSMANDANT AND P.ABPART = B.GSART AND P.ABPVAR = B.GSVAR "
                                    + @" WHERE P.ABPMANDANT='00' AND ABPERLKZ=:ABPERLKZ AND ABPAUFKRS LIKE '%'||:ABPAUFKRS||'%' AND ABPAUFLFD LIKE '%'||:ABPAUFLFD||'%' AND ABPAUFPOS LIKE '%'||:ABPAUFPOS||'%' AND ABPART LIKE '%'||:ABPART||'%' " 
                                    + @" ORDER BY  1,2,3";
                // ABPERLKZ is matched exactly, while the other four are substring matches built as
                // '%'||value||'%', so an empty value matches every row and an ABPAUFKRS of 'A1'
                // matches any KRS containing 'A1'.
                orlCMD.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                orlCMD.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = wAUFKRS;
                orlCMD.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = wAUFLFD;
                orlCMD.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = wAUFPOS;
                orlCMD.Parameters.Add("ABPART", OracleType.NVarChar).Value = wABPART;

                // Connect2Proxy runs the command through the base class; only the first table of
                // its result is used.
                setResult = Connect2Proxy(orlCMD);

                if (setResult.Tables.Count > 0)
                {
                    dt = setResult.Tables[0];
                    // Renaming the table to ABPOS lets it merge by name into a dataset's ABPOS
                    // table.
                    dt.TableName = "ABPOS";

                    //将以100M算的长度替换成标准米
                    Queue queCol = new Queue();
                    // ABPSOLLMENGE5 is the only column handed to DivideBy100 here, per the unit
                    // comment above.
                    queCol.Enqueue("ABPSOLLMENGE5");
                    DivideBy100(dt, queCol);
                    foreach (DataRow dw in dt.Rows)
                    {
                        //颜色
                        byte[] btsfarbe = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dw["ABPFARBE"].ToString().Trim());
                        // Encoding the trimmed value as ISO-8859-1 recovers one byte per
                        // character, and those bytes are then read as GB2312 to give readable
                        // Chinese text; the same mapping is applied to each text column read in
                        // this class.
                        string str2farbe = System.Text.Encoding.GetEncoding("gb2312").GetString(btsfarbe);
                        dw["ABPFARBE"] = str2farbe;

                    }
                    // Merging copies the renamed table into setAll, which is what callers receive.
                    setAll.Merge(setResult);
                }

            }
            catch (Exception ee)
            {
                // Errors are only logged; the caller then gets setAll as it stands, which is empty
                // if the failure came before the merge.
                Tracer.Error(ee.StackTrace, ee);
            }


            return setAll;
        }
        /// <summary>
        /// 纱线用途
        /// </summary>
        /// <param name="dwABPOS"></param>
        /// <returns></returns>
        private DataSet GetYARNUSAGE(DataRow dwABPOS)
        {
            DataSet setAll = new DataSet();
            DataSet setResult = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand orlCMD = OracleDB.CreateCommand();


                // Finds sub-orders linked to this position through ABAUFM (positions after
                // '0001'), keeps only linked positions of type DI, PR or VW, and attaches each
                // one's supplier through ABFOLGE and LIEFDAT; DISTINCT drops repeated
                // combinations.
                orlCMD.CommandText = @"SELECT DISTINCT P.ABPAUFKRS||P.ABPAUFLFD||P.ABPAUFPOS AS YUORDER,P.ABPAUFART AS YUORDERTYPE,ABARESMG AS MUQUANTITY,LSLIEFNA,LSNAME1 AS TPRODUCER "
                                    + @" FROM ABAUFM M LEFT JOIN ABPOS P ON P.ABPAUFKRS=M.ABAVKAUFKRS AND P.ABPAUFLFD=M.ABAVKAUFLFD AND P.ABPAUFPOS=M.ABAVKAUFPOS "
                                    + @" LEFT JOIN ABFOLGE F ON  P.ABPAUFKRS=ABFAUFKRS AND P.ABPAUFLFD= ABFAUFLFD AND P.ABPAUFPOS=F.ABFAUFPOS "
                                    + @" JOIN LIEFDAT L ON  F.ABFLIEFNR=L.LSLIEFNR AND F.ABFMANDANT =L.LSMANDANT  "
                                    + @" WHERE  M.ABAAPOS>'0001' AND P.ABPAUFART in('DI','PR','VW')   AND M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";


                // Unlike GetABPOS, these parameters are exact matches on the position key.
                orlCMD.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlCMD.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlCMD.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                setResult = Connect2Proxy(orlCMD);
                if (setResult.Tables.Count > 0)
                {
                    dt = setResult.Tables[0];
                    dt.TableName = "ABFOLGE";

                    Queue queCol = new Queue();
                    queCol.Enqueue("MUQUANTITY");
                    // MUQUANTITY is handed to DivideBy1000 before it is formatted into the usage
                    // text.
                    DivideBy1000(dt, queCol);

                    String strQUANTITY = "";
                    String strYUORDERTYPE = "";
                    String strTPRODUCER = "";
                    String strSWTPRODUCER = "";
                    String strSPTPRODUCER = "";
                    String strYUORDER = "";

                    // 解码
                    foreach (DataRow dw in dt.Rows)
                    {
                        byte[] bts = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dw["TPRODUCER"].ToString().Trim());
                        string str2 = System.Text.Encoding.GetEncoding("gb2312").GetString(bts);
                        dw["TPRODUCER"] = str2;

                        // PR and DI rows are listed as weft (纬纱) and VW rows as warp (经纱); rows of
                        // any other type add nothing to the text.
                        strYUORDERTYPE = dw["YUORDERTYPE"].ToString().Trim();
                        if (strYUORDERTYPE == "PR" || strYUORDERTYPE == "DI")
                        {
                            strQUANTITY = dw["MUQUANTITY"].ToString().Trim();
                            strYUORDER = strYUORDER + "纬纱:" + strQUANTITY + ";";
                            strTPRODUCER = dw["TPRODUCER"].ToString().Trim() + ";";
                            // A producer is appended only once: the accumulated list is checked
                            // with Contains for 'name;', and an empty name, which leaves just ';',
                            // is skipped.
                            if (!strSPTPRODUCER.Contains(strTPRODUCER) && strTPRODUCER != ";")
                            {
                                strSPTPRODUCER = strSPTPRODUCER + strTPRODUCER;
                            }
                        }

                        if (strYUORDERTYPE == "VW")
                        {
                            strQUANTITY = dw["MUQUANTITY"].ToString().Trim();
                            strYUORDER = strYUORDER + "经纱:" + strQUANTITY + ";";
                            strTPRODUCER = dw["TPRODUCER"].ToString().Trim() + ";";
                            if (!strSWTPRODUCER.Contains(strTPRODUCER) && strTPRODUCER != ";")
                            {
                                strSWTPRODUCER = strSWTPRODUCER + strTPRODUCER;
                            }
                        }
                    }

                    ///最后处理纱线用途去除***
                    strYUORDER = strYUORDER + "***";
                    // Appending *** and then removing ';***' drops only the trailing separator, so
                    // '纬纱:12.5;经纱:30;' becomes '纬纱:12.5;经纱:30', and the remaining ';' become line
                    // breaks; with no rows the string is '***' and ends up empty.
                    strYUORDER = strYUORDER.Replace(";***", "");
                    strYUORDER = strYUORDER.Replace("***", "");
                    strYUORDER = strYUORDER.Replace(";", System.Environment.NewLine);

                    // Results are written into the passed row, which BuildABPOS later copies back
                    // onto the caller's row.
                    dwABPOS["YARNUSAGE"] = strYUORDER;

                    ///最后处理染纱厂去除***
                    strSWTPRODUCER = strSWTPRODUCER + "***";
                    strSWTPRODUCER = strSWTPRODUCER.Replace(";***", "");
                    strSWTPRODUCER = strSWTPRODUCER.Replace("***", "");
                    strSWTPRODUCER = strSWTPRODUCER.Replace(";", System.Environment.NewLine);

                    // Warp (VW) producers go to SPRODUCER and weft (PR, DI) producers go to
                    // GPRODUCER.
                    dwABPOS["SPRODUCER"] = strSWTPRODUCER;

                    ///最后处理染纱厂去除***
                    strSPTPRODUCER = strSPTPRODUCER + "***";
                    strSPTPRODUCER = strSPTPRODUCER.Replace(";***", "");
                    strSPTPRODUCER = strSPTPRODUCER.Replace("***", "");
                    strSPTPRODUCER = strSPTPRODUCER.Replace(";", System.Environment.NewLine);

                    dwABPOS["GPRODUCER"] = strSPTPRODUCER;

                    Tracer.Verbose(ABPOS + " 纱线用途", strYUORDER);

                    setAll.Merge(setResult);
                }

            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }


            return setAll;
        }
        /// <summary>
        /// Condenses the GAAUF yarn rows of the position, filtered on a fixed GASA value, into one
        /// sentence stored in GWARPYARNINFO of the passed row.
        /// </summary>
        private DataSet GetMATYARNINFO(DataRow dwABPOS)
        {
            DataSet setAll = new DataSet();
            DataSet setResult = new DataSet();
            DataTable dt = null;

            try
            {

                OracleCommand orlCMD = OracleDB.CreateCommand();

                orlCMD.CommandText = @"SELECT GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7 FROM ABPOS P LEFT JOIN GAAUF F ON" +
                                        " P.ABPAUFKRS=F.GAAUFKRS AND P.ABPAUFLFD=F.GAAUFLFD AND P.ABPAUFPOS=F.GAAUFPOS " +
                                        " WHERE GAAUFKRS=:ABPAUFKRS AND " +
                                        " GAAUFLFD=:ABPAUFLFD AND GAAUFPOS=:ABPAUFPOS AND GASA = '713' ";

                orlCMD.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlCMD.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlCMD.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                setResult = Connect2Proxy(orlCMD);

                // icount counts every returned row, including rows that are left out of the text
                // below.
                int icount = 0; //计数
                String strQUA = ""; //纱号,数量
                String strInfo = "";
                decimal fQuantityorig = 0; //总需求量
                decimal fMatorder = 0; //已留位未发
                decimal fqQuantity = 0; //留位且已发
                decimal fuQuantity = 0; //存放已消耗
                if (setResult.Tables.Count > 0)
                {


                    dt = setResult.Tables[0];
                    dt.TableName = "GAAUF";

                    Queue queCol = new Queue();
                    queCol.Enqueue("GAKG1");
                    queCol.Enqueue("GAKG3");
                    queCol.Enqueue("GAKG5");
                    queCol.Enqueue("GAKG6");
                    // The four quantity columns go through DivideBy100 before they are converted
                    // to decimals.
                    DivideBy100(dt, queCol);

                    // 解码
                    foreach (DataRow dw in dt.Rows)
                    {
                        byte[] bts = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dw["GAFARBE"].ToString().Trim());
                        string str2 = System.Text.Encoding.GetEncoding("gb2312").GetString(bts);
                        dw["GAFARBE"] = str2;

                        icount = icount + 1;
                        strQUA = dw["GAKG1"].ToString().Trim(); //总需求量
                        // Convert.ToDecimal throws on an empty string, so a null quantity sends
                        // the method to the catch block and GWARPYARNINFO is not set.
                        fQuantityorig = System.Convert.ToDecimal(strQUA);
                        strQUA = dw["GAKG3"].ToString().Trim(); //已留位未发
                        fMatorder = System.Convert.ToDecimal(strQUA);
                        strQUA = dw["GAKG5"].ToString().Trim(); //留位且已发
                        fqQuantity = System.Convert.ToDecimal(strQUA);
                        strQUA = dw["GAKG6"].ToString().Trim(); //存放已消耗
                        fuQuantity = System.Convert.ToDecimal(strQUA);

                        // Rows whose total requirement is not above the issued quantity are
                        // skipped entirely and do not appear in the text.
                        if (fQuantityorig > fqQuantity)
                        {
                            strQUA = "";
                            strQUA = strQUA + dw["GAART"].ToString().Trim() + ".";
                            strQUA = strQUA + dw["GAVAR"].ToString().Trim() + ".";
                            strQUA = strQUA + dw["GAFARBE"].ToString().Trim();

                            strQUA = strQUA + "总需求" + fQuantityorig.ToString() + "kg,";
                            strQUA = strQUA + "已留位" + fMatorder.ToString() + "kg,";
                            strQUA = strQUA + "已发纱" + fqQuantity.ToString() + "kg,";
                            strQUA = strQUA + "已消耗" + fuQuantity.ToString() + "kg.";
                            // The outstanding amount is total minus reserved minus issued: total
                            // 500, reserved 100 and issued 300 give 待料@100kg, while total 500,
                            // reserved 250 and issued 300 give -50, so the row is listed without a
                            // shortfall.
                            if ((fQuantityorig - fMatorder - fqQuantity) > 0)
                            {
                                strInfo = strInfo + strQUA + "待料@" + (fQuantityorig - fMatorder - fqQuantity).ToString() + "kg;";
                            }
                            else
                            {
                                strInfo = strInfo + strQUA + ";";
                            }
                        }



                    }
                    strInfo = strInfo + "***";
                    strInfo = strInfo.Replace(";***", "");
                    strInfo = strInfo.Replace("***", "");
                    // The final form depends only on whether any row has a shortfall; when none
                    // does, the listed detail is replaced, and three rows give '共3原纱都已到位。'.
                    if (strInfo.Contains("待料"))
                    {
                        strInfo = "共" + icount.ToString() + "原纱，其中" + strInfo;
                    }
                    else
                    {
                        strInfo = "共" + icount.ToString() + "原纱都已到位。";
                    }

                    dwABPOS["GWARPYARNINFO"] = strInfo;
                    Tracer.Verbose(" 原料信息", strInfo);
                    setAll.Merge(setResult);
                }

            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }


            return setAll;
        }
        /// <summary>
        /// 查询ABFOLGE
        /// </summary>
        /// <param name="dwABPOS">detail of order position</param>
        /// <returns>DataSet</returns>
        private DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet setAll = new DataSet();
            DataSet setResult = new DataSet();
            DataTable dt = null;

            try
            {
                OracleCommand orlCMD = OracleDB.CreateCommand();

                // Selects distinct supplier numbers and names for the position's ABFOLGE entries,
                // joined to LIEFDAT on the supplier number only.
                orlCMD.CommandText = @" SELECT DISTINCT LSLIEFNA,LSNAME1 FROM ABFOLGE F,LIEFDAT L "
                                          + @" WHERE ABFMANDANT='00' " 
                                          + @" AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS "
                                          + @" AND F.ABFLIEFNR=L.LSLIEFNR";

                orlCMD.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlCMD.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlCMD.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                setResult = Connect2Proxy(orlCMD);
                if (setResult.Tables.Count > 0)
                {
                    dt = setResult.Tables[0];
                    dt.TableName = "ABFOLGE";

                    String strLSNAME1 = "";
                    String strPTPRODUCER = "";
                    foreach (DataRow dw in dt.Rows)
                    {
                        byte[] bts2 = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dw["LSNAME1"].ToString().Trim());
                        string str22 = System.Text.Encoding.GetEncoding("gb2312").GetString(bts2);
                        dw["LSNAME1"] = str22;

                        // This uses the same once-only rule as GetYARNUSAGE: a name is appended
                        // when 'name;' is not already in the list and the name is not empty.
                        strLSNAME1 = str22 + ";";
                        if (!strPTPRODUCER.Contains(strLSNAME1) && strLSNAME1 != ";")
                        {
                            strPTPRODUCER = strPTPRODUCER + strLSNAME1;
                        }
                    }

                    ///最后处理染纱厂去除***
                    strPTPRODUCER = strPTPRODUCER + "***";
                    strPTPRODUCER = strPTPRODUCER.Replace(";***", "");
                    strPTPRODUCER = strPTPRODUCER.Replace("***", "");
                    strPTPRODUCER = strPTPRODUCER.Replace(";", System.Environment.NewLine);

                    // Names end up one per line in YPRODUCER of the passed row.
                    dwABPOS["YPRODUCER"] = strPTPRODUCER;

                    Tracer.Verbose(ABPOS + " 染纱厂", strPTPRODUCER);

                    setAll.Merge(setResult);
                }

            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }

            return setAll;
        }

        //多条记录合做一条
        public override void BuildABPOS(DataRow dwABPOS)
        {
            //安全起见，进程任何意外都备份数据后再做修改
            DataRow dwUIABPOS = dwABPOS.Table.Clone().NewRow();

            try
            {
                // Table.Clone copies only the schema, so the new row is detached; the values are
                // copied in here, and the lookup methods write into this copy.
                dwUIABPOS.ItemArray = dwABPOS.ItemArray;

                DataSet setResult = new DataSet();


                // ABPOS becomes a label such as '3: A1.000123.007' (ThreadCount, KRS, LFD, POS)
                // that prefixes the trace messages of the lookups below.
                ABPOS = dwUIABPOS["ABPAUFKRS"].ToString() + "." + dwUIABPOS["ABPAUFLFD"].ToString() +
                        "." + dwUIABPOS["ABPAUFPOS"].ToString();
                ABPOS = ThreadCount.ToString() + ": " + ABPOS;

                // The three lookups run in this order, and each one catches its own errors, so a
                // failure in one still lets the later ones fill their columns; the DataSets they
                // return are not kept.
                setResult = GetABFOLGE(dwUIABPOS);
                setResult = GetYARNUSAGE(dwUIABPOS);
                setResult = GetMATYARNINFO(dwUIABPOS);

            }
            catch (Exception ee)
            {
                Tracer.Error(ABPOS + ee.StackTrace, ee);
            }
            finally
            {
                try
                {
                    // This runs in finally, so the caller's row always receives the copy,
                    // including any columns filled before an exception.
                    dwABPOS.ItemArray = dwUIABPOS.ItemArray;
                    //进度提示
                    string strStatus = "查询进展:[" + ThreadID.ToString() + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    // The status text carries ThreadID and the <-FinishedJobs->/<-TotalJobs->
                    // markers literally.
                    EventDispatcher.Instance.RaiseStatus(strStatus, default(StatusEventType));
                }
                catch (Exception ee)
                {
                    Tracer.Error(ABPOS + ee.StackTrace, ee);
                }

            }

        }
    }
}
