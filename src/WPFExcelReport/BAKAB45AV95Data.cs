/*
 * Loads order positions from an Oracle database and adds linked order, beam, weaving and yarn
 * details to each position row. Every query is built as an OracleCommand on OracleDB and run
 * through Connect2Proxy. Text columns are turned into GB2312 strings by re-reading their
 * ISO-8859-1 bytes. LoadABPOS or GetABPOS first produce the position rows. BuildABPOS then runs
 * GetVKPOS, GetBABST, GetGFABRICEINFOByDI and GetMATYARNINFO, in that order, on a detached copy of
 * one row and writes the copy back at the end. Except for GetVKPOS, each method logs its
 * exceptions to Tracer and returns the DataSet built so far, which is empty if the query failed.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Database;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace WPFExcelReport
{
    /// <summary>
    /// Overrides GetVKPOS, GetReservedOrder and BuildABPOS of BaseFunction. The other public
    /// methods take a DataRow and write their findings into that row's columns, so the row's table
    /// must already have those columns.
    /// </summary>
    public class BAKAB45AV95Data : BaseFunction
    {
        /// <summary>
        /// Put in front of the ABPOS trace label by BuildABPOS. A value of 2 gives labels such as
        /// "2: K1.000123.001".
        /// </summary>
        public int ThreadCount = 0;
        /// <summary>
        /// Label of the position being built, set in BuildABPOS and used only as the prefix of
        /// Tracer.Verbose messages. It is an instance field, so every call on the same object
        /// shares it.
        /// </summary>
        private string ABPOS = "";
        /// <summary>
        /// When set, GetMATYARNINFO merges each position's GAAUF rows into this DataSet, at most
        /// once per order number.
        /// </summary>
        public INTEXDataSet setUI;
        public BAKAB45AV95Data()
        {

        }
        public BAKAB45AV95Data(Dictionary<String, Object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }
        public BAKAB45AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            :
            base(_OracleDB, _proxy, "        ")
        {
        }
        /// <summary>
        /// This is the only constructor that sets setUI. When an object is built with any other
        /// constructor, GetMATYARNINFO skips the merge into it.
        /// </summary>
        public BAKAB45AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy
            , INTEXDataSet _setUI)
            :
            base(_OracleDB, _proxy, "        ")
        {
            this.setUI = _setUI;
        }
        /// <summary>
        /// Closes the connection when the object is finalized. The connection can be handed in
        /// through a constructor, so any other holder of the same OracleConnection finds it closed
        /// afterwards.
        /// </summary>
        ~BAKAB45AV95Data()
        {
            if (OracleDB != null)
            {
                OracleDB.Close();
            }
        }
        /// <summary>
        /// Looks up positions that match the filter row dwABPOS. The row must hold ABPAUFKRS,
        /// ABPAUFLFD, ABPAUFPOS, ABPART, LSNAME1 and ABPERLKZ. The result table is renamed ABPOS.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                String ABPAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                String ABPAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                String ABPAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                String ABPART = dwABPOS["ABPART"].ToString();
                String LSNAME1 = dwABPOS["LSNAME1"].ToString().Trim();
                // Each key filter is a contains-match. In Oracle an empty parameter is NULL, and
                // '%' || NULL || '%' leaves only wildcards, so a blank field matches every
                // non-null value, while "12" also matches "0123". Only ABPERLKZ must match
                // exactly. VWBEAMDIFF and VWBEAMDIFPEC start as copies of ABPSOLLMENGE1, so the
                // rows carry those columns for GetBABST to overwrite.
                cmdOasis.CommandText =
                    "SELECT ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPART, ABPVAR, ABPFARBE,"
                    + "ABPSOLLMENGE1 AS VWBEAMDIFF,"
                    + "ABPSOLLMENGE1 AS VWBEAMDIFPEC,"
                    + "ABPSOLLMENGE1,ABPSOLLMENGE8,P.ABPWVDAT,"
                    + "ABPLIEFDAT,ABPSTARTDAT,ABPENDDAT,P.ABPERLKZ,P.ABPERLDAT,"
                    + "ABPNEUDAT "
                    + "FROM ABPOS  P "
                    + "WHERE ABPMANDANT='00' AND ABPERLKZ=:ABPERLKZ "
                    + " AND ABPAUFKRS LIKE '%' || :ABPAUFKRS || '%'"
                    + " AND ABPAUFLFD LIKE '%' || :ABPAUFLFD || '%'"
                    + " AND ABPAUFPOS LIKE '%' || :ABPAUFPOS || '%'"
                    + " AND ABPART LIKE '%' || :ABPART || '%' "
                    + " AND ABPLIEFNR LIKE '%' || :ABPLIEFNR || '%' "
                    + " ORDER BY  1,2,3"
                    ;
                cmdOasis.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value =
                    dwABPOS["ABPERLKZ"].ToString();
                cmdOasis.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = ABPAUFKRS;
                cmdOasis.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = ABPAUFLFD;
                cmdOasis.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = ABPAUFPOS;
                cmdOasis.Parameters.Add("ABPART", OracleType.NVarChar).Value = ABPART;
                // The trimmed LSNAME1 field of the filter row is what gets matched against
                // ABPLIEFNR.
                cmdOasis.Parameters.Add("ABPLIEFNR", OracleType.NVarChar).Value = LSNAME1;
                dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABPOS";
                    Queue columnNames = new Queue();
                    columnNames.Enqueue("ABPSOLLMENGE1");
                    columnNames.Enqueue("ABPSOLLMENGE8");
                    // Only these two quantity columns go through DivideBy100. The VWBEAM aliases
                    // stay as returned.
                    DivideBy100(dtSource, columnNames);
                    byte[] byteValue;
                    String FARBE;
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        // ISO-8859-1 maps each character from U+0000 to U+00FF to the byte of the
                        // same value. This recovers the raw bytes the column held so they can be
                        // decoded as GB2312. Any character above U+00FF would become '?' in this
                        // step.
                        byteValue = System.Text.Encoding.GetEncoding(
                            "ISO-8859-1").GetBytes(dw["ABPFARBE"].ToString().Trim());
                        FARBE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw["ABPFARBE"] = FARBE;
                    }
                    // If the query produced no table, the caller gets an empty DataSet.
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Works like GetABPOS but joins the routing, supplier and color tables. It returns only VW
        /// positions that have a non-manual SZ routing step, with the supplier name and color
        /// description attached. A position with several such routing rows appears once per row.
        /// </summary>
        public DataSet LoadABPOS(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                String ABPAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                String ABPAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                String ABPAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                String ABPART = dwABPOS["ABPART"].ToString();
                String LSNAME1 = dwABPOS["LSNAME1"].ToString().Trim();
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // VWORDERNUM and ARTICLE are selected so the table has those columns, and the loop
                // below overwrites both. JSACTDATE starts at 0 until GetABFOLGE replaces it. Here
                // the supplier filter applies to C.LSLIEFNR.
                cmdOasis.CommandText =
                    "SELECT A.ABPAUFKRS,A.ABPAUFLFD,A.ABPAUFPOS,A.ABPART,A.ABPVAR,A.ABPFARBE, "
                    + " A.ABPAUFLFD AS VWORDERNUM,A.ABPART AS ARTICLE, "
                    + "A.ABPSOLLMENGE1, "
                    + " A.ABPSOLLMENGE8,A.ABPWVDAT,A.ABPLIEFDAT,"
                    + "A.ABPSTARTDAT,A.ABPERLKZ, "
                    + " A.ABPERLDAT, A.ABPLIEFNR, C.LSNAME1 AS SPRODUCER,D.BSFBEZ,0 AS JSACTDATE "
                    + " FROM ABPOS A,ABFOLGE B,LIEFDAT C,BSFARB D "
                    + " WHERE A.ABPMANDANT = B.ABFMANDANT "
                    + " AND A.ABPAUFKRS = B.ABFAUFKRS AND A.ABPAUFLFD = B.ABFAUFLFD "
                    + " AND A.ABPAUFPOS = B.ABFAUFPOS AND B.ABFMANDANT = C.LSMANDANT "
                    + " AND B.ABFLIEFNR = C.LSLIEFNR AND A.ABPMANDANT = D.BSFMANDANT "
                    + " AND A.ABPART = D.BSFKART AND TRIM(ABPVAR) = D.BSFKVAR AND A.ABPFARBE = D.BSFKFARBE "
                    + " AND B.ABFMANUELKZ = 'N' AND TRIM(B.ABFAGANG) = 'SZ' "
                    + " AND A.ABPMANDANT = '00'"
                    + "AND A.ABPAUFART = 'VW' "// 仅仅针对委外
                    + " AND A.ABPAUFKRS LIKE '%' || :ABPAUFKRS || '%'"
                    + " AND A.ABPAUFLFD LIKE '%' || :ABPAUFLFD || '%'"
                    + " AND A.ABPAUFPOS LIKE '%' || :ABPAUFPOS || '%'"
                    + " AND A.ABPART LIKE '%' || :ABPART || '%' "
                    + " AND C.LSLIEFNR LIKE '%' || :LSLIEFNR || '%' "
                    + " AND A.ABPERLKZ = :ABPERLKZ "
                    + " ORDER BY  SPRODUCER,ABPAUFKRS,ABPAUFLFD,ABPAUFPOS"
                    ;
                cmdOasis.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = ABPAUFKRS;
                cmdOasis.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = ABPAUFLFD;
                cmdOasis.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = ABPAUFPOS;
                cmdOasis.Parameters.Add("ABPART", OracleType.NVarChar).Value = ABPART;
                cmdOasis.Parameters.Add("LSLIEFNR", OracleType.NVarChar).Value = LSNAME1;
                cmdOasis.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value =
                    dwABPOS["ABPERLKZ"].ToString();
                dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABPOS";
                    Queue columnNames = new Queue();
                    columnNames.Enqueue("ABPSOLLMENGE1");
                    columnNames.Enqueue("ABPSOLLMENGE8");
                    DivideBy100(dtSource, columnNames);
                    byte[] byteValue;
                    String FARBE;
                    String columnName = "";
                    // For each row, three text columns are recoded the same way as in GetABPOS,
                    // and then the display keys and the feedback date are added.
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        columnName = "ABPFARBE";
                        byteValue = System.Text.Encoding.GetEncoding(
                            "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        FARBE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = FARBE;
                        columnName = "SPRODUCER"; ;
                        byteValue = System.Text.Encoding.GetEncoding(
                            "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        FARBE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = FARBE;

                        columnName = "BSFBEZ"; ;
                        byteValue = System.Text.Encoding.GetEncoding(
                            "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        FARBE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = FARBE;
                        // For example, "K1", "000123" and "001" give "K1-000123-001". These parts
                        // are not trimmed, whereas the ARTICLE parts are.
                        dw["VWORDERNUM"] = dw["ABPAUFKRS"].ToString() + "-"
                               + dw["ABPAUFLFD"].ToString() + "-" + dw["ABPAUFPOS"].ToString();
                        // Uses the ABPFARBE value that was just recoded and trimmed. Article
                        // "A100", color "RED" and variant "01 " give "A100-RED-01".
                        dw["ARTICLE"] =
                               dw["ABPART"].ToString().Trim() + "-" + dw["ABPFARBE"].ToString().Trim() + "-" + dw["ABPVAR"].ToString().Trim();

                        // Runs one extra query per row. GetABFOLGE writes the step-010 ABFRUECKDAT
                        // into this row's JSACTDATE. If no step-010 row exists, the selected 0
                        // stays.
                        GetABFOLGE(dw);
                    }
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Runs the base lookup, then copies linked-order fields from each ABAUFM row whose
        /// ABAVKAUFTYP is "K" into dwABPOS. If there are several such rows, the last one wins; if
        /// there are none, dwABPOS is unchanged. This method has no catch, so its exceptions reach
        /// the caller.
        /// </summary>
        public override DataSet GetVKPOS(DataRow dwABPOS)
        {
            DataSet dsTarget = base.GetVKPOS(dwABPOS);
            String ABAVKAUFTYP = "";
            if (dsTarget.Tables.Contains("ABAUFM"))
            {
                foreach (DataRow dw in dsTarget.Tables["ABAUFM"].Rows)
                {
                    ABAVKAUFTYP = dw["ABAVKAUFTYP"].ToString().Trim();
                    if (ABAVKAUFTYP == "K")
                    {
                        dwABPOS["VKPAUFKRS"] = dw["ABAVKAUFKRS"];
                        dwABPOS["VKPAUFLFD"] = dw["ABAVKAUFLFD"];
                        dwABPOS["VKPAUFPOS"] = dw["ABAVKAUFPOS"];
                        dwABPOS["KDKUNDNA"] = dw["KDKUNDNA"];
                        dwABPOS["ABARESQTY"] = dw["ABARESQTY"];
                        dwABPOS["VKPMENGE1"] = dw["VKPMENGE1"];
                        dwABPOS["STDBATCHNO"] = dw["STDBATCHNO"];
                        dwABPOS["VKPWUTERM"] = dw["VKPWUTERM"];

                        dwABPOS["VKPNEUDAT"] = dw["VKPNEUDAT"];
                        // Built from the values just copied, so it reads "KRS-LFD-POS" of the
                        // K-type link, for example "V1-000045-002".
                        dwABPOS["VKPAUFNUM"]
                            = dwABPOS["VKPAUFKRS"].ToString() + "-" + dwABPOS["VKPAUFLFD"].ToString()
                                + "-" + dwABPOS["VKPAUFPOS"].ToString();
                    }
                }
            }
            return dsTarget;

        }
        /// <summary>
        /// Finds the VA positions linked through ABAUFM to the key held in dwABPOS's WBAUFKRS,
        /// WBAUFLFD and WBAUFPOS fields. It collects their distinct supplier names into
        /// dwABPOS["FPRODUCER"], one name per line.
        /// </summary>
        private DataSet GetFFABRICEINFOByDI(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();

                // The WHERE clause tests M's columns. So even though both joins are LEFT JOINs, a
                // position without an ABAUFM match, or without ABPAUFART 'VA', is dropped. L stays
                // optional, and a missing supplier yields an empty FPRODUCER.
                cmdOasis.CommandText =
                    "SELECT DISTINCT P.ABPAUFKRS as WBAUFKRS,P.ABPAUFLFD AS WBAUFLFD,"
                    + "P.ABPAUFPOS AS WBAUFPOS,LSLIEFNA,LSNAME1 AS FPRODUCER "
                    + " FROM ABPOS P LEFT JOIN ABAUFM M ON P.ABPAUFART ='VA' AND P.ABPAUFKRS=M.ABAVKAUFKRS "
                    + " AND P.ABPAUFLFD=M.ABAVKAUFLFD AND P.ABPAUFPOS=M.ABAVKAUFPOS "
                    + " LEFT JOIN LIEFDAT L ON "
                    + " P.ABPLIEFNR=L.LSLIEFNR"
                    + " WHERE M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS"
                 ;

                cmdOasis.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value =
                    dwABPOS["WBAUFKRS"].ToString();
                cmdOasis.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value =
                    dwABPOS["WBAUFLFD"].ToString();
                cmdOasis.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value =
                         dwABPOS["WBAUFPOS"].ToString();
                dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABFOLGE";
                    byte[] byteValue;
                    String VALUE;
                    String FPRODUCER = "";
                    String FPRODUCERstr = "";
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        byteValue = System.Text.Encoding.GetEncoding(
                  "ISO-8859-1").GetBytes(dw["FPRODUCER"].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw["FPRODUCER"] = VALUE;
                        // Each name is collected with a trailing semicolon. An empty name gives
                        // just ";" and is skipped. A name whose text plus ";" already occurs in
                        // the list is not added again.
                        FPRODUCERstr = VALUE + ";";
                        if (!FPRODUCER.Contains(FPRODUCERstr) && FPRODUCERstr != ";")
                        {
                            FPRODUCER = FPRODUCER + FPRODUCERstr; ;
                        }
                    }
                    // Appending "***" lets the Replace calls drop the final semicolon whether or
                    // not the list is empty. "X;Y;" becomes "X;Y;***", then "X;Y", then "X" and
                    // "Y" on separate lines. An empty list becomes "***" and then "".
                    FPRODUCER += "***";
                    FPRODUCER = FPRODUCER.Replace(";***", "");
                    FPRODUCER = FPRODUCER.Replace("***", "");
                    FPRODUCER = FPRODUCER.Replace(";", Environment.NewLine);
                    dwABPOS["FPRODUCER"] = FPRODUCER;
                    Tracer.Verbose(ABPOS + " 后整理厂", FPRODUCER);
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Follows ABAUFM from the position in dwABPOS to its linked DI or PR positions and their
        /// routing suppliers. It writes the summed GMETER, the joined supplier names, and the key
        /// and article of the last linked row back into dwABPOS.
        /// </summary>
        private DataSet GetGFABRICEINFOByDI(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // All joins here are inner, so a linked position counts only if it has an ABFOLGE
                // row whose supplier exists in LIEFDAT. DISTINCT yields one row per distinct
                // combination of position, article and supplier, and GMETER is summed over those
                // rows.
                cmdOasis.CommandText =
                    "SELECT DISTINCT ABPART,ABPVAR,ABPFARBE,P.ABPAUFKRS as WBAUFKRS,"
                    + " P.ABPAUFLFD AS WBAUFLFD,P.ABPAUFPOS AS WBAUFPOS,P.ABPSOLLMENGE1 AS GMETER, "
                    + " LSLIEFNA,LSNAME1 AS GPRODUCER "
                    + " FROM ABAUFM M,ABPOS P,LIEFDAT L,ABFOLGE F "
                    + " WHERE M.ABAMANDANT = P.ABPMANDANT AND M.ABAVKAUFKRS = P.ABPAUFKRS "
                    + " AND M.ABAVKAUFLFD = P.ABPAUFLFD AND M.ABAVKAUFPOS = P.ABPAUFPOS "
                    + " AND P.ABPMANDANT = F.ABFMANDANT AND P.ABPAUFKRS = F.ABFAUFKRS AND P.ABPAUFLFD = F.ABFAUFLFD "
                    + " AND P.ABPAUFPOS = F.ABFAUFPOS AND F.ABFMANDANT = L.LSMANDANT "
                    + " AND F.ABFLIEFNR = L.LSLIEFNR AND P.ABPAUFART in ('DI','PR') "
                    + " AND M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS"
                 ;

                cmdOasis.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value =
                    dwABPOS["ABPAUFKRS"].ToString();
                cmdOasis.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value =
                    dwABPOS["ABPAUFLFD"].ToString();
                cmdOasis.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value =
                         dwABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABFOLGE";
                    Queue columnNames = new Queue();
                    columnNames.Enqueue("GMETER");
                    // GMETER is an alias of ABPSOLLMENGE1, so it is scaled the same way as that
                    // column in GetABPOS.
                    DivideBy100(dtSource, columnNames);
                    byte[] byteValue;
                    String VALUE;
                    String GPRODUCER = "";
                    String GPRODUCERstr = "";
                    String columnName = "";
                    double GMETER = 0;
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        columnName = "ABPFARBE";
                        byteValue = System.Text.Encoding.GetEncoding(
                    "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = VALUE;
                        columnName = "GPRODUCER";
                        byteValue = System.Text.Encoding.GetEncoding(
                  "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = VALUE;
                        GPRODUCERstr = VALUE + ";";
                        if (!GPRODUCER.Contains(GPRODUCERstr) && GPRODUCERstr != ";")
                        {
                            GPRODUCER = GPRODUCER + GPRODUCERstr; ;
                        }
                        // An empty or non-numeric value throws FormatException. The catch then
                        // ends the method with GPRODUCER and GMETER unwritten, while earlier rows'
                        // keys may already be on dwABPOS.
                        GMETER = GMETER + Convert.ToDouble(dw["GMETER"].ToString().Trim());

                        // These are overwritten on every row, so dwABPOS ends with the key and
                        // article of the last row returned. The query has no ORDER BY, so the
                        // database decides which row comes last.
                        dwABPOS["WBAUFKRS"] = dw["WBAUFKRS"];
                        dwABPOS["WBAUFLFD"] = dw["WBAUFLFD"];
                        dwABPOS["WBAUFPOS"] = dw["WBAUFPOS"];
                        dwABPOS["ARTICLE"] = dw["ABPART"].ToString().Trim() + "-" + dw["ABPFARBE"].ToString().Trim() + "-" + dw["ABPVAR"].ToString().Trim();
                    }
                    GPRODUCER += "***";
                    GPRODUCER = GPRODUCER.Replace(";***", "");
                    GPRODUCER = GPRODUCER.Replace("***", "");
                    GPRODUCER = GPRODUCER.Replace(";", Environment.NewLine);
                    dwABPOS["GPRODUCER"] = GPRODUCER;
                    // If the query returns a table with zero rows, this is 0 and GPRODUCER is
                    // empty.
                    dwABPOS["GMETER"] = GMETER;
                    Tracer.Verbose(ABPOS + " 织造厂：", GPRODUCER);
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Calls the base lookup with a fresh row that carries only this position's three key
        /// fields. It then copies the delivery and completion dates of each GP-type reserved order
        /// into JSPENDDATE and JSAENDDATE on dwABPOS, and the last GP row wins.
        /// </summary>
        public override DataSet GetReservedOrder(DataRow dwABPOS
            , ref ArrayList listDIOrder, ref ArrayList listPROrder,
            string OrderNum = "")
        {
            BaseFunction bfWorker = new AB50AV95Data();
            bfWorker.proxy = proxy;
            bfWorker.OracleDB = OracleDB;
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            // Clone copies the table's columns but no rows, so dwTemp is a detached row with the
            // same schema. Only the three keys are set on it, which means the base method sees no
            // other values from dwABPOS.
            DataRow dwTemp = dwABPOS.Table.Clone().NewRow();
            try
            {
                dwTemp["ABPAUFKRS"] = dwABPOS["ABPAUFKRS"].ToString();
                dwTemp["ABPAUFLFD"] = dwABPOS["ABPAUFLFD"].ToString();
                dwTemp["ABPAUFPOS"] = dwABPOS["ABPAUFPOS"].ToString();
                dsSource = base.GetReservedOrder(dwTemp
               , ref listDIOrder, ref listPROrder, OrderNum);
                if (dsSource.Tables.Count > 0)
                {
                    String ABPAUFART = "";
                    // Expects the base result to name its table RESERVEDORDER. If it does not, the
                    // indexer returns null, the loop throws, and the catch logs the error.
                    foreach (DataRow dw in dsSource.Tables["RESERVEDORDER"].Rows)
                    {
                        ABPAUFART = dw["ABPAUFART"].ToString().Trim();
                        if (ABPAUFART == "GP")
                        {
                            dwABPOS["JSPENDDATE"] = dw["ABPLIEFDAT"];
                            dwABPOS["JSAENDDATE"] = dw["ABPERLDAT"];
                        }
                    }
                }
                // Merged even when the base returned no tables, which gives an empty set.
                dsTarget.Merge(dsSource);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Reads the GAAUF yarn lines of the position keyed by dwUIABPOS and writes a shortage
        /// summary into dwABPOS["GWARPYARNINFO"]. It raises dwABPOS["JSACTDATE"] to the latest
        /// ZUNEUDAT and, when setUI is set, copies the rows into it. BuildABPOS passes the same row
        /// as both arguments.
        /// </summary>
        public DataSet GetMATYARNINFO(DataRow dwUIABPOS, DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            String ZUAUFNUM = "";
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // ZUAUFNUM and GAYARN are selected so the table has those columns, and the loop
                // fills them. ZUNEUDAT is an empty literal, which Oracle returns as NULL. GSGARNNR
                // is scaled in SQL, so 123456 becomes ROUND(12.3456,1) = 12.3. GAAUF is joined on
                // the three position keys, so every row shares the same GAAUFKRS, GAAUFLFD and
                // GAAUFPOS.
                cmdOasis.CommandText =
                     "SELECT DISTINCT GAAUFKRS||GAAUFLFD||GAAUFPOS AS ZUAUFNUM,GAAUFKRS,GAAUFLFD,GAAUFPOS,GAPOS,'' as ZUNEUDAT, "
                     + " '' AS GAYARN,ROUND(0.0001*GSGARNNR,1) AS GSGARNNR,GASPUL,GAART,GAVAR,GAFARBE,"
                     + " GSCBEZ,ZUSPPART,LSNAME1 AS GASUPPLIER, GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7 FROM ABPOS P "
                     + " JOIN GAAUF F ON P.ABPAUFKRS=F.GAAUFKRS "
                     + " AND P.ABPAUFLFD=F.GAAUFLFD AND P.ABPAUFPOS=F.GAAUFPOS LEFT JOIN GSCOLOR F ON GSCART=GAART "
                     + " AND GSCVAR=GAVAR AND GSCFARBE=GAFARBE  LEFT JOIN GSDAT ON GSART=GAART AND GSVAR=GAVAR "
                     + " LEFT JOIN ZUTEI Z ON ZUAUFKRS=GAAUFKRS AND ZUAUFLFD=GAAUFLFD "
                     + " AND ZUAUFPOS=GAAUFPOS AND ZUPOS=GAPOS "
                     + " LEFT JOIN GPDAT ON  ZUPARTIE=GPPARTIE LEFT JOIN LIEFDAT L "
                     + "  ON   GPLIEFNR=L.LSLIEFNR"
                     + " WHERE ABPAUFKRS=:ABPAUFKRS AND ABPAUFLFD=:ABPAUFLFD AND ABPAUFPOS=:ABPAUFPOS "
                     + " ORDER BY 1,2,3,4,5";

                cmdOasis.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value =
                    dwUIABPOS["ABPAUFKRS"].ToString();
                cmdOasis.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value =
                    dwUIABPOS["ABPAUFLFD"].ToString();
                cmdOasis.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value =
                    dwUIABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(cmdOasis);
                int zuliaoCount = 0;
                String zuliaoValue = "";
                String zuliao = "";
                decimal GAKG1 = 0;// Requested Weight 
                decimal GAKG3 = 0;// 预发
                decimal GAKG5 = 0;//发出纱的重量
                decimal GAKG6 = 0;//消耗
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "GAAUF";
                    // 设置默认值
                    SetDefault(dtSource);
                    Queue columnNames = new Queue();
                    columnNames.Enqueue("GAKG1");
                    columnNames.Enqueue("GAKG3");
                    columnNames.Enqueue("GAKG5");
                    columnNames.Enqueue("GAKG6");
                    // Only these four weight columns are scaled. GAKG2, GAKG4 and GAKG7 stay as
                    // returned.
                    DivideBy100(dtSource, columnNames);
                    String columnName = "";
                    byte[] byteValue;
                    String VALUE;
                    double ZUNEUDAT = 0;
                    double JSACTDATE = 0;
                    // Starts from the value already on dwABPOS, such as the step-010 date that
                    // GetABFOLGE wrote. If it does not parse as a number, the method stops here in
                    // the catch.
                    JSACTDATE = Convert.ToDouble(dwABPOS["JSACTDATE"].ToString());
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        columnName = "ZUSPPART";
                        byteValue = System.Text.Encoding.GetEncoding(
                         "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = VALUE;
                        columnName = "GAFARBE";
                        byteValue = System.Text.Encoding.GetEncoding(
                        "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = VALUE;
                        columnName = "GSCBEZ";
                        byteValue = System.Text.Encoding.GetEncoding(
                       "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = VALUE;
                        columnName = "GASUPPLIER";
                        byteValue = System.Text.Encoding.GetEncoding(
                        "ISO-8859-1").GetBytes(dw[columnName].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw[columnName] = VALUE;
                        columnName = "GAYARN";
                        // GAART and GAVAR are not trimmed here, while GAFARBE was trimmed when it
                        // was recoded.
                        dw["GAYARN"] = dw["GAART"].ToString() + "."
                            + dw["GAVAR"].ToString() + "." + dw["GAFARBE"].ToString();
                        // Replaces the SQL value, which has no separators, with "KRS-LFD-POS". The
                        // local variable keeps the last row's value for the setUI check below.
                        ZUAUFNUM = dw["GAAUFKRS"].ToString() + "-"
                            + dw["GAAUFLFD"].ToString() + "-" + dw["GAAUFPOS"].ToString();

                        dw["ZUAUFNUM"] = ZUAUFNUM;

                        ZUNEUDAT = Convert.ToDouble(dw["ZUNEUDAT"].ToString());

                        // Keeps the maximum. A start value of 5 with rows holding 3 and 8 ends at
                        // 8, and a start of 0 with no dated rows stays 0.
                        if (JSACTDATE < ZUNEUDAT)
                        {
                            JSACTDATE = ZUNEUDAT;
                        }
                        // Counts every yarn row, not only rows with a shortage, and the count goes
                        // into the summary text.
                        zuliaoCount = zuliaoCount + 1;
                        zuliaoValue = dw["GAKG1"].ToString().Trim();
                        GAKG1 = Convert.ToDecimal(zuliaoValue);
                        zuliaoValue = dw["GAKG3"].ToString().Trim();
                        GAKG3 = Convert.ToDecimal(zuliaoValue);
                        zuliaoValue = dw["GAKG5"].ToString().Trim();
                        GAKG5 = Convert.ToDecimal(zuliaoValue);
                        zuliaoValue = dw["GAKG6"].ToString().Trim();
                        GAKG6 = Convert.ToDecimal(zuliaoValue);
                        // A row is reported only when the required weight is greater than the
                        // weight already issued.
                        if (GAKG1 > GAKG5)
                        {
                            zuliaoValue = "";
                            zuliaoValue = zuliaoValue + dw["GAART"].ToString().Trim() + "."
                                + dw["GAVAR"].ToString().Trim() + ".";
                            zuliaoValue = zuliaoValue + dw["GAFARBE"].ToString().Trim();
                            zuliaoValue = zuliaoValue + "总需求" + GAKG1.ToString() + "kg,";
                            zuliaoValue = zuliaoValue + "已留位" + GAKG3.ToString() + "kg,";
                            zuliaoValue = zuliaoValue + "已发纱" + GAKG5.ToString() + "kg,";
                            zuliaoValue = zuliaoValue + "已消耗" + GAKG6.ToString() + "kg.";
                            // The pending weight is required minus reserved minus issued. Values
                            // of 100, 30 and 50 give 20 and an entry ending "@20kg;". Values of
                            // 100, 60 and 50 give -10, and that entry ends with just ";".
                            if (GAKG1 - GAKG3 - GAKG5 > 0)
                            {
                                zuliao = zuliao + zuliaoValue + "待料@"
                              + (GAKG1 - GAKG3 - GAKG5).ToString() + "kg;";
                            }
                            else
                            {
                                zuliao = zuliao + zuliaoValue + ";";
                            }
                        }
                    }
                    // Removes the trailing semicolon with the same "***" steps used in
                    // GetFFABRICEINFOByDI.
                    zuliao += "***";
                    zuliao = zuliao.Replace(";***", "");
                    zuliao = zuliao.Replace("***", "");
                    // The count prefix is added only when at least one entry has a pending amount.
                    // Otherwise the whole text, including any entries without a pending amount, is
                    // replaced by a fixed message carrying the count, which is 0 when there are no
                    // rows.
                    if (zuliao.Contains("待料"))
                    {
                        zuliao = "共" + zuliaoCount.ToString() + "色经纱，其中" + zuliao;
                    }
                    else
                    {
                        zuliao = "原料OK。共" + zuliaoCount.ToString() + "色经纱都已到位。";
                    }
                    dwABPOS["GWARPYARNINFO"] = zuliao;
                    dwABPOS["JSACTDATE"] = JSACTDATE;
                    // A JSACTDATE of 0 means neither the incoming value nor any row supplied a
                    // date, and in that case ABPLIEFDAT is also cleared to 0.
                    if (JSACTDATE == 0)
                    {
                        dwABPOS["ABPLIEFDAT"] = 0;
                    }
                    Tracer.Verbose(" 经纱信息", zuliao);
                    dsTarget.Merge(dsSource);
                    // All rows share one order number, so checking the last row's ZUAUFNUM is
                    // enough to stop the same position from being merged into setUI twice. With no
                    // rows, ZUAUFNUM stays empty.
                    if (setUI != null)
                    {
                        if (setUI.Tables.Contains("GAAUF"))
                        {
                            IEnumerable<DataRow> drInSetUI =
                           from dwGAAUF in setUI.Tables["GAAUF"].AsEnumerable()
                           where dwGAAUF["ZUAUFNUM"].ToString() == ZUAUFNUM
                           select dwGAAUF;
                            if (drInSetUI.Count() == 0)
                            {
                                setUI.Merge(dsSource);
                            }
                        }
                        else
                        {
                            setUI.Merge(dsSource);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Reads ABFRUECKDAT of routing step 010 for the position in dwABPOS and writes it into
        /// JSACTDATE. With several rows the last one wins, and with none the field is left
        /// untouched. A NULL date becomes an empty string, which throws FormatException and is
        /// caught below.
        /// </summary>
        public DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                cmdOasis.CommandText =
                    " SELECT ABFRUECKDAT FROM ABFOLGE " +
                     " WHERE ABFMANDANT='00' " +
                     " AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS " +
                     " AND ABFAFOLGE = '010' "
              ;

                cmdOasis.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value =
                    dwABPOS["ABPAUFKRS"].ToString();
                cmdOasis.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value =
                    dwABPOS["ABPAUFLFD"].ToString();
                cmdOasis.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value =
                         dwABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABFOLGE";
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        dwABPOS["JSACTDATE"] = Convert.ToDouble(dw["ABFRUECKDAT"].ToString());
                    }
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
        /// <summary>
        /// Totals the beam rows of the position keyed by dwUIABPOS and writes into dwABPOS the beam
        /// count, the summed length and the last beam note. If the row's table has the columns, it
        /// also writes the difference from the ordered quantity.
        /// </summary>
        public DataSet GetBABST(DataRow dwUIABPOS, DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // BABEW is joined only on the position keys and none of its columns are selected.
                // DISTINCT therefore collapses the repeats that several BABEW rows would create
                // for one beam row.
                cmdOasis.CommandText =
                     "SELECT DISTINCT BMBEM,BMSOLLLG, BMSOLLVLG,BMBAUMKRS,BMBAUMLFD FROM BABST M,BABEW W "
                     + " WHERE BMAUFKRS=BBAUFKRS AND BMAUFLFD=BBAUFLFD AND BMAUFPOS=BBAUFPOS "
                     + " AND BMAUFKRS=:BMARFKRS AND BMAUFLFD=:BMAUFLFD AND BMAUFPOS=:BMAUFPOS   ";
                cmdOasis.Parameters.Add("BMARFKRS", OracleType.NVarChar).Value =
                    dwUIABPOS["ABPAUFKRS"].ToString();
                cmdOasis.Parameters.Add("BMAUFLFD", OracleType.NVarChar).Value =
                    dwUIABPOS["ABPAUFLFD"].ToString();
                cmdOasis.Parameters.Add("BMAUFPOS", OracleType.NVarChar).Value =
                    dwUIABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {

                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "BABST";
                    Queue columnNames = new Queue();
                    columnNames.Enqueue("BMSOLLLG");
                    columnNames.Enqueue("BMSOLLVLG");
                    // Lengths go through DivideBy10, while the quantity columns elsewhere in this
                    // class use DivideBy100.
                    DivideBy10(dtSource, columnNames);
                    byte[] byteValue;
                    String VALUE;
                    double BEAMALENG = 0;
                    int BEAMCNT = 0;
                    foreach (DataRow dw in dtSource.Rows)
                    {

                        byteValue = System.Text.Encoding.GetEncoding(
                         "ISO-8859-1").GetBytes(dw["BMBEM"].ToString().Trim());
                        VALUE = System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
                        dw["BMBEM"] = VALUE;
                        dwABPOS["BMBEM"] = dw["BMBEM"];
                        // Only BMSOLLVLG is summed; BMSOLLLG is scaled but not read. BMBEM on
                        // dwABPOS is overwritten on every row, so the last beam's note remains.
                        BEAMALENG = BEAMALENG + Convert.ToDouble(dw["BMSOLLVLG"].ToString());
                        BEAMCNT = BEAMCNT + 1;
                    }
                    // ABPSOLLMENGE1 on dwABPOS must parse as a number. Rows from GetABPOS or
                    // LoadABPOS have already passed it through DivideBy100.
                    double MENGE1 = Convert.ToDouble(dwABPOS["ABPSOLLMENGE1"].ToString());
                    // Only tables shaped like GetABPOS's result have VWBEAMDIFF, and that check
                    // also stands for VWBEAMDIFPEC; LoadABPOS rows skip this block. MENGE1 1000
                    // with BEAMALENG 980 gives 20 and 2. A MENGE1 of 0 makes the double division
                    // give infinity or NaN rather than throw.
                    if (dwABPOS.Table.Columns.Contains("VWBEAMDIFF"))
                    {
                        dwABPOS["VWBEAMDIFF"] = (Math.Round(MENGE1 - BEAMALENG, 1));
                        dwABPOS["VWBEAMDIFPEC"] = Math.Round(100 * (MENGE1 - BEAMALENG) / MENGE1, 2);
                    }
                    dwABPOS["BEAMALENG"] = BEAMALENG;
                    dwABPOS["ABEAMNO"] = BEAMCNT;
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Adds details to one position row. The helpers write into a detached copy with the same
        /// schema, and finally copies every value back even after an error, so partial results
        /// still reach the caller's row.
        /// </summary>
        public override void BuildABPOS(DataRow dwABPOS)
        {
            DataRow dw = dwABPOS.Table.Clone().NewRow();
            try
            {
                dw.ItemArray = dwABPOS.ItemArray;
                // Builds a label such as "2: K1.000123.001" that prefixes the helpers' trace
                // output.
                ABPOS = dw["ABPAUFKRS"].ToString() + "." + dw["ABPAUFLFD"].ToString()
                    + "." + dw["ABPAUFPOS"].ToString();
                ABPOS = ThreadCount.ToString() + ": " + ABPOS;
                // GetMATYARNINFO runs last because it reads JSACTDATE and may zero ABPLIEFDAT.
                // Each later helper catches its own errors, but an exception from GetVKPOS skips
                // all three of them.
                GetVKPOS(dw);
                GetBABST(dw, dw);
                GetGFABRICEINFOByDI(dw);
                GetMATYARNINFO(dw, dw);

            }
            catch (Exception ex)
            { Tracer.Error(ex.StackTrace, ex); }
            finally
            {
                try
                {
                    // Assigning ItemArray requires the same column count and types, which the
                    // Clone of the original table provides.
                    dwABPOS.ItemArray = dw.ItemArray;
                    string strInfo =
                  "查询进展:[" + ThreadID.ToString() + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    // Reports progress using ThreadID from the base class. This runs whether or
                    // not the build succeeded.
                    EventDispatcher.Instance.RaiseStatus(strInfo);
                }
                catch (Exception ex)
                { Tracer.Error(ex.StackTrace, ex); }
            }
        }

    }
}
