/*
 * Brings a PrintScout database schema up to date by running versioned migration steps in list
 * order and recording the version reached in the SchemaVersion configuration parameter. The
 * constructor builds the ordered list of steps, each holding SQL statements, a callback or
 * neither. It also encrypts any plaintext SMTP and POP credentials straight away. Update reads the
 * stored version and probes the schema when that version is still the default. It then applies the
 * step with an empty version and every step whose version compares greater than the stored one.
 * One step rewrites a local Net-SNMP configuration file and registry key instead of touching the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using Guardian.Shared;
using PrintScout.Communication;

namespace PrintScoutClient
{
    /// <summary>
    /// Construction already queries and writes the configurations table, so the database must be
    /// usable before the constructor runs, not only when Update is called.
    /// </summary>
    class DatabaseUpdater
    {
        /// <summary>
        /// Used by Update to read and write SchemaVersion; the constructor replaces the passed
        /// instance with one built from database.
        /// </summary>
        private PrintScout.Configurations configurations;
        private Guardian.Shared.Database database = null;
        /// <summary>
        /// Applied strictly in list order, so entries are kept in ascending version order and
        /// SchemaVersion ends at the last versioned entry that ran.
        /// </summary>
        private List<DatabaseUpdate> updates = new List<DatabaseUpdate>();

        public DatabaseUpdater(PrintScout.Configurations configurations, Guardian.Shared.Database database)
        {
            this.configurations = configurations;
            this.database = database;
            DatabaseUpdate update;
            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("11.2.15");
            // Creates queries_html, which IdentifyVersion uses as its marker for 11.2.15.
            update.Sqls = new string[] { "CREATE TABLE queries_html(id_query int NOT NULL, url nvarchar(100), initial_string_1 nvarchar(100), initial_string_2 nvarchar(100), initial_string_3 nvarchar(100), final_string nvarchar(100));" };
            updates.Add(update);
            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("11.3.10");
            // general_counter is the marker IdentifyVersion checks first for 11.3.10; the
            // following UPDATE sets rows that existed before the column to 0.
            update.Sqls = new string[] { "ALTER TABLE queries ADD general_counter bit DEFAULT 0;"
                , "UPDATE queries SET general_counter = 0;"};
            updates.Add(update);
            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("11.10.7");
            update.Sqls = new string[] { "CREATE TABLE queries_formulas(id_query int,formula nvarchar(100),decimal_places int,suffix nvarchar(100),fill_zero bit);"
                , "ALTER TABLE queries ADD data_type_name nvarchar(50);"};
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("11.10.20");
            update.Sqls = new string[] { "CREATE TABLE detected_equipments(ip_address nvarchar(100),name nvarchar(100),detection_time datetime);" };
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("11.11.25");
            update.Sqls = new string[] { "CREATE TABLE clock_changes(id int IDENTITY(1,1), occurence datetime, max_query_result_id int, max_log_id int, variation_seconds int);"
                , "ALTER TABLE logs ADD time_adjusted_server bit NOT NULL DEFAULT 0;"
                , "ALTER TABLE queries_results ADD time_adjusted_server bit NOT NULL DEFAULT 0;"};
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("12.2.28");
            update.Sqls = new string[] { "ALTER TABLE queries ALTER COLUMN question nvarchar(500)"
                            , "ALTER TABLE queries_formulas ALTER COLUMN formula nvarchar(500)"};
            updates.Add(update);
            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("12.3.22");
            update.Sqls = new string[] { "CREATE TABLE last_queries_results \n( \n"
                            + "    id integer identity, \n"
                + "    creation_date datetime, \n"
                + "    response nvarchar (200), \n"
                + "    notes nvarchar(200), \n"
                + "    successfull bit, \n"
                + "    id_equipment integer, \n"
                + "    id_query integer, \n"
                + "    time_adjusted_server bit \n"
                + ")"};
            updates.Add(update);

            update = new DatabaseUpdate();
            // This entry has neither Sqls nor Method, so applying it only counts it and stores
            // 13.1.4. The password migration below runs here on every construction, whatever the
            // stored schema version.
            update.Version = new GuardianVersion("13.1.4");
            // faz migração das configurações de senha sem estar criptografada            
            Packer packer = new Packer();
            this.configurations = new PrintScout.Configurations(database);
            IDbCommand command = database.GetCommand();
            command.CommandText = "SELECT id, parameter_name, parameter_value \n"
              + "  FROM  configurations \n"
              + "  WHERE (parameter_name = 'SmtpEmailTo') OR\n"
              + "  (parameter_name = 'SmtpUserName') OR\n"
              + "  (parameter_name = 'SmtpPassword') OR\n"
              + "  (parameter_name = 'SmtpEmailFrom') OR\n"
              + "  (parameter_name = 'PopUserName') OR\n"
              + "  (parameter_name = 'PopPassword');";
            // Only the six SMTP and POP parameters are selected; with no matching rows nothing is
            // changed.
            System.Data.DataRowCollection rows = database.ExecuteSqlToDataSet(command).Tables[0].Rows;
            if (rows.Count > 0)
            {
                foreach (System.Data.DataRow row in rows)
                {
                    try
                    {
                       // A value that Decrypt accepts is taken as already encrypted and left
                       // alone; a value that makes it throw is treated as plain text and encrypted
                       // below.
                       packer.Decrypt(row[2].ToString());
                    }
                    catch (Exception) {                        
                        string parameterName = row[1].ToString();
                        string parameterValue = row[2].ToString();
                        string encryptedValue = packer.Encrypt(parameterValue);
                        IDbCommand commandUpdate = database.GetCommand();
                        // Matches on the lowercased name and passes a lowercased parameter, so
                        // rows whose names differ only in case are all updated.
                        commandUpdate.CommandText = "UPDATE configurations SET parameter_value = @parameterValue WHERE LOWER(parameter_name) = @parameterName;";
                        commandUpdate.Parameters.Add(database.GetParameter(commandUpdate, "@parameterName", parameterName.ToLower()));
                        commandUpdate.Parameters.Add(database.GetParameter(commandUpdate, "@parameterValue", encryptedValue));
                        database.ExecuteSql(commandUpdate);
                    }
                }
            }
           
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("13.1.31");
            update.Sqls = new string[] { "ALTER TABLE queries_results ALTER COLUMN response NVARCHAR(2000) NOT NULL",
                "ALTER TABLE last_queries_results ALTER COLUMN response NVARCHAR(2000) NOT NULL"};
            updates.Add(update);

            update = new DatabaseUpdate();
            // An empty version makes this entry run on every Update call, which resets both
            // counters to 15 each time; it leaves SchemaVersion as it was.
            update.Version = new GuardianVersion("");
            update.Sqls = new string[] { "UPDATE configurations SET parameter_value = '15' WHERE parameter_name = 'FastCommunicationsRemaining'",
                "UPDATE configurations SET parameter_value = '15' WHERE parameter_name = 'FastCollectsRemaining'"};
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("13.7.15");
            update.Sqls = new string[] { "ALTER TABLE equipments ADD is_usb BIT DEFAULT 0 NOT NULL;",
                "ALTER TABLE detected_equipments ADD is_usb BIT DEFAULT 0 NOT NULL;"};
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("13.7.24");
            // Runs ConfigureSnmpWalk instead of SQL. That method shows its own errors and does not
            // throw, so the step is counted and 13.7.24 is stored even when it failed.
            update.Method = new ThreadStart(ConfigureSnmpWalk);
            updates.Add(update);

            update = new DatabaseUpdate();
            update.Version = new GuardianVersion("14.7.4");
            update.Sqls = new string[] { "ALTER TABLE queries_html ALTER COLUMN url NVARCHAR(1000) NOT NULL;" };
            updates.Add(update);
        }

        /// <summary>
        /// Returns the number of entries applied. A stored value equal to 1.0.0, including the
        /// default used when SchemaVersion is missing, triggers schema probing, and the probed
        /// version is saved before anything is applied.
        /// </summary>
        public int Update()
        {

            GuardianVersion thisVersion = new GuardianVersion(configurations.GetParameterValue("SchemaVersion", "1.0.0"));
            if (thisVersion == new GuardianVersion("1.0.0"))
            {
                thisVersion = IdentifyVersion();
                configurations.SetParameterValue("SchemaVersion", thisVersion.ToString());
            }
            return Update(thisVersion);
        }

        /// <summary>
        /// Example: starting from 13.1.31, the empty-version entry, 13.7.15, 13.7.24 and 14.7.4
        /// run, giving 4; starting from 1.0.0, all 13 entries run.
        /// </summary>
        public int Update(GuardianVersion thisVersion)
        {
            int result = 0;
            foreach (DatabaseUpdate update in updates)
            {
                // The empty-version test comes first, so the comparison operator is never applied
                // to that entry.
                if (update.Version.ToString() == "" || update.Version > thisVersion)
                {
                    // Within one entry the SQL runs before the callback. If ExecuteSql throws, the
                    // loop stops and SchemaVersion keeps the last entry that finished.
                    if (update.Sqls != null)
                    {
                        foreach (string thisSql in update.Sqls)
                        {
                            database.ExecuteSql(thisSql);
                        }
                    }
                    if (update.Method != null)
                    {
                        update.Method();
                    }
                    // Written after each versioned entry rather than once at the end. With the current list
                    // the last entry, 14.7.4, is the value left behind when everything is applied.
                    if (update.Version.ToString() != "")
                        configurations.SetParameterValue("SchemaVersion", update.Version.ToString());
                    // The empty-version entry is counted too, so the result is never 0 while that
                    // entry is in the list.
                    result += 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Recognises only two schema states, by probing INFORMATION_SCHEMA for objects that early
        /// entries create.
        /// </summary>
        private GuardianVersion IdentifyVersion()
        {
            System.Data.DataRowCollection rows;
            // general_counter is checked first because a database that has it also has
            // queries_html from the earlier step, so the newer marker must win.
            string sql = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'queries' AND COLUMN_NAME = 'general_counter'";
            rows = database.ExecuteSqlToDataSet(sql).Tables[0].Rows;
            if (rows.Count > 0)
            {
                return new GuardianVersion("11.3.10");
            }
            sql = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'queries_html'";
            rows = database.ExecuteSqlToDataSet(sql).Tables[0].Rows;
            if (rows.Count > 0)
            {
                return new GuardianVersion("11.2.15");
            }
            // With neither marker every entry is applied; 1.0.0 is also stored, so the next Update
            // probes again.
            return new GuardianVersion("1.0.0");
        }

        private void ConfigureSnmpWalk()
        {
            try
            {
                string iniPath = Application.StartupPath;
                iniPath += @"\snmpwalk\etc\snmp\snmp.conf";
                // Reads and writes with the same Encoding.Default, so the file keeps its code
                // page.
                string newIni = File.ReadAllText(iniPath, Encoding.Default);
                // Puts the install folder, without a trailing backslash, in place of the YYY
                // placeholder. The next line then turns every backslash in the whole file into a
                // forward slash, not only those in the inserted path.
                newIni = newIni.Replace("YYY", Application.StartupPath.TrimEnd(new Char[] { '\\' }));
                newIni = newIni.Replace(@"\", @"/");
                File.WriteAllText(iniPath, newIni, Encoding.Default);
                RegistryKey RegKey;
                // CreateSubKey opens the key when it already exists, so running this again
                // overwrites the values.
                RegKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Net-SNMP", RegistryKeyPermissionCheck.ReadWriteSubTree);

                // InstallDir keeps the backslash form and any trailing backslash, unlike the path
                // values below.
                RegKey.SetValue("InstallDir", Application.StartupPath);
                string confValue = "{0}/snmpwalk/etc/snmp;{0}/snmpwalk/snmp/persist";
                // Example: a startup path of C:\PS\ gives
                // C:/PS/snmpwalk/etc/snmp;C:/PS/snmpwalk/snmp/persist.
                confValue = string.Format(confValue, Application.StartupPath.TrimEnd(new Char[] { '\\' }).Replace(@"\", @"/"));
                RegKey.SetValue("SNMPCONFPATH", confValue);
                confValue = "{0}/share/snmp";
                confValue = string.Format(confValue, Application.StartupPath.TrimEnd(new Char[] { '\\' }).Replace(@"\", @"/"));
                RegKey.SetValue("SNMPSHAREPATH", confValue);
                RegKey.SetValue("Version", "5.7.0");

                RegKey.Close();
            }
            catch (Exception ex)
            {
                // Any file or registry failure is only shown to the user; nothing is passed back
                // to Update.
                MessageBox.Show("Erro ao configurar SnmpWalk: " + ex.ToString(), "PrintScout", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #region class DatabaseUpdate

        /// <summary>
        /// One migration step: Sqls run first, then Method, and either may be null. An empty
        /// Version marks a step that runs on every Update.
        /// </summary>
        class DatabaseUpdate
        {
            public GuardianVersion Version
            {
                get;
                set;
            }
            public string[] Sqls
            {
                get;
                set;
            }
            public ThreadStart Method
            {
                get;
                set;
            }
            #region ToString
            public override string ToString()
            {
                // Gives the version text, which is empty for the always-run entry.
                return Version.ToString();
            }
            #endregion ToString
        }

        #endregion class DatabaseUpdate
    }
}
