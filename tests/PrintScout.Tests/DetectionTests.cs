using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScout.Messaging;
using PrintScoutClient;
using PrintScoutClient.EquipmentsDetection.Interface;
using Xunit;
using Message = PrintScout.Messaging.Message;

namespace PrintScout.Tests
{
    /// <summary>
    /// Equipment detection: ThreadsManager, the server's scan order (EquipmentDetector over 127.0.0.1 to
    /// 127.0.0.10 against snmpd and the USB agent that stubs/printer/start.sh starts) and the add/edit
    /// dialog of the detection window (an X display: Xvfb :97 is started when DISPLAY is unset).
    /// </summary>
    public class DetectionTests : IDisposable
    {
        static readonly string Root = FindRoot();
        /// <summary>
        /// The client assembly, where the internal detector and message processor types are looked
        /// up by name.
        /// </summary>
        static readonly Assembly Client = typeof(ThreadsManager).Assembly;
        readonly string folder = Path.Combine(Path.GetTempPath(), "dettest-" + Guid.NewGuid().ToString("N"));

        public DetectionTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Root, "install/printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
            Database.ConfigureSingletone(folder);
            typeof(Configurations).GetField("singletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The configurator's DatabaseUpdater (detected_equipments is one of its steps), less its snmpwalk step.
            Type type = typeof(PrintScoutConfigurator.frmMain).Assembly.GetType("PrintScoutClient.DatabaseUpdater");
            object updater = Activator.CreateInstance(type, Configurations.Get(), Database.Get());
            // Method is set to null on every entry of the updater's updates list before Update
            // runs.
            foreach (object step in (IEnumerable)type.GetField("updates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater))
                step.GetType().GetProperty("Method").SetValue(step, null);
            type.GetMethod("Update", Type.EmptyTypes).Invoke(updater, null);
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch { }
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(DetectionTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Sleeps for Sleep milliseconds, then throws Error if one is set; Ended is set only when
        /// Do returns normally.
        /// </summary>
        class TestAction : ThreadsManager.Action
        {
            public int Sleep;
            public Exception Error;
            public bool Ended;
            protected override void Do()
            {
                Thread.Sleep(Sleep);
                if (Error != null) throw Error;
                Ended = true;
            }
        }

        static List<Exception> Run(ThreadsManager manager, ManualResetEvent done)
        {
            List<Exception> errors = new List<Exception>();
            // Errors may arrive from several worker threads at once, so the list is locked.
            manager.ActionException += (s, e) => { lock (errors) errors.Add(e.Exception); };
            manager.Done += (s, e) => done.Set();
            // Returns the list at once; it fills as actions fail.
            manager.Start();
            return errors;
        }

        [Fact]
        public void ThreadsManagerRunsInParallelAndReportsErrorsAndActionTimeouts()
        {
            var actions = new List<TestAction> {
                new TestAction { Sleep = 300 }, new TestAction { Sleep = 300 },
                new TestAction { Error = new InvalidOperationException("falhou") }, new TestAction { Sleep = 5000 } };
            int finished = 0;
            actions.ForEach(a => a.Finished += (s, e) => Interlocked.Increment(ref finished));
            var done = new ManualResetEvent(false);
            // Four workers, a 1 s limit per action and a 1 min total, so the 5000 ms action is the
            // only one timed out.
            var manager = new ThreadsManager(4, actions.Cast<ThreadsManager.Action>().ToList(), TimeSpan.FromMilliseconds(1000), TimeSpan.FromMinutes(1));
            List<Exception> errors = Run(manager, done);

            Assert.True(manager.Running);
            Assert.True(done.WaitOne(4000));
            Assert.False(manager.Running);
            Assert.True(actions[0].Ended && actions[1].Ended && !actions[3].Ended);
            // The one that timed out was aborted: no Finished.
            Assert.Equal(3, finished);
            Assert.Equal(2, errors.Count);
            Assert.Contains(errors, e => e.Message == "falhou");
            // The two errors are the thrown exception and the timeout of the 5000 ms action.
            Assert.Contains(errors, e => e is TimeoutException);
        }

        [Fact]
        public void ThreadsManagerTotalTimeoutEndsWithDone()
        {
            var actions = Enumerable.Range(0, 3).Select(i => new TestAction { Sleep = 1000 }).ToList();
            var done = new ManualResetEvent(false);
            // One worker and a 1.5 s total: the first 1 s action ends, the second is cut off at
            // 1.5 s and the third never starts.
            var manager = new ThreadsManager(1, actions.Cast<ThreadsManager.Action>().ToList(), TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(1500));
            List<Exception> errors = Run(manager, done);

            Assert.True(done.WaitOne(3000));
            // The extra second shows no action ends after Done.
            Thread.Sleep(1000);
            Assert.Equal(1, actions.Count(a => a.Ended));
            Assert.IsType<TimeoutException>(Assert.Single(errors));
        }

        [Fact]
        public void ThreadsManagerStopsWithoutDone()
        {
            var actions = Enumerable.Range(0, 4).Select(i => new TestAction { Sleep = 800 }).ToList();
            var done = new ManualResetEvent(false);
            var manager = new ThreadsManager(2, actions.Cast<ThreadsManager.Action>().ToList(), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
            Run(manager, done);
            Thread.Sleep(200);
            manager.Stop();
            Thread.Sleep(1500);
            // Stop lets the two running actions finish but starts none of the other two.
            Assert.Equal(2, actions.Count(a => a.Ended));
            Assert.False(manager.Running);

            actions = Enumerable.Range(0, 4).Select(i => new TestAction { Sleep = 800 }).ToList();
            manager = new ThreadsManager(2, actions.Cast<ThreadsManager.Action>().ToList(), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
            Run(manager, done);
            Thread.Sleep(200);
            // ForceStop ends at once: no action ends and Running is false right away.
            manager.ForceStop(true);
            Assert.False(manager.Running);
            Thread.Sleep(1000);
            Assert.Equal(0, actions.Count(a => a.Ended));
            // The event was never reset, so this shows neither run raised Done.
            Assert.False(done.WaitOne(0));
        }

        static void StartPrinterStandIns()
        {
            var p = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "stubs/printer/start.sh")) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Throws the method's own exception, so the assertions see its message and not the
                // reflection wrapper.
                throw e.InnerException;
            }
        }

        [Fact]
        public void ServerOrderFindsStoresReportsAndRefusesASecondOrder()
        {
            StartPrinterStandIns();
            Database db = Database.Get();
            // A one-second SNMP timeout keeps the scan of the silent addresses short.
            Configurations.Get().SnmpTimeout = TimeSpan.FromSeconds(1);
            // Known addresses: a collected equipment and one detected before.
            new Equipment(db) { Id = 1, IpAddress = "127.0.0.2", IdTemplate = 1 }.Save();
            // 127.0.0.10 holds the text 127.0.0.1, which is still probed
            new Equipment(db) { Id = 2, IpAddress = "127.0.0.10", IdTemplate = 1 }.Save();
            new DetectedEquipment(db) { IpAddress = "127.0.0.3", Name = "Antiga", DetectionTime = DateTime.Now }.Save();

            object detector = Activator.CreateInstance(Client.GetType("PrintScoutClient.EquipmentDetector"));
            var order = new DetectEquipmentsMessage { InitialIp = "127.0.0.1", FinalIp = "127.0.0.10", Oid = "1.3.6.1.2.1.43.10.2.1.4.1.1", OperationToken = "op-1" };
            // The scan runs in the background and sets DetectEquipmentsPending until it ends.
            Call(detector, "ProcessDetectEquipments", order);
            Assert.True(Configurations.Get().DetectEquipmentsPending);
            // A second order while one is pending is refused with an exception.
            Assert.StartsWith("Já está executando", Assert.ThrowsAny<Exception>(() => Call(detector, "ProcessDetectEquipments", order)).Message);
            // Polls up to 300 times at 100 ms, about 30 s, for the scan to finish.
            for (int i = 0; i < 300 && Configurations.Get().DetectEquipmentsPending; i++) Thread.Sleep(100);
            Assert.False(Configurations.Get().DetectEquipmentsPending);
            Assert.True(Configurations.Get().DetectEquipmentsDone);

            var found = new DetectedEquipment(db).Get(null, "ip_address").Cast<DetectedEquipment>()
                .Select(d => d.IpAddress + "=" + d.Name + (d.IsUsb ? " usb" : "")).ToArray();
            // Sorted by address: the collected equipment's address is absent, the one detected
            // before keeps its stored name, and the USB agent is found with its port.
            Assert.Equal(new[] { "127.0.0.1=LaserPrint SN0042XYZ", "127.0.0.3=Antiga", "127.0.0.4:8082=USB 127.0.0.4:8082 usb" }, found);

            // The report to the server, and its deletion once sent.
            object processor = Activator.CreateInstance(Client.GetType("PrintScoutClient.Messaging.ClientMessageProcessor"), db);
            var messages = ((IEnumerable)Call(processor, "GetResponseMessages")).Cast<Message>().ToList();
            // One EquipmentDetected2 per stored detection, plus one DetectEquipmentsDone with a
            // positive duration.
            Assert.Equal(3, messages.OfType<EquipmentDetected2>().Count());
            Assert.True(Assert.Single(messages.OfType<DetectEquipmentsDone>()).TimeConsumed > TimeSpan.Zero);
            // Deleting the sent messages clears the stored detections and DetectEquipmentsDone.
            Call(processor, "DeleteSentMessages", messages);
            Assert.Empty(new DetectedEquipment(db).Get(null, ""));
            Assert.False(Configurations.Get().DetectEquipmentsDone);
        }

        internal static void UseDisplay()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // Xvfb is started on display 97 only if its socket is missing, then up to 50
                // checks of 100 ms wait for it.
                if (!File.Exists("/tmp/.X11-unix/X97")) Process.Start("Xvfb", ":97");
                for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X97"); i++) Thread.Sleep(100);
                Environment.SetEnvironmentVariable("DISPLAY", ":97");
            }
        }

        /// <summary>
        /// Clicks Salvar of the dialog; a message box it opens is closed and its text returned.
        /// </summary>
        static string Save(frmEquipmentRegistration dialog, string name, string ip)
        {
            Control[] boxes = { dialog.Controls["txtName"], dialog.Controls["txtIp"] };
            boxes[0].Text = name;
            boxes[1].Text = ip;
            string shown = null;
            // The form timer's Tick runs inside the modal loop of a message box on this thread, so
            // it can read the box's text and close it.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        shown = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        f.Close();
                    }
            };
            timer.Start();
            // Reset before each click, so an OK from an earlier save is not reported again.
            dialog.DialogResult = DialogResult.None;
            typeof(frmEquipmentRegistration).GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
            timer.Dispose();
            // "OK" when the dialog accepted the entry, otherwise the message shown, or null if
            // none appeared.
            return dialog.DialogResult == DialogResult.OK ? "OK" : shown;
        }

