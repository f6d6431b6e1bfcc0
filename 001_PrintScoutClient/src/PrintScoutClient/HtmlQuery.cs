/*
 * Extends Query with page-reading settings kept in a separate queries_html table keyed by
 * id_query: a URL, three initial strings and a final string. The row constructor reads those
 * columns from the same row the base constructor reads. SaveImplementation and Delete run the base
 * Query step first and then act on queries_html, so if the base step throws, queries_html is left
 * as it was. A COUNT query chooses between INSERT and UPDATE, and Get keeps only the objects
 * base.Get returned as HtmlQuery.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// A query answered from a web page: its queries row plus its queries_html row.
    /// </summary>
    public class HtmlQuery : Query
    {
        /// <summary>
        /// Key of the queries_html row. HtmlExists, the UPDATE's WHERE clause and Delete all select
        /// by it.
        /// </summary>
        private int idQuery;
        private string url;
        private string initialString1;
        private string initialString2;
        private string initialString3;
        private string finalString;

        public int IdQuery
        {
            get { return idQuery; }
            set { idQuery = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public string InitialString1
        {
            get { return initialString1; }
            set { initialString1 = value; }
        }

        public string InitialString2
        {
            get { return initialString2; }
            set { initialString2 = value; }
        }

        public string InitialString3
        {
            get { return initialString3; }
            set { initialString3 = value; }
        }

        public string FinalString
        {
            get { return finalString; }
            set { finalString = value; }
        }

        public HtmlQuery(Database database) : base(database)
        {
        }

        public HtmlQuery(DataRow row, Database database) : base(row, database)
        {
            // Needs the queries_html columns that Query.Get selects.
            idQuery = Convert.ToInt32(row["html_id_query"]);
            url = Convert.ToString(row["url"]);
            // Convert.ToString turns DBNull into an empty string. A NULL text column therefore
            // reads as "", and a later Save passes that "" to GetParameter.
            initialString1 = Convert.ToString(row["initial_string_1"]);
            initialString2 = Convert.ToString(row["initial_string_2"]);
            initialString3 = Convert.ToString(row["initial_string_3"]);
            finalString = Convert.ToString(row["final_string"]);
        }

        protected override void SaveImplementation()
        {
            // The base queries row is written first. If its save throws, queries_html is not
            // touched.
            base.SaveImplementation();

            // A failure in this lookup is a ReadDatabaseException raised after the base row has
            // been saved.
            bool htmlExists = HtmlExists(this.IdQuery);

            if (htmlExists == false)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO queries_html(id_query, url, initial_string_1, initial_string_2, initial_string_3, final_string) " +
                        "VALUES(@id_query, @url, @initial_string_1, @initial_string_2, @initial_string_3, @final_string)";

                    // Both statements bind the same six parameters; the UPDATE uses @id_query only
                    // in its WHERE clause.
                    AddParameters(command);

                    database.ExecuteSql(command);
                }
                catch (Exception e)
                {
                    // The original exception is kept as the inner exception.
                    throw new InsertDatabaseException(e.Message, e);
                }
            }
            else
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "UPDATE queries_html SET " +
                        "url = @url, " +
                        "initial_string_1 = @initial_string_1, " +
                        "initial_string_2 = @initial_string_2, " +
                        "initial_string_3 = @initial_string_3, " +
                        "final_string = @final_string " +
                        "WHERE id_query = @id_query ;";

                    // Same parameters as the INSERT, so a field left null is bound the same way in
                    // either statement.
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
            // Only the id is converted with ToString; the five text fields are passed as they are.
            command.Parameters.Add(database.GetParameter(command, "@id_query", idQuery.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@url", url));
            command.Parameters.Add(database.GetParameter(command, "@initial_string_1", initialString1));
            command.Parameters.Add(database.GetParameter(command, "@initial_string_2", initialString2));
            command.Parameters.Add(database.GetParameter(command, "@initial_string_3", initialString3));
            command.Parameters.Add(database.GetParameter(command, "@final_string", finalString));
        }

        private bool HtmlExists(int idQuery)
        {
            try
            {
                IDbCommand command = database.GetCommand();
                command.CommandText = "SELECT COUNT(*) FROM queries_html WHERE id_query = @id_query;";
                command.Parameters.Add(database.GetParameter(command, "@id_query", idQuery.ToString()));
                // COUNT(*) is converted to int. Any count above zero, duplicates included, selects
                // the UPDATE, which then changes every matching row.
                return Convert.ToInt32(database.ExecuteScalar(command)) > 0;
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }
        }

        public override void Delete()
        {
            // Base delete first. If it throws, the queries_html row stays.
            base.Delete();
            try
            {
                // IdQuery is an int, so only digits and possibly a minus sign enter the SQL.
                string sql = "DELETE FROM queries_html WHERE id_query = " + IdQuery.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }

        /// <summary>
        /// Only the queries that have a queries_html row.
        /// </summary>
        public override List<Dao> Get(string filter, string orderBy)
        {
            List<Dao> queries = new List<Dao>();
            // Filters by the runtime type of each object base.Get returns; no matches gives an
            // empty list.
            foreach (Dao query in base.Get(filter, orderBy))
            {
                if (query is HtmlQuery)
                {
                    queries.Add(query);
                }
            }
            return queries;
        }
    }
}
