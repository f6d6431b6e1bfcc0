using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScoutClient;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The local database: settings, entities, the configurator's schema update and the SQL CE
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
            File.Copy(Path.Combine(Root, "001_PrintScoutClient/snmpwalk/etc/snmp/snmp.conf"), conf, true);
            try
            {
                Type type = Type.GetType("PrintScoutClient.DatabaseUpdater, PrintScoutConfigurator", true);
                object updater = Activator.CreateInstance(type, new Configurations(db), db);
                return (int)type.GetMethod("Update", Type.EmptyTypes).Invoke(updater, null);
            }
            finally
            {
                snmpConf = File.ReadAllText(conf);
                File.Delete(conf);
                Directory.Delete(Path.Combine(Application.StartupPath, "snmpwalk"), true);
            }
        }

        [Fact]
        public void Settings_DefaultStoredEncryptedAndDeleted()
        {
            Configurations c = new Configurations(db);
            Assert.Equal(TimeSpan.FromMinutes(10), c.IntervalCollectData);
            c.IntervalCollectData = TimeSpan.FromMinutes(3);
            c.CompensateWindowsClockVariation = false;
            c.SmtpUserName = "cliente@127.0.0.1";
            // another instance (another process) reads what was stored
            Configurations other = new Configurations(Database.Get(folder));
            Assert.Equal(TimeSpan.FromMinutes(3), other.IntervalCollectData);
            Assert.False(other.CompensateWindowsClockVariation);
            Assert.Equal("cliente@127.0.0.1", other.SmtpUserName);
            Assert.NotEqual("cliente@127.0.0.1", other.GetParameterValue("SmtpUserName", null));
            c.DeleteParameter("IntervalCollectData");
            Assert.Equal(TimeSpan.FromMinutes(10), other.IntervalCollectData);
        }

        [Fact]
        public void DatabaseUpdater_FreshFileGetsEveryStep_LaterRunsOnlyTheUnversioned()
        {
            Configurations c = new Configurations(db);
            c.SetParameterValue("PopUserName", "plain-user");
            string conf;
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
            Assert.Equal(1, Update(out conf));
            Assert.Equal(15, c.FastCollectsRemaining);
            // the unversioned step keeps SchemaVersion, so a third run works as well
            Assert.Equal("14.7.4", c.GetParameterValue("SchemaVersion", null));
            Assert.Equal(1, Update(out conf));
        }

        [Fact]
        public void Entities_SaveUpdateGetDelete_WithBitAndDateTime()
        {
            Update(out _);
            Template t = new Template(db) { Id = 4, MarkedForDeletion = true };
            t.Save();
            Assert.True(new Template(db).GetById(4).MarkedForDeletion);
            t.MarkedForDeletion = false;
            t.Save();
            Assert.Single(new Template(db).Get("marked_for_deletion = 0", "id"));

            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, 123);
            Equipment e = new Equipment(db) { Id = 7, IpAddress = "127.0.0.1", IdTemplate = 4, LastTimeCollect = when, IsUsb = true };
            e.Save();
            e.IpAddress = "127.0.0.2";
            e.Save();
            List<Dao> found = new Equipment(db).Get("marked_for_deletion = 0", "last_time_collect ASC");
            Equipment read = (Equipment)Assert.Single(found);
            Assert.Equal("127.0.0.2", read.IpAddress);
            Assert.Equal(when, read.LastTimeCollect);
            Assert.True(read.IsUsb);
            read.Delete();
            Assert.Null(new Equipment(db).GetById(7));

            DetectedEquipment d = new DetectedEquipment(db) { IpAddress = "127.0.0.3", Name = "HP", DetectionTime = when };
            d.Save();
            d.Name = "HP 2";
            d.Save();
            Assert.Equal("HP 2", new DetectedEquipment(db).GetByIp("127.0.0.3").Name);
            d.Delete();
            Assert.Empty(new DetectedEquipment(db).Get(null, "detection_time"));
        }

        [Fact]
        public void QueryGet_GivesHtmlAndFormulaQueries()
        {
            Update(out _);
            new Query(db) { Id = 1, IdTemplate = 2, Question = ".1.3.6.1.2.1.43.10.2.1.4.1.1", GeneralCounter = true }.Save();
            new HtmlQuery(db) { Id = 2, IdQuery = 2, IdTemplate = 2, Question = "", Url = "http://[IP]/", InitialString1 = "<b>" }.Save();
            new FormulaQuery(db) { Id = 3, IdQuery = 3, IdTemplate = 2, Question = "", Formula = "[A] + 1", DecimalPlaces = 2, FillZero = true }.Save();
            List<Dao> qs = new Query(db).Get("id_template = 2 AND marked_for_deletion = 0", "general_counter DESC, id ASC");
            Assert.Equal(new[] { typeof(Query), typeof(HtmlQuery), typeof(FormulaQuery) }, qs.ConvertAll(q => q.GetType()));
            Assert.Equal("<b>", ((HtmlQuery)qs[1]).InitialString1);
            Assert.True(((FormulaQuery)qs[2]).FillZero);
            Assert.Null(new HtmlQuery(db).GetById(1));
            qs[1].Delete();
            Assert.Equal(2, new Query(db).Get(null, null).Count);
        }

        [Fact]
        public void LastQueryResult_KeepsOneLastResultPerQueryAndEquipment()
        {
            Update(out _);
            QueryResult r = new QueryResult(db) { CreationDate = DateTime.Now, Response = "100", Notes = "", Successfull = true, IdEquipment = 1, IdQuery = 5 };
            r.Save();
            Assert.Equal(r.Id, new QueryResult(db).GetMaxId(false));
            LastQueryResult last = new LastQueryResult(db);
            Assert.False(last.IsEqualLast(r));
            Assert.True(last.IsEqualLast(r));
            r.Response = "101";
            Assert.False(last.IsEqualLast(r));
            LastQueryResult kept = (LastQueryResult)Assert.Single(last.Get(null, null));
            Assert.Equal("101", kept.Response);
        }

        [Fact]
        public void Log_DebugOnlyWhenAsked_FileWhenDatabaseFails()
        {
            Log.SaveLog("depuração", LogCodes.Debug);
            Log.SaveLog("erro");
            Log saved = (Log)Assert.Single(new Log(db).Get(null, "id ASC"));
            Assert.Equal(LogCodes.Error, saved.Code);

            string empty = Path.Combine(folder, "empty");
            Directory.CreateDirectory(empty);
            Database.ConfigureSingletone(empty);
            Assert.ThrowsAny<Exception>(() => Database.Get().ExecuteSql("SELECT * FROM templates"));
            Assert.False(File.Exists(Path.Combine(empty, "printscout.sdf")));
            string mark = "sem banco " + Guid.NewGuid();
            string file = Application.StartupPath + @"\log.txt";
            bool existed = File.Exists(file);
            Log.SaveLog(mark);
            Assert.Contains(mark, File.ReadAllText(file));
            if (!existed) File.Delete(file);
        }

        [Fact]
        public void IncrementCreationTime_ShiftsPickedRowsAndSetsExtraColumn()
        {
            Update(out _);
            DateTime when = new DateTime(2024, 1, 1, 10, 0, 0, 500);
            Log first = new Log(db) { Code = 1, CreationDate = when, Notes = "a" };
            first.Save();
            new Log(db) { Code = 1, CreationDate = when, Notes = "b" }.Save();
            Dao.IncrementCreationTime("logs", -90, "id <= " + first.Id, ",time_adjusted_server = 1 ");
            Assert.Equal(when.AddSeconds(-90), new Log(db).GetById(first.Id).CreationDate);
            Assert.Equal(when, new Log(db).GetById(first.Id + 1).CreationDate);
            Assert.Equal(1L, Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM logs WHERE time_adjusted_server = 1")));
        }

        [Fact]
        public void BlockSaves_HoldsOtherThreadsUntilReleased()
        {
            Dao.BlockSaves();
            Thread saver = new Thread(() => new Log(db) { Code = 1, CreationDate = DateTime.Now, Notes = "x" }.Save());
            saver.Start();
            Assert.False(saver.Join(500));
            Assert.Equal(0, new Log(db).GetMaxId(true));
            Dao.ReleaseSaves();
            Assert.True(saver.Join(5000));
            Assert.Equal(1, new Log(db).GetMaxId(true));
            Assert.Throws<SynchronizationLockException>(() => Dao.ReleaseSaves());
        }
    }
}
