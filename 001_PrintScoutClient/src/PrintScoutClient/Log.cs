/*
 * Keeps the client's log records in the logs table and gives the rest of the program one entry
 * point, SaveLog, for writing them. SaveLog builds a fresh Log with the current local time and
 * calls the inherited Save; the Id is still 0, which is the case SaveImplementation inserts. Any
 * exception on that path, including one thrown while reading the configuration, sends the text to
 * LogOnFile instead. LogOnFile appends a timestamped line to a text file and swallows its own
 * errors, so a logging failure does not reach the caller. Get and GetById read rows back, and
 * Delete removes a row by id.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// One row of the logs table, sent to the server and then deleted. The id comes from the
    /// IDENTITY column. SaveLog writes to the log.txt file beside the program when the database
    /// fails.
    /// </summary>
    public class Log : Dao
    {
        /// <summary>
        /// 0 until the row is inserted. SaveImplementation inserts on 0 and updates on any other
        /// value. After an insert this field holds the id the database assigned.
        /// </summary>
        private int id;
        private int code;
        private DateTime creationDate;
        private string notes;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        public DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public Log(Database database) : base(database)
        {
            TableName = "logs";
        }

        /// <summary>
        /// Column values are read through Convert: a NULL notes column becomes an empty string,
        /// while a NULL id, code or creation_date throws InvalidCastException.
        /// </summary>
        public Log(DataRow row, Database database) : base(row, database)
        {
            TableName = "logs";
            id = Convert.ToInt32(row["id"]);
            code = Convert.ToInt32(row["code"]);
            creationDate = Convert.ToDateTime(row["creation_date"]);
            notes = Convert.ToString(row["notes"]);
        }

        /// <summary>
        /// Grava log de erro.
        /// </summary>
        public static void SaveLog(string notes)
        {
            SaveLog(notes, LogCodes.Error);
        }

        /// <summary>
        /// Grava log com o código dado (LogCodes). Debug rows are written only when
        /// LogDebugMessages is on; when the database fails the text goes to the log file.
        /// </summary>
        public static void SaveLog(string notes, int code)
        {
            try
            {
                // The check sits inside the try, so a failure while reading the configuration also
                // ends up in the file. Short-circuit evaluation means the configuration is read
                // only for Debug codes; every other code goes straight to the database.
                if (code == LogCodes.Debug && PrintScout.Configurations.Get().LogDebugMessages == false)
                {
                    return;
                }
                // A fresh object has Id 0, so each call adds a new row and never updates an old
                // one.
                Log log = new Log(Database.Get());
                log.Code = code;
                log.CreationDate = DateTime.Now;
                log.Notes = notes;
                log.Save();
            }
            catch (Exception e)
            {
                // The file line keeps the original notes and appends the database error message in
                // parentheses, so the text that failed to reach the table is not lost.
                LogOnFile(string.Format("{0} (erro ao gravar log no banco de dados: {1})", notes, e.Message));
            }
        }

        /// <summary>
        /// Acrescenta o texto ao arquivo log.txt ao lado do programa.
        /// </summary>
        public static void LogOnFile(string text)
        {
            try
            {
                string fileName = Application.StartupPath + @"\log.txt";
                // Locking on the type object serialises the appends from all threads of this
                // process, so two fallbacks running at once do not collide on the open file.
                lock (typeof(Log))
                {
                    // Each line is the local time as year-month-day and 24-hour clock, then a
                    // space, the text and CRLF.
                    System.IO.File.AppendAllText(fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}\r\n", DateTime.Now, text));
                }
            }
            catch
            {
                // sem banco e sem arquivo não há onde registrar
            }
        }

        protected override void SaveImplementation()
        {
            if (Id == 0)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO logs(code, creation_date, notes) " +
                        "VALUES(@code, @creation_date, @notes)";

                    AddParameters(command);

                    database.ExecuteSql(command);
                    // The table assigns the id itself, so it is read back here. Without this, a
                    // second Save of the same object would insert another row instead of updating.
                    Id = GetMaxId(false);
                }
                catch (Exception e)
                {
                    // The original message and exception are kept as the message and the inner
                    // exception; SaveLog catches this and falls back to the file.
                    throw new InsertDatabaseException(e.Message, e);
                }
            }
            else
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "UPDATE logs SET " +
                        "code = @code, " +
                        "creation_date = @creation_date, " +
                        "notes = @notes " +
                        "WHERE id = @id ;";

                    // Only the UPDATE needs @id; the INSERT leaves the id to the table.
                    command.Parameters.Add(database.GetParameter(command, "@id", id.ToString()));
                    AddParameters(command);

                    database.ExecuteSql(command);
                }
                catch (Exception e)
                {
                    throw new UpdateDatabaseException(e.Message, e);
                }
            }
        }

        private void AddParameters(IDbCommand command)
        {
            command.Parameters.Add(database.GetParameter(command, "@code", code.ToString()));
            // The date is passed as a DateTime, not as text the way code is.
            command.Parameters.Add(database.GetParameter(command, "@creation_date", creationDate));
            command.Parameters.Add(database.GetParameter(command, "@notes", notes));
        }

        public override void Delete()
        {
            try
            {
                string sql = "DELETE FROM logs WHERE id = " + Id.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }

        /// <summary>
        /// filter and orderBy are pasted into the SQL as written.
        /// </summary>
        public override List<Dao> Get(string filter, string orderBy)
        {
            // Stays empty when no row matches; any failure while reading comes out as
            // ReadDatabaseException.
            List<Dao> logs = new List<Dao>();

            try
            {
                string sql = "SELECT * FROM logs ";

                if (string.IsNullOrEmpty(filter) == false)
                {
                    sql += "WHERE " + filter + " ";
                }
                if (string.IsNullOrEmpty(orderBy) == false)
                {
                    sql += "ORDER BY " + orderBy + ";";
                }

                DataRowCollection rows = database.ExecuteSqlToDataSet(sql).Tables[0].Rows;

                foreach (DataRow row in rows)
                {
                    logs.Add(new Log(row, database));
                }
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }

            return logs;
        }

        public Log GetById(int id)
        {
            // The filter carries its own semicolon: GetById(7) runs SELECT * FROM logs WHERE id =
            // 7; and returns null when no row comes back, otherwise the first Log.
            List<Dao> logs = Get("id = " + id.ToString() + ";", "");

            if (logs.Count == 0)
            {
                return null;
            }
            else
            {
                return (Log) logs[0];
            }
        }
    }
}
