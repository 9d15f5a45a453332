// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// The base of the readers of recovered Android databases, with the helpers they share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One SQLite file, opened on first use (read-only unless writable; writable creates a missing
    /// file) and closed by Dispose.
    /// </summary>
    public abstract class AndroidDB : IDisposable
    {
        protected readonly string path;
        /// <summary>The table that proves the file is the right database; null: any file will do.</summary>
        protected readonly string table;
        readonly bool writable;
        SqliteConnection conn;

        protected AndroidDB(string path, string table, bool writable)
        {
            this.path = path;
            this.table = table;
            this.writable = writable;
        }

        public bool Exists
        {
            get { return File.Exists(path) && (table == null || HasTable(table)); }
        }

        protected SqliteConnection Connection
        {
            get
            {
                if (conn == null)
                {
                    SqliteConnection opened = new SqliteConnection("Data Source=" + path + (writable ? string.Empty : ";Read Only=True"));
                    opened.Open();
                    conn = opened;
                }
                return conn;
            }
        }

        public void Dispose()
        {
            if (conn != null)
            {
                conn.Dispose();
                conn = null;
            }
        }

        protected bool HasTable(string name)
        {
            using (SqliteCommand cmd = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", Connection))
            {
                cmd.Parameters.AddWithValue("@name", name);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        protected HashSet<string> Columns(string name)
        {
            HashSet<string> cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA table_info(\"" + name.Replace("\"", "\"\"") + "\")", Connection))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    cols.Add(r.GetString(1));
            }
            return cols;
        }

        /// <summary>
        /// The column ("column" or "alias.column") if the table has it, otherwise NULL, so older
        /// schemas still read.
        /// </summary>
        protected static string Col(HashSet<string> cols, string column)
        {
            return cols.Contains(column.Substring(column.IndexOf('.') + 1)) ? column : "NULL";
        }

        protected static string Text(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i))
                return null;
            object value = r.GetValue(i);
            byte[] bytes = value as byte[];
            return bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected static long Long(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i))
                return 0;
            long value;
            return long.TryParse(Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture), out value) ? value : 0;
        }

        protected static double Double(SqliteDataReader r, int i)
        {
            return r.IsDBNull(i) ? 0 : r.GetDouble(i);
        }

        protected static byte[] Blob(SqliteDataReader r, int i)
        {
            return r.IsDBNull(i) ? null : r.GetValue(i) as byte[];
        }

        /// <summary>Milliseconds since 1970 (UTC) as local time; 0 is DateTime.MinValue.</summary>
        protected static DateTime FromMilliseconds(long ms)
        {
            if (ms <= 0)
                return DateTime.MinValue;
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
        }
    }
}
