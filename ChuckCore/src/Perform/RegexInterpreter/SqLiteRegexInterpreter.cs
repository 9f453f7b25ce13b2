using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ChuckCore.Perform.Sqlite;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans tables of an SQLite database file. The regex is matched, ignoring case, against the
    /// names of the database's own tables; the rows of the matching tables are the entries, and
    /// replacing deletes them.
    /// </summary>
    public class SqLiteRegexInterpreter : IRegexInterpreter
    {
        private readonly FileInfo _file;
        private readonly Regex _regex;
        private int _entriesCount;

        public SqLiteRegexInterpreter(FileInfo file, string regex)
        {
            _file = file;
            _regex = new Regex(regex, RegexOptions.IgnoreCase);
        }

        public string GetReplacedText(string text)
        {
            WithDatabase((helper, con) =>
            {
                foreach (var table in GetMatchingTables(helper, con))
                {
                    using (var command = new SQLiteCommand("DELETE FROM " + Quote(table), con))
                    {
                        helper.ExecuteNonQuery(command);
                    }
                }
                return 0L;
            });
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = (int) WithDatabase((helper, con) =>
                GetMatchingTables(helper, con).Sum(table => Scalar(con, "SELECT COUNT(*) FROM " + Quote(table))));
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            return _entriesCount;
        }

        /// <summary>
        /// The stored length of every column of every row in the matching tables.
        /// </summary>
        public long GetDataSize(string content)
        {
            return WithDatabase((helper, con) => GetMatchingTables(helper, con).Sum(table =>
            {
                var columns = new List<string>();
                using (var command = new SQLiteCommand("PRAGMA table_info(" + Quote(table) + ")", con))
                using (var reader = helper.ExecuteReader(command))
                {
                    while (reader != null && reader.Read())
                        columns.Add(reader["name"].ToString());
                }
                if (columns.Count == 0)
                    return 0L;
                var lengths = string.Join(" + ", columns.Select(column => "IFNULL(LENGTH(CAST(" + Quote(column) + " AS BLOB)), 0)"));
                return Scalar(con, "SELECT SUM(" + lengths + ") FROM " + Quote(table));
            }));
        }

        private long WithDatabase(Func<SqLiteHelper, SQLiteConnection, long> work)
        {
            using (var helper = new SqLiteHelper())
            {
                var con = helper.OpenConnectionToFile(_file);
                return work(helper, con);
            }
        }

        private List<string> GetMatchingTables(SqLiteHelper helper, SQLiteConnection con)
        {
            var tables = new List<string>();
            using (var command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", con))
            using (var reader = helper.ExecuteReader(command))
            {
                while (reader != null && reader.Read())
                {
                    var name = reader.GetString(0);
                    if (_regex.IsMatch(name))
                        tables.Add(name);
                }
            }
            return tables;
        }

        private static long Scalar(SQLiteConnection con, string sql)
        {
            using (var command = new SQLiteCommand(sql, con))
            {
                var result = command.ExecuteScalar();
                return result == null || result is DBNull ? 0 : Convert.ToInt64(result);
            }
        }

        /// <summary>
        /// Table and column names come from the database itself and cannot be parameters, so they
        /// are quoted as SQL identifiers.
        /// </summary>
        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
