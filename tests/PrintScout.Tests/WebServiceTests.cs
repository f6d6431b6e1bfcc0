/*
 * Integration tests that drive the client engine against a server stub run as a separate mono
 * process over HTTP on loopback, each test on its own temporary copy of the install database. The
 * constructor copies and upgrades the database, picks a free loopback port and points the
 * configuration at it. StartServer launches the stub with an orders file and collects its standard
 * output into a shared buffer that tests read through Printed. RunClient starts a fresh engine and
 * polls a condition through WaitFor, and several tests rewrite the orders file between runs to
 * feed the next batch of orders. Dispose kills the stub and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScout.Communication;
using PrintScoutClient;
using PrintScoutClient.Communication;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The client engine (PrintScoutClientEngine) talking SOAP to the server stand-in
    /// (stubs/PrintScoutServer, started as a process on 127.0.0.1) on a copy of the install database.
    /// </summary>
    public class WebServiceTests : IDisposable
    {
        /// <summary>
        /// Computed once per test class by walking up from the test assembly's directory to the
        /// first folder that contains "install".
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named folder
        /// and database copy.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "wstest-" + Guid.NewGuid().ToString("N"));
        readonly string orders;
        readonly string url;
        /// <summary>
        /// Written by the process output thread and read by the test thread, so every access locks
        /// on it.
        /// </summary>
        readonly StringBuilder printed = new StringBuilder();
        /// <summary>
        /// Stays null in tests that never call StartServer, which is why Dispose checks it.
        /// </summary>
        Process server;

        public WebServiceTests()
        {
            Directory.CreateDirectory(folder);
            // The tests write to this copy, so the install database itself is never changed.
            File.Copy(Path.Combine(Root, "install", "printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
            Database.ConfigureSingletone(folder);
            // Nulls the private static "singletone" field by reflection, dropping any
            // Configurations instance kept from an earlier test; if the field is renamed, GetField
            // returns null and SetValue throws.
            typeof(Configurations).GetField("singletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Must follow the two lines above, because UpdateDatabase hands Configurations.Get()
            // and Database.Get() to the updater.
            UpdateDatabase();
            orders = Path.Combine(folder, "orders.txt");
            // Binding to port 0 makes the OS choose a free port; the listener is stopped at once
            // so the stub can bind the same port later.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            Configurations c = Configurations.Get();
            c.CommunicationMethod = CommunicationMethod.WebService;
            c.WebServiceUrl = url;
            c.Token = "7-wstest";
            c.WebServiceProxyAuto = false;
            c.WebServiceProxyUse = false;
            // Two-second intervals keep repeated engine cycles short enough for the 60-second
            // polling limit.
            c.CommunicationInterval = TimeSpan.FromSeconds(2);
            c.FastInterval = TimeSpan.FromSeconds(2);
        }

        public void Dispose()
        {
            // Kill would throw on a process that has already exited, hence the HasExited check.
            if (server != null && !server.HasExited) server.Kill();
            // Deletion can fail while files are still held open; that failure is ignored so
            // Dispose itself never throws.
            try { Directory.Delete(folder, true); } catch { }
        }

        [Fact]
        public void OrdersLandInTheDatabaseAndMarkedRowsGoAfterTheNextSend()
        {
            StartServer(string.Join("\n", new string[] {
                "SaveTemplateMessage IdTemplate=5",
                "SaveEquipmentMessage IdEquipment=11 IpAddress=127.0.0.211 IdTemplate=0",
                "SaveEquipmentMessage2 IdEquipment=12 IpAddress=127.0.0.212 IdTemplate=5 IsUsb=True",
                "SaveQueryMessage3 IdQuery=21 IdTemplate=5 Question=.1.3.6.1.2.1.43.10.2.1.4.1.1 GeneralCounter=True DataTypeName=Pages",
                "SaveHtmlQueryMessage3 IdQuery=22 IdTemplate=5 Url=http://127.0.0.212/ InitialString1=Total InitialString2= InitialString3= FinalString=</td> GeneralCounter=False DataTypeName=Html",
                "SaveFormulaQueryMessage IdQuery=23 IdTemplate=5 Formula=Pages*2 DecimalPlaces=1 Suffix=p FillZero=True GeneralCounter=False DataTypeName=Double",
                "SaveConfigurationMessage ParameterName=WsTest ParameterValue=\"a b\"",
                "SaveConfigurationMessage ParameterName=WsGone ParameterValue=1",
                "DeleteConfigurationMessage ParameterName=WsGone" }));
            Database db = Database.Get();
            // Waits on equipment 12 and on the WsTest value, since these are set by orders near
            // the end of the batch.
            RunClient(() => new Equipment(db).GetById(12) != null && Configurations.Get().GetParameterValue("WsTest", "") == "a b");
            // The order sent IdTemplate=0 for equipment 11, and the test expects the stored value
            // to be 1.
            Assert.Equal(1, new Equipment(db).GetById(11).IdTemplate);
            Assert.True(new Equipment(db).GetById(12).IsUsb);
            Assert.Equal("Pages", new Query(db).GetById(21).DataTypeName);
            Assert.Equal("http://127.0.0.212/", ((HtmlQuery)new HtmlQuery(db).GetById(22)).Url);
            Assert.Equal("Pages*2", ((FormulaQuery)new FormulaQuery(db).GetById(23)).Formula);
            // WsGone is saved and then deleted in the same batch, so the supplied default "none"
            // comes back.
            Assert.Equal("none", Configurations.Get().GetParameterValue("WsGone", "none"));
            Assert.NotNull(new Template(db).GetById(5));

            // 11, 21 and 6 are deleted and saved again, so they stay
            File.WriteAllText(orders, "DeleteEquipmentMessage IdEquipment=12\nDeleteQueryMessage IdQuery=22\nDeleteTemplateMessage IdTemplate=5\n" +
                "SaveTemplateMessage IdTemplate=6\nDeleteTemplateMessage IdTemplate=6\nSaveTemplateMessage IdTemplate=6\n" +
                "DeleteEquipmentMessage IdEquipment=11\nSaveEquipmentMessage IdEquipment=11 IpAddress=127.0.0.211 IdTemplate=1\n" +
                "DeleteQueryMessage IdQuery=21\nSaveQueryMessage3 IdQuery=21 IdTemplate=1 Question=.1.3.6.1.2.1.43.10.2.1.4.1.1 GeneralCounter=True DataTypeName=Pages\n");
            // The deletions of 12, 22 and 5 are the condition; the next three asserts check the
            // items that were deleted and then saved again.
            RunClient(() => new Equipment(db).GetById(12) == null && new Query(db).GetById(22) == null && new Template(db).GetById(5) == null);
            Assert.NotNull(new Equipment(db).GetById(11));
            Assert.NotNull(new Query(db).GetById(21));
            Assert.NotNull(new Template(db).GetById(6));

            // After deactivation the test expects the remaining equipment 11 and query 21 to be
            // removed.
            File.WriteAllText(orders, "DeactivateClientMessage\n");
            RunClient(() => new Equipment(db).GetById(11) == null && new Query(db).GetById(21) == null);
        }

        [Fact]
        public void ReportsReachTheServerAndWhatFailedToSendStays()
        {
            Database db = Database.Get();
            // The log row and the query result are stored before any server exists, so the first
            // run can only fail to send them.
            Log.SaveLog("wstest report", LogCodes.Information);
            QueryResult result = new QueryResult(db);
            result.CreationDate = DateTime.Now;
            result.IdEquipment = 3;
            result.IdQuery = 4;
            result.Response = "1234";
            result.Notes = "";
            result.Successfull = true;
            result.Save();
            // no server yet: the send fails and the rows stay
            RunClient(() => Count("logs", "notes LIKE 'Erro ao criar/enviar mensagem para WebService%'") > 0);
            // Both rows are still present after the failed send.
            Assert.Equal(1, Count("queries_results", "response = '1234'"));
            Assert.Equal(1, Count("logs", "notes = 'wstest report'"));

            StartServer("");
            // Success is measured by the rows being deleted locally once they have been sent.
            RunClient(() => Count("queries_results", "response = '1234'") == 0 && Count("logs", "notes = 'wstest report'") == 0);
            Assert.Contains("SiteInformationMessage3", Printed);
            // The trailing space makes the match exact, so a longer version such as 14.7.40 would
            // not pass.
            Assert.Contains("ClientVersion=14.7.4 ", Printed);
            Assert.Matches("QueryResultMessage .*Response=1234", Printed);
            Assert.Matches("LogMessage .*Notes=\"wstest report\"", Printed);
        }

        [Fact]
        public void DetectionOrderWhileADetectionRunsIsRefusedAndSaved()
        {
            // Deleted first so that File.Exists later reflects only this run; File.Delete does not
            // throw when the file is missing.
            string saved = Path.Combine(Application.StartupPath, "errors", "last_failed_message.dat");
            File.Delete(saved);
            string detect = "DetectEquipmentsMessage InitialIp=127.0.0.2 FinalIp=127.0.0.60 Oid=.1.3.6.1.2.1.25.3.2.1.3.1 OperationToken=";
            // Two detection orders differ only in OperationToken, so op2 arrives while op1 is
            // still running.
            StartServer(detect + "op1\n" + detect + "op2\n");
            // the refusal is logged, and the log row then reaches the server
            RunClient(() => Printed.Contains("Notes=\"Erro ao processar mensagem:") && File.Exists(saved));
            // The saved failed message is the refused second order.
            Assert.Contains("op2", Encoding.UTF8.GetString(File.ReadAllBytes(saved)));
        }

        [Fact]
        public void TestSendsOneLogMessage()
        {
            StartServer("");
            ClientWebServiceCommunicator communicator = new ClientWebServiceCommunicator();
            communicator.Url = url;
            // Test sends one message directly with the given token, without the engine or
            // scheduler.
            communicator.Test("7-wstest");
            // Printed is passed as the failure message so the stub's output shows up when the wait
            // times out.
            Assert.True(WaitFor(() => Printed.Contains("Notes=\"WebService Test\"")), Printed);
        }

        [Fact]
        public void ServerClockCompensationMovesLogTimesByTheServerOffset()
        {
            Configurations.Get().CompensateServerClockVariation = true;
            Log.SaveLog("wstest clock", LogCodes.Information);
            // Local time taken right after the log row is saved, which is the reference for the
            // offset check.
            DateTime saved = DateTime.Now;
            // The stub is started with a clock offset of 3600 seconds.
            StartServer("", 3600);
            RunClient(() => Printed.Contains("Notes=\"wstest clock\""));
            string line = Array.Find(Printed.Split('\n'), l => l.Contains("Notes=\"wstest clock\""));
            DateTime sent = DateTime.Parse(System.Text.RegularExpressions.Regex.Match(line, "LogDateTime=\"([^\"]+)\"").Groups[1].Value);
            // The expected shift is 3600 s, with a 60-second margin on each side for timing
            // between saving and sending.
            Assert.InRange((sent - saved).TotalSeconds, 3540, 3660);

            // a server answering without a date is an error, not a date of year 1
            server.Kill();
            // Waiting for exit lets the HttpListener below take over the same URL.
            server.WaitForExit();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves exactly one request and replies with an empty GetDateTimeResponse element
            // that carries no date value.
            listener.BeginGetContext(r =>
            {
                HttpListenerContext context = listener.EndGetContext(r);
                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetDateTimeResponse xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            ClientWebServiceCommunicator communicator = new ClientWebServiceCommunicator();
            communicator.Url = url;
            // ThrowsAny accepts any exception type, so the check relies on the message text alone.
            Assert.Equal("WebService não retornou data e hora.", Assert.ThrowsAny<Exception>(() => communicator.GetDateTime()).Message);
            listener.Close();
        }

        [Fact]
        public void ForceCommunicationRunsACycleBeforeTheInterval()
        {
            ClientWebServiceCommunicator communicator = new ClientWebServiceCommunicator();
            communicator.Url = url;
            int cycles = 0;
            communicator.SendTime += (s, e) => cycles++;
            // The one-hour interval means a second cycle can only come from ForceCommunication
            // within the wait.
            CommunicatorScheduler scheduler = new CommunicatorScheduler(new Communicator[] { communicator }, TimeSpan.FromHours(1));
            scheduler.Start();
            // The first cycle runs right after Start; SendTime is counted even though no server is
            // running in this test.
            Assert.True(WaitFor(() => cycles == 1));
            scheduler.ForceCommunication();
            Assert.True(WaitFor(() => cycles == 2));
            // Stops the scheduler and waits for it, so no cycle keeps running after the test ends.
            scheduler.StopAndWait();
        }

        /// <summary>
        /// The configurator's DatabaseUpdater brings the copied base schema to the current one (its
        /// snmpwalk step rewrites the snmp.conf beside the running program).
        /// </summary>
        static void UpdateDatabase()
        {
            string conf = Application.StartupPath + @"\snmpwalk\etc\snmp\snmp.conf";
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "snmpwalk/etc/snmp"));
            // Seeds the file with a persistentDir line and deletes it again after the update.
            File.WriteAllText(conf, "persistentDir YYY\\snmpwalk\\snmp\\persist\n");
            // Looks the type up by name in the assembly that holds frmMain; if it is not found,
            // GetType returns null and the next line throws.
            Type updater = typeof(PrintScoutConfigurator.frmMain).Assembly.GetType("PrintScoutClient.DatabaseUpdater");
            // Calls the constructor that takes (Configurations, Database), then the parameterless
            // Update overload.
            updater.GetMethod("Update", Type.EmptyTypes).Invoke(Activator.CreateInstance(updater, Configurations.Get(), Database.Get()), null);
            File.Delete(conf);
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(WebServiceTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        void StartServer(string orderLines, int clockOffset = 0)
        {
            // Written before the stub starts, so the stub finds its first batch of orders as soon
            // as it starts.
            File.WriteAllText(orders, orderLines);
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" --orders \"{1}\" --http {2} --clock-offset {3}",
                Path.Combine(Root, "stubs", "PrintScoutServer", "bin", "PrintScoutServer.exe"), orders, url, clockOffset));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            // At end of stream e.Data is null, which appends only an empty line.
            server.OutputDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
            // Called after the handler is attached, so no early output line is missed.
            server.BeginOutputReadLine();
            // The stub prints "Servidor pronto" when ready; a test never talks to it before that
            // line appears.
            Assert.True(WaitFor(() => Printed.Contains("Servidor pronto")), Printed);
        }

        string Printed
        {
            get { lock (printed) return printed.ToString(); }
        }

        static bool WaitFor(Func<bool> done)
        {
            // 600 tries of 100 ms each allow about 60 seconds before returning false.
            for (int i = 0; i < 600; i++)
            {
                if (done()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Runs the client until done() holds (the engine's first cycle starts at once).
        /// </summary>
        static void RunClient(Func<bool> done)
        {
            // Each call uses a new engine, and the finally block stops it even when the assert
            // fails.
            PrintScoutClientEngine engine = new PrintScoutClientEngine();
            engine.Start();
            try
            {
                Assert.True(WaitFor(done));
            }
            finally
            {
                engine.Stop();
            }
        }

        static int Count(string table, string where)
        {
            // The table name and the where clause are pasted into the SQL as given; the callers
            // pass only fixed strings.
            return Convert.ToInt32(Database.Get().ExecuteScalar(string.Format("SELECT COUNT(*) FROM {0} WHERE {1}", table, where)));
        }
    }
}
