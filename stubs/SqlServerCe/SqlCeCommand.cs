// Stand-in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact, Windows-only): runs the
// command on SQLite through Mono.Data.Sqlite, taking the T-SQL forms SQL CE takes (see
// SqlCeTranslator) and storing 'True'/'False' text sent to bit columns as 1/0, as SQL CE does.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText)
        {
            CommandText = commandText;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType is stored but never read, so the text always runs as SQL, whereas SQL CE
        /// also takes CommandType.TableDirect, where CommandText names a table.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlCeConnection Connection { get; set; }
        public new SqlCeParameterCollection Parameters { get { return parameters; } }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlCeConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            SqliteConnection inner = InnerConnection();
            if (SqlCeTranslator.IsAlterColumn(CommandText))
            {
                return Wrap(() => SqlCeTranslator.AlterColumn(inner, CommandText));
            }
            using (SqliteCommand command = Build(inner))
            {
                return Wrap(() => command.ExecuteNonQuery());
            }
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand command = Build(InnerConnection()))
            {
                return Wrap(() => command.ExecuteScalar());
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand command = Build(InnerConnection());
            return Wrap(() => command.ExecuteReader(behavior));
        }

        private SqliteConnection InnerConnection()
        {
            if (Connection == null || Connection.Inner == null)
                throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            return Connection.Inner;
        }

        private SqliteCommand Build(SqliteConnection inner)
        {
            SqliteCommand command = inner.CreateCommand();
            command.CommandText = SqlCeTranslator.Translate(CommandText);
            foreach (SqlCeParameter p in parameters)
            {
                object value = p.Value ?? DBNull.Value;
                string text = value as string;
                if (text != null && (text.Equals("True", StringComparison.OrdinalIgnoreCase) || text.Equals("False", StringComparison.OrdinalIgnoreCase))
                    && SqlCeTranslator.IsBitParameter(inner, CommandText, p.ParameterName))
                {
                    value = text.Equals("True", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                }
                // The SqlCeParameter's own DbType, Size and Direction are not passed on, and only
                // a DateTime value sets a type; SQL CE binds each parameter with the type it
                // declares.
                SqliteParameter sp = command.CreateParameter();
                sp.ParameterName = p.ParameterName;
                if (value is DateTime) sp.DbType = DbType.DateTime;
                sp.Value = value;
                command.Parameters.Add(sp);
            }
            return command;
        }

        private static T Wrap<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }
    }
}
