// Stand-in for the report service client, which in production runs the project's SQL on the
// ERP's Oracle database. This one runs it on a SQLite database file through Mono.Data.Sqlite;
// a database without tables gets the stand-in schema intex.sql.
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        private readonly string connectionString;

        public IntexReptServBLClient(string databaseFile)
        {
            connectionString = "Data Source=" + databaseFile;
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'", connection);
                if (System.Convert.ToInt32(command.ExecuteScalar()) == 0)
                {
                    using (StreamReader schema = new StreamReader(
                        typeof(IntexReptServBLClient).Assembly.GetManifestResourceStream("intex.sql")))
                    {
                        command.CommandText = schema.ReadToEnd();
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs the SQL with its parameters bound by name and returns what it selects.
        /// </summary>
        public DataSet Query(string commandText, Dictionary<string, object> parameters)
        {
            DataSet dsResult = new DataSet();
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                SqliteCommand command = new SqliteCommand(commandText, connection);
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                new SqliteDataAdapter(command).Fill(dsResult);
            }
            // Like the ERP's NUMBER, a column without a declared type that holds numbers or only
            // nulls comes back as decimal, whatever its rows hold.
            DataSet dsTyped = dsResult.Clone();
            foreach (DataTable table in dsTyped.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    if (column.DataType == typeof(long) || column.DataType == typeof(double) || column.DataType == typeof(object))
                    {
                        column.DataType = typeof(decimal);
                    }
                }
                foreach (DataRow row in dsResult.Tables[table.TableName].Rows)
                {
                    table.Rows.Add(row.ItemArray);
                }
            }
            return dsTyped;
        }
    }
}
