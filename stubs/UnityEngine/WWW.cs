// Stand-in for Unity's WWW: real HTTP. The request completes before the constructor returns, so a run repeats
// exactly. WWW.Redirects (a setting of the host) points fixed hosts at this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public sealed partial class WWW : IDisposable
    {
        /// <summary>URL prefixes replaced before a request is sent (e.g. a fixed server to a loopback one).</summary>
        public static readonly Dictionary<string, string> Redirects = new Dictionary<string, string>();
        public static TimeSpan Timeout = TimeSpan.FromSeconds(5);
        private static readonly HttpClient client = new HttpClient();

        private readonly byte[] m_Bytes;

        public WWW(string url) : this(url, (byte[])null) { }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            string target = url;
            foreach (KeyValuePair<string, string> redirect in Redirects)
                if (target.StartsWith(redirect.Key, StringComparison.Ordinal)) target = redirect.Value + target.Substring(redirect.Key.Length);
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target))
                {
                    if (postData != null) request.Content = new ByteArrayContent(postData);
                    using (System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(Timeout))
                    using (HttpResponseMessage response = client.SendAsync(request, cts.Token).GetAwaiter().GetResult())
                    {
                        m_Bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
                m_Bytes = new byte[0];
            }
        }

        public string url { get; private set; }
        /// <summary>
        /// Fixed to true here; in Unity it stays false until the download finishes.
        /// </summary>
        public bool isDone { get { return true; } }
        /// <summary>
        /// Fixed to 1 here; in Unity it rises from 0 as data arrives.
        /// </summary>
        public float progress { get { return 1f; } }
        public string error { get; private set; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(m_Bytes); return t; } }
        /// <summary>
        /// Empty here, while Unity's Dispose aborts a download that is still in progress.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}
