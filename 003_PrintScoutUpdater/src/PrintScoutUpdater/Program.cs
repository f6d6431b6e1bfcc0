/*
 * Swaps a Windows service's executable for a newly delivered copy, and only when the command line
 * contains "-update". Main sets rootPath, which Do and SaveLog both build their paths from, so it
 * must be set before either runs. Do checks the new file, stops the service, deletes the old
 * executable, copies the new file over it and then deletes the new file. The first failure aborts
 * the swap and is written to update.txt. Main then tries to start the service whether or not the
 * swap worked.
 */
namespace PrintScoutUpdater
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceProcess;
    using System.Threading;

    internal class Program
    {
        private static string rootPath;

        private static void Main(string[] args)
        {
            // A Chamada ocorre em outros contextos, 
            // logo: So inicia o processo de atualizacao caso 
            // haja o argumento correto na linha de comando 
            if (!Environment.CommandLine.ToLower().Contains("-update"))
            {
                return;
            }

            // The trailing backslash lets file names be appended directly.
            rootPath = System.Windows.Forms.Application.StartupPath + "\\";

            try
            {
                // Valida o novo arquivo e realiza a troca dos arquivos na pasta de execução
                Do();
                SaveLog("Atualização bem sucedida.");
            }
            catch (Exception ex)
            {
                // Caso haja qualquer erro na atualização, deixa salvo em arquivo para averiguação
                string log = "{0} - Erro ao atualizar: {1}";
                log = string.Format(log, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), ex.ToString());
                // Only failures are timestamped; the success message is written bare.
                SaveLog(log);
            }

            try
            {
                // Start errors are ignored, for example when the service is already running.
                StartService("ps-client");
            }
            catch
            {
                // Desconsiderar... deixa o serviço subir depois
            }
        }

        private static void SaveLog(string log)
        {
            try
            {
                // Each call overwrites update.txt, so it holds only the last run's result.
                File.WriteAllText(rootPath + "update.txt", log, System.Text.Encoding.Default);
            }
            catch
            {
            }
        }

        private static void Do()
        {
            // Valida novo client
            string newFile = rootPath + "PrintScoutClient2.exe";
            if (!File.Exists(newFile))
            {
                string msg = "Arquivo não encontrado: {0}";
                msg = string.Format(msg, newFile);
                throw new Exception(msg);
            }

            FileInfo info = new FileInfo(newFile);
            // Files of 1023 bytes or fewer are rejected; 1024 bytes passes.
            if (info.Length < 1024)
            {
                string msg = "Arquivo {0} muito pequeno: {1} bytes.";
                msg = string.Format(msg, info.Name, info.Length.ToString());
                throw new Exception(msg);
            }

            try
            {
                // Encerra o client antigo caso esteja em execucao
                StopService("ps-client", "PrintScoutClient", new TimeSpan(0, 0, 15));
            }
            catch (Exception ex)
            {
                string erro = "Erro ao finalizar serviço: " + ex.ToString();
                throw new Exception(erro);
            }

            // With these three five-second pauses plus StopService's own waits, Do takes roughly
            // 20 to 35 seconds.
            Thread.Sleep(5000);

            // Apaga o antigo
            string oldFile = rootPath + "PrintScoutClient.exe";
            try
            {
                // The delete must succeed before the copy, because File.Copy without overwrite
                // throws when the target exists.
                File.Delete(oldFile);
            }
            catch (Exception ex)
            {
                string erro = "Erro ao apagar arquivo {0}: {1}";
                erro = string.Format(erro, oldFile, ex.ToString());
                throw new Exception(erro);
            }

            Thread.Sleep(5000);

            // Troca o novo pelo antigo
            try
            {
                File.Copy(newFile, oldFile);
            }
            catch (Exception ex)
            {
                string erro = "Erro ao copiar arquivo {0}: {1}.";
                erro = string.Format(erro, newFile, ex.ToString());
                throw new Exception(erro);
            }

            Thread.Sleep(5000);

            // Apaga o arquivo gerado
            try
            {
                // If this delete fails after a good copy, the error is still logged even though
                // the executable was already replaced.
                File.Delete(newFile);
            }
            catch (Exception ex)
            {
                string erro = "Erro ao apagar arquivo {0}: {1}";
                erro = string.Format(erro, newFile, ex.ToString());
                throw new Exception(erro);
            }
        }

        private static void StopService(string serviceName, string processName, TimeSpan maxWaitTime)
        {
            // Tenta finalizar pelo servico
            ServiceController controller = new ServiceController(serviceName);
            // The stop request runs on its own thread, so a blocking Stop cannot hold up the timed
            // wait below.
            Thread thrStop = new Thread(() =>
            {
                try
                {
                    controller.Stop();
                }
                catch { }
            });
            thrStop.Start();

            // Aguarda o timeout
            DateTime now = DateTime.Now;
            ServiceController status = new ServiceController(serviceName);
            // If the service does not exist, reading Status throws, and Do reports it as a stop
            // error.
            while (status.Status != ServiceControllerStatus.Stopped)
            {
                TimeSpan elapsed = DateTime.Now - now;
                if (elapsed >= maxWaitTime)
                {
                    break;
                }

                Thread.Sleep(250);
                // Refresh is needed because Status keeps returning its cached value otherwise.
                status.Refresh();
            }
            status.Dispose();

            Thread.Sleep(5000);

            // Se necessario, finaliza marretando
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                try { p.Kill(); }
                catch { }
            }

            try { thrStop.Abort(); }
            catch { }
        }

        private static void StartService(string serviceName)
        {
            ServiceController controller = new ServiceController(serviceName);
            controller.Start();
        }
    }
}
