// Stand-in for the Griffin HTTP library, which is not served here: only the members that UrbiUp's
// local server and its request handling call, handing the network work on to System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Griffin.Net.Protocols.Http.Messages;

namespace Griffin.Net.Protocols.Http.Messages
{
    /// <summary>
    /// One query-string parameter, already URL-decoded.
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    /// <summary>
    /// The parameters of a request in the order received; Get gives null for a missing name.
    /// </summary>
    public class ParameterCollection
    {
        private readonly List<Parameter> parametri = new List<Parameter>();

        public void Add(string name, string value)
        {
            parametri.Add(new Parameter(name, value));
        }

        public Parameter Get(string name)
        {
            return parametri.Find(p => p.Name == name);
        }

        /// <summary>
        /// Reads a query string such as "?a=1&amp;b=x%20y" ('+' stands for a space).
        /// </summary>
        public static ParameterCollection Parse(string query)
        {
            ParameterCollection pc = new ParameterCollection();
            foreach (string coppia in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int uguale = coppia.IndexOf('=');
                string nome = uguale < 0 ? coppia : coppia.Substring(0, uguale);
                string valore = uguale < 0 ? "" : coppia.Substring(uguale + 1);
                pc.Add(Uri.UnescapeDataString(nome.Replace('+', ' ')), Uri.UnescapeDataString(valore.Replace('+', ' ')));
            }
            return pc;
        }
    }
}

namespace Griffin.Net.Protocols.Http
{
    public class HttpRequest
    {
        public string Method { get; internal set; }
        public string Path { get; internal set; }
        public ParameterCollection QueryString { get; internal set; }
        internal string Query;

        public override string ToString()
        {
            return Method + " " + Path + Query;
        }
    }

    public class HttpResponse
    {
        public int StatusCode = 200;
        public string ContentType = "text/plain";
        public string Body = "";
    }

    public class RequestEventArgs : EventArgs
    {
        public HttpRequest Request { get; internal set; }
        public HttpResponse Response { get; internal set; }
    }

    /// <summary>
    /// Serves one request at a time on a background thread: RequestReceived runs to its end, then
    /// the response it filled is sent.
    /// </summary>
    public class HttpListener
    {
        private System.Net.HttpListener listener;

        public event EventHandler<RequestEventArgs> RequestReceived;

        public void Start(IPAddress address, int port)
        {
            listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            Thread t = new Thread(Ascolta);
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        private void Ascolta()
        {
            System.Net.HttpListener l = listener;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                RequestEventArgs args = new RequestEventArgs();
                args.Request = new HttpRequest();
                args.Request.Method = ctx.Request.HttpMethod;
                args.Request.Path = ctx.Request.Url.AbsolutePath;
                args.Request.Query = ctx.Request.Url.Query;
                args.Request.QueryString = ParameterCollection.Parse(ctx.Request.Url.Query);
                args.Response = new HttpResponse();
                try
                {
                    RequestReceived?.Invoke(this, args);
                }
                catch (Exception e)
                {
                    args.Response.StatusCode = 500;
                    args.Response.Body = e.Message;
                }
                try
                {
                    byte[] corpo = Encoding.UTF8.GetBytes(args.Response.Body ?? "");
                    ctx.Response.StatusCode = args.Response.StatusCode;
                    ctx.Response.ContentType = args.Response.ContentType + "; charset=utf-8";
                    ctx.Response.ContentLength64 = corpo.Length;
                    ctx.Response.OutputStream.Write(corpo, 0, corpo.Length);
                    ctx.Response.Close();
                }
                catch (IOException)
                {
                }
                catch (HttpListenerException)
                {
                }
            }
        }
    }
}
