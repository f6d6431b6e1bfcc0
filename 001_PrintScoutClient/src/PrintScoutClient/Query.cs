/*
 * Moves query definitions between objects and the queries table, with the key taken from the
 * object rather than generated by the table. SaveImplementation first asks GetById whether a row
 * with this Id exists. It then runs either an INSERT that writes the id or an UPDATE keyed on it,
 * and AddParameters fills the same six parameters for both. Get reads through SelectSql's two left
 * joins and picks the class of each result from which joined key is present, so GetById can return
 * an HtmlQuery or a FormulaQuery typed as Query. Delete removes the queries row by id.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// Persists one row of the queries table, keyed by the id the server gives. A query with a row
    /// in queries_html or queries_formulas is read back as HtmlQuery or FormulaQuery.
    /// </summary>
    public class Query : Dao
    {
        /// <summary>
        /// The queries row with the columns of its queries_html and queries_formulas rows, which
        /// are null when there is none.
        /// </summary>
        private const string SelectSql = "SELECT queries.*, " +
            "queries_html.id_query AS html_id_query, queries_html.url, queries_html.initial_string_1, " +
            "queries_html.initial_string_2, queries_html.initial_string_3, queries_html.final_string, " +
            "queries_formulas.id_query AS formula_id_query, queries_formulas.formula, queries_formulas.decimal_places, " +
            "queries_formulas.suffix, queries_formulas.fill_zero " +
            "FROM queries " +
            "LEFT JOIN queries_html ON queries_html.id_query = queries.id " +
            "LEFT JOIN queries_formulas ON queries_formulas.id_query = queries.id ";

        /// <summary>
        /// Not generated by the table: the INSERT writes this value, so it must be set before Save.
        /// A second object with the same Id updates the existing row instead of adding one.
        /// </summary>
        private int id;
        private int idTemplate;
        private string question;
        private bool markedForDeletion;
        private bool generalCounter;
        private string dataTypeName;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int IdTemplate
        {
            get { return idTemplate; }
            set { idTemplate = value; }
        }

        public string Question
        {
            get { return question; }
            set { question = value; }
        }

        public bool MarkedForDeletion
        {
            get { return markedForDeletion; }
            set { markedForDeletion = value; }
        }

        public bool GeneralCounter
        {
            get { return generalCounter; }
            set { generalCounter = value; }
        }

        public string DataTypeName
        {
            get { return dataTypeName; }
            set { dataTypeName = value; }
        }

        public Query(Database database) : base(database)
        {
            TableName = "queries";
        }

        /// <summary>
        /// Reads only the queries columns of the row, even when the row comes from SelectSql and
        /// also holds the joined columns.
        /// </summary>
        public Query(DataRow row, Database database) : base(row, database)
        {
            TableName = "queries";
            id = Convert.ToInt32(row["id"]);
            idTemplate = Convert.ToInt32(row["id_template"]);
            question = Convert.ToString(row["question"]);
            // AddParameters writes the flags as the strings True and False, and Convert.ToBoolean
            // reads those strings back as well as boolean or numeric columns.
            markedForDeletion = Convert.ToBoolean(row["marked_for_deletion"]);
            generalCounter = Convert.ToBoolean(row["general_counter"]);
            dataTypeName = Convert.ToString(row["data_type_name"]);
        }

        protected override void SaveImplementation()
        {
            // Looks for the queries row itself, whatever kind of query this object is.
            bool queryExists = (new Query(database).GetById(this.Id) == null) ? false : true;

            // No row with this id yet, so the row is inserted. Every save therefore costs one
            // extra joined SELECT before the write.
            if (queryExists == false)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    // id is listed among the inserted columns, so the row keeps the key this
                    // object carries.
                    command.CommandText = "INSERT INTO queries(id, id_template, question, marked_for_deletion, general_counter, data_type_name) " +
                        "VALUES(@id, @id_template, @question, @marked_for_deletion, @general_counter, @data_type_name)";

                    AddParameters(command);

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

                    command.CommandText = "UPDATE queries SET " +
                        "id_template = @id_template, " +
                        "question = @question, " +
                        "marked_for_deletion = @marked_for_deletion, " +
                        "general_counter = @general_counter, " +
                        "data_type_name = @data_type_name " +
                        "WHERE id = @id ;";

                    // AddParameters also adds @id, which here only selects the row to update, so
                    // an update never changes the id itself.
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
            command.Parameters.Add(database.GetParameter(command, "@id", id.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@id_template", idTemplate.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@question", question));
            // bool.ToString gives True or False; for example, a query marked for deletion sends
            // True.
            command.Parameters.Add(database.GetParameter(command, "@marked_for_deletion", markedForDeletion.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@general_counter", generalCounter.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@data_type_name", dataTypeName));
        }

        public override void Delete()
        {
            try
            {
                // This statement removes only the queries row and does not touch its queries_html
                // or queries_formulas row.
                string sql = "DELETE FROM queries WHERE id = " + Id.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }

        /// <summary>
        /// filter and orderBy are pasted into the SQL as written. Rows with a queries_html row
        /// come as HtmlQuery, with a queries_formulas row as FormulaQuery.
        /// </summary>
        public override List<Dao> Get(string filter, string orderBy)
        {
            List<Dao> queries = new List<Dao>();

            try
            {
                string sql = SelectSql;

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
                    // The HTML key is tested first, so a query that has both a queries_html row
                    // and a queries_formulas row comes back as HtmlQuery. A row with neither key
                    // becomes a plain Query.
                    if (row["html_id_query"] != DBNull.Value)
                    {
                        queries.Add(new HtmlQuery(row, database));
                    }
                    else if (row["formula_id_query"] != DBNull.Value)
                    {
                        queries.Add(new FormulaQuery(row, database));
                    }
                    else
                    {
                        queries.Add(new Query(row, database));
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including one thrown by a subclass constructor while reading the
                // row, comes out as ReadDatabaseException with the original as the inner
                // exception.
                throw new ReadDatabaseException(e.Message, e);
            }

            return queries;
        }

        public Query GetById(int id)
        {
            // GetById(5) runs SelectSql followed by WHERE id = 5; and returns null when there are
            // no rows, otherwise the first object, whatever its class.
            List<Dao> queries = Get("id = " + id.ToString() + ";", "");

            if (queries.Count == 0)
            {
                return null;
            }
            else
            {
                return (Query) queries[0];
            }
        }
    }
}
