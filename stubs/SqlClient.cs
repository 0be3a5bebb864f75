// Stand-in for SQL Server and its client (System.Data.SqlClient), which cannot be had here: the
// data is kept in SQLite through Microsoft.Data.Sqlite. A connection string with AttachDbFilename
// opens that file; one without it is the server itself, whose list of databases (sys.databases)
// is kept in sqlserver-master.db in the temp folder. Only the members the program calls are here.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient {
    public class SqlConnection {
        internal SqliteConnection sqlite;
        internal bool isServer;

        public SqlConnection() {}
        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        public SqlCommand CreateCommand() { return new SqlCommand(null, this); }

        /// <summary>
        /// The database file must exist already, as SQL Server needs it to attach it.
        /// </summary>
        public void Open() {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            isServer = !builder.TryGetValue("AttachDbFilename", out object file);
            string path = isServer ? Path.Combine(Path.GetTempPath(), "sqlserver-master.db") : file.ToString();
            sqlite = open(path, isServer ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite);
            if (isServer) {
                new SqliteCommand("CREATE TABLE IF NOT EXISTS databases(name TEXT PRIMARY KEY, filename TEXT)", sqlite).ExecuteNonQuery();
            }
        }

        public void Close() {
            if (sqlite != null) sqlite.Close();
        }

        internal static SqliteConnection open(string path, SqliteOpenMode mode) {
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }
    }

    public class SqlCommand {
        SqliteCommand command = new SqliteCommand();

        public SqlCommand(string commandText, SqlConnection connection) {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public SqliteParameterCollection Parameters { get { return command.Parameters; } }

        public int ExecuteNonQuery() {
            prepare();
            return Connection.isServer ? server() : command.ExecuteNonQuery();
        }

        public DbDataReader ExecuteReader() {
            prepare();
            return command.ExecuteReader();
        }

        /// <summary>
        /// Reads the T-SQL as SQLite reads it: no schema name, no (max) lengths, no filegroup.
        /// </summary>
        void prepare() {
            if (Connection == null || Connection.sqlite == null || Connection.sqlite.State != ConnectionState.Open) {
                throw new InvalidOperationException("The command needs an open connection.");
            }
            command.Connection = Connection.sqlite;
            command.CommandText = Regex.Replace(CommandText, @"\[dbo\]\.|\(max\)|\bON \[PRIMARY\]", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The server's own statements: the drop of a registered database, CREATE DATABASE and
        /// ALTER DATABASE, which has nothing to do here.
        /// </summary>
        int server() {
            Match drop = Regex.Match(CommandText, @"sys\.databases\s+WHERE name = N'((?:[^']|'')*)'\s*\)\s*DROP DATABASE", RegexOptions.IgnoreCase);
            Match create = Regex.Match(CommandText, @"^\s*CREATE DATABASE\s+\[((?:[^\]]|\]\])*)\].*FILENAME = '((?:[^']|'')*)'", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (drop.Success) {
                SqliteCommand find = new SqliteCommand("DELETE FROM databases WHERE name=@name RETURNING filename", Connection.sqlite);
                find.Parameters.AddWithValue("@name", drop.Groups[1].Value.Replace("''", "'"));
                object filename = find.ExecuteScalar();
                if (filename != null) File.Delete(filename.ToString());
            } else if (create.Success) {
                string filename = create.Groups[2].Value.Replace("''", "'");
                SqliteCommand add = new SqliteCommand("INSERT INTO databases(name, filename) VALUES(@name, @filename)", Connection.sqlite);
                add.Parameters.AddWithValue("@name", create.Groups[1].Value.Replace("]]", "]"));
                add.Parameters.AddWithValue("@filename", filename);
                add.ExecuteNonQuery();
                SqlConnection.open(filename, SqliteOpenMode.ReadWriteCreate).Close();
            } else if (!Regex.IsMatch(CommandText, @"^\s*ALTER DATABASE", RegexOptions.IgnoreCase)) {
                throw new NotSupportedException("The SQL Server stand-in does not know this statement: " + CommandText);
            }
            return -1;
        }
    }
}
