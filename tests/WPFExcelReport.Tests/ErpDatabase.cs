/*
 * Creates a SQLite database in a new temporary folder through IntexReptServBLClient, whose
 * constructor loads the schema into the empty file, then fills it with fixed rows through
 * positional INSERT statements. Proxy runs the report queries on that file. OracleDB has an empty
 * connection string because BaseFunction only creates commands from it. Gb is the inverse of
 * BaseFunction's Decode, so names stored through it decode to the original Chinese. Filter builds
 * the zero-padded filter row. The assembly attribute makes xUnit run test collections one at a
 * time.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using ReflectionStudio.Core.Database;
using WPFExcelReport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// A database made by the report-service stand-in in a temporary folder, with the ERP data
    /// the tests rest on. Text is stored as the database gives it: Latin-1 characters carrying
    /// GB2312 bytes.
    /// </summary>
    public class ErpDatabase
    {
        /// <summary>
        /// A GUID-named folder gives every instance its own database file.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly OracleConnection OracleDB = new OracleConnection("");
        public readonly IntexReptServBLClient Proxy;
        private readonly string file;

        public ErpDatabase()
        {
            Directory.CreateDirectory(Folder);
            file = Path.Combine(Folder, "intex.db");
            // This must come before the inserts: the client creates the file and, finding no
            // tables, loads the schema they need.
            Proxy = new IntexReptServBLClient(file);
            // Sizing orders: 01, 02 and 06 match the query of the tests; the others are left out
            // by position, factory, order type and finished flag.
            Order("01", "000042", "007", "VW", "A100", "红色", 100000, 20261220, " ", "00001234");
            Order("02", "000042", "007", "VW", "A200", "蓝色", 50000, 20261221, " ", "00001234");
            Order("06", "000042", "007", "VW", "A300", "绿色", 40000, 20261222, " ", "00001234");
            // Each of the next four differs from a matching order in one field: position 008 here,
            // then factory 00009999 for 03, type DI for 04 and finished flag J for 05.
            Order("01", "000042", "008", "VW", "A100", "红色", 100000, 20261220, " ", "00001234");
            Order("03", "000042", "007", "VW", "A100", "红色", 100000, 20261220, " ", "00009999");
            Order("04", "000042", "007", "DI", "A100", "红色", 100000, 20261220, " ", "00001234");
            Order("05", "000042", "007", "VW", "A100", "红色", 100000, 20261220, "J", "00001234");
            // Orders linked to 01-000042-007: weaving (DI, PR), the reserved GP order.
            Order("20", "000200", "001", "DI", "F100", "白色", 30000, 20261215, " ", "W1");
            Order("21", "000201", "001", "PR", "F200", "白色", 20000, 20261216, " ", "W2");
            Order("22", "000202", "001", "GP", "G100", "白色", 10000, 20261210, " ", "W1");
            foreach (string krs in new[] { "01", "02", "06", "03", "04", "05" })
            {
                // Every sizing order gets an SZ step at its order's factory; 01 gets step number
                // 010, and the others get 020.
                Step(krs, "000042", "007", krs == "01" ? "010" : "020", "SZ", krs == "03" ? "00009999" : "00001234");
            }
            Step("01", "000042", "008", "010", "SZ", "00001234");
            Step("20", "000200", "001", "010", "WB", "W1");
            Step("21", "000201", "001", "010", "WB", "W2");
            // Factory names, keyed by the supplier codes the orders and steps use.
            Insert("LIEFDAT", "00", "00001234", "JS1", Gb("浆纱一厂"));
            Insert("LIEFDAT", "00", "00009999", "JS9", Gb("浆纱九厂"));
            Insert("LIEFDAT", "00", "W1", "WB1", Gb("一织厂"));
            Insert("LIEFDAT", "00", "W2", "WB2", Gb("二织厂"));
            Insert("LIEFDAT", "00", "Y01", "GA1", Gb("纱厂甲"));
            Insert("BSFARB", "00", "A100", "01", Gb("红色"), Gb("大红"));
            Insert("BSFARB", "00", "A200", "01", Gb("蓝色"), Gb("天蓝"));
            Insert("BSFARB", "00", "A300", "01", Gb("绿色"), Gb("草绿"));
            // Allocations of 01-000042-007: the sales order, DI, PR, GP and a VW order.
            Insert("ABAUFM", "00", "01", "000042", "007", "0001", "K", "10", "000100", "001", 100000);
            // Allocations 0002 and 0003 point at DI order 20-000200-001 and PR order
            // 21-000201-001, so GetReservedOrder puts one entry in each list.
            Insert("ABAUFM", "00", "01", "000042", "007", "0002", "D", "20", "000200", "001", 30000);
            Insert("ABAUFM", "00", "01", "000042", "007", "0003", "D", "21", "000201", "001", 20000);
            // The GP and VW targets, 22-000202-001 and 06-000042-007, stay in the result but enter
            // neither list.
            Insert("ABAUFM", "00", "01", "000042", "007", "0004", "D", "22", "000202", "001", 10000);
            Insert("ABAUFM", "00", "01", "000042", "007", "0005", "D", "06", "000042", "007", 10000);
            // Sales order position 10-000100-001 of allocation 0001, with customer C01: the rows
            // GetVKPOS joins.
            Insert("VKPOS", "00", "10", "000100", "001", "C01", 200000, 20261230, 20261101, "B7");
            Insert("KDSTAMM", "00", "C01", Gb("华东纺织"));
            Insert("BABST", "01", "000042", "007", Gb("好"), 4800, 4800, "B", "000001");
            Insert("BABST", "01", "000042", "007", Gb("好"), 4700, 4700, "B", "000002");
            Insert("BABEW", "01", "000042", "007");
            // Warp yarn: order 01 waits for 20 kg of Y40, order 02 has all its yarn.
            Insert("GAAUF", "01", "000042", "007", "01", "713", "S", "Y40", "01", Gb("白"), 10000, 0, 3000, 0, 5000, 1000, 0);
            Insert("GAAUF", "01", "000042", "007", "02", "713", "S", "Y60", "02", Gb("黑"), 8000, 0, 0, 0, 8000, 0, 0);
            Insert("GAAUF", "02", "000042", "007", "01", "713", "S", "Y60", "02", Gb("黑"), 8000, 0, 0, 0, 8000, 0, 0);
            Insert("GSCOLOR", "Y40", "01", Gb("白"), Gb("本白"));
            Insert("GSDAT", "00", "Y40", "01", 400000, "H1");
            Insert("ZUTEI", "01", "000042", "007", "01", "P1", Gb("甲"));
            Insert("GPDAT", "P1", "Y01");
            // Only mandant 00 rows reach GetWASTAMM, so A900 of mandant 01 is left out.
            Insert("WASTAMM", "00", "A100", "01", Gb("府绸"));
            Insert("WASTAMM", "01", "A900", "01", Gb("别的"));
        }

        /// <summary>
        /// Chinese text as the database gives it.
        /// </summary>
        public static string Gb(string text)
        {
            // Each GB2312 byte becomes one Latin-1 character, so a Chinese character takes two
            // characters here and Decode reverses it.
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text));
        }

        /// <summary>
        /// Stores the quantity and a fifth of it (e.g. 100000 and 20000), with mandant 00, variant
        /// 01 and fixed dates besides the delivery date.
        /// </summary>
        private void Order(string krs, string lfd, string pos, string art, string article, string colour,
            int quantity, int delivery, string finished, string supplier)
        {
            Insert("ABPOS", "00", krs, lfd, pos, art, article, "01", Gb(colour), quantity, 0, quantity / 5,
                20261101, delivery, 20261201, 20261210, finished, 20261211, 20261101, supplier);
        }

        private void Step(string krs, string lfd, string pos, string step, string operation, string supplier)
        {
            // Only step 010 gets a date; any other step stores 0.
            Insert("ABFOLGE", "00", krs, lfd, pos, step, operation, "N", supplier, step == "010" ? 20261205 : 0);
        }

        /// <summary>
        /// Each statement opens its own connection. Values bind in order as p0, p1 and so on, and
        /// the SQL must name them :p0, :p1.
        /// </summary>
        public void Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                SqliteCommand command = new SqliteCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        private void Insert(string table, params object[] values)
        {
            string[] names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                names[i] = ":p" + i;
            }
            // Values follow the table's column order, so a call must give every column. For
            // example, Insert("GPDAT", "P1", "Y01") runs INSERT INTO GPDAT VALUES (:p0,:p1).
            Execute("INSERT INTO " + table + " VALUES (" + string.Join(",", names) + ")", values);
        }

        /// <summary>
        /// The filter row as the query button fills it.
        /// </summary>
        public DataRow Filter(INTEXDataSet setUI, BaseFunction data, string krs, string lfd, string pos,
            bool finished, string article, string factory)
        {
            // NewRow gives the row INTEXDataSet's ABPOS columns, but the row is not added to the
            // table.
            DataRow dwUIABPOS = setUI.ABPOS.NewRow();
            dwUIABPOS["ABPAUFART"] = "VW";
            // Flag "J" marks finished orders and a single space the others, the same values the
            // orders store.
            dwUIABPOS["ABPERLKZ"] = finished ? "J" : " ";
            dwUIABPOS["ABPAUFKRS"] = krs;
            // Padding applies only to non-empty input: lfd "42" gives "000042", pos "7" gives
            // "007" and factory "1234" gives "00001234"; empty input stays empty.
            dwUIABPOS["ABPAUFLFD"] = lfd.Length > 0 ? data.Right("000000" + lfd, 6) : "";
            dwUIABPOS["ABPAUFPOS"] = pos.Length > 0 ? data.Right("000" + pos, 3) : "";
            dwUIABPOS["ABPZUGET"] = "0";
            dwUIABPOS["ABPART"] = article;
            dwUIABPOS["LSNAME1"] = factory.Length > 0 ? data.Right("00000000" + factory, 8) : "";
            return dwUIABPOS;
        }
    }
}
