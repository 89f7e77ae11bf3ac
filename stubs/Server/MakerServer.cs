// Stand-in for the maker's servers, on loopback: Sparrow's online-settings server (settings XML built from a key=value
// file, with sf-lsadserver pointing at this server) and the house-ad server of SfTeldanexAdsConfig (ad XML, its image,
// the beacons and the click link). Run it (arguments: port, settings file) or host it with Start/Stop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Server
{
    public sealed class MakerServer
    {
        private static readonly byte[] adImage = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mP438AARAwQCgAt7gX9Yz7BCwAAAABJRU5ErkJggg==");
        private HttpListener listener;
        private string settingsFile;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
        /// <summary>Requests served, by path: settings "/", ads "/luna/sparrow/", "/luna/ad.png", "/luna/beacon1", "/luna/beacon2", "/luna/click".</summary>
        public ConcurrentDictionary<string, int> Hits { get; } = new ConcurrentDictionary<string, int>();

        /// <summary>Listens on 127.0.0.1:port (port 0: a free one); the settings file is read at each request.</summary>
        public void Start(int port, string settingsFile)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            this.settingsFile = settingsFile;
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            HttpListener serving = listener;
            new Thread(() => Serve(serving)) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        private void Serve(HttpListener serving)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = serving.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                Hits.AddOrUpdate(path, 1, (key, n) => n + 1);
                try
                {
                    byte[] body = new byte[0];
                    switch (path)
                    {
                        case "/": body = Encoding.UTF8.GetBytes(Settings().ToString()); break;
                        case "/luna/sparrow/": body = Encoding.UTF8.GetBytes(Ad().ToString()); break;
                        case "/luna/ad.png": body = adImage; break;
                        case "/luna/beacon1": case "/luna/beacon2": case "/luna/click": break;
                        default: context.Response.StatusCode = 404; break;
                    }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Console.Error.WriteLine(e.Message);
                }
                context.Response.Close();
            }
        }

        /// <summary>The settings served: the key=value lines of the file.</summary>
        public static Dictionary<string, string> ReadSettings(string file)
        {
            Dictionary<string, string> props = new Dictionary<string, string>();
            if (file != null && File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#")) props[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            return props;
        }

        private XElement Settings()
        {
            Dictionary<string, string> props = new Dictionary<string, string> { { "sf-lsadserver", Url + "luna/sparrow/?" } };
            foreach (KeyValuePair<string, string> p in ReadSettings(settingsFile)) props[p.Key] = p.Value;
            return new XElement("settings", new XElement("properties",
                props.Select(p => new XElement("prop", new XAttribute("name", p.Key), new XAttribute("value", p.Value)))));
        }

        private XElement Ad()
        {
            return new XElement("lsad", new XElement("ad",
                new XElement("image", Url + "luna/ad.png"), new XElement("url", Url + "luna/click"),
                new XElement("width", 320), new XElement("height", 240),
                new XElement("beacon1", Url + "luna/beacon1"), new XElement("beacon2", Url + "luna/beacon2")));
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            MakerServer server = new MakerServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
