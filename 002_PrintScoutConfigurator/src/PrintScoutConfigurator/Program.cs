/*
 * Main picks one of three modes from switches on the raw command line and returns 0 on success or
 * 1 on failure. With "-getoldpath" it writes the earlier installation path to oldpath.txt beside
 * the executable. With "-uninstall" it removes the Windows service. Otherwise it runs the main
 * form. Under "-install", an oldpath.txt left by an earlier run is consumed, and a different path
 * stops the run.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace PrintScoutConfigurator
{
    static class Program
    {
        const string oldPathFileName = "oldpath.txt";

        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                // Trailing '/' characters are trimmed here and from the old path, so both strings
                // compared below are shaped the same way.
                string startupPath = Application.StartupPath.TrimEnd('/');

                if (Environment.CommandLine.Contains("-getoldpath"))
                {
                    string oldPath = frmMain.GetOldInstallationPath();
                    if (!string.IsNullOrEmpty(oldPath)) oldPath = oldPath.TrimEnd('/');
                    File.WriteAllText(startupPath + @"\" + oldPathFileName, oldPath, Encoding.Default);
                }
                else if (Environment.CommandLine.ToLower().Contains("-uninstall"))
                {
                    // Removing the windows service:
                    frmMain.UninstallService();
                }
                else
                {
                    // "-uninstall" contains "-install", so the uninstall branch must be tested
                    // before this flag is read.
                    bool InstallAuto = Environment.CommandLine.Contains("-install");
                    bool HasEmail = Environment.CommandLine.Contains("-email");

                    HasEmail = true; // Just in case the instalation was not called with the parameter
                    
                    // Checking the installation path:
                    string oldPathFile = startupPath + @"\" + oldPathFileName;
                    if (InstallAuto && File.Exists(oldPathFile))
                    {
                        string oldPath = File.ReadAllText(oldPathFile, Encoding.Default);
                        // The file is deleted before the check, so a stale path is not reused on a
                        // later run; delete failures are ignored.
                        try { File.Delete(oldPathFile); }
                        catch { }
                        
                        // An empty old path means there is nothing to compare. The check ignores
                        // case, so "C:\PrintScout" matches "c:\printscout".
                        if (!string.IsNullOrEmpty(oldPath) && oldPath.ToUpper() != startupPath.ToUpper())
                        {
                            // Showing a message about the difference in the installation path and stopping the execution:
                            MessageBox.Show("O caminho de instalação informado é diferente do caminho da instalação atual. Por favor, execute este instalador novamente informando o caminho \"" + oldPath + "\".", "PrintScout", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return 1;
                        }
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    frmMain frmMain = new frmMain(InstallAuto, HasEmail);
                    Application.Run(frmMain);

                    // Success is read only after Run returns, that is, once the form has closed.
                    if (!frmMain.Success)
                    {
                        return 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and turned into exit code 1.
                MessageBox.Show("Erro: " + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            return 0;
        }
    }
}
