/*
 * Reads, writes and removes named text settings in the configurations table through the shared
 * Database. Each call runs its own parameterised command. Reads fall back to a caller-given
 * default. Writes try an UPDATE first and INSERT only when no row changed, so each name keeps at
 * most one row written by this class. Database failures are rethrown as the matching Read, Update,
 * Insert or Delete exception, with the cause inside.
 */
using System;
using System.Data;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// Parameters stored as name/value text in the configurations table. Nothing is cached: each
    /// read goes to the database, so values written by another process are seen.
    /// </summary>
    public class ConfigurationsBase
    {
        /// <summary>
        /// Subclasses use the same database for their own reads.
        /// </summary>
        protected Database database;

        public ConfigurationsBase(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// Returns the stored value, or defaultValue when the parameter is not stored.
        /// </summary>
        public string GetParameterValue(string parameterName, string defaultValue)
        {
            object value;
            try
            {
                IDbCommand command = database.GetCommand();
                command.CommandText = "SELECT parameter_value FROM configurations WHERE parameter_name = @parameter_name;";
                command.Parameters.Add(database.GetParameter(command, "@parameter_name", parameterName));
                // ExecuteScalar gives the first column of the first row. It gives null when no row
                // matches and DBNull when the stored value is NULL; both cases below return
                // defaultValue, so they cannot be told apart.
                value = database.ExecuteScalar(command);
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }
            if (value == null || value == DBNull.Value)
            {
                return defaultValue;
            }
            return Convert.ToString(value);
        }

        /// <summary>
        /// Updates the parameter's row, or inserts one when it is not stored yet.
        /// </summary>
        public void SetParameterValue(string parameterName, string parameterValue)
        {
            // The lock covers only calls on this instance. It keeps two of them from both finding
            // no row and both inserting.
            lock (this)
            {
                int updated;
                try
                {
                    IDbCommand command = database.GetCommand();
                    command.CommandText = "UPDATE configurations SET parameter_value = @parameter_value WHERE parameter_name = @parameter_name;";
                    command.Parameters.Add(database.GetParameter(command, "@parameter_name", parameterName));
                    command.Parameters.Add(database.GetParameter(command, "@parameter_value", parameterValue));
                    // The affected row count decides the next step. The first set of a name
                    // updates 0 rows and inserts; later sets update 1.
                    updated = database.ExecuteSql(command);
                }
                catch (Exception e)
                {
                    throw new UpdateDatabaseException(e.Message, e);
                }
                // The insert runs still inside the lock, right after the failed update.
                if (updated == 0)
                {
                    try
                    {
                        IDbCommand command = database.GetCommand();
                        command.CommandText = "INSERT INTO configurations(parameter_name, parameter_value) VALUES(@parameter_name, @parameter_value);";
                        command.Parameters.Add(database.GetParameter(command, "@parameter_name", parameterName));
                        command.Parameters.Add(database.GetParameter(command, "@parameter_value", parameterValue));
                        database.ExecuteSql(command);
                    }
                    catch (Exception e)
                    {
                        throw new InsertDatabaseException(e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Removing a name that is not stored changes no rows, and this code reports nothing in
        /// that case.
        /// </summary>
        public void DeleteParameter(string parameterName)
        {
            try
            {
                IDbCommand command = database.GetCommand();
                command.CommandText = "DELETE FROM configurations WHERE parameter_name = @parameter_name;";
                command.Parameters.Add(database.GetParameter(command, "@parameter_name", parameterName));
                database.ExecuteSql(command);
            }
            catch (Exception e)
            {
                throw new DeleteDatabaseException(e.Message, e);
            }
        }
    }
}
