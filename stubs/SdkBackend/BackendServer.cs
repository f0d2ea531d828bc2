// Stand-in for the SDK's back-end services, which this machine cannot reach: one plain HTTP server on
// 127.0.0.1 (a free port). The hosts the code names are pointed at it with WebRequest.RegisterPrefix,
// so no URL in the code changes; the original host travels as the first segment of the redirected path.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace SdkBackend
{
    /// <summary>
    /// One request as the stand-in received it.
    /// </summary>
    public class Received
    {
        public string Method;
        public string Host;
        public string Path;
        public string Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public byte[] Body;
        public string Json;
        /// <summary>The signature or credentials held.</summary>
        public bool Accepted;
    }

    public partial class BackendServer : IDisposable
    {
        private static BackendServer s_current;
        private static readonly HashSet<string> s_redirected = new HashSet<string>();

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        public readonly string BaseUrl;
        public string U8Key, GmKey, PayKey, InitKey = "YOUR_INIT_KEY";
        public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();

        public BackendServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
            s_current = this;
        }

        /// <summary>
        /// Points each host (scheme and authority, e.g. https://u8.sdkplatform.example) at the current stand-in.
        /// </summary>
        public static void Redirect(params string[] hosts)
        {
            lock (s_redirected)
            {
                foreach (var host in hosts.Where(x => !string.IsNullOrEmpty(x)))
                {
                    var uri = new Uri(host.Trim());
                    var prefix = uri.Scheme + "://" + uri.Authority;
                    if (s_redirected.Add(prefix))
                    {
                        WebRequest.RegisterPrefix(prefix, new Redirector());
                    }
                }
            }
        }

        private class Redirector : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri(s_current.BaseUrl + "/" + uri.Host + uri.PathAndQuery));
            }
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            // /host/path
            var path = request.Url.AbsolutePath;
            var cut = path.IndexOf('/', 1);
            var received = new Received
            {
                Method = request.HttpMethod,
                Host = path.Substring(1, cut - 1),
                Path = path.Substring(cut),
                Query = request.Url.Query
            };
            foreach (string key in request.Headers.AllKeys)
            {
                received.Headers[key] = request.Headers[key];
            }
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                received.Body = ms.ToArray();
            }
            if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(received.Body));
                foreach (string key in form.AllKeys.Where(x => x != null))
                {
                    received.Form[key] = form[key];
                }
            }
            Response response;
            try
            {
                response = Handle(received);
            }
            catch (Exception e)
            {
                response = new Response(500, e.ToString());
            }
            Requests.Enqueue(received);
            try
            {
                context.Response.StatusCode = response.Status;
                foreach (var header in response.Headers)
                {
                    context.Response.Headers[header.Key] = header.Value;
                }
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch
            {
            }
        }

        public class Response
        {
            public int Status;
            public byte[] Body;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            public Response(int status, byte[] body)
            {
                Status = status;
                Body = body;
            }

            public Response(int status, string body) : this(status, Encoding.UTF8.GetBytes(body))
            {
            }
        }

        private Response Handle(Received r)
        {
            return HandleLauncher(r) ?? HandleChannels(r) ?? HandleSdk(r) ?? new Response(404, "no such path: " + r.Path);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
