// Stand-in for System.ServiceProcess.ServiceController and ServiceControllerStatus (Windows Service
// Control Manager client; Mono's throws on Linux). Only what PrintScoutUpdater calls: it reaches the
// service record of the stubs/bin "net" and "sc" commands (which must be on PATH).
using System.Diagnostics;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        /// <summary>
        /// State shown by "sc query name".
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                string output;
                if (Run("sc", "query " + serviceName, out output) != 0)
                {
                    throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", serviceName));
                }
                return output.Contains("RUNNING") ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// "net start name"; returns once the service runs.
        /// </summary>
        public void Start()
        {
            string output;
            if (Run("net", "start " + serviceName, out output) != 0)
            {
                throw new InvalidOperationException(string.Format("Cannot start service {0} on computer '.'. {1}", serviceName, output.Trim()));
            }
        }

        /// <summary>
        /// "net stop name"; returns once the service process has ended.
        /// </summary>
        public void Stop()
        {
            string output;
            if (Run("net", "stop " + serviceName, out output) != 0)
            {
                throw new InvalidOperationException(string.Format("Cannot stop {0} service on computer '.'. {1}", serviceName, output.Trim()));
            }
        }

        /// <summary>
        /// Nothing is kept between reads here: Status asks "sc query" each time.
        /// </summary>
        public void Refresh()
        {
        }

        public void Dispose()
        {
        }

        static int Run(string command, string arguments, out string output)
        {
            ProcessStartInfo psi = new ProcessStartInfo(command, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                p.ErrorDataReceived += delegate { };
                p.BeginErrorReadLine();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
