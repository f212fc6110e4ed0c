// Stand-in for the consent server: a local HTTP endpoint that records the form posts it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ConsentServer
{
    public sealed class ConsentEndpoint
    {
        private readonly HttpListener listener;
        private readonly List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();

        /// <summary>
        /// Listens at once on 127.0.0.1, on a free port.
        /// </summary>
        public ConsentEndpoint()
        {
            for (int attempt = 0; ; attempt++)
            {
                int port = FreePort();
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException) when (attempt < 10)
                {
                    candidate.Close();
                    continue;
                }
                listener = candidate;
                Url = $"http://127.0.0.1:{port}/consent";
                break;
            }
            Task.Run(Serve);
        }

        /// <summary>The address to post consent to.</summary>
        public string Url { get; }

        /// <summary>A copy of the form fields of each post received, oldest first.</summary>
        public List<Dictionary<string, string>> Posts
        {
            get
            {
                lock (posts)
                {
                    return posts.ConvertAll(p => new Dictionary<string, string>(p));
                }
            }
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
                {
                    // The client went away; nothing to answer.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var form = ParseForm(body);
                lock (posts)
                {
                    posts.Add(form);
                }
                Console.Error.WriteLine("[Consent endpoint] " + string.Join(", ", form.Keys.Select(k => $"{k}={form[k]}")));
            }
            byte[] answer = Encoding.UTF8.GetBytes("ok");
            context.Response.StatusCode = 200;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                form[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
            return form;
        }
    }
}
