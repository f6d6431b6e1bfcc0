namespace PrintScoutConfigurator
{
    partial class frmMain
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
            this.grbCommunication = new System.Windows.Forms.GroupBox();
            this.rbtEMail = new System.Windows.Forms.RadioButton();
            this.rbtWebService = new System.Windows.Forms.RadioButton();
            this.lblToken = new System.Windows.Forms.Label();
            this.txtToken = new System.Windows.Forms.TextBox();
            this.grbWebService = new System.Windows.Forms.GroupBox();
            this.lblWebServiceUrl = new System.Windows.Forms.Label();
            this.txtWebServiceUrl = new System.Windows.Forms.TextBox();
            this.lblWebServiceUser = new System.Windows.Forms.Label();
            this.txtWebServiceUser = new System.Windows.Forms.TextBox();
            this.lblWebServicePassword = new System.Windows.Forms.Label();
            this.txtWebServicePassword = new System.Windows.Forms.TextBox();
            this.chkWebServiceProxyAuto = new System.Windows.Forms.CheckBox();
            this.chkWebServiceProxyUse = new System.Windows.Forms.CheckBox();
            this.lblWebServiceProxyAddress = new System.Windows.Forms.Label();
            this.txtWebServiceProxyAddress = new System.Windows.Forms.TextBox();
            this.lblWebServiceProxyPort = new System.Windows.Forms.Label();
            this.txtWebServiceProxyPort = new System.Windows.Forms.TextBox();
            this.lblWebServiceProxyUser = new System.Windows.Forms.Label();
            this.txtWebServiceProxyUser = new System.Windows.Forms.TextBox();
            this.lblWebServiceProxyPassword = new System.Windows.Forms.Label();
            this.txtWebServiceProxyPassword = new System.Windows.Forms.TextBox();
            this.btnTestWebService = new System.Windows.Forms.Button();
            this.grbSmtp = new System.Windows.Forms.GroupBox();
            this.lblSmtpServer = new System.Windows.Forms.Label();
            this.txtSmtpServer = new System.Windows.Forms.TextBox();
            this.lblSmtpPort = new System.Windows.Forms.Label();
            this.txtSmtpPort = new System.Windows.Forms.TextBox();
            this.chkSmtpRequiresAuthentication = new System.Windows.Forms.CheckBox();
            this.lblSmtpUserName = new System.Windows.Forms.Label();
            this.txtSmtpUserName = new System.Windows.Forms.TextBox();
            this.lblSmtpPassword = new System.Windows.Forms.Label();
            this.txtSmtpPassword = new System.Windows.Forms.TextBox();
            this.lblSmtpEmailFrom = new System.Windows.Forms.Label();
            this.txtSmtpEmailFrom = new System.Windows.Forms.TextBox();
            this.lblSmtpEmailTo = new System.Windows.Forms.Label();
            this.txtSmtpEmailTo = new System.Windows.Forms.TextBox();
            this.grbPop = new System.Windows.Forms.GroupBox();
            this.lblPopServer = new System.Windows.Forms.Label();
            this.txtPopServer = new System.Windows.Forms.TextBox();
            this.lblPopPort = new System.Windows.Forms.Label();
            this.txtPopPort = new System.Windows.Forms.TextBox();
            this.chkPopRequiresAuthentication = new System.Windows.Forms.CheckBox();
            this.lblPopUserName = new System.Windows.Forms.Label();
            this.txtPopUserName = new System.Windows.Forms.TextBox();
            this.lblPopPassword = new System.Windows.Forms.Label();
            this.txtPopPassword = new System.Windows.Forms.TextBox();
            this.btnTestPop = new System.Windows.Forms.Button();
            this.lblTestResult = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grbCommunication.SuspendLayout();
            this.grbWebService.SuspendLayout();
            this.grbSmtp.SuspendLayout();
            this.grbPop.SuspendLayout();
            this.SuspendLayout();
            // 
            // grbCommunication
            // 
            this.grbCommunication.Controls.Add(this.rbtEMail);
            this.grbCommunication.Controls.Add(this.rbtWebService);
            this.grbCommunication.Controls.Add(this.lblToken);
            this.grbCommunication.Controls.Add(this.txtToken);
            this.grbCommunication.ForeColor = GlobalView.BUTTON_TEXT;
            this.grbCommunication.Location = new System.Drawing.Point(12, 12);
            this.grbCommunication.Name = "grbCommunication";
            this.grbCommunication.Size = new System.Drawing.Size(300, 75);
            this.grbCommunication.TabIndex = 0;
            this.grbCommunication.TabStop = false;
            this.grbCommunication.Text = "Comunicação";
            // 
            // rbtEMail
            // 
            this.rbtEMail.AutoSize = true;
            this.rbtEMail.Location = new System.Drawing.Point(15, 20);
            this.rbtEMail.Name = "rbtEMail";
            this.rbtEMail.Size = new System.Drawing.Size(60, 17);
            this.rbtEMail.TabIndex = 1;
            this.rbtEMail.TabStop = true;
            this.rbtEMail.Text = "E-mail";
            this.rbtEMail.UseVisualStyleBackColor = true;
            // 
            // rbtWebService
            // 
            this.rbtWebService.AutoSize = true;
            this.rbtWebService.Location = new System.Drawing.Point(100, 20);
            this.rbtWebService.Name = "rbtWebService";
            this.rbtWebService.Size = new System.Drawing.Size(80, 17);
            this.rbtWebService.TabIndex = 2;
            this.rbtWebService.TabStop = true;
            this.rbtWebService.Text = "WebService";
            this.rbtWebService.UseVisualStyleBackColor = true;
            // 
            // lblToken
            // 
            this.lblToken.AutoSize = true;
            this.lblToken.Location = new System.Drawing.Point(12, 49);
            this.lblToken.Name = "lblToken";
            this.lblToken.Size = new System.Drawing.Size(41, 13);
            this.lblToken.TabIndex = 3;
            this.lblToken.Text = "Token:";
            // 
            // txtToken
            // 
            this.txtToken.Location = new System.Drawing.Point(100, 46);
            this.txtToken.Name = "txtToken";
            this.txtToken.Size = new System.Drawing.Size(185, 20);
            this.txtToken.TabIndex = 4;
            // 
            // grbWebService
            // 
            this.grbWebService.Controls.Add(this.lblWebServiceUrl);
            this.grbWebService.Controls.Add(this.txtWebServiceUrl);
            this.grbWebService.Controls.Add(this.lblWebServiceUser);
            this.grbWebService.Controls.Add(this.txtWebServiceUser);
            this.grbWebService.Controls.Add(this.lblWebServicePassword);
            this.grbWebService.Controls.Add(this.txtWebServicePassword);
            this.grbWebService.Controls.Add(this.chkWebServiceProxyAuto);
            this.grbWebService.Controls.Add(this.chkWebServiceProxyUse);
            this.grbWebService.Controls.Add(this.lblWebServiceProxyAddress);
            this.grbWebService.Controls.Add(this.txtWebServiceProxyAddress);
            this.grbWebService.Controls.Add(this.lblWebServiceProxyPort);
            this.grbWebService.Controls.Add(this.txtWebServiceProxyPort);
            this.grbWebService.Controls.Add(this.lblWebServiceProxyUser);
            this.grbWebService.Controls.Add(this.txtWebServiceProxyUser);
            this.grbWebService.Controls.Add(this.lblWebServiceProxyPassword);
            this.grbWebService.Controls.Add(this.txtWebServiceProxyPassword);
            this.grbWebService.Controls.Add(this.btnTestWebService);
            this.grbWebService.ForeColor = GlobalView.BUTTON_TEXT;
            this.grbWebService.Location = new System.Drawing.Point(12, 93);
            this.grbWebService.Name = "grbWebService";
            this.grbWebService.Size = new System.Drawing.Size(300, 330);
            this.grbWebService.TabIndex = 5;
            this.grbWebService.TabStop = false;
            this.grbWebService.Text = "WebService";
            // 
            // lblWebServiceUrl
            // 
            this.lblWebServiceUrl.AutoSize = true;
            this.lblWebServiceUrl.Location = new System.Drawing.Point(12, 25);
            this.lblWebServiceUrl.Name = "lblWebServiceUrl";
            this.lblWebServiceUrl.Size = new System.Drawing.Size(56, 13);
            this.lblWebServiceUrl.TabIndex = 6;
            this.lblWebServiceUrl.Text = "Endereço:";
            // 
            // txtWebServiceUrl
            // 
            this.txtWebServiceUrl.Location = new System.Drawing.Point(100, 22);
            this.txtWebServiceUrl.Name = "txtWebServiceUrl";
            this.txtWebServiceUrl.Size = new System.Drawing.Size(185, 20);
            this.txtWebServiceUrl.TabIndex = 7;
            // 
            // lblWebServiceUser
            // 
            this.lblWebServiceUser.AutoSize = true;
            this.lblWebServiceUser.Location = new System.Drawing.Point(12, 51);
            this.lblWebServiceUser.Name = "lblWebServiceUser";
            this.lblWebServiceUser.Size = new System.Drawing.Size(46, 13);
            this.lblWebServiceUser.TabIndex = 8;
            this.lblWebServiceUser.Text = "Usuário:";
            // 
            // txtWebServiceUser
            // 
            this.txtWebServiceUser.Location = new System.Drawing.Point(100, 48);
            this.txtWebServiceUser.Name = "txtWebServiceUser";
            this.txtWebServiceUser.Size = new System.Drawing.Size(185, 20);
            this.txtWebServiceUser.TabIndex = 9;
            // 
            // lblWebServicePassword
            // 
            this.lblWebServicePassword.AutoSize = true;
            this.lblWebServicePassword.Location = new System.Drawing.Point(12, 77);
            this.lblWebServicePassword.Name = "lblWebServicePassword";
            this.lblWebServicePassword.Size = new System.Drawing.Size(41, 13);
            this.lblWebServicePassword.TabIndex = 10;
            this.lblWebServicePassword.Text = "Senha:";
            // 
            // txtWebServicePassword
            // 
            this.txtWebServicePassword.Location = new System.Drawing.Point(100, 74);
            this.txtWebServicePassword.Name = "txtWebServicePassword";
            this.txtWebServicePassword.PasswordChar = '*';
            this.txtWebServicePassword.Size = new System.Drawing.Size(185, 20);
            this.txtWebServicePassword.TabIndex = 11;
            // 
            // chkWebServiceProxyAuto
            // 
            this.chkWebServiceProxyAuto.AutoSize = true;
            this.chkWebServiceProxyAuto.Location = new System.Drawing.Point(15, 102);
            this.chkWebServiceProxyAuto.Name = "chkWebServiceProxyAuto";
            this.chkWebServiceProxyAuto.Size = new System.Drawing.Size(178, 17);
            this.chkWebServiceProxyAuto.TabIndex = 12;
            this.chkWebServiceProxyAuto.Text = "Detectar proxy automaticamente";
            this.chkWebServiceProxyAuto.UseVisualStyleBackColor = true;
            // 
            // chkWebServiceProxyUse
            // 
            this.chkWebServiceProxyUse.AutoSize = true;
            this.chkWebServiceProxyUse.Location = new System.Drawing.Point(15, 125);
            this.chkWebServiceProxyUse.Name = "chkWebServiceProxyUse";
            this.chkWebServiceProxyUse.Size = new System.Drawing.Size(77, 17);
            this.chkWebServiceProxyUse.TabIndex = 13;
            this.chkWebServiceProxyUse.Text = "Usar proxy";
            this.chkWebServiceProxyUse.UseVisualStyleBackColor = true;
            // 
            // lblWebServiceProxyAddress
            // 
            this.lblWebServiceProxyAddress.AutoSize = true;
            this.lblWebServiceProxyAddress.Location = new System.Drawing.Point(12, 153);
            this.lblWebServiceProxyAddress.Name = "lblWebServiceProxyAddress";
            this.lblWebServiceProxyAddress.Size = new System.Drawing.Size(36, 13);
            this.lblWebServiceProxyAddress.TabIndex = 14;
            this.lblWebServiceProxyAddress.Text = "Proxy:";
            // 
            // txtWebServiceProxyAddress
            // 
            this.txtWebServiceProxyAddress.Location = new System.Drawing.Point(100, 150);
            this.txtWebServiceProxyAddress.Name = "txtWebServiceProxyAddress";
            this.txtWebServiceProxyAddress.Size = new System.Drawing.Size(185, 20);
            this.txtWebServiceProxyAddress.TabIndex = 15;
            // 
            // lblWebServiceProxyPort
            // 
            this.lblWebServiceProxyPort.AutoSize = true;
            this.lblWebServiceProxyPort.Location = new System.Drawing.Point(12, 179);
            this.lblWebServiceProxyPort.Name = "lblWebServiceProxyPort";
            this.lblWebServiceProxyPort.Size = new System.Drawing.Size(35, 13);
            this.lblWebServiceProxyPort.TabIndex = 16;
            this.lblWebServiceProxyPort.Text = "Porta:";
            // 
            // txtWebServiceProxyPort
            // 
            this.txtWebServiceProxyPort.Location = new System.Drawing.Point(100, 176);
            this.txtWebServiceProxyPort.Name = "txtWebServiceProxyPort";
            this.txtWebServiceProxyPort.Size = new System.Drawing.Size(60, 20);
            this.txtWebServiceProxyPort.TabIndex = 17;
            // 
            // lblWebServiceProxyUser
            // 
            this.lblWebServiceProxyUser.AutoSize = true;
            this.lblWebServiceProxyUser.Location = new System.Drawing.Point(12, 205);
            this.lblWebServiceProxyUser.Name = "lblWebServiceProxyUser";
            this.lblWebServiceProxyUser.Size = new System.Drawing.Size(77, 13);
            this.lblWebServiceProxyUser.TabIndex = 18;
            this.lblWebServiceProxyUser.Text = "Usuário proxy:";
            // 
            // txtWebServiceProxyUser
            // 
            this.txtWebServiceProxyUser.Location = new System.Drawing.Point(100, 202);
            this.txtWebServiceProxyUser.Name = "txtWebServiceProxyUser";
            this.txtWebServiceProxyUser.Size = new System.Drawing.Size(185, 20);
            this.txtWebServiceProxyUser.TabIndex = 19;
            // 
            // lblWebServiceProxyPassword
            // 
            this.lblWebServiceProxyPassword.AutoSize = true;
            this.lblWebServiceProxyPassword.Location = new System.Drawing.Point(12, 231);
            this.lblWebServiceProxyPassword.Name = "lblWebServiceProxyPassword";
            this.lblWebServiceProxyPassword.Size = new System.Drawing.Size(69, 13);
            this.lblWebServiceProxyPassword.TabIndex = 20;
            this.lblWebServiceProxyPassword.Text = "Senha proxy:";
            // 
            // txtWebServiceProxyPassword
            // 
            this.txtWebServiceProxyPassword.Location = new System.Drawing.Point(100, 228);
            this.txtWebServiceProxyPassword.Name = "txtWebServiceProxyPassword";
            this.txtWebServiceProxyPassword.PasswordChar = '*';
            this.txtWebServiceProxyPassword.Size = new System.Drawing.Size(185, 20);
            this.txtWebServiceProxyPassword.TabIndex = 21;
            // 
            // btnTestWebService
            // 
            this.btnTestWebService.ForeColor = GlobalView.BUTTON_TEXT;
            this.btnTestWebService.Location = new System.Drawing.Point(161, 292);
            this.btnTestWebService.Name = "btnTestWebService";
            this.btnTestWebService.Size = new System.Drawing.Size(124, 23);
            this.btnTestWebService.TabIndex = 22;
            this.btnTestWebService.Text = "Testar WebService";
            this.btnTestWebService.UseVisualStyleBackColor = true;
            this.btnTestWebService.Click += new System.EventHandler(this.btnTestWebService_Click);
            // 
            // grbSmtp
            // 
            this.grbSmtp.Controls.Add(this.lblSmtpServer);
            this.grbSmtp.Controls.Add(this.txtSmtpServer);
            this.grbSmtp.Controls.Add(this.lblSmtpPort);
            this.grbSmtp.Controls.Add(this.txtSmtpPort);
            this.grbSmtp.Controls.Add(this.chkSmtpRequiresAuthentication);
            this.grbSmtp.Controls.Add(this.lblSmtpUserName);
            this.grbSmtp.Controls.Add(this.txtSmtpUserName);
            this.grbSmtp.Controls.Add(this.lblSmtpPassword);
            this.grbSmtp.Controls.Add(this.txtSmtpPassword);
            this.grbSmtp.Controls.Add(this.lblSmtpEmailFrom);
            this.grbSmtp.Controls.Add(this.txtSmtpEmailFrom);
            this.grbSmtp.Controls.Add(this.lblSmtpEmailTo);
            this.grbSmtp.Controls.Add(this.txtSmtpEmailTo);
            this.grbSmtp.ForeColor = GlobalView.BUTTON_TEXT;
            this.grbSmtp.Location = new System.Drawing.Point(324, 12);
            this.grbSmtp.Name = "grbSmtp";
            this.grbSmtp.Size = new System.Drawing.Size(304, 215);
            this.grbSmtp.TabIndex = 23;
            this.grbSmtp.TabStop = false;
            this.grbSmtp.Text = "Envio de e-mail (SMTP)";
            // 
            // lblSmtpServer
            // 
            this.lblSmtpServer.AutoSize = true;
            this.lblSmtpServer.Location = new System.Drawing.Point(12, 25);
            this.lblSmtpServer.Name = "lblSmtpServer";
            this.lblSmtpServer.Size = new System.Drawing.Size(49, 13);
            this.lblSmtpServer.TabIndex = 24;
            this.lblSmtpServer.Text = "Servidor:";
            // 
            // txtSmtpServer
            // 
            this.txtSmtpServer.Location = new System.Drawing.Point(100, 22);
            this.txtSmtpServer.Name = "txtSmtpServer";
            this.txtSmtpServer.Size = new System.Drawing.Size(190, 20);
            this.txtSmtpServer.TabIndex = 25;
            // 
            // lblSmtpPort
            // 
            this.lblSmtpPort.AutoSize = true;
            this.lblSmtpPort.Location = new System.Drawing.Point(12, 51);
            this.lblSmtpPort.Name = "lblSmtpPort";
            this.lblSmtpPort.Size = new System.Drawing.Size(35, 13);
            this.lblSmtpPort.TabIndex = 26;
            this.lblSmtpPort.Text = "Porta:";
            // 
            // txtSmtpPort
            // 
            this.txtSmtpPort.Location = new System.Drawing.Point(100, 48);
            this.txtSmtpPort.Name = "txtSmtpPort";
            this.txtSmtpPort.Size = new System.Drawing.Size(60, 20);
            this.txtSmtpPort.TabIndex = 27;
            // 
            // chkSmtpRequiresAuthentication
            // 
            this.chkSmtpRequiresAuthentication.AutoSize = true;
            this.chkSmtpRequiresAuthentication.Location = new System.Drawing.Point(15, 76);
            this.chkSmtpRequiresAuthentication.Name = "chkSmtpRequiresAuthentication";
            this.chkSmtpRequiresAuthentication.Size = new System.Drawing.Size(121, 17);
            this.chkSmtpRequiresAuthentication.TabIndex = 28;
            this.chkSmtpRequiresAuthentication.Text = "Requer autenticação";
            this.chkSmtpRequiresAuthentication.UseVisualStyleBackColor = true;
            // 
            // lblSmtpUserName
            // 
            this.lblSmtpUserName.AutoSize = true;
            this.lblSmtpUserName.Location = new System.Drawing.Point(12, 103);
            this.lblSmtpUserName.Name = "lblSmtpUserName";
            this.lblSmtpUserName.Size = new System.Drawing.Size(46, 13);
            this.lblSmtpUserName.TabIndex = 29;
            this.lblSmtpUserName.Text = "Usuário:";
            // 
            // txtSmtpUserName
            // 
            this.txtSmtpUserName.Location = new System.Drawing.Point(100, 100);
            this.txtSmtpUserName.Name = "txtSmtpUserName";
            this.txtSmtpUserName.Size = new System.Drawing.Size(190, 20);
            this.txtSmtpUserName.TabIndex = 30;
            // 
            // lblSmtpPassword
            // 
            this.lblSmtpPassword.AutoSize = true;
            this.lblSmtpPassword.Location = new System.Drawing.Point(12, 129);
            this.lblSmtpPassword.Name = "lblSmtpPassword";
            this.lblSmtpPassword.Size = new System.Drawing.Size(41, 13);
            this.lblSmtpPassword.TabIndex = 31;
            this.lblSmtpPassword.Text = "Senha:";
            // 
            // txtSmtpPassword
            // 
            this.txtSmtpPassword.Location = new System.Drawing.Point(100, 126);
            this.txtSmtpPassword.Name = "txtSmtpPassword";
            this.txtSmtpPassword.PasswordChar = '*';
            this.txtSmtpPassword.Size = new System.Drawing.Size(190, 20);
            this.txtSmtpPassword.TabIndex = 32;
            // 
            // lblSmtpEmailFrom
            // 
            this.lblSmtpEmailFrom.AutoSize = true;
            this.lblSmtpEmailFrom.Location = new System.Drawing.Point(12, 155);
            this.lblSmtpEmailFrom.Name = "lblSmtpEmailFrom";
            this.lblSmtpEmailFrom.Size = new System.Drawing.Size(59, 13);
            this.lblSmtpEmailFrom.TabIndex = 33;
            this.lblSmtpEmailFrom.Text = "Remetente:";
            // 
            // txtSmtpEmailFrom
            // 
            this.txtSmtpEmailFrom.Location = new System.Drawing.Point(100, 152);
            this.txtSmtpEmailFrom.Name = "txtSmtpEmailFrom";
            this.txtSmtpEmailFrom.Size = new System.Drawing.Size(190, 20);
            this.txtSmtpEmailFrom.TabIndex = 34;
            // 
            // lblSmtpEmailTo
            // 
            this.lblSmtpEmailTo.AutoSize = true;
            this.lblSmtpEmailTo.Location = new System.Drawing.Point(12, 181);
            this.lblSmtpEmailTo.Name = "lblSmtpEmailTo";
            this.lblSmtpEmailTo.Size = new System.Drawing.Size(66, 13);
            this.lblSmtpEmailTo.TabIndex = 35;
            this.lblSmtpEmailTo.Text = "Destinatário:";
            // 
            // txtSmtpEmailTo
            // 
            this.txtSmtpEmailTo.Location = new System.Drawing.Point(100, 178);
            this.txtSmtpEmailTo.Name = "txtSmtpEmailTo";
            this.txtSmtpEmailTo.Size = new System.Drawing.Size(190, 20);
            this.txtSmtpEmailTo.TabIndex = 36;
            // 
            // grbPop
            // 
            this.grbPop.Controls.Add(this.lblPopServer);
            this.grbPop.Controls.Add(this.txtPopServer);
            this.grbPop.Controls.Add(this.lblPopPort);
            this.grbPop.Controls.Add(this.txtPopPort);
            this.grbPop.Controls.Add(this.chkPopRequiresAuthentication);
            this.grbPop.Controls.Add(this.lblPopUserName);
            this.grbPop.Controls.Add(this.txtPopUserName);
            this.grbPop.Controls.Add(this.lblPopPassword);
            this.grbPop.Controls.Add(this.txtPopPassword);
            this.grbPop.Controls.Add(this.btnTestPop);
            this.grbPop.ForeColor = GlobalView.BUTTON_TEXT;
            this.grbPop.Location = new System.Drawing.Point(324, 233);
            this.grbPop.Name = "grbPop";
            this.grbPop.Size = new System.Drawing.Size(304, 190);
            this.grbPop.TabIndex = 37;
            this.grbPop.TabStop = false;
            this.grbPop.Text = "Recebimento de e-mail (POP)";
            // 
            // lblPopServer
            // 
            this.lblPopServer.AutoSize = true;
            this.lblPopServer.Location = new System.Drawing.Point(12, 25);
            this.lblPopServer.Name = "lblPopServer";
            this.lblPopServer.Size = new System.Drawing.Size(49, 13);
            this.lblPopServer.TabIndex = 38;
            this.lblPopServer.Text = "Servidor:";
            // 
            // txtPopServer
            // 
            this.txtPopServer.Location = new System.Drawing.Point(100, 22);
            this.txtPopServer.Name = "txtPopServer";
            this.txtPopServer.Size = new System.Drawing.Size(190, 20);
            this.txtPopServer.TabIndex = 39;
            // 
            // lblPopPort
            // 
            this.lblPopPort.AutoSize = true;
            this.lblPopPort.Location = new System.Drawing.Point(12, 51);
            this.lblPopPort.Name = "lblPopPort";
            this.lblPopPort.Size = new System.Drawing.Size(35, 13);
            this.lblPopPort.TabIndex = 40;
            this.lblPopPort.Text = "Porta:";
            // 
            // txtPopPort
            // 
            this.txtPopPort.Location = new System.Drawing.Point(100, 48);
            this.txtPopPort.Name = "txtPopPort";
            this.txtPopPort.Size = new System.Drawing.Size(60, 20);
            this.txtPopPort.TabIndex = 41;
            // 
            // chkPopRequiresAuthentication
            // 
            this.chkPopRequiresAuthentication.AutoSize = true;
            this.chkPopRequiresAuthentication.Location = new System.Drawing.Point(15, 76);
            this.chkPopRequiresAuthentication.Name = "chkPopRequiresAuthentication";
            this.chkPopRequiresAuthentication.Size = new System.Drawing.Size(121, 17);
            this.chkPopRequiresAuthentication.TabIndex = 42;
            this.chkPopRequiresAuthentication.Text = "Requer autenticação";
            this.chkPopRequiresAuthentication.UseVisualStyleBackColor = true;
            // 
            // lblPopUserName
            // 
            this.lblPopUserName.AutoSize = true;
            this.lblPopUserName.Location = new System.Drawing.Point(12, 103);
            this.lblPopUserName.Name = "lblPopUserName";
            this.lblPopUserName.Size = new System.Drawing.Size(46, 13);
            this.lblPopUserName.TabIndex = 43;
            this.lblPopUserName.Text = "Usuário:";
            // 
            // txtPopUserName
            // 
            this.txtPopUserName.Location = new System.Drawing.Point(100, 100);
            this.txtPopUserName.Name = "txtPopUserName";
            this.txtPopUserName.Size = new System.Drawing.Size(190, 20);
            this.txtPopUserName.TabIndex = 44;
            // 
            // lblPopPassword
            // 
            this.lblPopPassword.AutoSize = true;
            this.lblPopPassword.Location = new System.Drawing.Point(12, 129);
            this.lblPopPassword.Name = "lblPopPassword";
            this.lblPopPassword.Size = new System.Drawing.Size(41, 13);
            this.lblPopPassword.TabIndex = 45;
            this.lblPopPassword.Text = "Senha:";
            // 
            // txtPopPassword
            // 
            this.txtPopPassword.Location = new System.Drawing.Point(100, 126);
            this.txtPopPassword.Name = "txtPopPassword";
            this.txtPopPassword.PasswordChar = '*';
            this.txtPopPassword.Size = new System.Drawing.Size(190, 20);
            this.txtPopPassword.TabIndex = 46;
            // 
            // btnTestPop
            // 
            this.btnTestPop.ForeColor = GlobalView.BUTTON_TEXT;
            this.btnTestPop.Location = new System.Drawing.Point(166, 152);
            this.btnTestPop.Name = "btnTestPop";
            this.btnTestPop.Size = new System.Drawing.Size(124, 23);
            this.btnTestPop.TabIndex = 47;
            this.btnTestPop.Text = "Testar POP";
            this.btnTestPop.UseVisualStyleBackColor = true;
            this.btnTestPop.Click += new System.EventHandler(this.btnTestPop_Click);
            // 
            // lblTestResult
            // 
            this.lblTestResult.Location = new System.Drawing.Point(12, 429);
            this.lblTestResult.Name = "lblTestResult";
            this.lblTestResult.Size = new System.Drawing.Size(360, 30);
            this.lblTestResult.TabIndex = 48;
            this.lblTestResult.Text = "";
            // 
            // btnSave
            // 
            this.btnSave.ForeColor = GlobalView.BUTTON_TEXT;
            this.btnSave.Location = new System.Drawing.Point(380, 432);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(120, 23);
            this.btnSave.TabIndex = 49;
            this.btnSave.Text = "Salvar";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.ForeColor = GlobalView.BUTTON_TEXT;
            this.btnCancel.Location = new System.Drawing.Point(508, 432);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(120, 23);
            this.btnCancel.TabIndex = 50;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmMain
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(640, 467);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lblTestResult);
            this.Controls.Add(this.grbPop);
            this.Controls.Add(this.grbSmtp);
            this.Controls.Add(this.grbWebService);
            this.Controls.Add(this.grbCommunication);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurações do PrintScout";
            this.grbCommunication.ResumeLayout(false);
            this.grbCommunication.PerformLayout();
            this.grbWebService.ResumeLayout(false);
            this.grbWebService.PerformLayout();
            this.grbSmtp.ResumeLayout(false);
            this.grbSmtp.PerformLayout();
            this.grbPop.ResumeLayout(false);
            this.grbPop.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grbCommunication;
        private System.Windows.Forms.RadioButton rbtEMail;
        private System.Windows.Forms.RadioButton rbtWebService;
        private System.Windows.Forms.Label lblToken;
        private System.Windows.Forms.TextBox txtToken;
        private System.Windows.Forms.GroupBox grbWebService;
        private System.Windows.Forms.Label lblWebServiceUrl;
        private System.Windows.Forms.TextBox txtWebServiceUrl;
        private System.Windows.Forms.Label lblWebServiceUser;
        private System.Windows.Forms.TextBox txtWebServiceUser;
        private System.Windows.Forms.Label lblWebServicePassword;
        private System.Windows.Forms.TextBox txtWebServicePassword;
        private System.Windows.Forms.CheckBox chkWebServiceProxyAuto;
        private System.Windows.Forms.CheckBox chkWebServiceProxyUse;
        private System.Windows.Forms.Label lblWebServiceProxyAddress;
        private System.Windows.Forms.TextBox txtWebServiceProxyAddress;
        private System.Windows.Forms.Label lblWebServiceProxyPort;
        private System.Windows.Forms.TextBox txtWebServiceProxyPort;
        private System.Windows.Forms.Label lblWebServiceProxyUser;
        private System.Windows.Forms.TextBox txtWebServiceProxyUser;
        private System.Windows.Forms.Label lblWebServiceProxyPassword;
        private System.Windows.Forms.TextBox txtWebServiceProxyPassword;
        private System.Windows.Forms.Button btnTestWebService;
        private System.Windows.Forms.GroupBox grbSmtp;
        private System.Windows.Forms.Label lblSmtpServer;
        private System.Windows.Forms.TextBox txtSmtpServer;
        private System.Windows.Forms.Label lblSmtpPort;
        private System.Windows.Forms.TextBox txtSmtpPort;
        private System.Windows.Forms.CheckBox chkSmtpRequiresAuthentication;
        private System.Windows.Forms.Label lblSmtpUserName;
        private System.Windows.Forms.TextBox txtSmtpUserName;
        private System.Windows.Forms.Label lblSmtpPassword;
        private System.Windows.Forms.TextBox txtSmtpPassword;
        private System.Windows.Forms.Label lblSmtpEmailFrom;
        private System.Windows.Forms.TextBox txtSmtpEmailFrom;
        private System.Windows.Forms.Label lblSmtpEmailTo;
        private System.Windows.Forms.TextBox txtSmtpEmailTo;
        private System.Windows.Forms.GroupBox grbPop;
        private System.Windows.Forms.Label lblPopServer;
        private System.Windows.Forms.TextBox txtPopServer;
        private System.Windows.Forms.Label lblPopPort;
        private System.Windows.Forms.TextBox txtPopPort;
        private System.Windows.Forms.CheckBox chkPopRequiresAuthentication;
        private System.Windows.Forms.Label lblPopUserName;
        private System.Windows.Forms.TextBox txtPopUserName;
        private System.Windows.Forms.Label lblPopPassword;
        private System.Windows.Forms.TextBox txtPopPassword;
        private System.Windows.Forms.Button btnTestPop;
        private System.Windows.Forms.Label lblTestResult;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
    }
}
