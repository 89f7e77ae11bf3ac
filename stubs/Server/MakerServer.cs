// Stand-in for the maker's servers, on loopback: Sparrow's online-settings server (settings XML built from a key=value
// file, with sf-lsadserver pointing at this server) and the house-ad server of SfTeldanexAdsConfig (its two ads in turn:
// ad XML, the image, the beacons and the click link). Run it (arguments: port, settings file) or host it with Start/Stop.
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
        /// <summary>The house ads, served in turn: the image's path and bytes (a PNG, an animated GIF) and its size.</summary>
        private static readonly (string Image, byte[] Bytes, int Width, int Height)[] houseAds =
        {
            ("luna/ad1.png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mP438AARAwQCgAt7gX9Yz7BCwAAAABJRU5ErkJggg=="), 320, 240),
            ("luna/ad2.gif", Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw=="), 480, 320),
        };
        private int adsServed;
        private HttpListener listener;
        private string settingsFile;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
        /// <summary>Requests served, by path: settings "/", ads "/luna/sparrow/", "/luna/ad1.png", "/luna/ad2.gif", "/luna/beacon1",
        /// "/luna/beacon2", "/luna/click" (the beacons and the click carry the ad's number, ?ad=N).</summary>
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
                        case "/luna/ad1.png": body = houseAds[0].Bytes; break;
                        case "/luna/ad2.gif": body = houseAds[1].Bytes; break;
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
            int n = Interlocked.Increment(ref adsServed) - 1;
            var ad = houseAds[n % houseAds.Length];
            string query = "?ad=" + (n % houseAds.Length + 1);
            return new XElement("lsad", new XElement("ad",
                new XElement("image", Url + ad.Image), new XElement("url", Url + "luna/click" + query),
                new XElement("width", ad.Width), new XElement("height", ad.Height),
                new XElement("beacon1", Url + "luna/beacon1" + query), new XElement("beacon2", Url + "luna/beacon2" + query)));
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
