/*
 * Checks that querying sizing orders and handing each row to background jobs through the event
 * dispatcher fills the rows with order, beam, producer and yarn data, and that progress arrives as
 * numbered status messages. QueryAndRunJobs loads the rows into the shared setUI and subscribes a
 * status handler. It also adds a global trace listener that stalls every job at its first trace
 * write, raises one UI message per row, releases the jobs and then waits for the message that
 * carries the final count. The facts then read the enriched rows, the GAAUF yarn table and the
 * message lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ReflectionStudio.Core.Database;
using ReflectionStudio.Core.Events;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new JobTests for each test, so every test starts with its own erp and an
        /// empty setUI.
        /// </summary>
        private readonly ErpDatabase erp = new ErpDatabase();
        private readonly INTEXDataSet setUI = new INTEXDataSet();

        /// <summary>
        /// Holds a job at its first trace line until every row is handed out, as a job on the ERP
        /// takes far longer than a hand-out; else a quick first job could close the batch at 1/1.
        /// </summary>
        private class HoldJobs : TraceListener
        {
            /// <summary>
            /// Once set, a ManualResetEvent stays signalled, so every later trace write from any
            /// job passes straight through.
            /// </summary>
            public readonly ManualResetEvent HandedOut = new ManualResetEvent(false);
            public override void Write(string message) { HandedOut.WaitOne(); }
            public override void WriteLine(string message) { HandedOut.WaitOne(); }
        }

        /// <summary>
        /// Queries as the query button does and hands each row to the background jobs as it does;
        /// returns the status messages up to the one that says the batch is finished.
        /// </summary>
        private List<string> QueryAndRunJobs(string krs)
        {
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy);
            // Clearing first makes total count only this query's rows;
            // ASecondQueryCountsItsJobsFromOne calls this method twice on the same setUI.
            setUI.Clear();
            setUI.Merge(data.LoadABPOS(erp.Filter(setUI, data, krs, "42", "7", false, "", "1234")));
            // total fixes the closing message: with three rows the handler waits for one ending in
            // 3/3, and earlier messages are only recorded.
            int total = setUI.ABPOS.Rows.Count;
            List<string> messages = new List<string>();
            ManualResetEvent finished = new ManualResetEvent(false);
            Action<string, StatusEventType> status = (message, type) =>
            {
                // Status events are raised from the job threads, so several may add to the list at
                // once.
                lock (messages)
                {
                    messages.Add(message);
                }
                if (message.EndsWith("完成" + total + "/" + total))
                {
                    finished.Set();
                }
            };
            // Subscribing before any row is raised keeps the first job's status from being lost.
            EventDispatcher.Instance.OnStatusChange += status;
            HoldJobs hold = new HoldJobs();
            // Trace.Listeners is shared by all threads, so each job blocks on its first Trace
            // write until HandedOut is set.
            Trace.Listeners.Add(hold);
            try
            {
                foreach (DataRow dr in setUI.ABPOS.Rows)
                {
                    EventDispatcher.Instance.RaiseUIMessage("BAKAB45AV95Data", dr, erp.OracleDB, erp.Proxy, setUI);
                }
                // Released only after the loop has raised every row, so total is reached by the
                // last job and not by an early one.
                hold.HandedOut.Set();
                // WaitOne returns false after 60 seconds without the final message, which fails
                // the test instead of hanging it.
                Assert.True(finished.WaitOne(TimeSpan.FromSeconds(60)));
            }
            finally
            {
                // Set again here so jobs stuck in a trace write are freed even when raising a row
                // throws; setting an already set event changes nothing.
                hold.HandedOut.Set();
                // The listener and the dispatcher are process-wide, so both are detached before
                // later tests run.
                Trace.Listeners.Remove(hold);
                EventDispatcher.Instance.OnStatusChange -= status;
            }
            return messages;
        }

        [Fact]
        public void QueriedRowsAreEnrichedInTheBackground()
        {
            List<string> messages = QueryAndRunJobs("");

            // Each message carries its own sequence number and the running count out of total, and
            // the list must match exactly in this order.
            Assert.Equal(new[] { "查询进展:[1] 完成1/3", "查询进展:[2] 完成2/3", "查询进展:[3] 完成3/3" }, messages);
            DataRow row = setUI.ABPOS.Rows[0];
            Assert.Equal("10-000100-001", row["VKPAUFNUM"]);
            Assert.Equal("华东纺织", row["KDKUNDNA"]);
            Assert.Equal("20261230", row["VKPWUTERM"]);
            Assert.Equal("20261101", row["VKPNEUDAT"]);
            Assert.Equal("B7", row["STDBATCHNO"]);
            Assert.Equal("950", row["BEAMALENG"]);
            Assert.Equal("2", row["ABEAMNO"]);
            // GPRODUCER joins producer names with newlines in no fixed order, so both sides are
            // sorted before comparing.
            Assert.Equal(new[] { "一织厂", "二织厂" }.OrderBy(name => name),
                row["GPRODUCER"].ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None).OrderBy(name => name));
            Assert.Equal("500", row["GMETER"]);
            Assert.Equal("共2色经纱，其中Y40.01.白总需求100kg,已留位30kg,已发纱50kg,已消耗10kg.待料@20kg", row["GWARPYARNINFO"]);
            // Converted to decimal so the check holds whatever numeric type the column uses.
            Assert.Equal(20261205m, Convert.ToDecimal(row["JSACTDATE"]));
            // GAAUF gets one row per yarn batch: two for order 01 and one for order 02.
            Assert.Equal(new[] { "01-000042-007", "01-000042-007", "02-000042-007" },
                setUI.Tables["GAAUF"].Rows.Cast<DataRow>().Select(dw => dw["ZUAUFNUM"].ToString()));
        }

        [Fact]
        public void WarpYarnSummaryAndCompletionDate()
        {
            // This overload is given setUI, and the GAAUF count checked below shows GetMATYARNINFO
            // writes its yarn rows there.
            BAKAB45AV95Data data = new BAKAB45AV95Data(erp.OracleDB, erp.Proxy, setUI);
            setUI.Merge(data.LoadABPOS(erp.Filter(setUI, data, "0", "42", "7", false, "", "1234")));
            DataRow waiting = setUI.ABPOS.Rows[0];
            DataRow complete = setUI.ABPOS.Rows[1];

            data.GetMATYARNINFO(waiting, waiting);
            data.GetMATYARNINFO(complete, complete);
            // A second call on the same order adds no yarn rows to setUI.
            data.GetMATYARNINFO(waiting, waiting);

            Assert.Equal("共2色经纱，其中Y40.01.白总需求100kg,已留位30kg,已发纱50kg,已消耗10kg.待料@20kg", waiting["GWARPYARNINFO"]);
            Assert.Equal(20261205m, Convert.ToDecimal(waiting["JSACTDATE"]));
            Assert.Equal(20261220m, Convert.ToDecimal(waiting["ABPLIEFDAT"]));
            Assert.Equal("原料OK。共1色经纱都已到位。", complete["GWARPYARNINFO"]);
            Assert.Equal(0m, Convert.ToDecimal(complete["JSACTDATE"]));
            Assert.Equal(0m, Convert.ToDecimal(complete["ABPLIEFDAT"]));
            // Two rows come from the waiting order and one from the complete order; the repeated
            // call adds none.
            Assert.Equal(3, setUI.Tables["GAAUF"].Rows.Count);
        }

        [Fact]
        public void ASecondQueryCountsItsJobsFromOne()
        {
            QueryAndRunJobs("");

            // The second query's filter leaves one row, so its only message must read 1/1 rather
            // than continue on from the first query's three jobs.
            Assert.Equal(new[] { "查询进展:[1] 完成1/1" }, QueryAndRunJobs("06"));
        }
    }
}
