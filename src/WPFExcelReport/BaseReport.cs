using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ExcelX.ExcelLib;

namespace WPFExcelReport
{
    /// <summary>
    /// Shared part of the Excel reports: the report fills the workbook, this finishes it as
    /// PrintType says.
    /// </summary>
    public class BaseReport
    {
        public ArrayList columns = new ArrayList();
        public DataSet dsSource;
        public string PrintType = "";
        public ExcelAgent exAgent;

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }

        /// <summary>
        /// JustExcel saves the workbook, DirectPrint saves and prints it, OpenExcel saves it and
        /// shows Excel.
        /// </summary>
        public virtual void WriteExcelReport(string fileType)
        {
            exAgent.Save();
            if (PrintType == "DirectPrint")
            {
                exAgent.PrintOut();
            }
            if (PrintType == "OpenExcel")
            {
                exAgent._app.Visible = true;
            }
        }
    }
}
