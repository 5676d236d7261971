// Stand-in for Excel's application object behind ExcelAgent._app: no Excel runs here. It is
// hidden when created; with no printer here, printing records the printed file in PrintedFiles.
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace ExcelX.ExcelLib
{
    public class ExcelApplication : _Application
    {
        public bool Visible { get; set; }

        public List<string> PrintedFiles = new List<string>();

        public void PrintOut(string file)
        {
            PrintedFiles.Add(file);
        }
    }
}
