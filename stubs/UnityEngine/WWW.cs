// Stand-in for the engine's WWW and WWWForm: real HTTP in the background, through http_proxy when it is set.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// Unity's WWW has no timeout of its own. The HttpClient here gives up after 30 seconds,
        /// and the failure message lands in error.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            Proxy = new EnvProxy(),
            UseProxy = true,
            AllowAutoRedirect = true
        }) { Timeout = TimeSpan.FromSeconds(30) };

        readonly string url;
        volatile bool done;
        string err;
        byte[] body;
        Texture2D tex;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Fetch(form));
        }

        public bool isDone => done;
        public override bool keepWaiting => !isDone;
        public string error => done ? err : null;
        public byte[] bytes => done && body != null ? body : new byte[0];

        public string text
        {
            get
            {
                if (!done || body == null) return string.Empty;
                string s = Encoding.UTF8.GetString(body);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (!done || body == null) return null;
                if (tex == null) tex = MakeTexture(body);
                return tex;
            }
        }

        /// <summary>Lets go of the downloaded body and texture.</summary>
        public void Dispose()
        {
            // Unlike Unity, where Dispose aborts a download still in progress, this stub leaves
            // the background fetch running, and it can fill body again later.
            body = null;
            tex = null;
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        async Task Fetch(WWWForm form)
        {
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null)
                {
                    req.Content = new ByteArrayContent(form.data);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage res = await client.SendAsync(req).ConfigureAwait(false))
                {
                    body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    int code = (int)res.StatusCode;
                    if (code < 200 || code > 299)
                        err = code + " " + (string.IsNullOrEmpty(res.ReasonPhrase) ? res.StatusCode.ToString() : res.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                err = string.IsNullOrEmpty(inner.Message) ? e.GetType().Name : inner.Message;
            }
            done = true;
        }

        static Texture2D MakeTexture(byte[] b)
        {
            bool png = b.Length >= 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G'
                && b[4] == 0x0D && b[5] == 0x0A && b[6] == 0x1A && b[7] == 0x0A;
            bool jpeg = b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF;
            if (!png && !jpeg) return null;
            // Only a PNG header yields a real width and height here, and a JPEG gives a 1x1
            // texture. Unity decodes the image and reports its actual size.
            int w = 1, h = 1;
            if (png && b.Length >= 24)
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                if (w <= 0 || h <= 0) { w = 1; h = 1; }
            }
            return new Texture2D(w, h);
        }

        // The proxy named by http_proxy, read on every request; loopback hosts are not bypassed.
        class EnvProxy : IWebProxy
        {
            public ICredentials Credentials { get; set; }

            static Uri Current()
            {
                string p = Environment.GetEnvironmentVariable("http_proxy");
                if (string.IsNullOrEmpty(p)) return null;
                if (!p.Contains("://")) p = "http://" + p;
                Uri u;
                return Uri.TryCreate(p, UriKind.Absolute, out u) ? u : null;
            }

            public Uri GetProxy(Uri destination) { return Current(); }
            public bool IsBypassed(Uri host) { return Current() == null; }
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
