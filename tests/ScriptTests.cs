/*
 * Runs Script against workbooks in the test output folder, with two SQLite files in a fresh temp
 * directory for each test instance and ConnectionKey pointing at "Other", then checks the log and
 * the database contents. Because ConnectionManager is static, each constructor overwrites its
 * settings and Dispose must undo the log subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ExcelToSql
{
    public class ScriptTests : IDisposable
    {
        private readonly string directory = Directory.CreateTempSubdirectory().FullName;
        private readonly List<string> log = new List<string>();

        public ScriptTests()
        {
            // Legacy .xls files need the code-page encodings that ExcelDataReader uses to read
            // them.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ConnectionManager.ConnectionStringList = new Dictionary<string, string>
            {
                { "Default", "Data Source=" + Path.Combine(directory, "default.db") },
                { "Other", "Data Source=" + Path.Combine(directory, "other.db") },
            };
            ConnectionManager.ConnectionKey = "Other";
            ConnectionManager.ExcelLocalFolder = AppContext.BaseDirectory;
            ConnectionManager.PrefixSet("x_");
            ConnectionManager.Log += log.Add;
        }

        public void Dispose()
        {
            ConnectionManager.Log -= log.Add;
            // Pooled connections keep the database files open, which would make the directory
            // delete fail.
            SqliteConnection.ClearAllPools();
            Directory.Delete(directory, true);
        }

        [Fact]
        public void LogThisNamesTheSettings()
        {
            ConnectionManager.LogThis();

            var text = string.Join("\n", log);
            Assert.Contains("Other", text);
            Assert.Contains(ConnectionManager.ConnectionStringList["Other"], text);
            Assert.Contains(AppContext.BaseDirectory, text);
            Assert.Contains("x_", text);
        }

        [Fact]
        public void RunImportsEachSheetIntoTheChosenConnection()
        {
            Script.Run();

            // The row counts exclude each sheet's header row.
            Assert.Equal(new[] { "Begin", "x_People list: 2 rows", "x_Pets: 1 rows", "End" }, log);
            Assert.Equal(new object[] { "x_People list", "x_Pets" }, Query("Other", "SELECT name FROM sqlite_master ORDER BY name"));
            Assert.Equal(new object[] { "Name \"A\"", "Age" }, Query("Other", "SELECT name FROM pragma_table_info('x_People list')"));
            // Rows come back flattened in order. Bob's missing age was inserted as NULL, and
            // numbers come back as double.
            Assert.Equal(new object[] { "Ann", 30.0, "Bob", DBNull.Value }, Query("Other", "SELECT * FROM \"x_People list\""));
            // Default must stay empty, which shows that only the keyed connection was used.
            Assert.Empty(Query("Default", "SELECT name FROM sqlite_master"));
        }

        [Fact]
        public void SqlDropRemovesTheWorkbooksTablesAndKeepsOthers()
        {
            Script.Run();
            Query("Other", "CREATE TABLE keep (a)");

            Script.SqlDrop();

            // Only tables named after workbook sheets are dropped, so keep survives.
            Assert.Equal(new object[] { "keep" }, Query("Other", "SELECT name FROM sqlite_master"));
        }

        [Fact]
        public void RunOntoAnExistingTableThrowsAndLeavesNoTableOfThatRun()
        {
            Query("Other", "CREATE TABLE x_Pets (a)");

            // CREATE TABLE for x_Pets fails after x_People list was made in the same transaction,
            // so the rollback removes that table too.
            Assert.Throws<SqliteException>(() => Script.Run());

            Assert.Equal(new object[] { "x_Pets" }, Query("Other", "SELECT name FROM sqlite_master"));
        }

        /// <summary>
        /// Returns every column of every row in one row-major list. It is also used to run DDL,
        /// which yields no rows.
        /// </summary>
        private List<object> Query(string key, string sql)
        {
            var values = new List<object>();
            using (var connection = new SqliteConnection(ConnectionManager.ConnectionStringList[key]))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            values.Add(reader.GetValue(i));
                        }
                    }
                }
            }

            return values;
        }
    }
}
