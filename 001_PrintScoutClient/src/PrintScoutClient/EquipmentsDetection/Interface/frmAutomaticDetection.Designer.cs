namespace PrintScoutClient.EquipmentsDetection.Interface
{
    partial class frmAutomaticDetection
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAutomaticDetection));
            this.pgbDetectionProcess = new System.Windows.Forms.ProgressBar();
            this.btnCancelDetection = new System.Windows.Forms.Button();
            this.btnStartDetection = new System.Windows.Forms.Button();
            this.lblFinalIp = new System.Windows.Forms.Label();
            this.lblInitialIp = new System.Windows.Forms.Label();
            this.btnSaveEquipments = new System.Windows.Forms.Button();
            this.dgvEquipmentsFound = new System.Windows.Forms.DataGridView();
            this.Printer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsUsb = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Edit = new System.Windows.Forms.DataGridViewImageColumn();
            this.Delete = new System.Windows.Forms.DataGridViewImageColumn();
            this.txtInitialIp = new System.Windows.Forms.TextBox();
            this.txtFinalIp = new System.Windows.Forms.TextBox();
            this.lblPartFinalIp = new System.Windows.Forms.Label();
            this.lblWaitMessage = new System.Windows.Forms.Label();
            this.btnAddEquipment = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvEquipmentsFound)).BeginInit();
            this.SuspendLayout();
            // 
            // pgbDetectionProcess
            // 
            this.pgbDetectionProcess.Location = new System.Drawing.Point(15, 71);
            this.pgbDetectionProcess.Name = "pgbDetectionProcess";
            this.pgbDetectionProcess.Size = new System.Drawing.Size(462, 23);
            this.pgbDetectionProcess.Step = 1;
            this.pgbDetectionProcess.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pgbDetectionProcess.TabIndex = 15;
            // 
            // btnCancelDetection
            // 
            this.btnCancelDetection.Location = new System.Drawing.Point(353, 44);
            this.btnCancelDetection.Name = "btnCancelDetection";
            this.btnCancelDetection.Size = new System.Drawing.Size(124, 23);
            this.btnCancelDetection.TabIndex = 3;
            this.btnCancelDetection.Text = "Interromper Detecção";
            this.btnCancelDetection.UseVisualStyleBackColor = true;
            this.btnCancelDetection.Visible = false;
            this.btnCancelDetection.Click += new System.EventHandler(this.btnCancelDetection_Click);
            // 
            // btnStartDetection
            // 
            this.btnStartDetection.Location = new System.Drawing.Point(223, 44);
            this.btnStartDetection.Name = "btnStartDetection";
            this.btnStartDetection.Size = new System.Drawing.Size(124, 23);
            this.btnStartDetection.TabIndex = 2;
            this.btnStartDetection.Text = "Iniciar Detecção";
            this.btnStartDetection.UseVisualStyleBackColor = true;
            this.btnStartDetection.Click += new System.EventHandler(this.btnStartDetection_Click);
            // 
            // lblFinalIp
            // 
            this.lblFinalIp.AutoSize = true;
            this.lblFinalIp.Location = new System.Drawing.Point(17, 49);
            this.lblFinalIp.Name = "lblFinalIp";
            this.lblFinalIp.Size = new System.Drawing.Size(48, 13);
            this.lblFinalIp.TabIndex = 9;
            this.lblFinalIp.Text = "IP Final: ";
            // 
            // lblInitialIp
            // 
            this.lblInitialIp.AutoSize = true;
            this.lblInitialIp.Location = new System.Drawing.Point(12, 16);
            this.lblInitialIp.Name = "lblInitialIp";
            this.lblInitialIp.Size = new System.Drawing.Size(53, 13);
            this.lblInitialIp.TabIndex = 8;
            this.lblInitialIp.Text = "IP Inicial: ";
            // 
            // btnSaveEquipments
            // 
            this.btnSaveEquipments.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSaveEquipments.Location = new System.Drawing.Point(353, 326);
            this.btnSaveEquipments.Name = "btnSaveEquipments";
            this.btnSaveEquipments.Size = new System.Drawing.Size(124, 23);
            this.btnSaveEquipments.TabIndex = 5;
            this.btnSaveEquipments.Text = "Concluir";
            this.btnSaveEquipments.UseVisualStyleBackColor = true;
            this.btnSaveEquipments.Click += new System.EventHandler(this.btnSaveEquipments_Click);
            // 
            // dgvEquipmentsFound
            // 
            this.dgvEquipmentsFound.AllowUserToAddRows = false;
            this.dgvEquipmentsFound.AllowUserToDeleteRows = false;
            this.dgvEquipmentsFound.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.LightSkyBlue;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.dgvEquipmentsFound.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvEquipmentsFound.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            this.dgvEquipmentsFound.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvEquipmentsFound.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Printer,
            this.IP,
            this.IsUsb,
            this.Edit,
            this.Delete});
            this.dgvEquipmentsFound.GridColor = System.Drawing.SystemColors.ButtonHighlight;
            this.dgvEquipmentsFound.Location = new System.Drawing.Point(15, 100);
            this.dgvEquipmentsFound.MultiSelect = false;
            this.dgvEquipmentsFound.Name = "dgvEquipmentsFound";
            this.dgvEquipmentsFound.ReadOnly = true;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvEquipmentsFound.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvEquipmentsFound.RowHeadersVisible = false;
            this.dgvEquipmentsFound.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvEquipmentsFound.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvEquipmentsFound.Size = new System.Drawing.Size(462, 220);
            this.dgvEquipmentsFound.TabIndex = 4;
            this.dgvEquipmentsFound.DoubleClick += new System.EventHandler(this.dgvEquipmentsFound_DoubleClick);
            this.dgvEquipmentsFound.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvEquipmentsFound_CellClick);
            // 
            // Printer
            // 
            this.Printer.HeaderText = "Impressora";
            this.Printer.MinimumWidth = 180;
            this.Printer.Name = "Printer";
            this.Printer.ReadOnly = true;
            this.Printer.Width = 182;
            // 
            // IP
            // 
            this.IP.HeaderText = "IP";
            this.IP.MinimumWidth = 140;
            this.IP.Name = "IP";
            this.IP.ReadOnly = true;
            this.IP.Width = 145;
            // 
            // IsUsb
            // 
            this.IsUsb.HeaderText = "Usb";
            this.IsUsb.Name = "IsUsb";
            this.IsUsb.ReadOnly = true;
            this.IsUsb.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsUsb.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.IsUsb.Width = 55;
            // 
            // Edit
            // 
            this.Edit.HeaderText = "";
            this.Edit.Image = ((System.Drawing.Image)(resources.GetObject("Edit.Image")));
            this.Edit.MinimumWidth = 36;
            this.Edit.Name = "Edit";
            this.Edit.ReadOnly = true;
            this.Edit.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Edit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Edit.Width = 36;
            // 
            // Delete
            // 
            this.Delete.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Delete.HeaderText = "";
            this.Delete.Image = ((System.Drawing.Image)(resources.GetObject("Delete.Image")));
            this.Delete.MinimumWidth = 36;
            this.Delete.Name = "Delete";
            this.Delete.ReadOnly = true;
            this.Delete.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Delete.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Delete.Width = 36;
            // 
            // txtInitialIp
            // 
            this.txtInitialIp.Location = new System.Drawing.Point(71, 13);
            this.txtInitialIp.Name = "txtInitialIp";
            this.txtInitialIp.Size = new System.Drawing.Size(127, 20);
            this.txtInitialIp.TabIndex = 0;
            this.txtInitialIp.TextChanged += new System.EventHandler(this.txtInitialIp_TextChanged);
            // 
            // txtFinalIp
            // 
            this.txtFinalIp.Location = new System.Drawing.Point(147, 46);
            this.txtFinalIp.Name = "txtFinalIp";
            this.txtFinalIp.Size = new System.Drawing.Size(51, 20);
            this.txtFinalIp.TabIndex = 1;
            // 
            // lblPartFinalIp
            // 
            this.lblPartFinalIp.AutoSize = true;
            this.lblPartFinalIp.Location = new System.Drawing.Point(71, 49);
            this.lblPartFinalIp.Name = "lblPartFinalIp";
            this.lblPartFinalIp.Size = new System.Drawing.Size(67, 13);
            this.lblPartFinalIp.TabIndex = 16;
            this.lblPartFinalIp.Text = "lblPartFinalIp";
            // 
            // lblWaitMessage
            // 
            this.lblWaitMessage.AutoSize = true;
            this.lblWaitMessage.Location = new System.Drawing.Point(15, 326);
            this.lblWaitMessage.Name = "lblWaitMessage";
            this.lblWaitMessage.Size = new System.Drawing.Size(255, 13);
            this.lblWaitMessage.TabIndex = 17;
            this.lblWaitMessage.Text = "Aguarde, localizando novos equipamentos na rede...";
            this.lblWaitMessage.Visible = false;
            // 
            // btnAddEquipment
            // 
            this.btnAddEquipment.Location = new System.Drawing.Point(347, 44);
            this.btnAddEquipment.Name = "btnAddEquipment";
            this.btnAddEquipment.Size = new System.Drawing.Size(130, 23);
            this.btnAddEquipment.TabIndex = 18;
            this.btnAddEquipment.Text = "Adicionar Equipamento";
            this.btnAddEquipment.UseVisualStyleBackColor = true;
            this.btnAddEquipment.Visible = false;
            this.btnAddEquipment.Click += new System.EventHandler(this.btnAddEquipment_Click);
            // 
            // frmAutomaticDetection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 356);
            this.Controls.Add(this.btnAddEquipment);
            this.Controls.Add(this.lblWaitMessage);
            this.Controls.Add(this.lblPartFinalIp);
            this.Controls.Add(this.txtFinalIp);
            this.Controls.Add(this.txtInitialIp);
            this.Controls.Add(this.dgvEquipmentsFound);
            this.Controls.Add(this.btnSaveEquipments);
            this.Controls.Add(this.pgbDetectionProcess);
            this.Controls.Add(this.btnCancelDetection);
            this.Controls.Add(this.btnStartDetection);
            this.Controls.Add(this.lblFinalIp);
            this.Controls.Add(this.lblInitialIp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmAutomaticDetection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Detecção Automática de Equipamentos";
            this.Load += new System.EventHandler(this.frmAutomaticDetection_Load);
            this.Shown += new System.EventHandler(this.frmAutomaticDetection_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAutomaticDetection_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dgvEquipmentsFound)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar pgbDetectionProcess;
        private System.Windows.Forms.Button btnCancelDetection;
        private System.Windows.Forms.Button btnStartDetection;
        private System.Windows.Forms.Label lblFinalIp;
        private System.Windows.Forms.Label lblInitialIp;
        private System.Windows.Forms.Button btnSaveEquipments;
        private System.Windows.Forms.DataGridView dgvEquipmentsFound;
        private System.Windows.Forms.TextBox txtInitialIp;
        private System.Windows.Forms.TextBox txtFinalIp;
        private System.Windows.Forms.Label lblPartFinalIp;
        private System.Windows.Forms.Label lblWaitMessage;
        private System.Windows.Forms.Button btnAddEquipment;
        private System.Windows.Forms.DataGridViewTextBoxColumn Printer;
        private System.Windows.Forms.DataGridViewTextBoxColumn IP;
        private System.Windows.Forms.DataGridViewTextBoxColumn IsUsb;
        private System.Windows.Forms.DataGridViewImageColumn Edit;
        private System.Windows.Forms.DataGridViewImageColumn Delete;
    }
}
