// Stand-in for the Excel automation helper: it does its work on .xls files through NPOI instead
// of a running Excel. Row and column numbers are 1-based, as in Excel. Callers name Windows
// paths; each '\' becomes the platform's separator.
using System.Data;
using System.IO;
using Microsoft.Office.Interop.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace ExcelX.ExcelLib
{
    public class ExcelAgent
    {
        public _Application _app = new ExcelApplication();
        /// <summary>
        /// The header row.
        /// </summary>
        public int iStart = 1;
        public DataSet DataSource = new DataSet();
        public string Company = "";
        public string strExcelFile = "";
        private string openedFile = "";
        private string targetFile = "";
        private HSSFWorkbook workbook;
        private ISheet sheet;

        public ExcelAgent()
        {
        }

        public ExcelAgent(string file)
        {
            Open(file);
        }

        private static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Reads the workbook; its first sheet is the current one.
        /// </summary>
        public void Open(string file)
        {
            openedFile = LocalPath(file);
            targetFile = openedFile;
            Load(openedFile);
        }

        private void Load(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                workbook = new HSSFWorkbook(stream);
            }
            sheet = workbook.GetSheetAt(0);
        }

        private ISheet GetSheet(string sheetName)
        {
            return sheetName == "" ? sheet : workbook.GetSheet(sheetName);
        }

        private static string CellText(ISheet source, int row, int col)
        {
            IRow sheetRow = source.GetRow(row - 1);
            ICell cell = sheetRow == null ? null : sheetRow.GetCell(col - 1);
            return cell == null ? "" : cell.ToString().Trim();
        }

        /// <summary>
        /// Counts the column names in row iStart, from column 1 up to max, until the first blank.
        /// </summary>
        public void loadDataTableColumns(string sheetName, ref int count, int max)
        {
            ISheet source = GetSheet(sheetName);
            count = 0;
            while (count < max && CellText(source, iStart, count + 1) != "")
            {
                count++;
            }
        }

        /// <summary>
        /// DataSource gets one table with the columns named in row iStart and a row for each
        /// non-blank sheet row in the range.
        /// </summary>
        public void ReadRangeValue2DataTable(int rowFrom, int rowTo, int colFrom, int colTo, string sheetName)
        {
            ISheet source = GetSheet(sheetName);
            DataTable table = new DataTable();
            for (int col = colFrom; col <= colTo; col++)
            {
                table.Columns.Add(CellText(source, iStart, col), typeof(string));
            }
            for (int row = rowFrom; row <= rowTo; row++)
            {
                DataRow dataRow = table.NewRow();
                bool blank = true;
                for (int col = colFrom; col <= colTo; col++)
                {
                    string text = CellText(source, row, col);
                    dataRow[col - colFrom] = text;
                    blank = blank && text == "";
                }
                if (!blank)
                {
                    table.Rows.Add(dataRow);
                }
            }
            DataSource = new DataSet();
            DataSource.Tables.Add(table);
        }

        /// <summary>
        /// The target is autoPath in the report folder (the opened path less strExcelFile), opened
        /// if it exists, else the opened workbook. Sheet xlsName is copied as sheetName, replacing
        /// a sheet of that name, and becomes the current sheet.
        /// </summary>
        public void CreateNewSheet(string autoPath, string xlsName, string sheetName, string unused1, string unused2)
        {
            string folder = openedFile.Substring(0, openedFile.Length - LocalPath(strExcelFile).Length);
            targetFile = folder + LocalPath(autoPath);
            if (File.Exists(targetFile))
            {
                Load(targetFile);
            }
            if (workbook.GetSheetIndex(sheetName) >= 0)
            {
                workbook.RemoveSheetAt(workbook.GetSheetIndex(sheetName));
            }
            sheet = workbook.CloneSheet(workbook.GetSheetIndex(xlsName));
            workbook.SetSheetName(workbook.GetSheetIndex(sheet), sheetName);
        }

        /// <summary>
        /// Writes the table's rows from that cell on, in column order.
        /// </summary>
        public void DataTableToExcel(DataTable dt, int row, int col)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow sheetRow = sheet.GetRow(row - 1 + i) ?? sheet.CreateRow(row - 1 + i);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    ICell cell = sheetRow.GetCell(col - 1 + j) ?? sheetRow.CreateCell(col - 1 + j);
                    cell.SetCellValue(dt.Rows[i][j].ToString());
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetFile)));
            using (FileStream stream = File.Create(targetFile))
            {
                workbook.Write(stream);
            }
        }

        public void PrintOut()
        {
            ((ExcelApplication)_app).PrintOut(targetFile);
        }
    }
}
