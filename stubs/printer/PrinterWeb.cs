// Stands in for two outside web servers on loopback addresses:
//  - a networked printer's embedded web page (the status page the client's HTML queries read), and
//  - the maker's PrintScout USB agent (port Configurations.PsUsbPort, 8082), which shows its code
//    in a "<tr><td>Code</td><td>...</td>" row and answers the printer's page only to requests
//    carrying ?accesscode= with PrintScoutUsb.UsbAccessCode.MakePassword(code); a wrong code is
//    refused with 403.
// Usage: mono PrinterWeb.exe printer:127.0.0.1:8080 ... usb:127.0.0.4:8082 ...
// Built by stubs/printer/start.sh with mcs, together with the client's UsbAccessCode.cs and Utilities.cs.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using PrintScoutUsb;

class PrinterWeb
{
    static string code;

    static string StatusPage(string model, string serial)
    {
        return "<html><head><title>" + model + "</title></head><body>\r\n" +
            "<h1>" + model + "</h1>\r\n<table>\r\n" +
            "<tr><td>Status</td><td>Ready</td></tr>\r\n" +
            "<tr><td>Total Pages</td><td>12345</td></tr>\r\n" +
            "<tr><td>Color Pages</td><td>678</td></tr>\r\n" +
            "<tr><td>Toner Black</td><td>80%</td></tr>\r\n" +
            "<tr><td>Serial Number</td><td>" + serial + "</td></tr>\r\n" +
            "</table>\r\n</body></html>\r\n";
    }

    static void Answer(HttpListenerContext context, bool usb)
    {
        int status = 200;
        string page;
        string given = context.Request.QueryString["accesscode"];
        if (!usb)
            page = StatusPage("LaserPrint 4200 Series", "SN0042XYZ");
        else if (given == null)
            page = "<html><body><h1>PrintScout USB</h1><table>\r\n<tr><td>Printer</td><td>USB LaserPrint 1000</td></tr>\r\n" +
                "<tr><td>Code</td><td>" + code + "</td></tr>\r\n</table></body></html>\r\n";
        else if (given == UsbAccessCode.MakePassword(code))
            page = StatusPage("USB LaserPrint 1000", "USB0001");
        else
        {
            status = 403;
            page = "<html><body>Access code refused.</body></html>\r\n";
        }
        Console.WriteLine("{0} {1} {2} -> {3}", DateTime.Now.ToString("HH:mm:ss"), context.Request.LocalEndPoint, context.Request.RawUrl, status);
        byte[] data = Encoding.UTF8.GetBytes(page);
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.ContentLength64 = data.Length;
        context.Response.OutputStream.Write(data, 0, data.Length);
        context.Response.Close();
    }

    static void Main(string[] args)
    {
        // The agent's code: new letters and digits at each start, as a real agent shows its own.
        Random random = new Random();
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        code = "";
        for (int i = 0; i < 6; i++)
            code += chars[random.Next(chars.Length)];

        List<Thread> threads = new List<Thread>();
        foreach (string arg in args)
        {
            bool usb = arg.StartsWith("usb:");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + arg.Substring(arg.IndexOf(':') + 1) + "/");
            listener.Start();
            Console.WriteLine("{0} on http://{1}/", usb ? "USB agent" : "printer page", arg.Substring(arg.IndexOf(':') + 1));
            Thread t = new Thread(delegate()
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        Answer(context, usb);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            });
            t.Start();
            threads.Add(t);
        }
        foreach (Thread t in threads)
            t.Join();
    }
}
