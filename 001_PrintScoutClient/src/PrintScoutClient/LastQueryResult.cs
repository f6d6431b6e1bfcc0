/*
 * Keeps, in the last_queries_results table, the latest stored result for each query and equipment
 * pair, and lets callers check whether a new result repeats it. IsEqualLast finds the previous
 * row, compares it and, when it differs or is absent, replaces it with a copy of the new result.
 * The two delete methods clear that table entirely or for one equipment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Guardian.Shared;

namespace PrintScoutClient
{
    /**
     * Última execução de uma query
     * */
    public class LastQueryResult : QueryResult
    {
        /// <summary>
        /// Both constructors copy this name into the inherited TableName, which the delete
        /// statements below build their SQL from.
        /// </summary>
        private string tableName = "last_queries_results";

        public LastQueryResult(Database database) : base(database)
        {
            this.TableName = this.tableName;
        }

        public LastQueryResult(DataRow row, Database database)
            : base(row, database)
        {
            this.TableName = this.tableName;
        }

        /**
         * Exclui toda as execuções anteriores em todos os equipamentos
         * */
        public void DeleteAll()
        {
            // Uses the shared Database instance instead of the one given to the constructor.
            Database database = Database.Get();
            try
            {
                string sql = "DELETE FROM " + TableName + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception exception)
            {
                // Any failure is rethrown as DeleteDatabaseException, keeping the original as its
                // inner exception.
                throw new DeleteDatabaseException(exception.Message, exception);
            }
        }

        /**
         * Exclui toda as execuções anteriores de um determinado equipamento, dado seu id.
         * */
        public void DeleteAllOfEquipment(int idEquipment)
        {
            Database database = Database.Get();
            try
            {
                // The id is an int, so its text is only digits and an optional sign inside the
                // statement.
                string sql = "DELETE FROM " + TableName + " WHERE id_equipment = " + idEquipment.ToString() + ";";
                database.ExecuteSql(sql);
            }
            catch (Exception exception)
            {
                throw new DeleteDatabaseException(exception.Message, exception);
            }
        }

        public bool IsEqualLast(QueryResult queryResult)
        {
            bool equal = false;
            string clauses = " id_query = " + queryResult.IdQuery;
            clauses += " AND id_equipment = " + queryResult.IdEquipment;
            // Rows matching both ids; only the first one is compared or deleted.
            List<Dao> daos = Get(clauses, null);
            LastQueryResult lastResult = null;
            if (daos.Count > 0) // leitura já existente
            {
                lastResult = (LastQueryResult)daos[0];
                // Equal only when both Response and Successfull match, e.g. the same response with
                // a different success flag counts as new.
                if (lastResult.Response == queryResult.Response
                    && lastResult.Successfull == queryResult.Successfull)
                {
                    equal = true;
                }
                else // leitura antiga
                {
                    // exclui a última leitura, pois essa entrará no lugar
                    lastResult.Delete();
                }
            }
            // adiciona essa nova em ambos os casos
            if (!equal)
            {
                // Reached when no row existed or the old row was deleted, so one row per pair
                // remains after Save.
                LastQueryResult newLastQueryResult = new LastQueryResult(this.database);
                newLastQueryResult.CreationDate = queryResult.CreationDate;
                newLastQueryResult.Response = queryResult.Response;
                newLastQueryResult.Successfull = queryResult.Successfull;
                newLastQueryResult.Notes = queryResult.Notes;
                newLastQueryResult.IdQuery = queryResult.IdQuery;
                newLastQueryResult.IdEquipment = queryResult.IdEquipment;
                newLastQueryResult.Save();
            }
            return equal;
        }
    }
}
