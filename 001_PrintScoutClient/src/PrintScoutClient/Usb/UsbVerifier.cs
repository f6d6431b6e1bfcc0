using System;
using PrintScoutClient.Html;

namespace PrintScoutClient.Usb
{
    /// <summary>
    /// Verifica se há um agente USB do PrintScout no endereço: a página do agente, na porta
    /// informada, mostra o código de acesso numa linha "&lt;tr&gt;&lt;td&gt;Code&lt;/td&gt;&lt;td&gt;".
    /// </summary>
    public class UsbVerifier
    {
        private string port;

        public UsbVerifier(string port)
        {
            this.port = port;
        }

        /// <summary>
        /// Retorna o endereço do equipamento USB (ip:porta), que é o que as consultas HTML usam
        /// no lugar de [IP]; retorna null quando não há agente no endereço.
        /// </summary>
        public string DetectEquipmentsUsb(string ip)
        {
            string address = ip + ":" + port;
            try
            {
                string html = new HtmlVerifier().ReadHtml(address);
                if (html.IndexOf("<tr><td>Code</td><td>") >= 0)
                {
                    return address;
                }
            }
            catch (Exception)
            {
                // sem agente USB neste endereço
            }
            return null;
        }
    }
}
