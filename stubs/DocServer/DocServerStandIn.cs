// Stand-in for the remote document server, which can't be had here.
// A small HttpListener server: HTTP Basic check, multipart/form-data upload, numbered storage,
// XML answers in the form the client reads from the real server (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace DocServer
{
    public class DocServerStandIn
    {
        const string XmlHead = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        readonly int port;
        readonly string folder, user, password;
        HttpListener listener;
        Thread worker;

        public DocServerStandIn(int port, string storageFolder, string user, string password)
        {
            this.port = port;
            folder = storageFolder;
            this.user = user;
            this.password = password;
        }

        public string Prefix { get { return "http://127.0.0.1:" + port + "/"; } }

        public void Start()
        {
            Directory.CreateDirectory(folder);
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            worker = new Thread(Loop) { IsBackground = true, Name = "DocServerStandIn" };
            worker.Start();
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
            if (worker != null && worker != Thread.CurrentThread) worker.Join(2000);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: DocServer <port> <folder> <user> <password>");
                Environment.Exit(2);
            }
            var server = new DocServerStandIn(int.Parse(args[0]), args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine("DocServer stand-in listening on " + server.Prefix + ", storing in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        void Loop()
        {
            while (true)
            {
                HttpListener l = listener;
                if (l == null) return;
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; } // stopped
                try { Serve(ctx); }
                catch (Exception ex)
                {
                    try { Answer(ctx.Response, 500, "<risposta><error>" + Esc(ex.Message) + "</error></risposta>"); }
                    catch (Exception) { }
                }
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            if (!Authorized(req.Headers["Authorization"]))
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"DocServer\"");
                Answer(ctx.Response, 401, "<risposta><error>Non autorizzato</error></risposta>");
                return;
            }
            var fields = new List<KeyValuePair<string, string>>();
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string raw = req.RawUrl ?? "";
            int q = raw.IndexOf('?');
            if (q >= 0)
                foreach (string pair in raw.Substring(q + 1).Split('&'))
                {
                    if (pair.Length == 0) continue;
                    int eq = pair.IndexOf('=');
                    string k = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                    string v = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                    fields.Add(new KeyValuePair<string, string>(k, v));
                    query[k] = v;
                }

            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string fileName = null;
            byte[] fileData = null;
            string boundary = Multipart.Boundary(req.ContentType);
            if (boundary != null)
                foreach (Multipart.Part p in Multipart.Parse(body, boundary))
                {
                    if (p.FileName != null)
                    {
                        fields.Add(new KeyValuePair<string, string>(p.Name, p.FileName));
                        if (fileData == null) { fileName = p.FileName; fileData = p.Data; }
                    }
                    else fields.Add(new KeyValuePair<string, string>(p.Name, Encoding.UTF8.GetString(p.Data)));
                }

            if (fileData == null || fileData.Length == 0)
            {
                Answer(ctx.Response, 200, "<risposta><error>Nessun file ricevuto</error></risposta>");
                return;
            }

            int n = NextNumber();
            File.WriteAllBytes(Path.Combine(folder, n + "_" + SafeName(fileName)), fileData);
            var txt = new StringBuilder();
            foreach (var f in fields) txt.Append(f.Key).Append('=').Append(f.Value).Append('\n');
            File.WriteAllText(Path.Combine(folder, n + ".txt"), txt.ToString(), new UTF8Encoding(false));

            string fn = Get(query, "REQUEST_FUNCTION"), call = Get(query, "DOCORE_CALL");
            string xml;
            if (fn == "UrbiCallGEN" && call == "INSERT")
                xml = "<risposta><testata_out>" + n + "</testata_out><versione_out>1</versione_out></risposta>";
            else if (call == "INSERTTEMP")
                xml = "<risposta><NumDoc>" + n + "</NumDoc>"
                    + (Get(query, "DOCORE_ISPROTO") == "S" ? "<STTHREAD>" + Esc(Get(query, "DOCORE_STTHREAD")) + "</STTHREAD>" : "")
                    + "</risposta>";
            else if (fn == "PR_sendFontiEsterne")
                xml = "<risposta><esito>OK</esito><file>" + n + "</file></risposta>";
            else
                xml = "<risposta><esito>OK</esito></risposta>";
            Answer(ctx.Response, 200, xml);
        }

        bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                return pair == user + ":" + password;
            }
            catch (FormatException) { return false; }
        }

        int NextNumber()
        {
            int max = 0;
            foreach (string path in Directory.GetFiles(folder))
            {
                string name = Path.GetFileName(path);
                int end = 0;
                while (end < name.Length && char.IsDigit(name[end])) end++;
                int v;
                if (end > 0 && end < name.Length && (name[end] == '_' || name[end] == '.')
                    && int.TryParse(name.Substring(0, end), out v) && v > max) max = v;
            }
            return max + 1;
        }

        static void Answer(HttpListenerResponse resp, int status, string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(XmlHead + xml);
            resp.StatusCode = status;
            resp.ContentType = "text/xml; charset=utf-8";
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.OutputStream.Close();
        }

        static string Get(Dictionary<string, string> d, string key)
        {
            string v;
            return d.TryGetValue(key, out v) ? v : null;
        }

        static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        static string Esc(string s) { return SecurityElement.Escape(s ?? ""); }

        static string SafeName(string name)
        {
            name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Length == 0 ? "file" : name;
        }
    }
}
