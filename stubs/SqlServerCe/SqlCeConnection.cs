// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact, Windows-only):
// opens the .sdf file as a SQLite database through Mono.Data.Sqlite.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString = "";
        private string dataSource = "";
        internal SqliteConnection Inner;

        public SqlCeConnection() { }

        /// <summary>
        /// "Data Source=...;Password=..." as SQL CE takes it. Backslashes in the path are made '/';
        /// the password is not used (the SQLite file is not encrypted).
        /// </summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                dataSource = "";
                foreach (string part in connectionString.Split(';'))
                {
                    int i = part.IndexOf('=');
                    if (i < 0) continue;
                    string key = part.Substring(0, i).Trim().Replace(" ", "").ToLowerInvariant();
                    if (key == "datasource")
                        dataSource = part.Substring(i + 1).Trim().Replace('\\', '/');
                }
            }
        }

        public override string DataSource { get { return dataSource; } }
        public override string Database { get { return dataSource; } }
        public override string ServerVersion { get { return "3.5.8080.0"; } }

        public override ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        /// <summary>
        /// Like SQL CE, a missing file is an error: it is never created here.
        /// </summary>
        public override void Open()
        {
            if (!IO.File.Exists(dataSource))
                throw new SqlCeException(string.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", dataSource));
            Inner = new SqliteConnection("Data Source=" + dataSource + ";FailIfMissing=True");
            Inner.Open();
        }

        public override void Close()
        {
            if (Inner != null)
            {
                Inner.Close();
                Inner.Dispose();
                Inner = null;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            command.Connection = this;
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Stand-in for SqlCeException: the error SQL CE raises, here carrying SQLite's.
    /// </summary>
    [Serializable]
    public class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message) { }
        public SqlCeException(string message, Exception inner) : base(message, inner) { }
    }
}
