using System;
using System.ServiceProcess;
using System.Threading;

namespace PrintScoutClient
{
    /// <summary>
    /// Serviço Windows ps-client: inicia e para o PrintScoutClientEngine.
    /// </summary>
    public class Service : ServiceBase
    {
        /// <summary>
        /// Tempo máximo de espera, em segundos, pela parada do engine (Configurations.MaxStopServiceSeconds,
        /// copiado pelo engine ao iniciar).
        /// </summary>
        public static int MaxStopSeconds = 5;

        PrintScoutClientEngine engine = new PrintScoutClientEngine();

        public Service()
        {
            ServiceName = PrintScoutClientEngine.ServiceShortName;
        }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        protected override void OnStop()
        {
            StopService();
        }

        /// <summary>
        /// Inicia o engine.
        /// </summary>
        public void StartService()
        {
            engine.Start();
        }

        /// <summary>
        /// Para o engine, aguardando no máximo MaxStopSeconds; passado esse tempo, o processo é encerrado
        /// com as threads que ainda não terminaram.
        /// </summary>
        public void StopService()
        {
            Thread stopThread = new Thread(engine.Stop);
            stopThread.Start();
            if (!stopThread.Join(MaxStopSeconds * 1000))
            {
                string ms = "Serviço não finalizou em {0} segundos, encerrando processo.";
                ms = string.Format(ms, MaxStopSeconds);
                Log.SaveLog(ms);
                Environment.Exit(0);
            }
        }
    }
}