        [Fact]
        public void RegistrationDialogRefusesInvalidIpAndDuplicates()
        {
            UseDisplay();
            using (var window = new frmAutomaticDetection())
            {
                var grid = (DataGridView)window.Controls["dgvEquipmentsFound"];
                // Rows hold name, address and the USB flag; the checks below compare against them.
                grid.Rows.Add("LaserPrint SN1", "127.0.0.1", "Não");
                grid.Rows.Add("USB 127.0.0.4:8082", "127.0.0.4:8082", "Sim");

                var add = new frmEquipmentRegistration(grid, true);
                // An address with three parts is refused.
                Assert.Equal("Por favor, digite um número de IP válido.", Save(add, "Nova", "127.0.0"));
                // Names are compared without case.
                Assert.Equal("Já existe um equipamento chamado laserprint sn1", Save(add, "laserprint sn1", "127.0.0.5"));
                Assert.Equal("Já existe um equipamento com o endereço de IP 127.0.0.4:8082", Save(add, "Nova", "127.0.0.4:8082"));
                // A new name and address are accepted.
                Assert.Equal("OK", Save(add, "Nova", "127.0.0.5"));

                // Editing a row does not clash with itself.
                var edit = new frmEquipmentRegistration(grid, 1, "USB 127.0.0.4:8082", "127.0.0.4:8082", "true");
                Assert.True(edit.IsUsb);
                // Saving row 1 with its own values is accepted, as its own row is not counted as a
                // duplicate.
                Assert.Equal("OK", Save(edit, "USB 127.0.0.4:8082", "127.0.0.4:8082"));
                // Changing its address to row 0's is refused.
                Assert.Equal("Já existe um equipamento com o endereço de IP 127.0.0.1", Save(edit, "Outra", "127.0.0.1"));
            }
        }
    }
}
