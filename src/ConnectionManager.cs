/*
 * Holds the process-wide settings that Script reads on each call: a connection-string map loaded
 * from application configuration, the key that picks one entry, the workbook folder and a
 * table-name prefix. It also carries a log event that Script and LogThis raise.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ExcelToSql
{
    public static class ConnectionManager
    {
        public static event Action<string> Log;

        public static string ConnectionKey { get; set; }

        public static Dictionary<string, string> ConnectionStringList { get; set; } =
            ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>()
                .ToDictionary(x => x.Name, x => x.ConnectionString);

        public static string ExcelLocalFolder { get; set; }

        public static string Prefix { get; private set; }

        public static void PrefixSet(string value)
        {
            Prefix = value;
        }

        public static void OnLog(string text)
        {
            Log?.Invoke(text);
        }

        public static void LogThis()
        {
            // Throws if ConnectionKey is null or is not a key in the map.
            OnLog("Connection: " + ConnectionKey + " = " + ConnectionStringList[ConnectionKey]);
            OnLog("Folder: " + ExcelLocalFolder);
            OnLog("Prefix: " + Prefix);
        }
    }
}
