using System.Data;

namespace ReflectionStudio.Core.Database
{
    /// <summary>
    /// The report's DataSet: ABPOS holds the queried orders with the columns the jobs fill in,
    /// WASTAMM the article list. Query results merge into it.
    /// </summary>
    public class INTEXDataSet : DataSet
    {
        public INTEXDataSet()
        {
            DataTable tableABPOS = Tables.Add("ABPOS");
            // Columns written into a row that no query of that row returns: the filter row, the
            // enrichment of BAKAB45AV95Data and that of AB50AV95Data.
            foreach (string columnName in new string[] {
                "ABPAUFART", "ABPERLKZ", "ABPAUFKRS", "ABPAUFLFD", "ABPAUFPOS", "ABPZUGET", "ABPART", "LSNAME1",
                "VKPAUFKRS", "VKPAUFLFD", "VKPAUFPOS", "VKPAUFNUM", "KDKUNDNA", "ABARESQTY", "VKPMENGE1",
                "STDBATCHNO", "VKPWUTERM", "VKPNEUDAT", "BMBEM", "BEAMALENG", "ABEAMNO", "WBAUFKRS", "WBAUFLFD", "WBAUFPOS",
                "GPRODUCER", "GMETER", "GWARPYARNINFO", "FPRODUCER", "JSPENDDATE", "JSAENDDATE",
                "YPRODUCER", "YARNUSAGE", "SPRODUCER" })
            {
                tableABPOS.Columns.Add(columnName, typeof(string));
            }
            Tables.Add("WASTAMM");
        }

        public DataTable ABPOS
        {
            get { return Tables["ABPOS"]; }
        }

        public DataTable WASTAMM
        {
            get { return Tables["WASTAMM"]; }
        }
    }
}
