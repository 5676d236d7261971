/*
 * Writes the sizing planning report to Excel and checks the result through NPOI. The constructor
 * copies every .xls template under the output Report folder into a C:/intex.w/Report tree inside
 * the database folder and makes that folder the current directory; Dispose restores the old one.
 * WriteReport queries and enriches the three orders, copies them into the template's columns, adds
 * the GAAUF yarn batches and runs the report with a print type. The tests read the day's workbook,
 * find the new sheet by its hour-minute name and check the rows written, whether Excel was shown
 * and which files were printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ExcelX.ExcelLib;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ReflectionStudio.Core.Database;
using Xunit;

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// Runs in the database's temporary folder, which holds the templates at C:/intex.w/Report.
    /// </summary>
    public class ReportTests : IDisposable
    {
        private readonly ErpDatabase erp = new ErpDatabase();
        /// <summary>
        /// Saved before the constructor changes the current directory, so Dispose can put it back.
        /// </summary>
        private readonly string workingDirectory = Environment.CurrentDirectory;
        private readonly string dayFile;

        public ReportTests()
        {
            string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report");
            foreach (string file in Directory.GetFiles(templates, "*.xls", SearchOption.AllDirectories))
            {
                // The substring keeps the template's path relative to Report, subfolders included:
                // Report/Planning/浆纱/SBAB45INFO.xls becomes Planning/浆纱/SBAB45INFO.xls.
                string target = Path.Combine(erp.Folder, "C:", "intex.w", "Report", file.Substring(templates.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // The current directory is process-wide, which is why Dispose resets it after each
            // test.
            Environment.CurrentDirectory = erp.Folder;
            // The day file is named year, month, day with month and day padded to two digits, so
            // month 3 and day 7 become "03" and "07".
            dayFile = Path.Combine(erp.Folder, "C:", "intex.w", "Report", "Planning", "浆纱",
                DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".xls");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = workingDirectory;
        }

        /// <summary>
        /// The report's columns as SetUp reads them from the template.
        /// </summary>
        private DataTable TemplateColumns()
        {
            ExcelAgent agent = new ExcelAgent(@"C:\intex.w\Report\Planning\浆纱\SBAB45INFO.xls");
            agent.iStart = 2;
            int ItemColIndex = 0;
            agent.loadDataTableColumns("", ref ItemColIndex, 100);
            agent.ReadRangeValue2DataTable(3, 3, 1, ItemColIndex, "");
            agent.DataSource.Tables[0].TableName = "ABPOS";
            // Renamed ABPOS so WriteReport's Merge and its lookup by that name find the table.
            return agent.DataSource.Tables[0];
        }

        /// <summary>
        /// Queries and enriches orders 01 (two yarn batches), 02 (one) and 06 (none), copies them
        /// into the report's columns as GenerateReport does and writes the report; GAPOS, when
        /// given, names the yarn position of every row.
        /// </summary>
        private ExcelAgent WriteReport(string PrintType, string GAPOS = "")
        {
            INTEXDataSet setUI = new INTEXDataSet();
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy, setUI);
            setUI.Merge(data.LoadABPOS(erp.Filter(setUI, data, "", "42", "7", false, "", "1234")));
            foreach (DataRow dr in setUI.ABPOS.Rows)
            {
                data.BuildABPOS(dr);
            }
            DataSet setANINFOR = new DataSet();
            // The merge brings in only the template's columns; ReportColumnsComeFromTheTemplate
            // shows the table has no rows.
            setANINFOR.Merge(TemplateColumns());
            foreach (DataRow dwABPOS in setUI.Tables[0].Rows)
            {
                DataRow dwANINFO = setANINFOR.Tables["ABPOS"].NewRow();
                foreach (DataColumn dwCol in dwANINFO.Table.Columns)
                {
                    // The source column is looked up by the trimmed name but written under the
                    // template's own name, so template headers with padding spaces still match.
                    if (dwABPOS.Table.Columns.Contains(dwCol.ColumnName.Trim()))
                    {
                        dwANINFO[dwCol.ColumnName] = dwABPOS[dwCol.ColumnName.Trim()];
                    }
                }
                // Every row gets the same GAPOS, empty unless a caller passes one.
                dwANINFO["GAPOS"] = GAPOS;
                setANINFOR.Tables[0].Rows.Add(dwANINFO);
            }
            // The yarn batches go into the report's data set beside ABPOS, and the report writes
            // one line per batch.
            setANINFOR.Merge(setUI.Tables["GAAUF"]);
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["Company"] = "ZENVAREL";
            dicParamater["ExcelFile"] = @"ZENVAREL\ZENVARELPlanningReport.xls";
            // This data object is built only for its Excel agent, which the report then reuses, so
            // the tests can inspect the same agent.
            BAKAB45AV95Data m_DataX = new BAKAB45AV95Data(dicParamater);
            // Excel starts hidden, so any Visible true seen later comes from how the report
            // handles PrintType.
            Excel(m_DataX.exAgent).Visible = false;
            BAKAB45AV95Report m_rpt = new BAKAB45AV95Report(dicParamater);
            m_rpt.dsSource = setANINFOR;
            m_rpt.PrintType = PrintType;
            m_rpt.exAgent = m_DataX.exAgent;
            m_rpt.WriteExcelReport("EXCEL");
            return m_DataX.exAgent;
        }

        /// <summary>
        /// The Excel stand-in behind the agent, reached late-bound: the field's type is an
        /// embedded interop type that only its own assembly may name.
        /// </summary>
        private static ExcelApplication Excel(ExcelAgent agent)
        {
            return (ExcelApplication)((dynamic)agent)._app;
        }

        private HSSFWorkbook DayWorkbook()
        {
            // HSSFWorkbook reads the whole stream, so the file is closed again before a later
            // report or test rewrites it.
            using (FileStream stream = File.OpenRead(dayFile))
            {
                return new HSSFWorkbook(stream);
            }
        }

        private static string SheetName(DateTime time)
        {
            // Hour and minute are not padded: 9:05 gives "9-5".
            return time.Hour.ToString() + "-" + time.Minute.ToString();
        }

        [Fact]
        public void ReportColumnsComeFromTheTemplate()
        {
            DataTable columns = TemplateColumns();

            Assert.Equal(27, columns.Columns.Count);
            Assert.Equal("ROWID", columns.Columns[0].ColumnName);
            Assert.Equal("VKPWUTERM", columns.Columns[1].ColumnName);
            Assert.Equal("GASUPPLIER", columns.Columns[26].ColumnName);
            Assert.Empty(columns.Rows);
        }

        [Fact]
        public void OutputWritesOneRowPerBatchIntoANewSheetOfTheDaysFile()
        {
            DateTime before = DateTime.Now;
            ExcelAgent agent = WriteReport("JustExcel");
            DateTime after = DateTime.Now;

            // The sheet is named at write time and the minute may change during the write, so both
            // the start and end names are tried.
            ISheet sheet = DayWorkbook().GetSheet(SheetName(before)) ?? DayWorkbook().GetSheet(SheetName(after));
            Assert.NotNull(sheet);
            // ROWID, VWORDERNUM, GAPOS, GAYARN from row 3 on.
            string[][] rows = Enumerable.Range(2, 4).Select(r => new[] { 0, 8, 21, 22 }
                .Select(c => sheet.GetRow(r).GetCell(c).StringCellValue).ToArray()).ToArray();
            // Order 01 has two yarn batches, so it fills two rows that share ROWID 1, one per yarn
            // position.
            Assert.Equal(new[] { "1", "01-000042-007", "01", "Y40.01.白" }, rows[0]);
            Assert.Equal(new[] { "1", "01-000042-007", "02", "Y60.02.黑" }, rows[1]);
            Assert.Equal(new[] { "2", "02-000042-007", "01", "Y60.02.黑" }, rows[2]);
            // Order 06 has no batch and still gets one row, with empty GAPOS and GAYARN.
            Assert.Equal(new[] { "3", "06-000042-007", "", "" }, rows[3]);
            // No fifth data row exists, so each order and batch was written once.
            Assert.Null(sheet.GetRow(6));
            // Every batch row keeps its order's data, such as the sales order.
            Assert.Equal("10-000100-001", sheet.GetRow(2).GetCell(3).StringCellValue);
            Assert.Equal("10-000100-001", sheet.GetRow(3).GetCell(3).StringCellValue);
            // JustExcel leaves Excel hidden and prints nothing.
            Assert.False(Excel(agent).Visible);
            Assert.Empty(Excel(agent).PrintedFiles);
        }

        [Fact]
        public void ARowWithAYarnPositionGetsOnlyThatBatch()
        {
            DateTime before = DateTime.Now;
            WriteReport("JustExcel", "02");
            DateTime after = DateTime.Now;

            ISheet sheet = DayWorkbook().GetSheet(SheetName(before)) ?? DayWorkbook().GetSheet(SheetName(after));
            string[][] rows = Enumerable.Range(2, 3).Select(r => new[] { 0, 8, 21, 22 }
                .Select(c => sheet.GetRow(r).GetCell(c).StringCellValue).ToArray()).ToArray();
            Assert.Equal(new[] { "1", "01-000042-007", "02", "Y60.02.黑" }, rows[0]);
            // With GAPOS "02", order 01 keeps only its 02 batch, while orders 02 and 06 have no
            // batch at that position and so keep the position with an empty yarn.
            Assert.Equal(new[] { "2", "02-000042-007", "02", "" }, rows[1]);
            Assert.Equal(new[] { "3", "06-000042-007", "02", "" }, rows[2]);
            Assert.Null(sheet.GetRow(5));
        }

        [Fact]
        public void PrintPrintsTheSavedWorkbookAndPreviewShowsExcel()
        {
            ExcelAgent printed = WriteReport("DirectPrint");
            // DirectPrint prints the saved day file once; both paths are made absolute before
            // comparing.
            Assert.Equal(new[] { Path.GetFullPath(dayFile) },
                Excel(printed).PrintedFiles.Select(Path.GetFullPath));
            Assert.False(Excel(printed).Visible);

            // OpenExcel leaves Excel visible.
            Assert.True(Excel(WriteReport("OpenExcel")).Visible);
        }

        [Fact]
        public void ASecondReportOnTheSameDayAddsItsSheetToTheSameFile()
        {
            WriteReport("JustExcel");
            HSSFWorkbook workbook = DayWorkbook();
            // Renaming the first report's sheet keeps the second report, which may run in the same
            // minute, from meeting a sheet of the same name.
            workbook.SetSheetName(workbook.NumberOfSheets - 1, "earlier");
            using (FileStream stream = File.Create(dayFile))
            {
                workbook.Write(stream);
            }

            WriteReport("JustExcel");

            workbook = DayWorkbook();
            // Index 0 is the sheet the file held besides the first report, index 1 the renamed
            // first report and index 2 the new one.
            Assert.Equal(3, workbook.NumberOfSheets);
            Assert.Equal("earlier", workbook.GetSheetName(1));
            // Cell 8 of the new sheet's first data row holds that row's order number.
            Assert.Equal("01-000042-007", workbook.GetSheetAt(2).GetRow(2).GetCell(8).StringCellValue);
        }
    }
}
