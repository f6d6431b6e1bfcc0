/*
 * Keeps one row of clock_changes, recording when the clock moved, by how many seconds, and the
 * highest log and query result ids at that moment. Save (through Dao) inserts when Id is 0 and
 * then reads the new IDENTITY id back as the table's maximum. Otherwise it updates the row with
 * that id. Get builds objects from rows selected with a caller-written filter and order. Delete
 * removes the row by Id. Every database failure is rethrown wrapped in the matching Insert,
 * Update, Read or Delete exception, with the cause kept inside.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// One jump of the Windows clock, kept until its variation has been applied to the logs and
    /// results with ids up to MaxLogId and MaxQueryResultId. The id comes from the IDENTITY column.
    /// </summary>
    public class ClockChange : Dao
    {
        /// <summary>
        /// Stays 0 until the first save; SaveImplementation relies on that 0 to choose INSERT over
        /// UPDATE.
        /// </summary>
        private int id;
        private DateTime occurence;
        private int maxLogId;
        private int maxQueryResultId;
        private int variationSeconds;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime Occurence
        {
            get { return occurence; }
            set { occurence = value; }
        }

        public int MaxLogId
        {
            get { return maxLogId; }
            set { maxLogId = value; }
        }

        public int MaxQueryResultId
        {
            get { return maxQueryResultId; }
            set { maxQueryResultId = value; }
        }

        public int VariationSeconds
        {
            get { return variationSeconds; }
            set { variationSeconds = value; }
        }

        public ClockChange(Database database) : base(database)
        {
            // GetMaxId reads this table name, so both constructors set it.
            TableName = "clock_changes";
        }

        public ClockChange(DataRow row, Database database) : base(row, database)
        {
            TableName = "clock_changes";
            // The columns must all be present. A NULL in any of them makes Convert throw
            // InvalidCastException.
            id = Convert.ToInt32(row["id"]);
            occurence = Convert.ToDateTime(row["occurence"]);
            maxLogId = Convert.ToInt32(row["max_log_id"]);
            maxQueryResultId = Convert.ToInt32(row["max_query_result_id"]);
            variationSeconds = Convert.ToInt32(row["variation_seconds"]);
        }

        protected override void SaveImplementation()
        {
            if (Id == 0)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO clock_changes(occurence, max_query_result_id, max_log_id, variation_seconds) " +
                        "VALUES(@occurence, @max_query_result_id, @max_log_id, @variation_seconds)";

                    AddParameters(command);

                    database.ExecuteSql(command);
                    // The INSERT does not return the id, so it is read back as MAX(id). That is
                    // this row's value when no other row was inserted in between. GetMaxId(false)
                    // throws if the table is somehow empty.
                    Id = GetMaxId(false);
                }
                catch (Exception e)
                {
                    // A failure in the id read-back is also reported as an insert failure.
                    throw new InsertDatabaseException(e.Message, e);
                }
            }
            else
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "UPDATE clock_changes SET " +
                        "occurence = @occurence, " +
                        "max_query_result_id = @max_query_result_id, " +
                        "max_log_id = @max_log_id, " +
                        "variation_seconds = @variation_seconds " +
                        "WHERE id = @id ;";

                    // @id is passed as text. AddParameters then adds the four columns under the
                    // same names the INSERT uses.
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
            // The date goes as a DateTime; the integers go as their decimal text.
            command.Parameters.Add(database.GetParameter(command, "@occurence", occurence));
            command.Parameters.Add(database.GetParameter(command, "@max_query_result_id", maxQueryResultId.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@max_log_id", maxLogId.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@variation_seconds", variationSeconds.ToString()));
        }

        public override void Delete()
        {
            try
            {
                // On an object never saved, Id is still 0.
                string sql = "DELETE FROM clock_changes WHERE id = " + Id.ToString() + ";";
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
            List<Dao> changes = new List<Dao>();

            try
            {
                string sql = "SELECT * FROM clock_changes ";

                // Both clauses are optional. For example, Get("id <= 5", "id") runs "SELECT * FROM
                // clock_changes WHERE id <= 5 ORDER BY id;".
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
                    // Each row becomes a new ClockChange sharing this object's database.
                    changes.Add(new ClockChange(row, database));
                }
            }
            catch (Exception e)
            {
                // A conversion failure in any row also ends here, so no partial list is returned.
                throw new ReadDatabaseException(e.Message, e);
            }

            return changes;
        }
    }
}
