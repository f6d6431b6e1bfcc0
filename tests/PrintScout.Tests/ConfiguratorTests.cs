/*
 * Exercises the configurator both in-process and as a separate program. Each test works on its own
 * copy of the install database and snmp.conf, and the constructor saves the service's ImagePath
 * registry value so Dispose can put it back. In-process tests build frmMain, set its private
 * controls and call its private click handlers by reflection, then read the stored settings
 * through new Configurations instances. Command-line tests copy install/ into the test folder, run
 * the program under mono and check its exit code and the files it leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Guardian.Shared;
using Microsoft.Win32;
using PrintScout;
using PrintScout.Communication;
using PrintScoutConfigurator;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The configurator window (frmMain) on a copy of the install database, and its command line
    /// runs (PrintScoutConfigurator.exe) on a copy of install/. Forms need an X display: Xvfb is
    /// started when DISPLAY is unset.
    /// </summary>
    public class ConfiguratorTests : IDisposable
    {
        /// <summary>
        /// The service's registry key; tests write ImagePath here, and Dispose removes and restores
        /// it.
        /// </summary>
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\ps-client";
        static readonly string Install = FindInstall();
        readonly string folder = Path.Combine(Path.GetTempPath(), "cfgtest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The ImagePath found before the test, or null if there was no key or value, so Dispose
        /// knows whether to recreate it.
        /// </summary>
        readonly object savedImagePath;

        public ConfiguratorTests()
        {
            // frmMain needs an X display, so one is made available before any form is built.
            DetectionTests.UseDisplay();
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Install, "printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
            Database.ConfigureSingletone(folder);
            // DatabaseUpdater rewrites the snmpwalk configuration beside the running program.
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "snmpwalk/etc/snmp"));
            // The YYY placeholder in this file is what the updater replaces with the install
            // folder.
            File.WriteAllText(Application.StartupPath + @"\snmpwalk\etc\snmp\snmp.conf", "persistentDir YYY\\snmpwalk\\snmp\\persist\n");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceKey))
                savedImagePath = key == null ? null : key.GetValue("ImagePath");
        }

        public void Dispose()
        {
            // false makes deletion quiet when the key is missing; the earlier value, if any, is
            // then written back.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            if (savedImagePath != null) Registry.LocalMachine.CreateSubKey(ServiceKey).SetValue("ImagePath", savedImagePath);
            File.Delete(Application.StartupPath + @"\snmpwalk\etc\snmp\snmp.conf");
            try { Directory.Delete(folder, true); } catch { }
        }

        static string FindInstall()
        {
            string dir = Path.GetDirectoryName(typeof(ConfiguratorTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            // Returns the install folder itself, found by walking up from the test assembly until
            // a directory has it.
            return Path.Combine(dir, "install");
        }

        static T Field<T>(frmMain form, string name)
        {
            // Reads a private instance field of the form, such as a control, and casts it to the
            // expected type.
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Click(frmMain form, string handler)
        {
            // Calls a private event handler directly with a null sender and empty event args, as a
            // click would.
            typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        string CopyInstall()
        {
            string run = Path.Combine(folder, "run");
            // cp -r copies the whole install folder to a run folder inside the test folder,
            // deleted with it in Dispose.
            Process.Start("cp", string.Format("-r \"{0}\" \"{1}\"", Install, run)).WaitForExit();
            return run;
        }

        static void SetImagePath(string imagePath)
        {
            // CreateSubKey opens the key or creates it, so the value is set either way.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey)) key.SetValue("ImagePath", imagePath);
        }

        /// <summary>
        /// Runs the configurator from a copy of install/ and returns its exit code; pressing Enter
        /// now and then answers a message box.
        /// </summary>
        internal static int RunConfigurator(string runFolder, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "PrintScoutConfigurator.exe " + arguments);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = runFolder;
            // MONO_IOMAP=all makes Mono accept backslash paths and match file names regardless of
            // case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(psi))
            {
                // Waits up to 60 seconds in 1 s steps; each step the process is still running,
                // Return goes to windows titled PrintScout to dismiss any message box.
                for (int i = 0; i < 60 && !process.WaitForExit(1000); i++)
                    Process.Start("xdotool", "search --name PrintScout key --window %@ Return").WaitForExit();
                // A run still going after 60 s is killed so the test does not hang.
                if (!process.HasExited) process.Kill();
                return process.ExitCode;
            }
        }

        [Fact]
        public void Open_UpdatesSchemaAndShowsStoredValues()
        {
            // Stored before the form opens, so the form can only show it by reading the database.
            new Configurations(Database.Get()).Token = "site-1";
            using (frmMain form = new frmMain(false, true))
            {
                Assert.Equal("site-1", Field<TextBox>(form, "txtToken").Text);
            }
            // tables of the later schema versions exist
            Database.Get().ExecuteSqlToDataSet("SELECT * FROM last_queries_results");
            // The form's opening brought the database to the latest schema version; the SELECT
            // above would throw if its table did not exist.
            Assert.Equal("14.7.4", new Configurations(Database.Get()).SchemaVersion);
        }

        [Fact]
        public void Save_StoresSettingsTheClientReads()
        {
            using (frmMain form = new frmMain(false, true))
            {
                // These control values are what btnSave_Click stores.
                Field<RadioButton>(form, "rbtWebService").Checked = true;
                Field<TextBox>(form, "txtWebServiceUrl").Text = "http://127.0.0.1:8090/";
                Field<TextBox>(form, "txtPopPort").Text = "1110";
                Field<TextBox>(form, "txtSmtpPassword").Text = "segredo";
                Click(form, "btnSave_Click");
                // Success is set when saving went through.
                Assert.True(form.Success);
            }
            // A new Configurations over the database, so the values are read from storage and not
            // from the form.
            Configurations configurations = new Configurations(Database.Get());
            Assert.Equal(CommunicationMethod.WebService, configurations.CommunicationMethod);
            Assert.Equal("http://127.0.0.1:8090/", configurations.WebServiceUrl);
            // The port text "1110" is stored and read back as the number 1110.
            Assert.Equal(1110, configurations.PopPort);
            Assert.Equal("segredo", configurations.SmtpPassword);
        }

        [Fact]
        public void Cancel_StoresNothingAndIsNoSuccess()
        {
            string token = new Configurations(Database.Get()).Token;
            using (frmMain form = new frmMain(false, true))
            {
                Field<TextBox>(form, "txtToken").Text = "changed";
                // Cancel leaves Success false and writes nothing, so the token read before stays
                // the same.
                Click(form, "btnCancel_Click");
                Assert.False(form.Success);
            }
            Assert.Equal(token, new Configurations(Database.Get()).Token);
        }

        [Fact]
        public void TestButtons_ShowTheFailureOfAClosedServer()
        {
            using (frmMain form = new frmMain(false, true))
            {
                // Port 1 on loopback has no listener, so the web-service test fails; automatic
                // proxy is turned off so only that address is tried.
                Field<TextBox>(form, "txtWebServiceUrl").Text = "http://127.0.0.1:1/";
                Field<CheckBox>(form, "chkWebServiceProxyAuto").Checked = false;
                Click(form, "btnTestWebService_Click");
                Assert.StartsWith("Teste do WebService: falhou.", Field<Label>(form, "lblTestResult").Text);
                Field<TextBox>(form, "txtPopServer").Text = "127.0.0.1";
                // The same closed port makes the POP test fail too; the label text is replaced by
                // each test.
                Field<TextBox>(form, "txtPopPort").Text = "1";
                Click(form, "btnTestPop_Click");
                Assert.StartsWith("Teste do POP: falhou.", Field<Label>(form, "lblTestResult").Text);
            }
        }

        [Fact]
        public void UninstallService_RemovesTheServiceThroughTheServiceStandIn()
        {
            string stubsBin = Path.Combine(Path.GetDirectoryName(Install), "stubs", "bin");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", stubsBin + ":" + path);
            try
            {
                Process.Start("sc", "create ps-client binPath= /opt/old/PrintScoutClient.exe").WaitForExit();
                // The old installation path is the folder of the service's registered executable.
                Assert.Equal("/opt/old", frmMain.GetOldInstallationPath());
                frmMain.UninstallService();
                // After uninstalling, no service is registered, so the path is empty.
                Assert.Equal("", frmMain.GetOldInstallationPath());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void GetOldPathRun_WritesOldPathFile()
        {
            SetImagePath("/opt/old/PrintScoutClient.exe");
            string run = CopyInstall();
            // Exit code 0 and oldpath.txt holding the registered executable's folder.
            Assert.Equal(0, RunConfigurator(run, "-getoldpath"));
            Assert.Equal("/opt/old", File.ReadAllText(run + "/oldpath.txt"));
        }

        [Fact]
        public void InstallRun_FromAnotherFolderIsRefused()
        {
            string run = CopyInstall();
            File.WriteAllText(run + "/oldpath.txt", "/opt/old");
            // oldpath.txt names a different folder, so -install exits with 1 and deletes the file.
            Assert.Equal(1, RunConfigurator(run, "-install"));
            Assert.False(File.Exists(run + "/oldpath.txt"));
        }
    }
}
