/*
 * Shared query logic for the report jobs. Each query builds an OracleCommand from OracleDB, but
 * Connect2Proxy sends only the command's text and named parameter values to the report service
 * client. Each Get method renames the first result table, may scale columns and re-decode GB2312
 * text, then merges the table into a new DataSet and returns it. On any exception it traces the
 * error and returns that DataSet empty. BuildABPOS is what the dispatcher invokes on a worker
 * after setting ThreadID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using ExcelX.ExcelLib;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// Shared part of the report data classes: the query through the report service, the
    /// scaling and default rules, and the queries several reports use.
    /// </summary>
    public class BaseFunction
    {
        /// <summary>
        /// Used only to create command objects; the queries go through proxy, not through this
        /// connection.
        /// </summary>
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        /// <summary>
        /// Only the dictionary constructor creates it.
        /// </summary>
        public ExcelAgent exAgent;
        /// <summary>
        /// The job's number in its batch, set by the dispatcher.
        /// </summary>
        public int ThreadID = 0;

        public BaseFunction()
        {
        }

        /// <summary>
        /// Creates a hidden Excel agent. OracleDB and proxy stay null, so the query methods trace
        /// an error and return an empty DataSet until both are assigned.
        /// </summary>
        public BaseFunction(Dictionary<string, object> dicParamater)
        {
            exAgent = new ExcelAgent();
            exAgent._app.Visible = false;
        }

        /// <summary>
        /// Gives the query methods their connection and service client; exAgent stays null.
        /// </summary>
        public BaseFunction(OracleConnection _OracleDB, IntexReptServBLClient _proxy, string userID)
        {
            OracleDB = _OracleDB;
            proxy = _proxy;
        }

        /// <summary>
        /// Sends the command's text and its parameters to the report service. A failure throws.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand cmdOasis)
        {
            // Values are keyed by ParameterName as added, without the colon of the SQL
            // placeholder; a repeated name keeps its last value.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            foreach (OracleParameter parameter in cmdOasis.Parameters)
            {
                parameters[parameter.ParameterName] = parameter.Value;
            }
            return proxy.Query(cmdOasis.CommandText, parameters);
        }

        public void DivideBy10(DataTable dtSource, Queue columnNames)
        {
            Divide(dtSource, columnNames, 10);
        }

        public void DivideBy100(DataTable dtSource, Queue columnNames)
        {
            Divide(dtSource, columnNames, 100);
        }

        public void DivideBy1000(DataTable dtSource, Queue columnNames)
        {
            Divide(dtSource, columnNames, 1000);
        }

        /// <summary>
        /// Divides each listed column of every row in place, e.g. 100000 divided by 100 gives 1000.
        /// DBNull cells are skipped, and a column name missing from the table throws.
        /// </summary>
        private void Divide(DataTable dtSource, Queue columnNames, decimal divisor)
        {
            foreach (string columnName in columnNames)
            {
                foreach (DataRow dw in dtSource.Rows)
                {
                    if (dw[columnName] != DBNull.Value)
                    {
                        dw[columnName] = Convert.ToDecimal(dw[columnName]) / divisor;
                    }
                }
            }
        }

        /// <summary>
        /// Every DBNull or empty value becomes 0.
        /// </summary>
        public void SetDefault(DataTable dtSource)
        {
            foreach (DataRow dw in dtSource.Rows)
            {
                foreach (DataColumn dc in dtSource.Columns)
                {
                    // Each cell of every column is tested, and DBNull and "" are treated alike.
                    if (dw[dc] == DBNull.Value || dw[dc].ToString() == "")
                    {
                        dw[dc] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last length characters, e.g. Right("000000" + "42", 6) gives "000042". A
        /// value no longer than length comes back unchanged, so padding only happens when the
        /// caller prefixes zeros.
        /// </summary>
        public string Right(string value, int length)
        {
            if (value.Length <= length)
            {
                return value;
            }
            return value.Substring(value.Length - length);
        }

        /// <summary>
        /// Takes back each character of the trimmed text as its Latin-1 byte and reads those bytes
        /// as GB2312, turning the database's form of Chinese text into real characters. DBNull
        /// becomes an empty string.
        /// </summary>
        private string Decode(object value)
        {
            byte[] byteValue = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(value.ToString().Trim());
            return System.Text.Encoding.GetEncoding("gb2312").GetString(byteValue);
        }

        /// <summary>
        /// The article list.
        /// </summary>
        public DataSet GetWASTAMM(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // The mandant is fixed to "00", so articles of other mandants never come back;
                // rows are ordered by article, then variant.
                cmdOasis.CommandText = "SELECT WAART, WAVAR, WABEZ FROM WASTAMM WHERE WAMANDANT = :WAMANDANT ORDER BY 1, 2";
                cmdOasis.Parameters.Add("WAMANDANT", OracleType.NVarChar).Value = "00";
                DataSet dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    // The name decides which table the rows join when dsTarget is later merged
                    // into another DataSet, such as INTEXDataSet's WASTAMM.
                    dsSource.Tables[0].TableName = "WASTAMM";
                    foreach (DataRow dw in dsSource.Tables[0].Rows)
                    {
                        dw["WABEZ"] = Decode(dw["WABEZ"]);
                    }
                    dsTarget.Merge(dsSource);
                }
            }
            catch (Exception ex)
            {
                // The error is only traced, with the stack trace as the message text. The caller
                // gets an empty DataSet and cannot tell it apart from a query with no rows.
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// The allocations of the order with their sales order position and customer.
        /// </summary>
        public virtual DataSet GetVKPOS(DataRow dwABPOS)
        {
            DataSet dsTarget = new DataSet();
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // The LEFT JOINs keep allocations that have no sales order position or customer;
                // their VKPOS and KDSTAMM columns come back null.
                cmdOasis.CommandText =
                    "SELECT M.ABAVKAUFTYP, M.ABAVKAUFKRS, M.ABAVKAUFLFD, M.ABAVKAUFPOS, M.ABARESMG AS ABARESQTY,"
                    + " V.VKPMENGE1, V.VKPWUTERM, V.VKPNEUDAT, V.VKPPARTIE AS STDBATCHNO, K.KDKUNDNA"
                    + " FROM ABAUFM M LEFT JOIN VKPOS V ON V.VKPAUFKRS = M.ABAVKAUFKRS"
                    + " AND V.VKPAUFLFD = M.ABAVKAUFLFD AND V.VKPAUFPOS = M.ABAVKAUFPOS"
                    + " LEFT JOIN KDSTAMM K ON K.KDKUNDNR = V.VKPKUNDNR"
                    + " WHERE M.ABAAUFKRS = :ABAAUFKRS AND M.ABAAUFLFD = :ABAAUFLFD AND M.ABAAUFPOS = :ABAAUFPOS";
                // The key comes from the row's ABPAUFKRS, ABPAUFLFD and ABPAUFPOS as text, so
                // these three columns must exist in the row's table.
                cmdOasis.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmdOasis.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmdOasis.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                DataSet dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    DataTable dtSource = dsSource.Tables[0];
                    // The aliases ABARESQTY and STDBATCHNO match column names of INTEXDataSet's
                    // ABPOS table.
                    dtSource.TableName = "ABAUFM";
                    Queue columnNames = new Queue();
                    columnNames.Enqueue("ABARESQTY");
                    columnNames.Enqueue("VKPMENGE1");
                    // Both quantities are divided by 100, e.g. 200000 becomes 2000; nulls from the
                    // LEFT JOIN stay DBNull.
                    DivideBy100(dtSource, columnNames);
                    foreach (DataRow dw in dtSource.Rows)
                    {
                        // A customer name missing through the LEFT JOIN comes out as an empty
                        // string.
                        dw["KDKUNDNA"] = Decode(dw["KDKUNDNA"]);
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
        /// The orders this order's allocations point to; DI and PR orders are listed as
        /// "KRS-LFD-POS". A non-empty OrderNum keeps only the orders whose number contains it.
        /// </summary>
        public virtual DataSet GetReservedOrder(DataRow dwABPOS, ref ArrayList listDIOrder, ref ArrayList listPROrder,
            string OrderNum = "")
        {
            DataSet dsTarget = new DataSet();
            try
            {
                OracleCommand cmdOasis = OracleDB.CreateCommand();
                // The inner joins keep only allocations whose target order exists in ABPOS.
                cmdOasis.CommandText =
                    "SELECT P.ABPAUFKRS, P.ABPAUFLFD, P.ABPAUFPOS, P.ABPAUFART, P.ABPLIEFDAT, P.ABPERLDAT"
                    + " FROM ABAUFM M JOIN ABPOS P ON P.ABPAUFKRS = M.ABAVKAUFKRS"
                    + " AND P.ABPAUFLFD = M.ABAVKAUFLFD AND P.ABPAUFPOS = M.ABAVKAUFPOS"
                    + " WHERE M.ABAAUFKRS = :ABAAUFKRS AND M.ABAAUFLFD = :ABAAUFLFD AND M.ABAAUFPOS = :ABAAUFPOS";
                cmdOasis.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmdOasis.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmdOasis.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                DataSet dsSource = Connect2Proxy(cmdOasis);
                if (dsSource.Tables.Count > 0)
                {
                    DataTable dtSource = dsSource.Tables[0];
                    dtSource.TableName = "RESERVEDORDER";
                    // Select() returns an array of the rows, so removing rows inside the loop does
                    // not break the enumeration.
                    foreach (DataRow dw in dtSource.Select())
                    {
                        // For example, 20, 000200, 001 gives "20-000200-001": OrderNum "000200"
                        // keeps that row, and "000201" removes it.
                        string orderNumber = dw["ABPAUFKRS"].ToString() + "-" + dw["ABPAUFLFD"].ToString()
                            + "-" + dw["ABPAUFPOS"].ToString();
                        // An empty OrderNum keeps every row, and a removed row is also kept out of
                        // both lists.
                        if (OrderNum != "" && !orderNumber.Contains(OrderNum))
                        {
                            dtSource.Rows.Remove(dw);
                            continue;
                        }
                        // The code is trimmed so padded values still match. Types other than DI
                        // and PR stay in the table but enter neither list.
                        string ABPAUFART = dw["ABPAUFART"].ToString().Trim();
                        if (ABPAUFART == "DI")
                        {
                            // The lists are only appended to, so reusing them across calls
                            // collects duplicates.
                            listDIOrder.Add(orderNumber);
                        }
                        if (ABPAUFART == "PR")
                        {
                            listPROrder.Add(orderNumber);
                        }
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
        /// Enriches one queried row; each report overrides it.
        /// </summary>
        public virtual void BuildABPOS(DataRow dwABPOS)
        {
        }
    }
}
