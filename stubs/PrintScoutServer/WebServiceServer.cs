// Stand-in for the central server's web service: the maker's SOAP 1.1 service at
// <WebServiceUrl>/PrintScoutWebService.svc with the operations ReceiveFromServer, SendToServer and
// GetDateTime. An HttpListener on the --http prefix (127.0.0.1) answers exactly what the client's proxy
// PrintScoutClient.WebService.PrintScoutWebService sends: document/literal wrapped, namespace
// http://tempuri.org/, SOAPAction http://tempuri.org/IPrintScoutWebService/<operation>.
// The client's WebServiceUrl setting is the prefix itself (e.g. http://127.0.0.1:8090/).
// Option --clock-offset <seconds>: the server clock that GetDateTime answers is this machine's clock plus
// that many seconds (default 0).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using PrintScout.Messaging;

namespace PrintScoutServer
{
    public static partial class Program
    {
        static partial void StartWebService(string prefix)
        {
            TimeSpan clockOffset = TimeSpan.Zero;
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--clock-offset") clockOffset = TimeSpan.FromSeconds(double.Parse(args[i + 1]));
            }
            new WebServiceServer(prefix, clockOffset).Start();
            Console.WriteLine(string.Format("WebService em {0}PrintScoutWebService.svc", prefix.EndsWith("/") ? prefix : prefix + "/"));
        }
    }

    public class WebServiceServer
    {
        private const string Namespace = "http://tempuri.org/";
        private const string ActionPrefix = "http://tempuri.org/IPrintScoutWebService/";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private HttpListener listener = new HttpListener();
        private TimeSpan clockOffset;
        /// <summary>
        /// Packs taken from the orders file and not yet asked for, by client token: ReceiveFromServer
        /// hands out one pack per call and null when none is left.
        /// </summary>
        private Dictionary<string, Queue<byte[]>> pending = new Dictionary<string, Queue<byte[]>>();

        public WebServiceServer(string prefix, TimeSpan clockOffset)
        {
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            this.clockOffset = clockOffset;
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                Answer(listener.GetContext());
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (!context.Request.Url.AbsolutePath.EndsWith("/PrintScoutWebService.svc") || context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }
                string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                if (!action.StartsWith(ActionPrefix))
                {
                    throw new Exception(string.Format("SOAPAction desconhecida: {0}", action));
                }
                string operation = action.Substring(ActionPrefix.Length);

                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", SoapNamespace);
                ns.AddNamespace("ps", Namespace);
                XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/ps:" + operation, ns);
                if (call == null)
                {
                    throw new Exception(string.Format("Corpo SOAP sem o elemento {0}", operation));
                }

                string result;
                switch (operation)
                {
                    case "ReceiveFromServer":
                        byte[] pack = TakePack(Parameter(call, "token", ns));
                        result = pack == null
                            ? "<ReceiveFromServerResult xsi:nil=\"true\"/>"
                            : "<ReceiveFromServerResult>" + Convert.ToBase64String(pack) + "</ReceiveFromServerResult>";
                        break;
                    case "SendToServer":
                        Console.WriteLine(string.Format("Pacote de {0}:", Parameter(call, "source", ns)));
                        ServerCore.Received(Convert.FromBase64String(Parameter(call, "data", ns)));
                        result = "";
                        break;
                    case "GetDateTime":
                        result = "<GetDateTimeResult>" + XmlConvert.ToString(DateTime.Now + clockOffset, XmlDateTimeSerializationMode.Local) + "</GetDateTimeResult>";
                        break;
                    default:
                        throw new Exception(string.Format("Operação desconhecida: {0}", operation));
                }
                Write(response, 200, string.Format("<{0}Response xmlns=\"{1}\">{2}</{0}Response>", operation, Namespace, result));
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Erro no WebService: {0}", ex.Message));
                Write(response, 500, string.Format("<s:Fault><faultcode>s:Server</faultcode><faultstring>{0}</faultstring></s:Fault>", System.Security.SecurityElement.Escape(ex.Message)));
            }
        }

        private byte[] TakePack(string token)
        {
            Queue<byte[]> packs;
            if (!pending.TryGetValue(token, out packs) || packs.Count == 0)
            {
                packs = new Queue<byte[]>(ServerCore.TakeOrders(new Token(token)));
                pending[token] = packs;
            }
            return packs.Count == 0 ? null : packs.Dequeue();
        }

        /// <summary>
        /// Text of a parameter element of the call; null when it is missing or xsi:nil.
        /// </summary>
        private static string Parameter(XmlElement call, string name, XmlNamespaceManager ns)
        {
            XmlElement e = (XmlElement)call.SelectSingleNode("ps:" + name, ns);
            if (e == null || e.GetAttribute("nil", XsiNamespace) == "true") return null;
            return e.InnerText;
        }

        private static void Write(HttpListenerResponse response, int status, string body)
        {
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<s:Envelope xmlns:s=\"" + SoapNamespace + "\" xmlns:xsi=\"" + XsiNamespace + "\"><s:Body>"
                + body + "</s:Body></s:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(envelope);
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
