using System;
using System.Collections.Generic;
using System.Data;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// Base of the classes that keep one row of a table. Save runs SaveImplementation holding the
    /// saves lock, so BlockSaves stops every other thread's saves until ReleaseSaves.
    /// </summary>
    public abstract class Dao
    {
        /// <summary>
        /// Lock taken by every Save and by BlockSaves (a Monitor, so the thread that blocked can
        /// still save, and ReleaseSaves from a thread that holds nothing throws).
        /// </summary>
        private static object savesLock = new object();

        protected Database database;
        private string tableName;

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public Dao(Database database)
        {
            this.database = database;
        }

        public Dao(DataRow row, Database database)
        {
            this.database = database;
        }

        public void Save()
        {
            lock (savesLock)
            {
                SaveImplementation();
            }
        }

        protected abstract void SaveImplementation();

        public abstract void Delete();

        public abstract List<Dao> Get(string filter, string orderBy);

        /// <summary>
        /// Maior id da tabela. On an empty table it returns 0 when zeroIfEmpty, otherwise throws
        /// (after an insert the row is there, so the new IDENTITY id is the highest one).
        /// </summary>
        public int GetMaxId(bool zeroIfEmpty)
        {
            object max;
            try
            {
                string sql = "SELECT MAX(id) FROM " + TableName + ";";
                max = database.ExecuteScalar(sql);
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }
            if (max == null || max == DBNull.Value)
            {
                if (zeroIfEmpty)
                {
                    return 0;
                }
                throw new ReadDatabaseException(string.Format("Tabela {0} vazia.", TableName));
            }
            return Convert.ToInt32(max);
        }

        /// <summary>
        /// Adds seconds to creation_date of the rows that where picks; extraSet, when given, goes
        /// after the creation_date assignment (e.g. ",time_adjusted_server = 1 ").
        /// </summary>
        public static void IncrementCreationTime(string table, int seconds, string where, string extraSet)
        {
            try
            {
                string sql = "UPDATE " + table + " SET creation_date = DATEADD(second, " + seconds.ToString() + ", creation_date) ";
                if (string.IsNullOrEmpty(extraSet) == false)
                {
                    sql += extraSet + " ";
                }
                if (string.IsNullOrEmpty(where) == false)
                {
                    sql += "WHERE " + where;
                }
                Database.Get().ExecuteSql(sql + ";");
            }
            catch (Exception e)
            {
                throw new UpdateDatabaseException(e.Message, e);
            }
        }

        /// <summary>
        /// Holds every other thread's Save until ReleaseSaves is called by the same thread.
        /// </summary>
        public static void BlockSaves()
        {
            System.Threading.Monitor.Enter(savesLock);
        }

        public static void ReleaseSaves()
        {
            System.Threading.Monitor.Exit(savesLock);
        }
    }
}
