/*
 * Maps rows of the equipments table to Equipment objects and writes them back. Get builds a
 * SELECT, turns each returned row into an Equipment through the row constructor, and wraps any
 * failure as a ReadDatabaseException. SaveImplementation first looks the id up through GetById, so
 * the server-given id decides between INSERT and UPDATE, and both statements take their values
 * from AddParameters. Delete removes the row by id.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// Persists one row of the equipments table, keyed by the id the server gives.
    /// </summary>
    public class Equipment : Dao
    {
        /// <summary>
        /// Primary key as given by the server, not generated by the database; SaveImplementation,
        /// GetById and Delete all locate the row by it.
        /// </summary>
        private int id;
        private string ipAddress;
        private int idTemplate;
        private DateTime lastTimeCollect;
        private bool markedForDeletion;
        private bool isUsb;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public int IdTemplate
        {
            get { return idTemplate; }
            set { idTemplate = value; }
        }

        public DateTime LastTimeCollect
        {
            get { return lastTimeCollect; }
            set { lastTimeCollect = value; }
        }

        public bool MarkedForDeletion
        {
            get { return markedForDeletion; }
            set { markedForDeletion = value; }
        }

        public bool IsUsb
        {
            get { return isUsb; }
            set { isUsb = value; }
        }

        public Equipment(Database database) : base(database)
        {
            TableName = "equipments";
        }

        /// <summary>
        /// Reads one row by column name. Convert.ToInt32 and Convert.ToDateTime throw on DBNull, so
        /// id, id_template and last_time_collect need values. A NULL ip_address becomes an empty
        /// string.
        /// </summary>
        public Equipment(DataRow row, Database database) : base(row, database)
        {
            TableName = "equipments";
            id = Convert.ToInt32(row["id"]);
            ipAddress = Convert.ToString(row["ip_address"]);
            idTemplate = Convert.ToInt32(row["id_template"]);
            lastTimeCollect = Convert.ToDateTime(row["last_time_collect"]);
            // Convert.ToBoolean reads a boolean or numeric column value, and also the text "True"
            // or "False" that AddParameters stores.
            markedForDeletion = Convert.ToBoolean(row["marked_for_deletion"]);
            isUsb = Convert.ToBoolean(row["is_usb"]);
        }

        protected override void SaveImplementation()
        {
            // The id comes from the server and decides insert or update.
            bool equipmentExists = EquipmentExists(this.Id);

            // A failed lookup surfaces as the ReadDatabaseException from Get, not as an insert or
            // update error, because the lookup runs outside both try blocks.
            if (equipmentExists == false)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO equipments(id, ip_address, id_template, last_time_collect, marked_for_deletion, is_usb) " +
                        "VALUES(@id, @ip_address, @id_template, @last_time_collect, @marked_for_deletion, @is_usb)";

                    AddParameters(command);

                    database.ExecuteSql(command);
                }
                catch (Exception e)
                {
                    // The driver's exception is kept as the inner exception and its message is
                    // reused unchanged.
                    throw new InsertDatabaseException(e.Message, e);
                }
            }
            else
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "UPDATE equipments SET " +
                        "ip_address = @ip_address, " +
                        "id_template = @id_template, " +
                        "last_time_collect = @last_time_collect, " +
                        "marked_for_deletion = @marked_for_deletion, " +
                        "is_usb = @is_usb " +
                        "WHERE id = @id ;";

                    // Same six parameters as the INSERT; here @id is used only in the WHERE
                    // clause.
                    AddParameters(command);

                    database.ExecuteSql(command);
                }
                catch (Exception e)
                {
                    throw new UpdateDatabaseException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Every value except the IP and the timestamp is bound as text from ToString, so the
        /// booleans go in as "True" or "False". The timestamp keeps its DateTime type.
        /// </summary>
        private void AddParameters(IDbCommand command)
        {
            command.Parameters.Add(database.GetParameter(command, "@id", id.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@ip_address", ipAddress));
            command.Parameters.Add(database.GetParameter(command, "@id_template", idTemplate.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@last_time_collect", lastTimeCollect));
            command.Parameters.Add(database.GetParameter(command, "@marked_for_deletion", markedForDeletion.ToString()));
            command.Parameters.Add(database.GetParameter(command, "@is_usb", isUsb.ToString()));
        }

        public override void Delete()
        {
            try
            {
                // Id is an int, so the concatenated text holds only digits and possibly a minus
                // sign.
                string sql = "DELETE FROM equipments WHERE id = " + Id.ToString() + ";";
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
            List<Dao> equipments = new List<Dao>();

            try
            {
                string sql = "SELECT * FROM equipments ";

                if (string.IsNullOrEmpty(filter) == false)
                {
                    sql += "WHERE " + filter + " ";
                }
                if (string.IsNullOrEmpty(orderBy) == false)
                {
                    sql += "ORDER BY " + orderBy + ";";
                }

                // Only the first table of the result set is read; no matching rows yields an empty
                // list.
                DataRowCollection rows = database.ExecuteSqlToDataSet(sql).Tables[0].Rows;

                foreach (DataRow row in rows)
                {
                    // A conversion failure in the row constructor is caught below and also
                    // reported as a ReadDatabaseException.
                    equipments.Add(new Equipment(row, database));
                }
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }

            return equipments;
        }

        public Equipment GetById(int id)
        {
            // Example: id 7 builds "SELECT * FROM equipments WHERE id = 7; " with no ORDER BY,
            // because the empty orderBy is skipped.
            List<Dao> equipments = Get("id = " + id.ToString() + ";", "");

            // No row gives null; if several rows match, the first one returned wins.
            if (equipments.Count == 0)
            {
                return null;
            }
            else
            {
                return (Equipment) equipments[0];
            }
        }

        private bool EquipmentExists(int id)
        {
            return (GetById(id) == null) ? false : true;
        }
    }
}
