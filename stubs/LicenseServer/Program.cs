// Stand-in for the licence server, which these machines cannot reach: it speaks the protocol that
// LicUtil sends and always refuses. A REGISTER is answered with a licence table that holds
// invalidLicCode; every other request (PULSE, DEACTIVATE, REACTIVATE, ONDEMANDCHARGE,
// REVALIDATE) with result=REFUSED. A GET is answered with a plain page for the ad page.
// Usage: mono LicenseServer.exe PORT   (listens on 127.0.0.1 only)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace LicenseServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("licence server stand-in on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                String answer = "<html><head><title>tBREAK</title></head><body></body></html>";
                if (context.Request.HttpMethod == "POST")
                {
                    String body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Refuse(HttpUtility.ParseQueryString(body));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static String Refuse(System.Collections.Specialized.NameValueCollection form)
        {
            if (form["T"] != "REGISTER") return "result=REFUSED\n";
            return "origProduct=" + form["P"] + "\norigEmail=" + form["E"] + "\norigCode=" + form["C"]
                + "\ninvalidLicCode=" + form["C"] + "\n";
        }
    }
}
