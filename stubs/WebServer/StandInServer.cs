// Stand-in web server for this machine only (the sign-in service, the retailer listing and a file host).
// It binds 127.0.0.1 and routes by path alone; the engine stand-in's WWW maps the app's fixed hosts here.
//   POST /xmlrpc/login_api.php  the sign-in service's XML-RPC (add_user, fetch_user), see SignInService
//   GET  /api/topic/<slug>      {"item":[...]} from <data>/topics/<slug>.json (an array or the whole object)
//   GET  anything else          the file <data>/files/<path>, 404 if there is none
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer
{
    public sealed class StandInServer : IDisposable
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        readonly HttpListener listener;
        readonly Task loop;
        readonly List<string> requests = new List<string>();

        /// <summary>The folder holding topics/, files/ and users.json.</summary>
        public string DataFolder { get; }
        public int Port { get; }
        /// <summary>http://127.0.0.1:port (no trailing slash).</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>The sign-in service's user store (tests may seed it with AddUser).</summary>
        public SignInService SignIn { get; }
        /// <summary>Receives one line per request when set.</summary>
        public Action<string> Log { get; set; }

        /// <summary>When above zero, static files go out in chunks of this many bytes with FileChunkDelayMs
        /// between them (a slow link, so a client sees a download progress over time).</summary>
        public int FileChunkBytes { get; set; }
        public int FileChunkDelayMs { get; set; }

        /// <summary>Every request so far as "METHOD /path?query", in arrival order.</summary>
        public string[] Requests { get { lock (requests) return requests.ToArray(); } }

        /// <summary>Starts serving dataFolder on 127.0.0.1; port 0 picks a free port.
        /// Users are read from &lt;data&gt;/users.json if present; new ones are written back only when persistUsers.</summary>
        public static StandInServer Start(string dataFolder, int port = 0, bool persistUsers = false)
        {
            return new StandInServer(dataFolder, port, persistUsers);
        }

        StandInServer(string dataFolder, int port, bool persistUsers)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            SignIn = new SignInService(Path.Combine(DataFolder, "users.json"), persistUsers);
            for (int attempt = 0; ; attempt++)
            {
                int tryPort = port != 0 ? port : FreePort();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + tryPort + "/");
                try
                {
                    l.Start();
                    listener = l;
                    Port = tryPort;
                    break;
                }
                catch (HttpListenerException)
                {
                    l.Close();
                    if (port != 0 || attempt >= 20) throw;
                }
            }
            loop = Task.Run(AcceptLoop);
        }

        static int FreePort()
        {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        int stopped;

        public void Stop()
        {
            if (Interlocked.Exchange(ref stopped, 1) != 0) return;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
            try { loop.Wait(2000); } catch (AggregateException) { }
        }

        public void Dispose() { Stop(); }

        async Task AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; } // stopped
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            string path = req.Url.AbsolutePath;
            string line = req.HttpMethod + " " + req.Url.PathAndQuery;
            lock (requests) requests.Add(line);
            try
            {
                if (path == "/xmlrpc/login_api.php")
                {
                    if (req.HttpMethod != "POST") { Send(res, 405, "text/plain", Utf8.GetBytes("POST only")); }
                    else
                    {
                        string body;
                        using (StreamReader r = new StreamReader(req.InputStream, Utf8)) body = r.ReadToEnd();
                        Send(res, 200, "text/xml; charset=utf-8", Utf8.GetBytes(SignIn.Answer(body)));
                    }
                }
                else if (path.StartsWith("/api/topic/", StringComparison.Ordinal))
                {
                    Send(res, 200, "application/json; charset=utf-8", Utf8.GetBytes(Topic(path.Substring("/api/topic/".Length))));
                }
                else if (req.HttpMethod == "GET" || req.HttpMethod == "HEAD")
                {
                    ServeFile(res, path, req.HttpMethod == "HEAD");
                }
                else
                {
                    Send(res, 405, "text/plain", Utf8.GetBytes("Method not allowed"));
                }
                if (Log != null) Log(line + " -> " + res.StatusCode);
            }
            catch (Exception e)
            {
                if (Log != null) Log(line + " failed: " + e.Message);
                try { res.Abort(); } catch (Exception) { }
            }
        }

        string Topic(string slug)
        {
            slug = Uri.UnescapeDataString(slug.Trim('/'));
            string file = Path.Combine(DataFolder, "topics", slug + ".json");
            if (slug.Length == 0 || slug.IndexOfAny(new[] { '/', '\\' }) >= 0 || slug.Contains("..") || !File.Exists(file))
                return "{\"item\":[]}";
            string json = File.ReadAllText(file).Trim();
            return json.StartsWith("[") ? "{\"item\":" + json + "}" : json;
        }

        void ServeFile(HttpListenerResponse res, string urlPath, bool headOnly)
        {
            string root = Path.Combine(DataFolder, "files");
            string rel = Uri.UnescapeDataString(urlPath).TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(root, rel));
            bool inside = full.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
            if (!inside || !File.Exists(full))
            {
                Send(res, 404, "text/plain", Utf8.GetBytes("Not found: " + urlPath));
                return;
            }
            res.StatusCode = 200;
            res.ContentType = ContentType(full);
            using (FileStream fs = File.OpenRead(full))
            {
                res.ContentLength64 = fs.Length;
                if (!headOnly && FileChunkBytes > 0)
                {
                    byte[] buf = new byte[FileChunkBytes];
                    int n;
                    while ((n = fs.Read(buf, 0, buf.Length)) > 0)
                    {
                        res.OutputStream.Write(buf, 0, n);
                        res.OutputStream.Flush();
                        Thread.Sleep(FileChunkDelayMs);
                    }
                }
                else if (!headOnly) fs.CopyTo(res.OutputStream);
            }
            res.OutputStream.Close();
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".json": return "application/json";
                case ".txt": return "text/plain; charset=utf-8";
                case ".xml": return "text/xml; charset=utf-8";
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".mp3": return "audio/mpeg";
                case ".ogg": return "audio/ogg";
                case ".wav": return "audio/wav";
                case ".mp4": return "video/mp4";
                default: return "application/octet-stream";
            }
        }

        static void Send(HttpListenerResponse res, int status, string contentType, byte[] body)
        {
            res.StatusCode = status;
            res.ContentType = contentType;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
            res.OutputStream.Close();
        }
    }
}
