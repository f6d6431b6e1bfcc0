using System;
using System.IO;
using System.Windows.Forms;
using PrintScout;

namespace PrintScoutClient
{
    /// <summary>
    /// Rastreamento de execução: cada texto vai, com data e hora, para trace.txt ao lado do
    /// programa, só quando Configurations.Trace está ligado.
    /// </summary>
    public static class Tracer
    {
        private static object syncRoot = new object();

        public static void Do(string text)
        {
            try
            {
                if (!Configurations.Get().Trace)
                {
                    return;
                }
                lock (syncRoot)
                {
                    File.AppendAllText(Application.StartupPath + @"\trace.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
            }
            catch
            {
                // O rastreamento nunca interrompe quem o chama.
            }
        }
    }
}
