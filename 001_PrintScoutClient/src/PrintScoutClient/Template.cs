/*
 * Persists template records, each only an id and a deletion mark, in the templates table through
 * the Dao base. Saving first reads the row by id to choose between INSERT and UPDATE. Get builds a
 * SELECT from raw filter and order text and wraps each returned row as a Template. Each database
 * failure is rethrown as the matching insert, update, delete or read exception, with the original
 * kept as inner exception.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    public class Template : Dao
    {
        private int id;
        private bool markedForDeletion;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool MarkedForDeletion
        {
            get { return markedForDeletion; }
            set { markedForDeletion = value; }
        }

        public Template(Database database) : base(database)
        {
        }

        public Template(DataRow row, Database database) : base(row, database)
        {
            // Column names must match the table; Convert throws if either value is DBNull.
            Id =  Convert.ToInt32(row["id"]);
            markedForDeletion = Convert.ToBoolean(row["marked_for_deletion"]);
        }

        protected override void SaveImplementation()
        {
            // The id alone decides insert versus update, so every save costs an extra read query
            // first.
            bool templateExists = TemplateExists(this.Id);

            if (templateExists == false)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO templates(id, marked_for_deletion) " +
                        "VALUES(@id, @marked_for_deletion)";

                    command.Parameters.Add(database.GetParameter(command, "@id", id.ToString()));
                    // Both values are passed as strings, so the boolean becomes "True" or "False".
                    command.Parameters.Add(database.GetParameter(command, "@marked_for_deletion", markedForDeletion.ToString()));

                    database.ExecuteSql(command);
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

                    // The id is only the key here; only marked_for_deletion changes.
                    command.CommandText = "UPDATE templates SET " +
                        "marked_for_deletion = @marked_for_deletion " +
                        "WHERE id = @id ;";

                    command.Parameters.Add(database.GetParameter(command, "@id", Id.ToString()));
                    command.Parameters.Add(database.GetParameter(command, "@marked_for_deletion", markedForDeletion.ToString()));

                    database.ExecuteSql(command);
                }
                catch (Exception e)
                {
                    throw new UpdateDatabaseException(e.Message, e);
                }
            }
        }

        public override void Delete()
        {
            try
            {
                // Removes only rows whose id equals this object's Id.
                string sql = "DELETE FROM templates WHERE id = " + Id.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }

        public override List<Dao> Get(string filter, string orderBy)
        {
            List<Dao> templates = new List<Dao>();

            try
            {
                string sql = "SELECT * FROM templates ";

                // Filter and order text are appended exactly as given. For example, filter "id =
                // 5" with an empty order gives "SELECT * FROM templates WHERE id = 5 ".
                if (string.IsNullOrEmpty(filter) == false)
                {
                    sql += "WHERE " + filter + " ";
                }
                if (string.IsNullOrEmpty(orderBy) == false)
                {
                    sql += "ORDER BY " + orderBy + ";";
                }

                // Only the first table of the returned data set is read.
                DataRowCollection rows = database.ExecuteSqlToDataSet(sql).Tables[0].Rows;

                foreach (DataRow row in rows)
                {
                    templates.Add(new Template(row, database));
                }
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }

            return templates;
        }

        public Template GetById(int id)
        {
            List<Dao> templates = new List<Dao>();
            // The filter carries its own semicolon and the order is empty. For id 7 the text
            // becomes "SELECT * FROM templates WHERE id = 7; ".
            templates = Get("id = " + id.ToString() + ";", "");

            // An empty result gives null; if several rows match, only the first is returned.
            if (templates.Count == 0)
            {
                return null;
            }
            else
            {
                return (Template) templates[0];
            }
        }

        private bool TemplateExists(int id)
        {
            // True whenever GetById finds a row, so the check loads the whole row just to test
            // existence.
            return (GetById(id) == null) ? false : true;
        }
    }
}
