using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Guardian.Shared;
using PrintScoutClient;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// Two collection passes of the engine's CollectData on equipments at 127.0.0.x, against snmpd and
    /// the HTTP stand-in that stubs/printer/start.sh starts: the first through the SNMP library, the
    /// second through snmpwalk (ForceSnmpWalk).
    /// </summary>
    public class CollectionFixture : IDisposable
    {
        public const string Counter = ".1.3.6.1.2.1.43.10.2.1.4.1.1";
        /// <summary>
        /// A new folder per fixture, so the database copy in Open never finds an existing file;
        /// Dispose removes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "colltest-" + Guid.NewGuid().ToString("N"));
        public PrintScoutClientEngine Engine;
        public Database Db;
        /// <summary>
        /// FastCollectsRemaining starts at 5 in the constructor and is read back after each pass,
        /// so each pass's decrement can be checked.
        /// </summary>
        public int FastAfterFirst, FastAfterSecond;
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            // Walks up from the test assembly's folder until a directory holding install is found;
            // that directory is the repository root used for install and stubs.
            string dir = Path.GetDirectoryName(typeof(CollectionFixture).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public CollectionFixture()
        {
            // snmpd and the printer's HTTP stand-in (the script leaves running ones alone).
            System.Diagnostics.Process.Start("bash", Path.Combine(Root, "stubs/printer/start.sh")).WaitForExit();
            // Open must come before Configurations.Get below, because it clears the cached
            // Configurations so Get reads the new database.
            Db = Open(Folder);
            Engine = new PrintScoutClientEngine();
            Configurations c = Configurations.Get();
            // Zero intervals plus a LastTimeCollect a day back make every equipment due as soon as
            // CollectData starts.
            c.IntervalCollectData = TimeSpan.Zero;
            c.FastInterval = TimeSpan.Zero;
            c.FastCollectsRemaining = 5;
            // A one-second timeout lets an address with no agent fail within the time Collect
            // allows for a pass.
            c.SnmpTimeout = TimeSpan.FromSeconds(1);
            c.TransmitAfterCollecting = false;
            c.PingIfSnmpFail = false;
            c.ForceSnmpWalk = false;

            // Template 1: a printer at 127.0.0.2.
            AddQuery(1, 1, Counter, "Count", true);
            AddQuery(2, 1, ".1.3.6.1.2.1.25.3.2.1.3.1", "Model", false);
            AddQuery(3, 1, ".1.3.6.1.2.1.2.2.1.6.2", "MAC", false);
            AddQuery(4, 1, ".1.3.6.1.4.1.9999.1", "Other", false);
            // The [IP] placeholder takes the equipment's address; the value is the text between
            // this initial marker and the "</td>" final marker set in AddHtml.
            AddHtml(5, 1, "http://[IP]:8080/status.html", "Total Pages</td><td>", "Pages");
            AddHtml(6, 1, "http://[IP]:8080/status.html", "Cyan Pages</td><td>", "Cyan");
            // Worked case: Count 12345 + 8.2 = 12353.2, written with 3 places, zero filled and the
            // " p" suffix as "12353.200 p".
            AddFormula(7, 1, "[Count] + 8.2", 3, true, " p");
            AddFormula(8, 1, "[Model] * 2", 0, false, "");
            // Pages is expected to read 12345, so the divisor is 12345 - 12345 = 0.
            AddFormula(9, 1, "[Count] / ([Pages] - 12345)", 0, false, "");
            // Template 2: a printer that is off at first; template 3: USB equipments.
            AddQuery(10, 2, Counter, "Count", true);
            AddQuery(11, 2, ".1.3.6.1.2.1.25.3.5.1.1.1", "Status", false);
            AddQuery(12, 2, ".1.3.6.1.2.1.25.3.2.1.3.1", "Model", false);
            // The URL is just [IP], so for template 3 the equipment's address, port included, is
            // what gets fetched.
            AddHtml(13, 3, "[IP]", "Total Pages</td><td>", "Pages");
            AddEquipment(1, "127.0.0.2", 1, false);
            AddEquipment(2, "127.0.0.9", 2, false);
            AddEquipment(3, "127.0.0.4:8082", 3, true);
            AddEquipment(4, "127.0.0.2:8080", 3, true);
            // Last results already stored, equal to what comes now: only the general counter is saved.
            AddLast(1, 1, "12345");
            AddLast(1, 2, "LaserPrint 4200 Series");

            Collect();
            FastAfterFirst = Configurations.Get().FastCollectsRemaining;

            // Second pass: equipment 2 is back (its model stored before it went off), a new one is off
            // but answers ping, and SNMP goes through snmpwalk.
            Db.ExecuteSql("UPDATE equipments SET ip_address = '127.0.0.3' WHERE id = 2");
            AddLast(2, 12, "LaserPrint 4200 Series");
            AddEquipment(5, "127.0.0.8", 2, false);
            // Both switches take effect only for pass 2: ping decides SnmpOff for the silent new
            // equipment, and SNMP reads go through snmpwalk.
            c.PingIfSnmpFail = true;
            c.ForceSnmpWalk = true;
            Collect();
            FastAfterSecond = Configurations.Get().FastCollectsRemaining;
        }

        /// <summary>
        /// A copy of the install database, made the shared one, brought to the current schema.
        /// </summary>
        public static Database Open(string folder)
        {
            Directory.CreateDirectory(folder);
            // File.Copy without overwrite throws if the file is already there, so every caller
            // passes a new folder.
            File.Copy(Path.Combine(Root, "install/printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
            Database.ConfigureSingletone(folder);
            // Clears the private static cached Configurations so the next Get builds one over the
            // database just configured.
            typeof(Configurations).GetField("singletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The configurator's DatabaseUpdater, less its Windows snmpwalk set-up step.
            Type type = typeof(PrintScoutConfigurator.frmMain).Assembly.GetType("PrintScoutClient.DatabaseUpdater");
            object updater = Activator.CreateInstance(type, Configurations.Get(), Database.Get());
            // Method is set to null on every entry of the updater's private updates list before
            // Update runs.
            foreach (object step in (System.Collections.IEnumerable)type.GetField("updates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater))
                step.GetType().GetProperty("Method").SetValue(step, null);
            type.GetMethod("Update", Type.EmptyTypes).Invoke(updater, null);
            return Database.Get();
        }

        /// <summary>
        /// One pass of CollectData (it sleeps 5 s first), stopped before the next one.
        /// </summary>
        public void Collect()
        {
            Collect(Engine);
        }

        public static void Collect(PrintScoutClientEngine engine)
        {
            FieldInfo running = typeof(PrintScoutClientEngine).GetField("running", BindingFlags.NonPublic | BindingFlags.Instance);
            // running must be true before the thread starts, or CollectData would not go past its
            // first check.
            running.SetValue(engine, true);
            Thread t = new Thread(() => Call(engine, "CollectData"));
            t.Start();
            // Nine seconds covers the initial 5 s wait of CollectData plus one pass; clearing
            // running then keeps a second pass from starting.
            Thread.Sleep(9000);
            running.SetValue(engine, false);
            // Join waits for CollectData to return, so the results are complete before the caller
            // reads them.
            t.Join();
        }

        public static void Call(PrintScoutClientEngine engine, string method, params object[] args)
        {
            // Only non-public instance methods are found; an exception thrown inside reaches the
            // caller wrapped in TargetInvocationException.
            typeof(PrintScoutClientEngine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, args);
        }

        public void AddQuery(int id, int template, string oid, string type, bool general)
        {
            Query q = new Query(Db) { Id = id, IdTemplate = template, Question = oid, DataTypeName = type, GeneralCounter = general };
            q.Save();
        }

        void AddHtml(int id, int template, string url, string initial, string type)
        {
            // IdQuery equals Id, so results of this HTML query are stored under the same number
            // passed as id.
            HtmlQuery q = new HtmlQuery(Db) { Id = id, IdQuery = id, IdTemplate = template, Question = "", Url = url, InitialString1 = initial, InitialString2 = "", InitialString3 = "", FinalString = "</td>", DataTypeName = type };
            q.Save();
        }

        void AddFormula(int id, int template, string formula, int places, bool fillZero, string suffix)
        {
            // DataTypeName "F" + id gives each formula its own type name, distinct from the Count,
            // Model and Pages names formulas refer to.
            FormulaQuery q = new FormulaQuery(Db) { Id = id, IdQuery = id, IdTemplate = template, Question = "", Formula = formula, DecimalPlaces = places, FillZero = fillZero, Suffix = suffix, DataTypeName = "F" + id };
            q.Save();
        }

        public void AddEquipment(int id, string ip, int template, bool usb)
        {
            // A LastTimeCollect a day old makes the equipment due in the first pass.
            Equipment e = new Equipment(Db) { Id = id, IpAddress = ip, IdTemplate = template, IsUsb = usb, LastTimeCollect = DateTime.Now.AddDays(-1) };
            e.Save();
        }

        void AddLast(int equipment, int query, string response)
        {
            new LastQueryResult(Db) { IdEquipment = equipment, IdQuery = query, Response = response, Successfull = true, Notes = "", CreationDate = DateTime.Now }.Save();
        }

        /// <summary>
        /// Stored results of an equipment's query, oldest first: "response|notes|successfull".
        /// </summary>
        public List<string> Results(int equipment, int query)
        {
            // Ordering by id returns rows in the order they were inserted, that is, oldest pass
            // first.
            DataTable t = Db.ExecuteSqlToDataSet("SELECT * FROM queries_results WHERE id_equipment = " + equipment + " AND id_query = " + query + " ORDER BY id").Tables[0];
            // A null response concatenates as empty text, which is why failures appear as
            // "|note|False".
            return t.Rows.Cast<DataRow>().Select(r => r["response"] + "|" + r["notes"] + "|" + Convert.ToBoolean(r["successfull"])).ToList();
        }

        public void Dispose()
        {
            // Errors while deleting are ignored so cleanup never fails a test run.
            try { Directory.Delete(Folder, true); } catch { }
        }
    }

    /// <summary>
    /// xUnit builds the fixture once for all facts of this class, so the two passes of about 18 s
    /// run a single time.
    /// </summary>
    public class CollectionTests : IClassFixture<CollectionFixture>
    {
        readonly CollectionFixture f;

        public CollectionTests(CollectionFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void SnmpQueriesStoreWhatTheAgentAnswers()
        {
            // The general counter is saved at each pass (library, then snmpwalk with the same answer).
            Assert.Equal(new[] { "12345||True", "12345||True" }, f.Results(1, 1));
            // One row over two passes: the MAC was stored in pass 1 and pass 2 read the same
            // value, so nothing new was saved.
            Assert.Equal(new[] { "00 11 22 AA BB CC||True" }, f.Results(1, 3));
            // An OID the agent lacks stores an empty response, ObjectNotImplemented in notes and a
            // failed flag.
            Assert.Equal(new[] { "|ObjectNotImplemented|False" }, f.Results(1, 4));
        }

        [Fact]
        public void ResultsAreSavedOnlyWhenTheyChangeExceptGeneralCounters()
        {
            // The model matched the preloaded last result in both passes, so it never got a row.
            Assert.Empty(f.Results(1, 2));
            Assert.Single(f.Results(1, 3));
        }

        [Fact]
        public void SilentAgentGivesTimeoutThenSnmpOffWhenPingAnswers()
        {
            // Pass 1 without PingIfSnmpFail: the timeout is stored and the other queries skipped.
            Assert.Equal("|Timeout|False", f.Results(2, 10)[0]);
            // Equipment 5 exists only in pass 2, where ping answered, so its counter query stores
            // nothing.
            Assert.Empty(f.Results(5, 10));
            // Distinct lets the check hold whether the SnmpOff status was written once or more.
            Assert.Equal(new[] { "SnmpOff||True" }, f.Results(5, 11).Distinct());
        }

        [Fact]
        public void EquipmentBackOnlineIsSavedAfresh()
        {
            // The model is saved even though it equals the stored last result, because the
            // equipment had failed before.
            Assert.Equal(new[] { "LaserPrint 4200 Series||True" }, f.Results(2, 12));
            Assert.Equal(new[] { "3||True" }, f.Results(2, 11));
        }

        [Fact]
        public void HtmlQueryReadsBetweenMarkers()
        {
            // The page text between "Total Pages</td><td>" and "</td>" is 12345.
            Assert.Equal(new[] { "12345||True" }, f.Results(1, 5));
            // A marker absent from the page stores a failure whose note names the missing marker.
            Assert.Equal(new[] { "|String inicial não encontrada: Cyan Pages</td><td>|False" }, f.Results(1, 6));
        }

        [Fact]
        public void UsbEquipmentIsReadWithTheAgentsAccessCode()
        {
            // The USB equipment's address with port is fetched directly through the [IP] URL of
            // template 3.
            Assert.Equal(new[] { "12345||True" }, f.Results(3, 13));
            Assert.Equal(new[] { "|AccessCode não encontrado.|False" }, f.Results(4, 13));
            // A password made from an access code validates against that code, while an empty
            // password does not.
            Assert.True(Utilities.ValidatePassword(PrintScoutUsb.UsbAccessCode.MakePassword("AB12"), "AB12"));
            Assert.False(Utilities.ValidatePassword("", "AB12"));
        }

        [Fact]
        public void FormulasUseTheEquipmentsResults()
        {
            // Uses pass 1's Count of 12345 with the 8.2 addend, three places and the suffix.
            Assert.Equal(new[] { "12353.200 p||True" }, f.Results(1, 7));
            // A non-numeric value in a referenced result fails the formula with a note quoting the
            // value.
            Assert.Equal(new[] { "|Valor não numérico em [Model]: LaserPrint 4200 Series|False" }, f.Results(1, 8));
            // Only the start of the division-by-zero note is fixed, so StartsWith is used.
            Assert.StartsWith("|Divisão por zero", f.Results(1, 9)[0]);
        }

        [Fact]
        public void FastCollectsAreCountedOncePerPass()
        {
            // Each pass uses one fast collect: 5 before, 4 after pass 1 and 3 after pass 2.
            Assert.Equal(4, f.FastAfterFirst);
            Assert.Equal(3, f.FastAfterSecond);
        }
    }

    /// <summary>
    /// Uses its own database folder and engine, apart from the shared collection fixture.
    /// </summary>
    public class ClockRulesTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "clocktest-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch { }
        }

        [Fact]
        public void ClockBackFiveMinutesForcesCollectAndStoredTimesAreCompensated()
        {
            Database db = CollectionFixture.Open(folder);
            Configurations c = Configurations.Get();
            // An hour interval and no fast collects leave the clock change as the only thing that
            // forces a pass.
            c.IntervalCollectData = TimeSpan.FromHours(1);
            c.FastCollectsRemaining = 0;
            c.TransmitAfterCollecting = false;
            c.CompensateWindowsClockVariation = true;
            new Query(db) { Id = 1, IdTemplate = 1, Question = CollectionFixture.Counter, DataTypeName = "Count", GeneralCounter = true }.Save();
            new Equipment(db) { Id = 1, IpAddress = "127.0.0.2", IdTemplate = 1, LastTimeCollect = DateTime.Now.AddDays(-1) }.Save();
            // A result stored with a fixed time, so the compensation's shift can be checked
            // exactly.
            DateTime stored = new DateTime(2024, 1, 1, 12, 0, 0);
            new QueryResult(db) { IdEquipment = 1, IdQuery = 1, Response = "1", Notes = "", Successfull = true, CreationDate = stored }.Save();
            PrintScoutClientEngine engine = new PrintScoutClientEngine();
            // The event-args type is looked up by name and built by reflection, with the time
            // before and after the change.
            Type args = typeof(PrintScoutClientEngine).Assembly.GetType("PrintScoutClient.ClockChangeDetection.ClockChangeEventArgs");
            DateTime now = DateTime.Now;

            // A 4-minute backward change leaves ForceCollect off; the 10-minute one below turns it
            // on.
            CollectionFixture.Call(engine, "clockMonitor_ClockChange", null, Activator.CreateInstance(args, now, now.AddMinutes(-4)));
            Assert.False(c.ForceCollect);
            CollectionFixture.Call(engine, "clockMonitor_ClockChange", null, Activator.CreateInstance(args, now, now.AddMinutes(-10)));
            Assert.True(c.ForceCollect);

            // The forced pass stamps every equipment with the new time instead of collecting.
            CollectionFixture.Collect(engine);
            Assert.False(c.ForceCollect);
            // Still one row, the one stored above, so the forced pass collected nothing.
            Assert.Equal(1, Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM queries_results")));
            // LastTimeCollect was set to the current time during the pass, well within 30 s of
            // now.
            Assert.True(DateTime.Now - new Equipment(db).GetById(1).LastTimeCollect < TimeSpan.FromSeconds(30));

            // Both jumps are taken back from the times stored before them.
            CollectionFixture.Call(engine, "CompensateMessageTimes");
            // Both changes, 4 and 10 minutes, are subtracted: 12:00 becomes 11:46.
            Assert.Equal(stored.AddMinutes(-14), Convert.ToDateTime(db.ExecuteScalar("SELECT creation_date FROM queries_results")));
        }
    }
}
