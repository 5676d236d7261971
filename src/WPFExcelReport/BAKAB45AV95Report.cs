/*
 * Builds a planning report in Excel from the dsSource data set. The constructor registers the
 * report's column names and reads the Company and ExcelFile parameters. WriteExcelReport opens a
 * fixed template and creates a dated sheet, then calls FillInExcelData, which joins each ABPOS row
 * to its matching GAAUF rows and writes the joined table through exAgent. The base
 * WriteExcelReport runs last, after the fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using Microsoft.Office.Interop.Excel;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public class BAKAB45AV95Report:BaseReport
    {
        private string strCompany = "";
        private string strExcelFile = "";
        /// <summary>
        /// Leaves the column list unfilled and both strings empty, as only the parameter
        /// constructor sets them.
        /// </summary>
        public BAKAB45AV95Report()
            : base()
        {
        }

        public BAKAB45AV95Report(Dictionary<string,Object> dicParamater)
            : base(dicParamater)
        {
            columns.Add("VKPWUTERM");
            columns.Add("VKPNEUDAT");
            columns.Add("VKPAUFNUM");
            columns.Add("KDKUNDNA");
            columns.Add("ARTICLE");
            columns.Add("STDBATCHNO");
            columns.Add("BSFBEZ");
            columns.Add("VWORDERNUM");
            columns.Add("ABPSTARTDAT");
            columns.Add("JSACTDATE");
            columns.Add("GPRODUCER");
            columns.Add("SPRODUCER");
            columns.Add("ABPSOLLMENGE1");
            columns.Add("ABPSOLLMENGE8");
            columns.Add("ABPLIEFDAT");
            columns.Add("ABPERLDAT");
            columns.Add("GMETER");
            columns.Add("GWARPYARNINFO");
            columns.Add("REMARK");

            // Both keys must be in the dictionary and non-null, otherwise the indexer or ToString
            // throws here.
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();

        }

        public void FillInExcelData(ArrayList columns, DataSet setSource, int xStart = 2, int yStart = 1)
        {
            try
            {
                int ROWID = 0;
                string strColumns;
                string rowID;
                DataTable dt_ABPOSAdd;
                DataTable dt_GAAUFAdd;

                dt_ABPOSAdd = setSource.Tables["ABPOS"];
                dt_GAAUFAdd = setSource.Tables["GAAUF"];

                // Clone copies only the ABPOS schema, so GAAUF values can go only into columns
                // that ABPOS also has.
                DataTable dt = dt_ABPOSAdd.Clone();
                DataRow dr = dt.NewRow();
                string VWORDERNUM = "";
                string GAPOS = "";
                foreach (DataRow dw in dt_ABPOSAdd.Rows)
                {
                    // A blank ROWID gets the counter plus one and is written back into the source
                    // ABPOS row; e.g. ROWIDs "", "5", "" become 1, 5, 6.
                    rowID = dw["ROWID"].ToString().Trim();
                    if (rowID == "")
                    {
                        dw["ROWID"]=(ROWID + 1).ToString();
                        ROWID++;
                        rowID = dw["ROWID"].ToString().Trim();
                    }
                    else 
                    {
                        // An existing ROWID resets the counter, so later blank ROWIDs continue
                        // from it; a non-numeric value throws and ends the whole fill via the catch.
                        ROWID = Convert.ToInt32(rowID);
                        rowID = ROWID.ToString();
                    }
                    VWORDERNUM =dw["VWORDERNUM"].ToString().Trim();
                    GAPOS = dw["GAPOS"].ToString().Trim();

                    dr = dt.NewRow();
                    dr.ItemArray = dw.ItemArray;

                    var query = from dwGAAUF in dt_GAAUFAdd.AsEnumerable()
                                where dwGAAUF["ZUAUFNUM"].ToString() == VWORDERNUM
                                    && dwGAAUF["GAPOS"].ToString() == GAPOS
                                select dwGAAUF;
                    if (GAPOS == "")
                    {
                        query = from dwGAAUF in dt_GAAUFAdd.AsEnumerable()
                                where dwGAAUF["ZUAUFNUM"].ToString() == VWORDERNUM
                                    
                                select dwGAAUF;
                    }
                    // Without a GAAUF match the position row is kept unchanged; with matches, each
                    // match yields its own output row, so one ABPOS row with two matching GAAUF
                    // rows gives two rows sharing one ROWID.
                    if (query.Count() == 0)
                    {
                        dr["ROWID"]= rowID;
                        dt.Rows.Add(dr);
                    }
                    else
                    {
                        foreach (DataRow dwGAAUF in query)
                        {
                            dr["VWORDERNUM"] = VWORDERNUM;
                            dr["ZUAUFNUM"] = VWORDERNUM;
                            dr["GAPOS"]=dwGAAUF["GAPOS"];
                            // Copies every GAAUF column that the output table also has, except
                            // ROWID, so GAAUF values override ABPOS values in shared columns while
                            // the row keeps the position's ROWID.
                            foreach (DataColumn dc in dt_GAAUFAdd.Columns)
                            {
                                strColumns = dc.ColumnName;
                                if (strColumns == "ROWID")
                                {

                                }
                                else if(dt.Columns.Contains(strColumns))
                                {
                                    dr[strColumns] = dwGAAUF[strColumns];
                                }
                            }
                            dr["ROWID"] = rowID;
                            dt.Rows.Add(dr);
                            // A fresh row per batch, again with the position's data, keeps each
                            // added row from being overwritten by the next match.
                            dr = dt.NewRow();
                            dr.ItemArray = dw.ItemArray;
                        }
                    }
                }
                dt.AcceptChanges();
                exAgent.DataTableToExcel(dt, 3, 1);


            }
            catch (Exception ex)
            {
                // Errors are only logged, so WriteExcelReport goes on to the base call even when
                // the fill fails.
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        public void WriteExcelReport(string fileType)
        {
            string autoPath = "";
            string strPath = "";
            string xlsName = "BAKAB45AV95";
            // Replaces the ExcelFile value read in the constructor, so this fixed template name is
            // the one used.
            strExcelFile = "ZENVAREL\\ZENVARELPlanningReport.xls";

            string strFilePath = @"C:\intex.w\Report\" + strExcelFile;
            // The template must be open before the company, file name and new sheet are set on
            // exAgent.
            exAgent.Open(strFilePath);

            exAgent.Company = strCompany;
            exAgent.strExcelFile = strExcelFile;
            // For creating or opening a new excel list.                                            

            // One file a day, named by its date, e.g. "20240115".
            string strName = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
            autoPath = @"Planning\浆纱\" + strName + ".xls";
            // Hour and minute are not zero-padded, so 9:05 gives "9-5".
            strPath = DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString();

            exAgent.CreateNewSheet(autoPath, xlsName, strPath, "", "");


            // Runs after the new sheet exists and before the base call.
            FillInExcelData(columns, dsSource, 5, 1);
            base.WriteExcelReport(fileType);
        }
    }

}
