// Stand-in for the calendar server: on a localhost port it serves the entries of an Atom file
// that have a gd:when in the requested range, to the one account that it was started with.
// Usage: CalendarServer <feed.xml> <username> <password> [port]
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace CalendarServer
{
    public class CalendarServer
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Gd = "http://schemas.google.com/g/2005";

        private readonly string _feedFile;
        private readonly string _authorization;
        private readonly HttpListener _listener = new HttpListener();

        public CalendarServer(string feedFile, string username, string password, int port)
        {
            _feedFile = feedFile;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            _listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 3 ? int.Parse(args[3]) : 8181;
            new CalendarServer(args[0], args[1], args[2], port).Start();
            Console.WriteLine("Serving " + args[0] + " on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    serve(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void serve(HttpListenerContext context)
        {
            if (context.Request.Headers["Authorization"] != _authorization)
            {
                context.Response.StatusCode = 401;
                return;
            }

            // The file is read at each request, so edits show at the next reload.
            XDocument feed = XDocument.Load(_feedFile);
            DateTime min = readTime(context.Request.QueryString["start-min"], DateTime.MinValue);
            DateTime max = readTime(context.Request.QueryString["start-max"], DateTime.MaxValue);

            // An entry is kept when one of its times overlaps the range.
            feed.Root.Elements(Atom + "entry")
                .Where(entry => !entry.Elements(Gd + "when").Any(when =>
                    readTime((string)when.Attribute("startTime"), DateTime.MaxValue) < max &&
                    readTime((string)when.Attribute("endTime"), DateTime.MaxValue) > min))
                .Remove();

            context.Response.ContentType = "application/atom+xml; charset=utf-8";
            using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream))
            {
                feed.Save(writer);
            }
        }

        private static DateTime readTime(string value, DateTime otherwise)
        {
            return value == null ? otherwise : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
        }
    }
}
