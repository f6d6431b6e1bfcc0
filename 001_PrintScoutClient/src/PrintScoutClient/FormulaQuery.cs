/*
 * Extends Query with formula settings kept in a separate queries_formulas table keyed by id_query.
 * The row constructor reads the formula columns from the same row the base constructor reads. Save
 * and Delete first run the base Query step and then act on queries_formulas, so if the base step
 * throws, the formula row is left untouched. A COUNT query chooses between INSERT and UPDATE, and
 * Get keeps only the objects base.Get returned as FormulaQuery.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// A query computed by a formula over the other results: its queries row plus its queries_formulas row.
    /// </summary>
    public class FormulaQuery : Query
    {
        /// <summary>
        /// Key of the queries_formulas row. FormulaExists, the UPDATE's WHERE clause and Delete all
        /// select by it.
        /// </summary>
        private int idQuery;
        private string formula;
        private int decimalPlaces;
        private string suffix;
        private bool fillZero;

        public int IdQuery
        {
            get { return idQuery; }
            set { idQuery = value; }
        }

        public string Formula
        {
            get { return formula; }
            set { formula = value; }
        }

        public int DecimalPlaces
        {
            get { return decimalPlaces; }
            set { decimalPlaces = value; }
        }

        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        public bool FillZero
        {
            get { return fillZero; }
            set { fillZero = value; }
        }

        public FormulaQuery(Database database) : base(database)
        {
        }

        public FormulaQuery(DataRow row, Database database) : base(row, database)
        {
            // Needs the queries_formulas columns that Query.Get selects.
            idQuery = Convert.ToInt32(row["formula_id_query"]);
            formula = Convert.ToString(row["formula"]);
            // Convert.ToInt32 throws on DBNull, so decimal_places needs a value. A NULL formula or
            // suffix reads as an empty string.
            decimalPlaces = Convert.ToInt32(row["decimal_places"]);
            suffix = Convert.ToString(row["suffix"]);
            // AddParameters stores fill_zero as the text "True" or "False". Convert.ToBoolean
            // reads that text back, as well as a boolean or numeric value.
            fillZero = Convert.ToBoolean(row["fill_zero"]);
        }

        protected override void SaveImplementation()
        {
            // The base row is saved first. If its save throws, nothing below runs.
            base.SaveImplementation();

            // A failure here is a ReadDatabaseException thrown after the base row has already been
            // saved.
            bool formulaExists = FormulaExists(this.IdQuery);

            if (formulaExists == false)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO queries_formulas(id_query, formula, decimal_places, suffix, fill_zero) " +
                        "VALUES(@id_query, @formula, @decimal_places, @suffix, @fill_zero)";

                    // Both statements bind the same five parameters; the UPDATE uses @id_query
                    // only in its WHERE clause.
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

                    command.CommandText = "UPDATE queries_formulas SET " +
                        "formula = @formula, " +
                        "decimal_places = @decimal_places, " +
                        "suffix = @suffix, " +
                        "fill_zero = @fill_zero " +
                        "WHERE id_query = @id_query ;";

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
            command.Parameters.Add(database.GetParameter(command, "@id_query", idQuery.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@formula", formula));
            command.Parameters.Add(database.GetParameter(command, "@decimal_places", decimalPlaces.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@suffix", suffix));
            // fill_zero is bound as the text "True" or "False", and the integers are bound as
            // their ToString text.
            command.Parameters.Add(database.GetParameter(command, "@fill_zero", fillZero.ToString()));
        }

        private bool FormulaExists(int idQuery)
        {
            try
            {
                IDbCommand command = database.GetCommand();
                command.CommandText = "SELECT COUNT(*) FROM queries_formulas WHERE id_query = @id_query;";
                command.Parameters.Add(database.GetParameter(command, "@id_query", idQuery.ToString()));
                // COUNT(*) is converted to int. Any count above zero, including duplicates, means
                // the row exists and gets updated.
                return Convert.ToInt32(database.ExecuteScalar(command)) > 0;
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }
        }

        public override void Delete()
        {
            // Base delete first. If it throws, the queries_formulas row stays.
            base.Delete();
            try
            {
                // IdQuery is an int, so only digits and possibly a minus sign enter the SQL.
                string sql = "DELETE FROM queries_formulas WHERE id_query = " + IdQuery.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }

        /// <summary>
        /// Only the queries that have a queries_formulas row.
        /// </summary>
        public override List<Dao> Get(string filter, string orderBy)
        {
            List<Dao> queries = new List<Dao>();
            // Filters by the runtime type of each object base.Get returns; no matches gives an
            // empty list.
            foreach (Dao query in base.Get(filter, orderBy))
            {
                if (query is FormulaQuery)
                {
                    queries.Add(query);
                }
            }
            return queries;
        }
    }
}
