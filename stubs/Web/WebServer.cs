// Stand-in for the game's web servers: config server, bug logger, cross-promo files and any other page, over loopback HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    /// <summary>
    /// Answers proxied (absolute-URL) or direct requests by host and path from the data folder:
    /// getgameconfig.php (gameconfig.txt), checkLoggerService.php (loggerapps.txt), createNewLog.php
    /// (appends to LogFile), files under &lt;dataDir&gt;/&lt;host&gt;/&lt;path&gt;, and a page for any other host.
    /// </summary>
    public class WebServer : IDisposable
    {
        readonly int wantedPort;
        readonly string dataDir;
        readonly object logLock = new object();
        TcpListener listener;
        int requests;

        public WebServer(int port = 0, string dataDir = null)
        {
            wantedPort = port;
            this.dataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "www");
            LogFile = Path.Combine(Path.GetTempPath(), "stubs-web", "buglog.txt");
        }

        public int Port { get; private set; }
        public string DataDir => dataDir;
        public string LogFile { get; set; }
        public int Requests => requests;

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, wantedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener l = listener;
            Task.Run(() => AcceptLoop(l));
        }

        public void Stop()
        {
            TcpListener l = listener;
            listener = null;
            if (l != null) l.Stop();
        }

        public void Dispose() => Stop();

        async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient c;
                try { c = await l.AcceptTcpClientAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        void Serve(TcpClient c)
        {
            using (c)
            {
                try
                {
                    c.ReceiveTimeout = 10000;
                    NetworkStream s = c.GetStream();
                    string head = ReadHead(s);
                    if (head == null) return;
                    string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] first = lines[0].Split(' ');
                    if (first.Length < 2) { Send(s, 400, "text/plain", Text("bad request")); return; }
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }
                    byte[] body = new byte[headers.TryGetValue("Content-Length", out string len) ? int.Parse(len) : 0];
                    s.ReadExactly(body, 0, body.Length);
                    Interlocked.Increment(ref requests);
                    // A CONNECT request gets a 501 here. A real HTTP proxy would open a tunnel for
                    // it, so any HTTPS address sent through this server fails.
                    if (first[0] == "CONNECT") { Send(s, 501, "text/plain", Text("no tunnels")); return; }
                    string target = first[1];
                    if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                        target = "http://" + (headers.TryGetValue("Host", out string host) ? host : "localhost") + target;
                    int status = 200;
                    string type = "text/plain";
                    byte[] answer = Answer(new Uri(target), body, ref status, ref type);
                    Send(s, status, type, answer);
                }
                catch (Exception) { }
            }
        }

        byte[] Answer(Uri uri, byte[] body, ref int status, ref string type)
        {
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Dictionary<string, string> fields = Fields(uri.Query.TrimStart('?'));
            foreach (KeyValuePair<string, string> f in Fields(Encoding.UTF8.GetString(body))) fields[f.Key] = f.Value;

            if (name == "getgameconfig.php")
            {
                string url = Lookup("gameconfig.txt", Get(fields, "id"), Get(fields, "bundleid"));
                if (url == null) { status = 404; return Text("no config"); }
                return Text(url);
            }
            if (name == "checkLoggerService.php")
                return Text(Lookup("loggerapps.txt", Get(fields, "appid")) ?? "notvalid");
            if (name == "createNewLog.php")
            {
                List<string> parts = new List<string>();
                foreach (KeyValuePair<string, string> f in fields)
                    parts.Add(OneLine(f.Key) + "=" + OneLine(f.Value));
                lock (logLock)
                {
                    string dir = Path.GetDirectoryName(Path.GetFullPath(LogFile));
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(LogFile, string.Join("\t", parts) + "\n");
                }
                return Text("ok");
            }

            string hostDir = Path.Combine(dataDir, uri.Host.ToLowerInvariant());
            if (uri.Host.Length > 0 && !uri.Host.Contains("..") && Directory.Exists(hostDir))
            {
                string file = Path.GetFullPath(Path.Combine(hostDir, path.TrimStart('/')));
                if (!path.Contains("..") && file.StartsWith(Path.GetFullPath(hostDir)) && File.Exists(file))
                {
                    type = TypeOf(file);
                    return File.ReadAllBytes(file);
                }
                status = 404;
                return Text("not found");
            }
            // A host with no folder under dataDir still gets a 200 placeholder page here. So a
            // mistyped or unexpected host is not reported as unreachable.
            type = "text/html";
            return Text("<html><head><title>" + uri.Host + "</title></head><body>It works.</body></html>");
        }

        // The last field of the first line of a data file in dataDir whose first fields equal keys.
        string Lookup(string dataFile, params string[] keys)
        {
            string file = Path.Combine(dataDir, dataFile);
            if (!File.Exists(file)) return null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length != keys.Length + 1 || f[0].StartsWith("#")) continue;
                bool match = true;
                for (int i = 0; i < keys.Length; i++)
                    if (f[i] != keys[i]) match = false;
                if (match) return f[keys.Length];
            }
            return null;
        }

        static Dictionary<string, string> Fields(string encoded)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string pair in encoded.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                d[k] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return d;
        }

        static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out string v) ? v : string.Empty;

        static string OneLine(string s) => s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");

        static byte[] Text(string s) => Encoding.UTF8.GetBytes(s);

        static string TypeOf(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".png") return "image/png";
            if (ext == ".jpg" || ext == ".jpeg") return "image/jpeg";
            if (ext == ".xml") return "text/xml";
            if (ext == ".html" || ext == ".txt") return ext == ".txt" ? "text/plain" : "text/html";
            return "application/octet-stream";
        }

        static string ReadHead(NetworkStream s)
        {
            List<byte> b = new List<byte>();
            while (b.Count < 65536)
            {
                int x = s.ReadByte();
                if (x < 0) return null;
                b.Add((byte)x);
                int n = b.Count;
                if (n >= 4 && b[n - 4] == '\r' && b[n - 3] == '\n' && b[n - 2] == '\r' && b[n - 1] == '\n')
                    return Encoding.ASCII.GetString(b.ToArray(), 0, n - 4);
            }
            return null;
        }

        static void Send(NetworkStream s, int status, string type, byte[] body)
        {
            string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : status == 501 ? "Not Implemented" : "Bad Request";
            if (type.StartsWith("text/")) type += "; charset=utf-8";
            // Every reply carries Connection: close and the connection is disposed after one
            // request. HTTP/1.1 keeps connections open by default, so a client reusing a
            // connection must reconnect for each request.
            string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + type +
                "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            byte[] h = Encoding.ASCII.GetBytes(head);
            s.Write(h, 0, h.Length);
            s.Write(body, 0, body.Length);
            s.Flush();
        }
    }
}
