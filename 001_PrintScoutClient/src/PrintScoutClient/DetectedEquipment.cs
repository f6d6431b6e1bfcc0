/*
 * Keeps one row of detected_equipments, keyed by ip address rather than an id. SaveImplementation,
 * run under Dao's saves lock, first looks the address up with GetByIp. It inserts when the address
 * is absent and otherwise updates the name, detection time and USB flag. Get (caller-written
 * filter and order) and GetByIp (parameterised) both turn rows into objects through Read. Database
 * failures are rethrown as the matching Insert, Update, Read or Delete exception.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Guardian.Shared;

namespace PrintScoutClient
{
    /// <summary>
    /// An equipment found by the detection, kept in detected_equipments (which has no id) until it
    /// is sent to the server; the ip address is its key.
    /// </summary>
    public class DetectedEquipment : Dao
    {
        /// <summary>
        /// The row key: updates and deletes find the row by this value.
        /// </summary>
        private string ipAddress;
        private string name;
        private DateTime detectionTime;
        private bool isUsb;

        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public DateTime DetectionTime
        {
            get { return detectionTime; }
            set { detectionTime = value; }
        }

        public bool IsUsb
        {
            get { return isUsb; }
            set { isUsb = value; }
        }

        public DetectedEquipment(Database database) : base(database)
        {
            // Set so inherited members that use the table name point at detected_equipments.
            TableName = "detected_equipments";
        }

        public DetectedEquipment(DataRow row, Database database) : base(row, database)
        {
            TableName = "detected_equipments";
            ipAddress = Convert.ToString(row["ip_address"]);
            name = Convert.ToString(row["name"]);
            detectionTime = Convert.ToDateTime(row["detection_time"]);
            // is_usb is written as "True"/"False" text. Convert.ToBoolean reads that text, or a
            // bit value, back.
            isUsb = Convert.ToBoolean(row["is_usb"]);
        }

        protected override void SaveImplementation()
        {
            // The lookup runs inside Save's lock, so saves from this process cannot insert the
            // same address between the check and the write. A failed lookup surfaces as
            // ReadDatabaseException, not as an insert or update error.
            bool detectedExists = (GetByIp(this.IpAddress) == null) ? false : true;

            if (detectedExists == false)
            {
                try
                {
                    IDbCommand command = database.GetCommand();

                    command.CommandText = "INSERT INTO detected_equipments(ip_address, name, detection_time, is_usb) " +
                        "VALUES(@ip_address, @name, @detection_time, @is_usb)";

                    // The INSERT uses all four parameters.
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

                    command.CommandText = "UPDATE detected_equipments SET " +
                        "name = @name, " +
                        "detection_time = @detection_time, " +
                        "is_usb = @is_usb " +
                        "WHERE ip_address = @ip_address ;";

                    // The UPDATE also gets @ip_address, but only in its WHERE clause. After
                    // IpAddress is changed, the next save therefore inserts a new row and leaves
                    // the old address stored.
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
            command.Parameters.Add(database.GetParameter(command, "@ip_address", ipAddress));
            command.Parameters.Add(database.GetParameter(command, "@name", name));
            command.Parameters.Add(database.GetParameter(command, "@detection_time", detectionTime));
            // The flag goes as text, e.g. "True".
            command.Parameters.Add(database.GetParameter(command, "@is_usb", isUsb.ToString()));
        }

        public override void Delete()
        {
            try
            {
                IDbCommand command = database.GetCommand();
                // Removes the row with this object's address; an address that is not stored
                // changes nothing.
                command.CommandText = "DELETE FROM detected_equipments WHERE ip_address = @ip_address;";
                command.Parameters.Add(database.GetParameter(command, "@ip_address", ipAddress));
                database.ExecuteSql(command);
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
            List<Dao> detecteds = new List<Dao>();

            try
            {
                string sql = "SELECT * FROM detected_equipments ";

                if (string.IsNullOrEmpty(filter) == false)
                {
                    sql += "WHERE " + filter + " ";
                }
                if (string.IsNullOrEmpty(orderBy) == false)
                {
                    // ORDER BY, with its closing ";", is added only when orderBy is given. For
                    // example, Get("is_usb = 1", "detection_time") gives "SELECT * FROM
                    // detected_equipments WHERE is_usb = 1 ORDER BY detection_time;".
                    sql += "ORDER BY " + orderBy + ";";
                }

                // A conversion failure in any row also becomes ReadDatabaseException, so no
                // partial list comes back.
                detecteds = Read(database.ExecuteSqlToDataSet(sql));
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }

            return detecteds;
        }

        public DetectedEquipment GetByIp(string ipAddress)
        {
            List<Dao> detecteds;
            try
            {
                IDbCommand command = database.GetCommand();
                command.CommandText = "SELECT * FROM detected_equipments WHERE ip_address = @ip_address;";
                command.Parameters.Add(database.GetParameter(command, "@ip_address", ipAddress));
                // Unlike Get, the address is passed as a parameter, not pasted into the SQL.
                detecteds = Read(database.ExecuteSqlToDataSet(command));
            }
            catch (Exception e)
            {
                throw new ReadDatabaseException(e.Message, e);
            }

            // Returns null when the address is not stored. If several rows share it, the first one
            // read is returned.
            if (detecteds.Count == 0)
            {
                return null;
            }
            else
            {
                return (DetectedEquipment) detecteds[0];
            }
        }

        private List<Dao> Read(DataSet dataSet)
        {
            List<Dao> detecteds = new List<Dao>();
            // Only the first result table is read. Each row becomes a DetectedEquipment on the
            // same database.
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                detecteds.Add(new DetectedEquipment(row, database));
            }
            return detecteds;
        }
    }
}
