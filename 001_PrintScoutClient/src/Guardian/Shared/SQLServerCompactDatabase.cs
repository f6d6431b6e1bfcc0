/*
 * Runs SQL against a SQL Server Compact database file, opening a new connection for each call.
 * Each string overload wraps the text in a SqlCeCommand and forwards it to the matching IDbCommand
 * overload. That overload locks syncRoot, opens a connection with Connect, binds it to the
 * command, runs the command and closes the connection through Disconnect in a finally block.
 * Commands from GetCommand and parameters from GetParameter are SqlCe types, which the executing
 * methods need because they cast to SqlCeCommand and SqlCeConnection.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;

namespace Guardian.Shared
{
    public class SQLServerCompactDatabase : Database
    {
        /// <summary>
        /// Shared by the three executing methods, so at most one command runs on this instance at a
        /// time, each on its own connection.
        /// </summary>
        private object syncRoot = new Object();

        public SQLServerCompactDatabase(string filePath, string password)
        {
            this.FilePath = filePath;
            this.Password = password;
        }

        protected override System.Data.Common.DbConnection Connect()
        {
            SqlCeConnection CeConn = new SqlCeConnection();
            // The connection string is built from the stored file path and password on every call,
            // so no connection outlives a single command.
            CeConn.ConnectionString = "DataSource=" + this.filePath + ";Password=" + this.password;
            CeConn.Open();
            return CeConn;
        }

        /// <summary>
        /// Close errors are swallowed, so a failure here cannot replace the result or the exception
        /// of the command that ran in the try block.
        /// </summary>
        protected override void Disconnect(System.Data.Common.DbConnection connection)
        {
            try
            {
                if (connection != null) connection.Close();
            }
            catch { }
        }

        public override int ExecuteSql(string sql)
        {
            SqlCeCommand command = new SqlCeCommand(sql);
            return this.ExecuteSql(command);
        }

        public override DataSet ExecuteSqlToDataSet(string sql)
        {
            SqlCeCommand command = new SqlCeCommand(sql);
            return this.ExecuteSqlToDataSet(command);
        }

        public override DataSet ExecuteSqlToDataSet(IDbCommand command)
        {
            lock (syncRoot)
            {
                DataSet dataSet = new DataSet();
                SqlCeConnection conn = null;
                try
                {
                    // Connect and the casts run inside the try block. If either throws, conn may
                    // still be null, and Disconnect skips the Close call in that case.
                    conn = (SqlCeConnection)Connect();
                    command.Connection = conn;

                    SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                    dataAdapter.SelectCommand = (SqlCeCommand)command;

                    // Fill loads every result set of the SelectCommand into dataSet, which is
                    // returned after the finally block has closed the connection.
                    dataAdapter.Fill(dataSet);
                }
                finally
                {
                    Disconnect(conn);
                }
                return dataSet;
            }
        }

        public override object ExecuteScalar(string sql)
        {
            SqlCeCommand command = new SqlCeCommand(sql);
            return this.ExecuteScalar(command);
        }

        public override object ExecuteScalar(IDbCommand command)
        {
            lock (syncRoot)
            {
                object result = null;
                SqlCeConnection conn = null;
                try
                {
                    conn = (SqlCeConnection)Connect();
                    command.Connection = conn;
                    result = command.ExecuteScalar();
                }
                finally
                {
                    Disconnect(conn);
                }
                return result;
            }
        }

        public override int ExecuteSql(IDbCommand command)
        {
            lock (syncRoot)
            {
                int result = 0;
                SqlCeConnection conn = null;
                try
                {
                    conn = (SqlCeConnection)Connect();
                    command.Connection = conn;
                    result = command.ExecuteNonQuery();
                }
                finally
                {
                    Disconnect(conn);
                }
                return result;
            }
        }

        public override IDbCommand GetCommand()
        {
            IDbCommand command = new SqlCeCommand();
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }

        public override IDbDataParameter GetParameter(IDbCommand command, string name, string value)
        {
            SqlCeParameter parameter = (SqlCeParameter)command.CreateParameter();
            parameter.ParameterName = name;
            // A null string is sent as DBNull.Value, so the column receives SQL NULL.
            if (value == null)
                parameter.Value = DBNull.Value;
            else
                parameter.Value = value;

            return parameter;
        }

        public override IDbDataParameter GetParameter(IDbCommand command, string name, DateTime value)
        {
            SqlCeParameter parameter = (SqlCeParameter)command.CreateParameter();
            // DateTime.MinValue is replaced with 1 January 2000 before binding, so an unset date
            // is stored as that day. MinValue itself lies below the SQL DateTime range, which
            // starts in 1753.
            if (value == DateTime.MinValue)
                value = new DateTime(2000, 1, 1);

            parameter.ParameterName = name;
            parameter.SqlDbType = SqlDbType.DateTime;
            parameter.Value = value;
            return parameter;
        }
    }
}
