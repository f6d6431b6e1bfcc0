/*
 * Dialog that collects a name, an IP and a USB flag for one equipment and closes with OK only
 * after the input passes validation. The two-argument constructor serves adding, and the edit
 * constructor chains to it and then fills the controls from a grid row. btnSave_Click checks, in
 * order, a non-empty name, the IP through Utilities.CheckIp, and duplicates through the form that
 * owns the grid; the caller then reads the trimmed values back through the properties.
 */
#region Using Directives

using System;
using System.Windows.Forms;

#endregion

namespace PrintScoutClient.EquipmentsDetection.Interface
{
    /// <summary>
    /// Cadastro (inclusão e edição) de um equipamento da lista de frmAutomaticDetection.
    /// </summary>
    public partial class frmEquipmentRegistration : Form
    {
        /// <summary>
        /// grid of frmAutomaticDetection, checked for duplicates
        /// </summary>
        private readonly DataGridView dgvEquipmentsFound;

        /// <summary>
        /// row being edited (-1 when adding)
        /// </summary>
        private readonly int index = -1;

        /// <summary>
        /// True when adding. It is passed with index to GridVerifyRegistration for the duplicate
        /// check.
        /// </summary>
        private readonly bool add;

        #region Construtor
        public frmEquipmentRegistration(DataGridView dgvEquipmentsFound, bool add)
        {
            InitializeComponent();
            BackColor = frmAutomaticDetection.GlobalView.WINDOWS_COLOR;
            this.dgvEquipmentsFound = dgvEquipmentsFound;
            this.add = add;
        }

        /// <summary>
        /// Edição: isUsb vem como "true" ou "false".
        /// </summary>
        public frmEquipmentRegistration(DataGridView dgvEquipmentsFound, int index, string name, string ip, string isUsb)
            : this(dgvEquipmentsFound, false)
        {
            this.index = index;
            txtName.Text = name;
            txtIp.Text = ip;
            // bool.Parse accepts only "true" or "false", in any letter case and with surrounding
            // whitespace; any other text throws FormatException while the dialog is still being
            // built.
            chkUsb.Checked = bool.Parse(isUsb);
        }
        #endregion

        #region Properties
        public string NameEquipment
        {
            // Trimmed, so a name of only spaces counts as empty in btnSave_Click.
            get { return txtName.Text.Trim(); }
        }

        public string IpAddress
        {
            get { return txtIp.Text.Trim(); }
        }

        public bool IsUsb
        {
            get { return chkUsb.Checked; }
        }
        #endregion

        #region Events

        #region btnSave_Click
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (NameEquipment.Length == 0)
            {
                MessageBox.Show("Por favor, digite o nome do equipamento.", Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // verify if ip is valid
            if (!Utilities.CheckIp(IpAddress))
            {
                MessageBox.Show("Por favor, digite um número de IP válido.", Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // verify if name or ip are already on the list
            var frmAutomaticDetection = (frmAutomaticDetection)dgvEquipmentsFound.FindForm();
            var message = frmAutomaticDetection.GridVerifyRegistration(dgvEquipmentsFound, index, add, NameEquipment, IpAddress);
            // Any non-empty message blocks the save, and the dialog stays open for correction.
            if (message != string.Empty)
            {
                MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // Setting DialogResult closes a dialog shown with ShowDialog, so OK is reached only
            // after all three checks pass.
            DialogResult = DialogResult.OK;
        }
        #endregion

        #endregion
    }
}
