using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace Guardian.Shared
{
    /// <summary>
    /// Base for the storage backends; Get() hands out one shared instance, while Get(directoryPath)
    /// opens a new one each time it is called.
    /// </summary>
    public abstract class Database
    {
        // último arquivo de banco utilizado
        protected string filePath;
        public string FilePath { get { return this.filePath; } set { this.filePath = value; } }
        // senha para esse arquivo
        protected string password;
        public string Password { get { return this.password; } set { this.password = value; } }
        /**
         * Escapa valores que serão inseridos/atualizados em sql. Se tivermos que mudar de banco de dados, é aí que precisa mudar.
         * */
        public virtual string Escape(string data)
        {
            // O SQL Server Compact não usa barra invertida como escape: a aspa simples é dobrada,
            // e os outros caracteres ficam como estão.
            data = data.Replace("'", "''");
            return data;
        }

        protected static Database singletone;
        public static Database Get(string directoryPath)
        {
            // Always opens printscout.sdf in the given folder, whatever the folder holds.
            return new SQLServerCompactDatabase(directoryPath + "\\printscout.sdf", "DATABASE_PASSWORD_PLACEHOLDER");
        }
        /// <summary>
        /// Call this before the first Get() to point the shared instance at another folder; calling
        /// it later replaces the instance for callers that ask again.
        /// </summary>
        public static void ConfigureSingletone(string filePath)
        {
            Database.singletone = Database.Get(filePath);
        }
        public static Database Get()
        {
            if (singletone == null)
            {
                // By default the database sits next to the executable.
                singletone = Get(System.Windows.Forms.Application.StartupPath);
            }
            return singletone;
        }
        /**
         * Cria e abre conexão com o servidor
         * */
        protected abstract System.Data.Common.DbConnection Connect();
        /**
         * Fecha e destroi conexão com o servidor
         * */
        protected abstract void Disconnect(System.Data.Common.DbConnection connection);
        /**
         * Executa sql, retornando o número de linhas existentes
         * */
        public abstract int ExecuteSql(string sql);
        public abstract int ExecuteSql(System.Data.IDbCommand command);
        /**
         * Executa sql
         * */
        public abstract System.Data.DataSet ExecuteSqlToDataSet(string sql);
        /**
         * Executa sql
         * */
        public abstract System.Data.DataSet ExecuteSqlToDataSet(System.Data.IDbCommand command);
        public abstract object ExecuteScalar(string sql);
        public abstract object ExecuteScalar(System.Data.IDbCommand command);
        public abstract IDbDataParameter GetParameter(IDbCommand command, string name, string value);
        public abstract IDbDataParameter GetParameter(IDbCommand command, string name, DateTime value);
        public abstract IDbCommand GetCommand();
    }
}
