/*
 * Chooses how the client starts from its command-line arguments. "-nonservice" runs the service
 * inside this process, and "-automaticdetection" shows the detection form. With no recognized
 * argument, or with "-install" or "-uninstall", the process runs as a Windows service through
 * ServiceBase.Run. The first recognized argument decides and any later ones are ignored.
 */
using System.ServiceProcess;
using System.Windows.Forms;
using System.Threading;

namespace PrintScoutClient
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        static void Main(string[] args)
        {
            bool isService = true;
            foreach (string arg in args)
            {
                if (arg == "-nonservice")
                {
                    isService = false;
                    Service service = new Service();
                    service.StartService();
                    // hold is never set inside the loop, so the process keeps sleeping here one
                    // second at a time.
                    bool hold = false;
                    while (!hold)
                        Thread.Sleep(1000);
                    service.StopService();
                    break;
                }
                else if (arg == "-install" || arg == "-uninstall")
                {
                    // Leaves isService true, so these arguments still run the service below.
                    break;
                }
                else if (arg == "-automaticdetection")
                {
                    Application.Run(new PrintScoutClient.EquipmentsDetection.Interface.frmAutomaticDetection());
                    isService = false;
                    break;
                }
            }
            if (isService)
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
                { 
                    new Service() 
                };
                ServiceBase.Run(ServicesToRun);
            }
        }

    }
}
