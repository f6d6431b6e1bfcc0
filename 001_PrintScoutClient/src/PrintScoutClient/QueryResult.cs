/*
 * Moves the results of queries on equipment between objects and a results table. Every SQL
 * statement takes the table name from TableName, which the constructors set to queries_results.
 * SaveImplementation leaves the id to the table on insert and reads it back with GetMaxId, and
 * otherwise updates by id. AddParameters supplies the six data columns for both statements, and
 * the update adds @id itself. Get builds each row as LastQueryResult when it is called on a
 * LastQueryResult and as QueryResult otherwise.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// Persists one result of a query on an equipment. The id comes from the table's IDENTITY
    /// column: Id 0 inserts and then takes the new id, any other Id updates. Every member works on
    /// TableName, which LastQueryResult changes.
    /// </summary>
    public class QueryResult : Dao
    {
        private int id;
        private DateTime creationDate;
        private string response;
        private string notes;
        /// <summary>
        /// Written as the text True or False and read back with Convert.ToBoolean.
        /// </summary>
        private bool successfull;
        private int idEquipment;
        private int idQuery;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }

        public string Response
        {
            get { return response; }
            set { response = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public bool Successfull
        {
            get { return successfull; }
            set { successfull = value; }
        }

        public int IdEquipment
        {
            get { return idEquipment; }
            set { idEquipment = value; }
        }

        public int IdQuery
        {
            get { return idQuery; }
            set { idQuery = value; }
        }

        public QueryResult(Database database) : base(database)
        {
            TableName = "queries_results";
        }

        /// <summary>
        /// A derived constructor that chains to this one runs its own body afterwards, so it can
        /// replace the table name set here.
        /// </summary>
        public QueryResult(DataRow row, Database database) : base(row, database)
        {
            TableName = "queries_results";
            id = Convert.ToInt32(row["id"]);
            creationDate = Convert.ToDateTime(row["creation_date"]);
            response = Convert.ToString(row["response"]);
            notes = Convert.ToString(row["notes"]);
            successfull = Convert.ToBoolean(row["successfull"]);
            idEquipment = Convert.ToInt32(row["id_equipment"]);
            idQuery = Convert.ToInt32(row["id_query"]);
        }

        protected override void SaveImplementation()
        {
            if (Id == 0)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    // The id column is left out so that the table generates it.
                    command.CommandText = "INSERT INTO " + TableName + "(creation_date, response, notes, successfull, id_equipment, id_query) " +
                        "VALUES(@creation_date, @response, @notes, @successfull, @id_equipment, @id_query)";

                    AddParameters(command);

                    database.ExecuteSql(command);
                    // Saves are held by the caller (Dao.Save), so the highest id is this row's.
                    Id = GetMaxId(false);
                }
                catch (Exception e)
                {
                    throw new InsertDatabaseException(e.Message, e);
                }
            }
            else
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "UPDATE " + TableName + " SET " +
                        "creation_date = @creation_date, " +
                        "response = @response, " +
                        "notes = @notes, " +
                        "successfull = @successfull, " +
                        "id_equipment = @id_equipment, " +
                        "id_query = @id_query " +
                        "WHERE id = @id ;";

                    // @id is added only here, because AddParameters covers just the data columns
                    // shared with the insert.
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
            // The date goes as a DateTime, while the other values that are not text go as strings.
            command.Parameters.Add(database.GetParameter(command, "@creation_date", creationDate));
            command.Parameters.Add(database.GetParameter(command, "@response", response));
            command.Parameters.Add(database.GetParameter(command, "@notes", notes));
            command.Parameters.Add(database.GetParameter(command, "@successfull", successfull.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@id_equipment", idEquipment.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@id_query", idQuery.ToString()));
        }

        public override void Delete()
        {
            try
            {
                // Deletes from whichever table TableName names, so a LastQueryResult deletes from
                // its own table.
                string sql = "DELETE FROM " + TableName + " WHERE id = " + Id.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }

        /// <summary>
        /// filter and orderBy are pasted into the SQL as written. The rows come as objects of this
        /// object's own class (LastQueryResult for last_queries_results).
        /// </summary>
        public override List<Dao> Get(string filter, string orderBy)
        {
            List<Dao> results = new List<Dao>();

            try
            {
                // TableName is read at call time, so the query runs against the table of the
                // object that Get is called on.
                string sql = "SELECT * FROM " + TableName + " ";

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
                    // The type test is on the object running Get, not on the row. Every row of one
                    // call gets the same class, and any other derived class still receives plain
                    // QueryResult objects.
                    if (this is LastQueryResult)
                    {
                        results.Add(new LastQueryResult(row, database));
                    }
                    else
                    {
                        results.Add(new QueryResult(row, database));
                    }
                }
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }

            return results;
        }

        public QueryResult GetById(int id)
        {
            // For example, GetById(12) on a plain QueryResult runs SELECT * FROM queries_results
            // WHERE id = 12; and returns null when nothing matches.
            List<Dao> results = Get("id = " + id.ToString() + ";", "");

            if (results.Count == 0)
            {
                return null;
            }
            else
            {
                return (QueryResult) results[0];
            }
        }
    }
}
