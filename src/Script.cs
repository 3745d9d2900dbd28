/*
 * Loads every sheet of every workbook in ExcelLocalFolder into SQLite tables named Prefix plus the
 * sheet name, or drops those tables. Run and SqlDrop both open the connection chosen by
 * ConnectionKey and pass each sheet reader to a callback through ForEachSheet. Run takes a sheet's
 * first row as column names and each later row as one inserted record, all inside a single
 * transaction.
 */
using System;
using System.IO;
using System.Linq;
using ExcelDataReader;
using Microsoft.Data.Sqlite;

namespace ExcelToSql
{
    public static class Script
    {
        public static void Run()
        {
            ConnectionManager.OnLog("Begin");
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                // If any sheet fails, Commit is never reached, so disposing the transaction rolls
                // back every table of this run, including those from earlier sheets.
                ForEachSheet(reader =>
                {
                    // A sheet with no rows gets no table.
                    if (!reader.Read())
                    {
                        return;
                    }

                    var table = ConnectionManager.Prefix + reader.Name;
                    var columns = Enumerable.Range(0, reader.FieldCount)
                        .Select(i => Quote(Convert.ToString(reader.GetValue(i))));
                    var parameters = Enumerable.Range(0, reader.FieldCount).Select(i => "$p" + i);
                    Execute(connection, "CREATE TABLE " + Quote(table) + " (" + string.Join(", ", columns) + ")");
                    var count = 0;
                    using (var insert = connection.CreateCommand())
                    {
                        // One command is reused for all rows, with its parameters rebuilt for each
                        // row. For example, a sheet with a header and two rows logs "x_People
                        // list: 2 rows".
                        insert.CommandText = "INSERT INTO " + Quote(table) + " VALUES (" + string.Join(", ", parameters) + ")";
                        while (reader.Read())
                        {
                            insert.Parameters.Clear();
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                // Null cells are stored as SQL NULL.
                                insert.Parameters.AddWithValue("$p" + i, reader.GetValue(i) ?? DBNull.Value);
                            }

                            insert.ExecuteNonQuery();
                            count++;
                        }
                    }

                    ConnectionManager.OnLog(table + ": " + count + " rows");
                });
                transaction.Commit();
            }

            ConnectionManager.OnLog("End");
        }

        public static void SqlDrop()
        {
            using (var connection = Open())
            {
                ForEachSheet(reader =>
                {
                    // No rows are read here, so an empty sheet that Run skipped still gets a DROP,
                    // and IF EXISTS makes that harmless.
                    var table = ConnectionManager.Prefix + reader.Name;
                    Execute(connection, "DROP TABLE IF EXISTS " + Quote(table));
                    ConnectionManager.OnLog(table);
                });
            }
        }

        private static SqliteConnection Open()
        {
            var connection = new SqliteConnection(ConnectionManager.ConnectionStringList[ConnectionManager.ConnectionKey]);
            connection.Open();
            return connection;
        }

        private static void ForEachSheet(Action<IExcelDataReader> action)
        {
            foreach (var file in Directory.GetFiles(ConnectionManager.ExcelLocalFolder, "*.xls*"))
            {
                using (var stream = File.OpenRead(file))
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    // The reader starts on the first sheet, so the callback runs before NextResult
                    // advances.
                    do
                    {
                        action(reader);
                    }
                    while (reader.NextResult());
                }
            }
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static string Quote(string name)
        {
            // Doubles embedded quotes so that any sheet or header text becomes a single
            // identifier: Name "A" becomes "Name ""A""".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
