/*
 * Scans a range of IPv4 addresses for printing equipment, lists each hit in a grid, and lets the
 * user add, edit or delete entries. Adding and editing save a DetectedEquipment record; deleting
 * removes one. The constructor fills in a default range from the machine's own address, and the
 * Shown event starts a scan with it straight away. StartEquipmentDetection locks the inputs, stops
 * the client service, builds a DetectEquipmentsMessage and hands it to a new EquipmentDetector
 * that holds this form. The form's public callbacks (SetPgbValue, DetectionListProgress,
 * DetectionPgbPerformStep, UpdateWindow) move grid, progress-bar and control changes onto the UI
 * thread through InvokeRequired checks. Closing the form marks detection as done in the
 * configuration and starts the service again.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScout;
using PrintScout.Messaging;
using System.Reflection;
using System.Threading;
using PrintScoutClient.Properties;

#endregion

namespace PrintScoutClient.EquipmentsDetection.Interface
{
    public partial class frmAutomaticDetection : Form
    {
        #region CrossThread Code

        /// <summary>
        /// delegate used to handle cross-thread ProgressBar calls
        /// </summary>
        private delegate void SetProcessPgbCallBack();

        /// <summary>
        /// delegate used to handle cross-thread ListView calls
        /// </summary>
        private delegate void AddItemListViewCallBack(string name, string ip, string isUsb);

        /// <summary>
        /// delegate used to set a value on any form control
        /// </summary>
        private delegate void SetControlValueCallback(Control oControl, string propName, object propValue);
        #endregion

        /// <summary>
        /// Replaced by a new instance on every StartEquipmentDetection; btnCancelDetection_Click
        /// calls ForceStop on whichever instance was created last.
        /// </summary>
        private EquipmentDetector equipmentDetector;        

        /// <summary>
        /// database connection
        /// </summary>
        private readonly Database database = Database.Get();

        #region Construtor
        /// <summary>
        /// GetLanIp must run after InitializeComponent because it writes into the text boxes.
        /// Setting txtInitialIp.Text there also fires txtInitialIp_TextChanged, but that text has
        /// four dot-separated parts, so the handler leaves the prefix label alone and GetLanIp sets
        /// it directly.
        /// </summary>
        public frmAutomaticDetection()
        {
            InitializeComponent();
            BackColor = GlobalView.WINDOWS_COLOR;
            GetLanIp();
        }
        #region class GlobalView
        /// <summary>
        /// Shared colour constants; only WINDOWS_COLOR is used here, as the form background. The
        /// fields are not readonly. Color is a struct, so TABS_COLOR keeps the value WINDOWS_COLOR
        /// had when the type was initialised, even if WINDOWS_COLOR is reassigned later.
        /// </summary>
        internal class GlobalView
        {
            public static Color WINDOWS_COLOR = Color.FromArgb(255, 236, 243, 253);
            public static Color LATERAL_COLOR = Color.FromArgb(255, 195, 216, 247);
            public static Color TABS_COLOR = WINDOWS_COLOR;
            public static Color BUTTON_SELECTED = Color.FromArgb(255, 152, 188, 241);
            public static Color BUTTON_TEXT = Color.FromArgb(255, 14, 82, 166);
        }
        #endregion
        #endregion

        #region Equipments Detection Methods
        #region SetPgbValue
        /// <summary>
        /// Set maximun value of progress bar
        /// </summary>
        public void SetPgbValue(int maximumValue)
        {
            // Sets the upper bound that DetectionPgbPerformStep counts toward. Step is 1 in the
            // designer, so the bar is full after exactly Maximum steps.
            pgbDetectionProcess.Maximum = maximumValue;
        }
        #endregion
        #region DetectionListProgress
        /// <summary>
        /// update the item list with the equipment
        /// </summary>
        public void DetectionListProgress(DetectedEquipment equipment)
        {
            // The flag becomes the text "Sim" or "Não". EditEquipment turns it back into a flag by
            // comparing the cell with "Sim", so these strings must stay in step.
            AddItemListView(equipment.Name, equipment.IpAddress, equipment.IsUsb ? "Sim" : "Não");
            Application.DoEvents();
        }
        #endregion
        #region DetectionPgbPerformStep
        /// <summary>
        /// update the progress bar
        /// </summary>
        public void DetectionPgbPerformStep()
        {
            SetProcessPgb();
            Application.DoEvents();
        }
        #endregion
        #region UpdateWindown
        /// <summary>
        /// update the window controls after process ending
        /// </summary>
        public void UpdateWindow()
        {
            // Undoes every change StartEquipmentDetection made, one property at a time. Names are
            // matched without regard to case, so "enabled" sets Enabled.
            SetControlPropertyValue(btnStartDetection, "enabled", true);
            SetControlPropertyValue(btnCancelDetection, "visible", false);
            // Fills the bar before the message box appears. The Invoke block below sets it back to
            // Minimum only after the user dismisses the box.
            SetControlPropertyValue(pgbDetectionProcess, "value", pgbDetectionProcess.Maximum);
            SetControlPropertyValue(btnSaveEquipments, "enabled", true);
            SetControlPropertyValue(lblWaitMessage, "visible", false);
            SetControlPropertyValue(btnAddEquipment, "visible", true);
            SetControlPropertyValue(txtInitialIp, "enabled", true);
            SetControlPropertyValue(txtFinalIp, "enabled", true);

            // Invoke is synchronous: the message box runs on the UI thread, and the calling thread
            // waits until the user closes it.
            Invoke(new ThreadStart(() =>
            {
                Cursor = Cursors.Default;
                Application.DoEvents();
                MessageBox.Show("Detecção concluída.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // put progress bar on zero
                pgbDetectionProcess.Value = pgbDetectionProcess.Minimum;

            }));
            Application.DoEvents();
        }
        #endregion
        #region SetProcessPgb
        /// <summary>
        /// handle a cross-thread call to perform step on progress bar
        /// </summary>
        private void SetProcessPgb()
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            var process = new MethodInvoker(() => pgbDetectionProcess.PerformStep());
            // BeginInvoke queues the step without blocking the caller. Queued steps run in the
            // order they were posted.
            if (pgbDetectionProcess.InvokeRequired)
            {
                pgbDetectionProcess.BeginInvoke(process);
            }
            else
            {
                pgbDetectionProcess.PerformStep();
            }
        }
        #endregion
        #region AddItemListView
        /// <summary>
        /// handle a cross-thread call to add an item into ListView
        /// </summary>
        /// <param name="name">equipment name</param>
        /// <param name="ip">ip address</param>
        /// <param name="isUsb">is usb equipment</param>
        private void AddItemListView(string name, string ip, string isUsb)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            var data = new[] { name, ip, isUsb };
            // The three strings fill the Printer, IP and IsUsb columns, in the order the designer
            // added them. The array is captured, so the queued call adds the same values even if
            // it runs later.
            var addItem = new MethodInvoker(() => dgvEquipmentsFound.Rows.Add(data));
            if (dgvEquipmentsFound.InvokeRequired)
            {                    
                dgvEquipmentsFound.BeginInvoke(addItem);
            }
            else
            {                    
                dgvEquipmentsFound.Rows.Add(data);
            }
        }
        #endregion
        #region SetControlPropertyValue
        /// <summary>
        /// set value on control - may be ProgressBar, Label, Button, etc...
        /// </summary>
        private void SetControlPropertyValue(Control oControl, string propName, object propValue)
        {
            // Re-enters this same method through Invoke, so on the UI thread the reflection branch
            // below runs.
            if (oControl.InvokeRequired)
            {
                var d = new SetControlValueCallback(SetControlPropertyValue);
                oControl.Invoke(d, new[] { oControl, propName, propValue });
            }
            else
            {
                // Every public property whose upper-cased name equals the upper-cased propName is
                // set. The value must fit the property's type: bool for Enabled and Visible, int
                // for Value. A ProgressBar Value outside Minimum..Maximum throws
                // ArgumentOutOfRangeException.
                Type t = oControl.GetType();
                PropertyInfo[] props = t.GetProperties();
                foreach (PropertyInfo p in props)
                {
                    if (p.Name.ToUpper() == propName.ToUpper())
                    {
                        p.SetValue(oControl, propValue, null);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Events

        #region frmAutomaticDetection_Shown
        private void frmAutomaticDetection_Shown(object sender, EventArgs e)
        {
            // Shown fires once, after the form is first displayed, so the first scan uses the
            // range GetLanIp filled in without the user pressing the start button.
            StartEquipmentDetection(); // automatically starts detecting
        }
        #endregion

        #region btnAddEquipment_Click
        private void btnAddEquipment_Click(object sender, EventArgs e)
        {
            var equipmentRegistration = new frmEquipmentRegistration(dgvEquipmentsFound, true);

            // If the dialog is cancelled, nothing is saved and no row is added.
            if (DialogResult.OK != equipmentRegistration.ShowDialog())
            {
                return;
            }
            var detectedEquipment = new DetectedEquipment(database)
            {
                Name = equipmentRegistration.NameEquipment,
                IpAddress = equipmentRegistration.IpAddress,
                IsUsb = equipmentRegistration.IsUsb,
                DetectionTime = DateTime.Now
            };
            // The record is saved before the row is added. There is no catch here, so if Save
            // throws, the grid is left unchanged and the exception propagates.
            detectedEquipment.Save();
            string isUsb = equipmentRegistration.IsUsb ? "Sim" : "Não";
            var line = new[] { equipmentRegistration.NameEquipment, equipmentRegistration.IpAddress, isUsb };
            dgvEquipmentsFound.Rows.Add(line);
        }
        #endregion        

        #region btnCancelDetection_Click
        private void btnCancelDetection_Click(object sender, EventArgs e)
        {
            // The button is disabled and a wait cursor shown, then DoEvents repaints, all before
            // ForceStop is called.
            btnCancelDetection.Enabled = false;
            Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            equipmentDetector.ForceStop(true);            
            btnCancelDetection.Enabled = true;
            btnStartDetection.Enabled = true;
            btnCancelDetection.Visible = false;
            btnSaveEquipments.Enabled = true;
            // Unlike UpdateWindow, cancelling resets the bar to zero at once and shows no
            // completion message.
            pgbDetectionProcess.Value = 0;
            lblWaitMessage.Visible = false;
            txtFinalIp.Enabled = true;
            txtInitialIp.Enabled = true;
            Cursor = Cursors.Default;
            Application.DoEvents();
        }
        #endregion
        #region btnSaveEquipments_Click
        private void btnSaveEquipments_Click(object sender, EventArgs e)
        {
            // btnSaveEquipments also has DialogResult.OK set in the designer. Closing runs
            // frmAutomaticDetection_FormClosing, which restarts the service.
            Close();
        }
        #endregion
        #region btnStartDetection_Click
        private void btnStartDetection_Click(object sender, EventArgs e)
        {
            // The end address is the label's first three octets plus the last octet typed by the
            // user; for example, prefix "a.b.c." and "254" give "a.b.c.254". Both ends must pass
            // Utilities.CheckIp before a scan starts.
            var finalIp = lblPartFinalIp.Text + txtFinalIp.Text;
            // verify if ip are valid
            if (Utilities.CheckIp(finalIp) && Utilities.CheckIp(txtInitialIp.Text))
            {                
                StartEquipmentDetection();
            }
            else
            {
                MessageBox.Show("Por favor, digite números de IP válidos.", Text, MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
            }            
        }

        #endregion

        #region txtInitialIp_TextChanged
        private void txtInitialIp_TextChanged(object sender, EventArgs e)
        {
            var lanIps = txtInitialIp.Text.Split('.');

            // Keeps the prefix label in step while the user types the start address. Text with two
            // dots (three parts) becomes the label with a trailing dot added. With fewer parts the
            // label copies the text as it is. Once a third dot appears (four parts), or the text
            // reaches 12 characters, the label stops changing.
            if ((lanIps.Length < 4) && (txtInitialIp.Text.Length < 12))
            {
                lblPartFinalIp.Text = txtInitialIp.Text;

                if (lanIps.Length == 3)
                {
                    lblPartFinalIp.Text += ".";
                }
            }
        }
        #endregion

        #region DeleteEquipment
        private void DeleteEquipment()
        {
            try
            {
                if (MessageBox.Show("Deseja realmente excluir o equipamento?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // The record to delete is chosen only by the IP column (cell 1). If the dialog
                    // or Delete throws, the catch shows the error and the row stays in the grid.
                    var equipment = new DetectedEquipment(database) { IpAddress = dgvEquipmentsFound.CurrentRow.Cells[1].Value.ToString() };
                    equipment.Delete();
                    int indexRow = dgvEquipmentsFound.CurrentRow.Index;
                    dgvEquipmentsFound.Rows.RemoveAt(indexRow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível excluir o equipamento.\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion
        #region dgvEquipmentsFound_DoubleClick
        private void dgvEquipmentsFound_DoubleClick(object sender, EventArgs e)
        {
            EditEquipment();
        }
        #endregion
        #region dgvEquipmentsFound_CellClick

        private void dgvEquipmentsFound_CellClick(object sender, DataGridViewCellEventArgs e)
        {                       
            // Clicks on column headers have RowIndex -1 and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            // The match uses the exact column Names set in the designer, "Delete" and "Edit".
            if (String.Compare(dgvEquipmentsFound.Columns[e.ColumnIndex].Name, "Delete") == 0)
            {
                DeleteEquipment();
            }
            else if (String.Compare(dgvEquipmentsFound.Columns[e.ColumnIndex].Name, "Edit") == 0)
            {
                EditEquipment();                
            }
        }
        #endregion
        #region EditEquipment
        private void EditEquipment()
        {
            if (dgvEquipmentsFound.CurrentRow == null)
            {
                return;
            }
            // The dialog gets the row index and the row's current cell texts. The Usb cell is
            // passed back as the text "true" only when it reads "Sim".
            var equipmentRegistration = new frmEquipmentRegistration(dgvEquipmentsFound, dgvEquipmentsFound.CurrentRow.Index, dgvEquipmentsFound.CurrentRow.Cells[0].Value.ToString(), dgvEquipmentsFound.CurrentRow.Cells[1].Value.ToString(), dgvEquipmentsFound.CurrentRow.Cells[2].Value.ToString() == "Sim" ? "true" : "false");
            if (equipmentRegistration.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // The grid is updated before Save. If Save throws, the row already shows the new
            // values.
            dgvEquipmentsFound.CurrentRow.Cells[0].Value = equipmentRegistration.NameEquipment;
            dgvEquipmentsFound.CurrentRow.Cells[1].Value = equipmentRegistration.IpAddress;
            dgvEquipmentsFound.CurrentRow.Cells[2].Value = equipmentRegistration.IsUsb ? "Sim" : "Não";

            var detectedEquipment = new DetectedEquipment(database)
            {
                Name = equipmentRegistration.NameEquipment,
                IpAddress = equipmentRegistration.IpAddress,
                IsUsb = equipmentRegistration.IsUsb,
                DetectionTime = DateTime.Now
            };
            detectedEquipment.Save();
        }
        #endregion        

        #region frmAutomaticDetection_FormClosing

        private void frmAutomaticDetection_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every way the form closes, including the Concluir button and the window's
            // close box. It restarts the service that StartEquipmentDetection stopped.
            var config = Configurations.Get();
            config.DetectEquipmentsDone = true;

            PrintScoutClientEngine.StartService(false);
        }

        #endregion

        private void frmAutomaticDetection_Load(object sender, EventArgs e)
        {
            // Mono: InvokeRequired is false on a control without a handle, so btnAddEquipment (hidden until UpdateWindow shows it from a worker thread) gets its handle here, on the UI thread.
            var addHandle = btnAddEquipment.Handle;
        }

        #endregion     

        #region GridVerifyRegistration
        /// <summary>
        /// Returns the first conflict message found, or an empty string if there is none. Names are
        /// compared without regard to case; IPs must match exactly. When add is false, the row at
        /// index (the one being edited) is skipped. For example, with index 2, a name equal to row
        /// 2's passes, while a name equal to row 0's is reported. The parameter hides the field, so
        /// the grid that is checked is the one passed in. Cell lookup by "printer" and "ip" finds
        /// the Printer and IP columns because column names are matched without regard to case.
        /// </summary>
        public string GridVerifyRegistration(DataGridView dgvEquipmentsFound, int index, bool add, string name, string ip)
        {
            foreach (DataGridViewRow dgvLine in dgvEquipmentsFound.Rows)
            {
                var namePrinter = dgvLine.Cells["printer"].Value.ToString();
                if (name.ToLower() == namePrinter.ToLower() && (add || index != dgvLine.Index))
                {
                    return "Já existe um equipamento chamado " + name;
                }

                var ipPrinter = dgvLine.Cells["ip"].Value.ToString();
                if (ip == ipPrinter && (add || index != dgvLine.Index))
                {
                    return "Já existe um equipamento com o endereço de IP " + ip;
                }
            }
            return string.Empty;
        }
        #endregion

        #region Private Methods

        #region GetLanIp
        private void GetLanIp()
        {
            // The machine address must split into at least three dot-separated parts. The default
            // range keeps its first three octets and runs from .1 to .254.
            var lanIp = Utilities.GetMachineIpAddress();
            var ips = lanIp.Split('.');

            txtInitialIp.Text = ips[0] + "." + ips[1] + "." + ips[2] + ".1";
            lblPartFinalIp.Text = ips[0] + "." + ips[1] + "." + ips[2] + ".";
            txtFinalIp.Text = "254";
        }
        #endregion

        #region StartEquipmentDetection
        private void StartEquipmentDetection()
        {
            lblWaitMessage.Visible = true;
            btnStartDetection.Enabled = false;
            btnCancelDetection.Visible = true;
            btnSaveEquipments.Enabled = false;
            txtInitialIp.Enabled = false;
            txtFinalIp.Enabled = false;
            btnAddEquipment.Visible = false;            

            Cursor = Cursors.WaitCursor;
            Application.DoEvents();

            // The service stays stopped for the scan. FormClosing restarts it with
            // StartService(false).
            PrintScoutClientEngine.StopService(true);

            // The end address is assembled the same way as in btnStartDetection_Click. The token
            // comes from the shared configuration.
            var message = new DetectEquipmentsMessage
            {
                CreationDateTime = DateTime.Now,
                FinalIp = lblPartFinalIp.Text + txtFinalIp.Text,
                InitialIp = txtInitialIp.Text,
                Oid = "1.3.6.1.2.1.43.10.2.1.4.1.1",
                OperationToken = Configurations.Get().DetectEquipmentsToken
            };
            
            // The detector gets this form, which gives it the public callbacks used to report
            // progress, found items and the end of the scan.
            equipmentDetector = new EquipmentDetector(this);
            Log.SaveLog(string.Format("Iniciando detecção de equipamentos via manual: {0} à {1}", message.InitialIp,
                                        message.FinalIp), LogCodes.Information);

            // The controls locked above are unlocked by UpdateWindow when the scan ends, or by
            // btnCancelDetection_Click.
            equipmentDetector.ProcessDetectEquipments(message);
        }
        #endregion

        #endregion      
    }
}
