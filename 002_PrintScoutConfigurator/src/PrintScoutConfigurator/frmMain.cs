/*
 * Loads the client's stored settings into the form, lets the user try the web service and POP
 * connections with the values as typed, and on save writes the controls back. With installAuto
 * set, saving also replaces and starts the ps-client Windows service. The constructor builds one
 * Configurations object over the database and runs DatabaseUpdater on it before LoadConfigurations
 * reads it. SaveConfigurations later writes to that same object. hasEmail decides whether the SMTP
 * and POP controls are shown, loaded and saved. Success tells the caller, after the form closes,
 * whether saving got through.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Guardian.Shared;
using Microsoft.Win32;
using PrintScout;
using PrintScout.Communication;
using PrintScout.Communication.Pop;
using PrintScoutClient;
using PrintScoutClient.Communication;

#endregion

namespace PrintScoutConfigurator
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Instala e inicia o serviço ps-client ao salvar.
        /// </summary>
        private bool installAuto;

        /// <summary>
        /// Mostra e grava as configurações de e-mail (SMTP e POP).
        /// </summary>
        private bool hasEmail;

        /// <summary>
        /// banco de dados do cliente, ao lado do configurador
        /// </summary>
        private readonly Database database = Database.Get();

        /// <summary>
        /// The one settings object that LoadConfigurations reads and SaveConfigurations writes; the
        /// constructor also hands it to DatabaseUpdater.
        /// </summary>
        private Configurations configurations;

        /// <summary>
        /// True only after the settings were saved (and, with installAuto, the service installed).
        /// </summary>
        public bool Success { get; private set; }

        #region Construtor
        public frmMain(bool installAuto, bool hasEmail)
        {
            InitializeComponent();
            BackColor = GlobalView.WINDOWS_COLOR;
            this.installAuto = installAuto;
            this.hasEmail = hasEmail;

            // atualiza o banco de dados para a versão atual
            this.configurations = new Configurations(this.database);
            // The update runs before LoadConfigurations, so the controls show the values as they
            // are after the update.
            DatabaseUpdater databaseUpdater = new DatabaseUpdater(this.configurations, this.database);
            databaseUpdater.Update();

            // With hasEmail false these groups are hidden, and their controls are neither filled
            // nor saved.
            grbSmtp.Visible = hasEmail;
            grbPop.Visible = hasEmail;
            LoadConfigurations();
        }
        #endregion

        #region Configurations
        /// <summary>
        /// Fills the controls with the stored settings.
        /// </summary>
        private void LoadConfigurations()
        {
            // Both radio buttons come from one value; if it is neither method, both stay
            // unchecked, and a save then stores EMail because only rbtWebService is read.
            rbtEMail.Checked = configurations.CommunicationMethod == CommunicationMethod.EMail;
            rbtWebService.Checked = configurations.CommunicationMethod == CommunicationMethod.WebService;
            txtToken.Text = configurations.Token;

            txtWebServiceUrl.Text = configurations.WebServiceUrl;
            txtWebServiceUser.Text = configurations.WebServiceUser;
            txtWebServicePassword.Text = configurations.WebServicePassword;
            chkWebServiceProxyAuto.Checked = configurations.WebServiceProxyAuto;
            chkWebServiceProxyUse.Checked = configurations.WebServiceProxyUse;
            txtWebServiceProxyAddress.Text = configurations.WebServiceProxyAddress;
            // Ports are shown as text; SaveConfigurations converts them back with Convert.ToInt32.
            txtWebServiceProxyPort.Text = configurations.WebServiceProxyPort.ToString();
            txtWebServiceProxyUser.Text = configurations.WebServiceProxyUser;
            txtWebServiceProxyPassword.Text = configurations.WebServiceProxyPassword;

            // Without email the SMTP and POP controls keep their designer values.
            if (!hasEmail) return;
            txtSmtpServer.Text = configurations.SmtpServer;
            txtSmtpPort.Text = configurations.SmtpPort.ToString();
            chkSmtpRequiresAuthentication.Checked = configurations.SmtpRequiresAuthentication;
            txtSmtpUserName.Text = configurations.SmtpUserName;
            txtSmtpPassword.Text = configurations.SmtpPassword;
            txtSmtpEmailFrom.Text = configurations.SmtpEmailFrom;
            txtSmtpEmailTo.Text = configurations.SmtpEmailTo;

            txtPopServer.Text = configurations.PopServer;
            txtPopPort.Text = configurations.PopPort.ToString();
            chkPopRequiresAuthentication.Checked = configurations.PopRequiresAuthentication;
            txtPopUserName.Text = configurations.PopUserName;
            txtPopPassword.Text = configurations.PopPassword;
        }

        /// <summary>
        /// Writes the controls back; the ports are converted first, so a bad port stores nothing.
        /// </summary>
        private void SaveConfigurations()
        {
            // Convert.ToInt32 throws FormatException for text such as "" or "abc" and
            // OverflowException past int range. "8080" gives 8080. A throw here comes before any
            // property is set, and btnSave_Click shows it and keeps the form open.
            int proxyPort = Convert.ToInt32(txtWebServiceProxyPort.Text);
            // Without email the ports are 0, but they are never written because of the return
            // below.
            int smtpPort = hasEmail ? Convert.ToInt32(txtSmtpPort.Text) : 0;
            int popPort = hasEmail ? Convert.ToInt32(txtPopPort.Text) : 0;

            configurations.CommunicationMethod = rbtWebService.Checked ? CommunicationMethod.WebService : CommunicationMethod.EMail;
            // Servers, addresses, URL and token are trimmed. User names and passwords are stored
            // exactly as typed, so their leading or trailing spaces are kept.
            configurations.Token = txtToken.Text.Trim();

            configurations.WebServiceUrl = txtWebServiceUrl.Text.Trim();
            configurations.WebServiceUser = txtWebServiceUser.Text;
            configurations.WebServicePassword = txtWebServicePassword.Text;
            configurations.WebServiceProxyAuto = chkWebServiceProxyAuto.Checked;
            configurations.WebServiceProxyUse = chkWebServiceProxyUse.Checked;
            configurations.WebServiceProxyAddress = txtWebServiceProxyAddress.Text.Trim();
            configurations.WebServiceProxyPort = proxyPort;
            configurations.WebServiceProxyUser = txtWebServiceProxyUser.Text;
            configurations.WebServiceProxyPassword = txtWebServiceProxyPassword.Text;

            if (!hasEmail) return;
            configurations.SmtpServer = txtSmtpServer.Text.Trim();
            configurations.SmtpPort = smtpPort;
            configurations.SmtpRequiresAuthentication = chkSmtpRequiresAuthentication.Checked;
            configurations.SmtpUserName = txtSmtpUserName.Text;
            configurations.SmtpPassword = txtSmtpPassword.Text;
            configurations.SmtpEmailFrom = txtSmtpEmailFrom.Text.Trim();
            configurations.SmtpEmailTo = txtSmtpEmailTo.Text.Trim();

            configurations.PopServer = txtPopServer.Text.Trim();
            configurations.PopPort = popPort;
            configurations.PopRequiresAuthentication = chkPopRequiresAuthentication.Checked;
            configurations.PopUserName = txtPopUserName.Text;
            configurations.PopPassword = txtPopPassword.Text;
        }
        #endregion

        #region Service
        /// <summary>
        /// Folder of the exe of the installed ps-client service, from the ImagePath that the service
        /// manager keeps in the registry; empty when no service is installed.
        /// </summary>
        public static string GetOldInstallationPath()
        {
            // A null key means the service manager has no entry under this name, which this code
            // treats as not installed.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + PrintScoutClientEngine.ServiceShortName);
            if (key == null) return "";
            // ImagePath may be stored in quotes; Trim('"') removes only the outer ones, so a
            // quoted exe path becomes a plain path before its folder is taken.
            string imagePath = Convert.ToString(key.GetValue("ImagePath", "")).Trim('"');
            key.Close();
            if (imagePath == "") return "";
            return Path.GetDirectoryName(imagePath);
        }

        /// <summary>
        /// Para e remove o serviço ps-client; nada a fazer quando não está instalado.
        /// </summary>
        public static void UninstallService()
        {
            // The registry lookup is the only test of whether the service exists.
            if (GetOldInstallationPath() == "") return;
            // o serviço pode já estar parado
            Execute("net", "stop " + PrintScoutClientEngine.ServiceShortName);
            // Only a failed delete throws, which stops InstallService before it tries to create
            // the service again.
            if (Execute("sc", "delete " + PrintScoutClientEngine.ServiceShortName) != 0)
            {
                throw new Exception(string.Format("Erro ao remover o serviço {0}.", PrintScoutClientEngine.ServiceShortName));
            }
        }

        /// <summary>
        /// Installs ps-client for the PrintScoutClient.exe beside the configurator, replacing an
        /// installed one, and starts it so that it reads the saved settings.
        /// </summary>
        private static void InstallService()
        {
            // The service is removed first, so the create below does not fail on an existing name.
            UninstallService();
            string exePath = Path.Combine(Application.StartupPath, "PrintScoutClient.exe");
            // sc needs a space after each "option=", as in "binPath= ". The exe path is quoted in
            // case the folder has spaces, and start= auto makes Windows start the service at boot.
            if (Execute("sc", string.Format("create {0} binPath= \"{1}\" DisplayName= \"{2}\" start= auto", PrintScoutClientEngine.ServiceShortName, exePath, PrintScoutClientEngine.ServiceName)) != 0)
            {
                throw new Exception(string.Format("Erro ao instalar o serviço {0}.", PrintScoutClientEngine.ServiceShortName));
            }
            // btnSave_Click calls SaveConfigurations first, so the service starts only after the
            // settings have been written.
            if (Execute("net", "start " + PrintScoutClientEngine.ServiceShortName) != 0)
            {
                throw new Exception(string.Format("Erro ao iniciar o serviço {0}.", PrintScoutClientEngine.ServiceShortName));
            }
        }

        /// <summary>
        /// Runs a command without a window and waits for its exit code.
        /// </summary>
        private static int Execute(string fileName, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process process = Process.Start(psi))
            {
                // Blocks the UI thread until the command ends; callers set the wait cursor around
                // it.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Builds the communicator from the unsaved control values, so a connection can be tried
        /// before saving. Any exception, including a bad proxy port, ends up as text in
        /// lblTestResult instead of a dialog.
        /// </summary>
        private void btnTestWebService_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                ClientWebServiceCommunicator communicator = new ClientWebServiceCommunicator();
                communicator.Url = txtWebServiceUrl.Text.Trim();
                communicator.User = txtWebServiceUser.Text;
                communicator.Password = txtWebServicePassword.Text;
                communicator.ProxyAuto = chkWebServiceProxyAuto.Checked;
                communicator.UseProxy = chkWebServiceProxyUse.Checked;
                communicator.ProxyAddress = txtWebServiceProxyAddress.Text.Trim();
                communicator.ProxyPort = Convert.ToInt32(txtWebServiceProxyPort.Text);
                communicator.ProxyUser = txtWebServiceProxyUser.Text;
                communicator.ProxyPassword = txtWebServiceProxyPassword.Text;
                communicator.Token = txtToken.Text.Trim();
                // The token is set as a property and also passed to Test.
                communicator.Test(communicator.Token);
                lblTestResult.Text = "Teste do WebService: comunicação realizada com sucesso.";
            }
            catch (Exception ex)
            {
                lblTestResult.Text = string.Format("Teste do WebService: falhou. {0}", ex.Message);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Same pattern as the web service test: the current control values, a short-lived
        /// receiver, and the outcome or exception message shown in lblTestResult.
        /// </summary>
        private void btnTestPop_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                OpenPopEMailReceiver receiver = new OpenPopEMailReceiver(txtPopServer.Text.Trim(), Convert.ToInt32(txtPopPort.Text),
                    chkPopRequiresAuthentication.Checked, txtPopUserName.Text, txtPopPassword.Text);
                receiver.Test();
                lblTestResult.Text = "Teste do POP: conexão realizada com sucesso.";
            }
            catch (Exception ex)
            {
                lblTestResult.Text = string.Format("Teste do POP: falhou. {0}", ex.Message);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Steps run in order: save, optional install, Success, Close. An exception in either step
        /// skips the rest, leaves Success false and keeps the form open with an error box.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                SaveConfigurations();
                if (installAuto)
                {
                    // The wait cursor covers only the install, which runs external commands and
                    // waits for each one.
                    Cursor = Cursors.WaitCursor;
                    InstallService();
                    Cursor = Cursors.Default;
                }
                Success = true;
                Close();
            }
            catch (Exception ex)
            {
                // The cursor is reset here as well, since an exception in InstallService skips the
                // reset above.
                Cursor = Cursors.Default;
                MessageBox.Show(string.Format("Erro ao salvar as configurações: {0}", ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes without saving, and Success stays false.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion
    }
}
