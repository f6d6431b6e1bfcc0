/*
 * Drives the ps-client service and its updater in child processes. The constructor puts stubs/bin
 * first on PATH and points the registry, service run folder and path-mapping variables at this
 * test's temp folder, so the net and sc commands run through Run act inside it. Dispose stops the
 * service, clears the Configurations singleton by reflection and restores the saved variables.
 * Three tests copy install into app with InstallClient, which updates the database through the
 * configurator's DatabaseUpdater and registers the service, and then poll the logs table with
 * WaitForLog. The updater tests run the updater on a near-empty app folder and read update.txt,
 * and the last test calls the engine's WaitForRestart by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScout;
using PrintScout.Communication;
using PrintScoutClient;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The ps-client service through the stubs/bin net/sc stand-ins (their record and lock file in this test's
    /// temp folder), the updater's outcomes and the daily restart switch, on a copy of install/.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        static readonly string Root = FindRoot();
        /// <summary>
        /// The constructor changes these variables; Dispose puts them back.
        /// </summary>
        static readonly string[] EnvNames = { "PATH", "MONO_REGISTRY_PATH", "SERVICE_RUN_DIR", "MONO_IOMAP" };
        /// <summary>
        /// Field initializers run before the constructor body, so these are the values from before
        /// the test.
        /// </summary>
        readonly Dictionary<string, string> savedEnv = EnvNames.ToDictionary(n => n, Environment.GetEnvironmentVariable);
        readonly string folder = Path.Combine(Path.GetTempPath(), "svctest-" + Guid.NewGuid().ToString("N"));
        readonly string app;

        public ServiceTests()
        {
            app = Path.Combine(folder, "app");
            Directory.CreateDirectory(app);
            // This process keeps the registry it first opened; only the stand-ins use this test's one.
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE");
            // The ':' separator puts stubs/bin ahead of every other folder, so its net and sc are
            // the ones found.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs/bin") + ":" + savedEnv["PATH"]);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.SetEnvironmentVariable("SERVICE_RUN_DIR", Path.Combine(folder, "run"));
            // With all, mono maps paths case-insensitively and accepts backslashes.
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
        }

        public void Dispose()
        {
            // Runs even after a failed test, and its exit code is ignored because a test may never
            // have installed the service.
            Run("net", "stop ps-client");
            // Clearing the cached instance makes the next Configurations.Get build a new one
            // instead of keeping this test's database.
            typeof(Configurations).GetField("singletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (var e in savedEnv) Environment.SetEnvironmentVariable(e.Key, e.Value);
            try { Directory.Delete(folder, true); } catch { }
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(ServiceTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        string AppFile(string name)
        {
            return Path.Combine(app, name);
        }

        static int Run(string file, string args, int timeoutSeconds = 120)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // Reading all output before waiting keeps the child from blocking on a full pipe;
                // the timeout then only covers the wait after output ends.
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(timeoutSeconds * 1000), file + " " + args + " did not end");
                return p.ExitCode;
            }
        }

        int RunUpdater()
        {
            // Runs the updater from the app folder with its -update switch.
            return Run("mono", "\"" + AppFile("PrintScoutUpdater.exe") + "\" -update");
        }

        /// <summary>The whole install folder, its database pointing at loopback, installed as ps-client.</summary>
        Configurations InstallClient()
        {
            // Copies every file, keeping its path relative to install; the +1 skips the separator.
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "install"), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(app, file.Substring(Path.Combine(Root, "install").Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Database db = Database.Get(app);
            // Settings go through an instance on the copy's database, not through the singleton.
            var config = new Configurations(db);
            // The configurator's DatabaseUpdater makes the tables the base file lacks; its snmpwalk step
            // edits the snmp.conf beside the running program (the test runner).
            string snmpwalk = Path.Combine(Application.StartupPath, "snmpwalk");
            Directory.CreateDirectory(Path.Combine(snmpwalk, "etc/snmp"));
            // The configurator's snmp.conf from the copy is put there, and the folder is removed
            // in finally.
            File.Copy(AppFile("snmpwalk/etc/snmp/snmp.conf"), Path.Combine(snmpwalk, "etc/snmp/snmp.conf"), true);
            try
            {
                // Loaded by assembly-qualified name; true makes a missing type throw.
                Type updater = Type.GetType("PrintScoutClient.DatabaseUpdater, PrintScoutConfigurator", true);
                // Builds the updater from (config, db) and calls its parameterless Update.
                updater.GetMethod("Update", Type.EmptyTypes).Invoke(Activator.CreateInstance(updater, config, db), null);
            }
            finally
            {
                Directory.Delete(snmpwalk, true);
            }
            config.CommunicationMethod = CommunicationMethod.WebService;
            config.WebServiceUrl = "http://127.0.0.1:9/";
            // Zero turns the daily restart off, as the last test checks.
            config.RestartTime = TimeSpan.Zero;
            // sc's syntax needs the space after "binPath=", and exit code 0 is asserted.
            Assert.Equal(0, Run("sc", "create ps-client binPath= \"" + AppFile("PrintScoutClient.exe") + "\""));
            return config;
        }

        bool Logged(string text)
        {
            DataSet ds = Database.Get(app).ExecuteSqlToDataSet("SELECT * FROM logs");
            // Reads the whole logs table each time and matches the text in any column.
            return ds.Tables[0].Rows.Cast<DataRow>().Any(r => r.ItemArray.Any(v => Convert.ToString(v).Contains(text)));
        }

        bool WaitForLog(string text)
        {
            // 120 tries at 500 ms give about 60 seconds; errors are swallowed, so a database that
            // cannot be read yet counts as not logged.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    if (Logged(text)) return true;
                }
                catch { }
                Thread.Sleep(500);
            }
            return false;
        }

        [Fact]
        public void NetStartRunsClientAsServiceAndNetStopEndsItWithinMaxStopSeconds()
        {
            Configurations config = InstallClient();
            Assert.Equal(0, Run("net", "start ps-client"));
            Assert.True(WaitForLog("Iniciando PrintScout Client"));

            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal(0, Run("net", "stop ps-client"));
            // The stop must end within the configured MaxStopServiceSeconds plus three seconds.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, config.MaxStopServiceSeconds + 3);
            Assert.True(WaitForLog("Finalizando PrintScout Client"));
            Assert.False(Logged("Erro ao iniciar serviço"));
        }

        [Fact]
        public void ServerUpdateIsPutTogetherRunsItsSqlAndTheUpdaterSwapsItIn()
        {
            Configurations config = InstallClient();
            // Port 0 lets the system pick a free port, which is stopped again so the server
            // program can bind it.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            config.WebServiceUrl = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            config.Token = "7-update";
            config.WebServiceProxyAuto = false;
            // 16 appended zero bytes make the new client differ from the installed one, so the
            // byte comparison later proves the swap.
            byte[] newClient = File.ReadAllBytes(AppFile("PrintScoutClient.exe")).Concat(new byte[16]).ToArray();
            // The file is split at byte 100000 into two pieces that the orders send as numbered
            // parts.
            File.WriteAllBytes(Path.Combine(folder, "piece1"), newClient.Take(100000).ToArray());
            File.WriteAllBytes(Path.Combine(folder, "piece2"), newClient.Skip(100000).ToArray());
            // Sqls holds two statements separated by '|', and ExecutableData is left empty.
            File.WriteAllText(Path.Combine(folder, "orders.txt"), string.Format("UpdateFilePieceMessage PieceNumber=1 Data=@{0}/piece1\n" +
                "UpdateFilePieceMessage PieceNumber=2 Data=@{0}/piece2\n" +
                "UpdateClientMessage Version=14.7.5 Sqls=\"CREATE TABLE update_test (id int)|INSERT INTO update_test VALUES (7)\" ExecutableData=\n", folder));
            using (Process server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --orders \"{1}\" --http {2}",
                Path.Combine(Root, "stubs/PrintScoutServer/bin/PrintScoutServer.exe"), Path.Combine(folder, "orders.txt"), config.WebServiceUrl)) { UseShellExecute = false }))
            {
                try
                {
                    Assert.Equal(0, Run("net", "start ps-client"));
                    Assert.True(WaitForLog("Atualização bem sucedida."));
                }
                finally
                {
                    server.Kill();
                }
            }
            // The assembled pieces replaced the client file.
            Assert.Equal(newClient, File.ReadAllBytes(AppFile("PrintScoutClient.exe")));
            // The second client file no longer exists after the swap.
            Assert.False(File.Exists(AppFile("PrintScoutClient2.exe")));
            // Both SQL statements ran, so the new table holds the value 7.
            Assert.Equal(7L, Convert.ToInt64(Database.Get(app).ExecuteScalar("SELECT id FROM update_test")));
        }

        [Fact]
        public void ConfiguratorInstallRunSavesInstallsAndStartsTheService()
        {
            DetectionTests.UseDisplay();
            InstallClient();
            // The configurator must exit with 0 after the install run.
            Assert.Equal(0, ConfiguratorTests.RunConfigurator(app, "-install"));
            Assert.True(WaitForLog("Iniciando PrintScout Client"));
            // The service leaves its lock file in the run folder set by the constructor.
            Assert.True(File.Exists(Path.Combine(folder, "run/ps-client.lock")));
        }

        [Fact]
        public void UpdaterWithoutNewClientKeepsOldAndWritesError()
        {
            // Only the updater and its DLL are copied, with no PrintScoutClient2.exe, so there is
            // no new client to swap in.
            File.Copy(Path.Combine(Root, "install/PrintScoutUpdater.exe"), AppFile("PrintScoutUpdater.exe"));
            File.Copy(Path.Combine(Root, "install/ServiceControllerStub.dll"), AppFile("ServiceControllerStub.dll"));
            File.WriteAllText(AppFile("PrintScoutClient.exe"), "old");

            // The updater exits with 0 even when it fails; the outcome is only in update.txt.
            Assert.Equal(0, RunUpdater());

            Assert.Equal("old", File.ReadAllText(AppFile("PrintScoutClient.exe")));
            // update.txt is read in the default encoding so the accented message matches.
            Assert.Contains("Erro ao atualizar: System.Exception: Arquivo não encontrado: ", File.ReadAllText(AppFile("update.txt"), Encoding.Default));
        }

        [Fact]
        public void UpdaterRefusesTooSmallNewClient()
        {
            File.Copy(Path.Combine(Root, "install/PrintScoutUpdater.exe"), AppFile("PrintScoutUpdater.exe"));
            File.Copy(Path.Combine(Root, "install/ServiceControllerStub.dll"), AppFile("ServiceControllerStub.dll"));
            File.WriteAllText(AppFile("PrintScoutClient.exe"), "old");
            // 1023 zero bytes as the new client, which the updater refuses, naming the size.
            File.WriteAllBytes(AppFile("PrintScoutClient2.exe"), new byte[1023]);

            Assert.Equal(0, RunUpdater());

            Assert.Equal("old", File.ReadAllText(AppFile("PrintScoutClient.exe")));
            Assert.Contains("Arquivo PrintScoutClient2.exe muito pequeno: 1023 bytes.", File.ReadAllText(AppFile("update.txt"), Encoding.Default));
        }

        [Fact]
        public void RestartTimeZeroTurnsDailyRestartOff()
        {
            File.Copy(Path.Combine(Root, "install/printscout.sdf"), AppFile("printscout.sdf"));
            // Makes this copy the Database singleton, then clears the cached Configurations so Get
            // reads from it.
            Database.ConfigureSingletone(app);
            typeof(Configurations).GetField("singletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Configurations.Get().RestartTime = TimeSpan.Zero;
            var engine = new PrintScoutClientEngine();
            FieldInfo running = typeof(PrintScoutClientEngine).GetField("running", BindingFlags.NonPublic | BindingFlags.Instance);
            // With running set, WaitForRestart has to return because of RestartTime zero and not
            // because the engine is stopping.
            running.SetValue(engine, true);
            MethodInfo waitForRestart = typeof(PrintScoutClientEngine).GetMethod("WaitForRestart", BindingFlags.NonPublic | BindingFlags.Instance);

            // Running it on its own thread turns a hang into a Join timeout after three seconds.
            Thread thread = new Thread(() => waitForRestart.Invoke(engine, null));
            thread.Start();
            bool ended = thread.Join(3000);
            // Cleared so a thread still waiting can end.
            running.SetValue(engine, false);

            Assert.True(ended);
        }
    }
}
