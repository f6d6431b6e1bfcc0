/*
 * Tests the local database layer on a fresh copy of the install database per test: settings
 * storage and defaults, the configurator's schema updater, and logging with its fallback file. The
 * constructor configures the shared Database and clears the cached Configurations, so every test
 * starts from the shipped file. Update runs the updater with a shipped snmp.conf put beside the
 * running program, then returns the file's new text and removes what it put there, even when the
 * update throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScoutClient;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The local database: settings, logs, the configurator's schema update and the SQL CE
    /// stand-in under them, on a copy of install/printscout.sdf.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        static readonly string Root = FindRoot();
        readonly string folder = Path.Combine(Path.GetTempPath(), "dbtest-" + Guid.NewGuid().ToString("N"));
        readonly Database db;

        public DatabaseTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Root, "install/printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
            Database.ConfigureSingletone(folder);
            // Clears the cached Configurations so code that calls Configurations.Get reads this
            // test's database.
            typeof(Configurations).GetField("singletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            db = Database.Get();
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch { }
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(DatabaseTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Runs the configurator's DatabaseUpdater; its 13.7.24 step edits snmp.conf beside the
        /// running program (here the test runner), so a shipped copy is put there for it.
        /// </summary>
        int Update(out string snmpConf)
        {
            string conf = Application.StartupPath + @"\snmpwalk\etc\snmp\snmp.conf";
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "snmpwalk/etc/snmp"));
            // The shipped snmp.conf is copied over any file left there, so every update starts
            // from the same text.
            File.Copy(Path.Combine(Root, "001_PrintScoutClient/snmpwalk/etc/snmp/snmp.conf"), conf, true);
            try
            {
                // Loaded by assembly-qualified name; true makes a missing type throw instead of
                // returning null.
                Type type = Type.GetType("PrintScoutClient.DatabaseUpdater, PrintScoutConfigurator", true);
                object updater = Activator.CreateInstance(type, new Configurations(db), db);
                // Update returns how many steps it applied.
                return (int)type.GetMethod("Update", Type.EmptyTypes).Invoke(updater, null);
            }
            finally
            {
                // In finally, so the edited text is captured and the files removed even when the
                // update fails.
                snmpConf = File.ReadAllText(conf);
                File.Delete(conf);
                Directory.Delete(Path.Combine(Application.StartupPath, "snmpwalk"), true);
            }
        }

        [Fact]
        public void Settings_DefaultStoredEncryptedAndDeleted()
        {
            Configurations c = new Configurations(db);
            // Ten minutes is the default when nothing is stored.
            Assert.Equal(TimeSpan.FromMinutes(10), c.IntervalCollectData);
            c.IntervalCollectData = TimeSpan.FromMinutes(3);
            c.CompensateWindowsClockVariation = false;
            c.SmtpUserName = "cliente@127.0.0.1";
            // another instance (another process) reads what was stored
            Configurations other = new Configurations(Database.Get(folder));
            Assert.Equal(TimeSpan.FromMinutes(3), other.IntervalCollectData);
            Assert.False(other.CompensateWindowsClockVariation);
            Assert.Equal("cliente@127.0.0.1", other.SmtpUserName);
            // The raw stored value differs from the plain text, so the property encrypts on write
            // and decrypts on read.
            Assert.NotEqual("cliente@127.0.0.1", other.GetParameterValue("SmtpUserName", null));
            c.DeleteParameter("IntervalCollectData");
            // After deletion the property falls back to its default.
            Assert.Equal(TimeSpan.FromMinutes(10), other.IntervalCollectData);
            // a value escaped for SQL is stored as given
            string text = @"it's C:\50% *#";
            // Inserted by raw SQL with Escape applied, then read back unchanged through
            // GetParameterValue.
            db.ExecuteSql("INSERT INTO configurations(parameter_name, parameter_value) VALUES('Escaped', '" + db.Escape(text) + "')");
            Assert.Equal(text, c.GetParameterValue("Escaped", null));
        }

        [Fact]
        public void DatabaseUpdater_FreshFileGetsEveryStep_LaterRunsOnlyTheUnversioned()
        {
            Configurations c = new Configurations(db);
            // Written raw, so the 13.1.4 step finds it unencrypted.
            c.SetParameterValue("PopUserName", "plain-user");
            string conf;
            // A fresh copy has 13 steps applied.
            Assert.Equal(13, Update(out conf));
            Assert.Equal("14.7.4", c.GetParameterValue("SchemaVersion", null));
            // 13.1.4: the plain stored mail setting is now encrypted
            Assert.NotEqual("plain-user", c.GetParameterValue("PopUserName", null));
            Assert.Equal("plain-user", c.PopUserName);
            // 13.7.24: YYY is the install folder, with slashes
            Assert.Contains("persistentDir " + Application.StartupPath.Replace('\\', '/') + "/snmpwalk/snmp/persist", conf);
            // 13.1.31: response became NOT NULL (ALTER COLUMN)
            Assert.ThrowsAny<Exception>(() => db.ExecuteSql("INSERT INTO queries_results(id_query) VALUES(1)"));

            c.FastCollectsRemaining = 2;
            // A later run applies one step, the unversioned one, which sets FastCollectsRemaining
            // from 2 to 15.
            Assert.Equal(1, Update(out conf));
            Assert.Equal(15, c.FastCollectsRemaining);
            // the unversioned step keeps SchemaVersion, so a third run works as well
            Assert.Equal("14.7.4", c.GetParameterValue("SchemaVersion", null));
            Assert.Equal(1, Update(out conf));
        }

        [Fact]
        public void Log_DebugOnlyWhenAsked_FileWhenDatabaseFails()
        {
            // A debug entry is not written by default, and SaveLog without a code stores an error,
            // so one Error row is left.
            Log.SaveLog("depuração", LogCodes.Debug);
            Log.SaveLog("erro");
            Log saved = (Log)Assert.Single(new Log(db).Get(null, "id ASC"));
            Assert.Equal(LogCodes.Error, saved.Code);

            string empty = Path.Combine(folder, "empty");
            Directory.CreateDirectory(empty);
            // The singleton now points at a folder with no database file.
            Database.ConfigureSingletone(empty);
            Assert.ThrowsAny<Exception>(() => Database.Get().ExecuteSql("SELECT * FROM templates"));
            // The failed query does not create a database file.
            Assert.False(File.Exists(Path.Combine(empty, "printscout.sdf")));
            string mark = "sem banco " + Guid.NewGuid();
            string file = Application.StartupPath + @"\log.txt";
            // log.txt is deleted afterwards only if this test created it.
            bool existed = File.Exists(file);
            Log.SaveLog(mark);
            // With the database unusable, the entry goes to log.txt beside the program.
            Assert.Contains(mark, File.ReadAllText(file));
            if (!existed) File.Delete(file);
        }
    }
}
