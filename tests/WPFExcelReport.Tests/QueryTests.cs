/*
 * Exercises the report's query methods against the test database. These cover the factory's open
 * order list, the client's articles, beam totals against the ordered quantity, and reserved orders
 * with an optional order-number filter. They also cover the instruction-sheet enrichment done by
 * AB50AV95Data, and a query that fails. Most tests build a filter with erp.Filter, merge the
 * result into setUI and then enrich a single row in place.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using ReflectionStudio.Core.Database;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class QueryTests
    {
        private readonly ErpDatabase erp = new ErpDatabase();
        private readonly INTEXDataSet setUI = new INTEXDataSet();

        [Fact]
        public void OrderQueryReturnsTheOpenSizingOrdersOfTheFactory()
        {
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy);
            // An empty first filter value returns all three open orders, listed in order-number
            // order.
            setUI.Merge(data.LoadABPOS(erp.Filter(setUI, data, "", "42", "7", false, "", "1234")));

            Assert.Equal(new[] { "01-000042-007", "02-000042-007", "06-000042-007" },
                setUI.ABPOS.Rows.Cast<DataRow>().Select(dw => dw["VWORDERNUM"].ToString()));
            DataRow row = setUI.ABPOS.Rows[0];
            Assert.Equal("红色", row["ABPFARBE"]);
            Assert.Equal("浆纱一厂", row["SPRODUCER"]);
            Assert.Equal("大红", row["BSFBEZ"]);
            Assert.Equal("A100-红色-01", row["ARTICLE"]);
            Assert.Equal(1000m, Convert.ToDecimal(row["ABPSOLLMENGE1"]));
            Assert.Equal(200m, Convert.ToDecimal(row["ABPSOLLMENGE8"]));
            Assert.Equal(20261205m, Convert.ToDecimal(row["JSACTDATE"]));
            // The second order, 02, has no actual date and reads as 0.
            Assert.Equal(0m, Convert.ToDecimal(setUI.ABPOS.Rows[1]["JSACTDATE"]));
        }

        [Fact]
        public void ArticleListHoldsTheArticlesOfTheClient()
        {
            // GetWASTAMM is called with null and returns a DataSet that is merged into setUI's
            // WASTAMM table.
            setUI.Merge(new BAKAB45AV95Data(erp.OracleDB, erp.Proxy).GetWASTAMM(null));

            DataRow article = Assert.Single(setUI.WASTAMM.Rows.Cast<DataRow>());
            Assert.Equal("A100", article["WAART"]);
            Assert.Equal("府绸", article["WABEZ"]);
        }

        [Fact]
        public void BeamsAreSummedAndComparedWithTheOrderQuantity()
        {
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy);
            // Filter value "01" narrows the query to order 01, so Assert.Single below fails on any
            // other row count.
            setUI.Merge(data.GetABPOS(erp.Filter(setUI, data, "01", "42", "7", false, "", "")));
            DataRow row = Assert.Single(setUI.ABPOS.Rows.Cast<DataRow>());

            // The row is passed as both arguments, and the beam results are written back into it.
            data.GetBABST(row, row);

            Assert.Equal("好", row["BMBEM"]);
            Assert.Equal("950", row["BEAMALENG"]);
            Assert.Equal("2", row["ABEAMNO"]);
            // Order 01 asks for 1000 (its ABPSOLLMENGE1) and its two beams total 950, so the
            // difference is 1000 - 950 = 50.
            Assert.Equal(50m, Convert.ToDecimal(row["VWBEAMDIFF"]));
            // The difference as a percentage of the ordered quantity: 50 / 1000 = 5%.
            Assert.Equal(5m, Convert.ToDecimal(row["VWBEAMDIFPEC"]));
        }

        [Fact]
        public void ReservedOrdersGiveTheGPDatesAndTheDIAndPRLists()
        {
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy);
            // The row is never added to the table; the three key columns are all that
            // GetReservedOrder reads from it here.
            DataRow row = setUI.ABPOS.NewRow();
            row["ABPAUFKRS"] = "01";
            row["ABPAUFLFD"] = "000042";
            row["ABPAUFPOS"] = "007";
            ArrayList listDIOrder = new ArrayList();
            ArrayList listPROrder = new ArrayList();

            // Besides filling the two lists, the call writes the GP end dates into the row.
            data.GetReservedOrder(row, ref listDIOrder, ref listPROrder);

            Assert.Equal("20261210", row["JSPENDDATE"]);
            Assert.Equal("20261211", row["JSAENDDATE"]);
            Assert.Equal(new object[] { "20-000200-001" }, listDIOrder.ToArray());
            Assert.Equal(new object[] { "21-000201-001" }, listPROrder.ToArray());

            // An order number keeps only the orders whose number contains it.
            listDIOrder.Clear();
            // Both lists are emptied so the filtered call's result is checked on its own.
            listPROrder.Clear();
            // Filtering on "000201" drops the DI order and keeps the PR order, whose number
            // contains it.
            data.GetReservedOrder(row, ref listDIOrder, ref listPROrder, "000201");
            Assert.Empty(listDIOrder);
            Assert.Equal(new object[] { "21-000201-001" }, listPROrder.ToArray());
        }

        [Fact]
        public void SizingInstructionSheetGetsProducersYarnUsageAndRawYarn()
        {
            AB50AV95Data data = new AB50AV95Data(erp.OracleDB, erp.Proxy);
            setUI.Merge(data.GetABPOS(erp.Filter(setUI, data, "01", "42", "7", false, "", "")));
            DataRow row = Assert.Single(setUI.ABPOS.Rows.Cast<DataRow>());

            // A single call fills the yarn and sizing producers, the weaving producers, the yarn
            // usage per warp and weft, and the warp yarn summary.
            data.BuildABPOS(row);

            Assert.Equal("浆纱一厂", row["YPRODUCER"]);
            Assert.Equal("浆纱一厂", row["SPRODUCER"]);
            Assert.Equal(new[] { "一织厂", "二织厂" }.OrderBy(name => name),
                row["GPRODUCER"].ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None).OrderBy(name => name));
            // Usage lines are newline-separated in no fixed order, so both sides are sorted.
            Assert.Equal(new[] { "纬纱:20", "纬纱:30", "经纱:10" }.OrderBy(use => use),
                row["YARNUSAGE"].ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None).OrderBy(use => use));
            Assert.Equal("共2原纱，其中Y40.01.白总需求100kg,已留位30kg,已发纱50kg,已消耗10kg.待料@20kg", row["GWARPYARNINFO"]);
        }

        [Fact]
        public void AFailingQueryGivesAnEmptyDataSet()
        {
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy);
            DataRow row = setUI.ABPOS.NewRow();
            row["ABPAUFKRS"] = "01";
            // Dropping BABST makes GetBABST's query fail.
            erp.Execute("DROP TABLE BABST");

            // The failure comes back as a DataSet without tables instead of an exception, and the
            // row is left unchanged.
            Assert.Empty(data.GetBABST(row, row).Tables);
            Assert.Equal(DBNull.Value, row["BEAMALENG"]);
        }
    }
}
