// Stand-in for the engine's WWW download class: real HTTP through HttpClient, and file:// reads.
// Also counts the HTTP requests that other code (WebClient) has in flight, for the frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        volatile bool done;
        byte[] data = new byte[0];
        string failure;
        float progressValue;
        Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpActivity.Listen();
            Host.NetworkStarted();
            Task.Run(() => Fetch(url, postData, headers));
        }

        void Fetch(string address, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                Uri uri = new Uri(address);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath)) data = File.ReadAllBytes(uri.LocalPath);
                    else failure = "Couldn't open file " + uri.LocalPath;
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (requestHeaders != null)
                {
                    foreach (KeyValuePair<string, string> h in requestHeaders)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    Dictionary<string, string> h = new Dictionary<string, string>();
                    h["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> p in response.Headers.Concat(response.Content.Headers)) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
                    headers = h;
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.GetBaseException().Message;
            }
            finally
            {
                progressValue = 1f;
                done = true;
                Host.NetworkFinished();
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        /// <summary>
        /// The value stays 0 until the request finishes and then jumps to 1, whereas Unity reports
        /// partial download progress.
        /// </summary>
        public float progress { get { return progressValue; } }
        /// <summary>
        /// Likewise 0 and then 1, with none of the partial upload progress Unity gives.
        /// </summary>
        public float uploadProgress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text
        {
            get
            {
                if (!done) return string.Empty;
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public Dictionary<string, string> responseHeaders { get { return headers; } }
        public Texture2D texture { get { return Texture2D.FromBytes(bytes); } }
        /// <summary>
        /// The same readable texture as texture here, whereas Unity's version gives one whose pixel
        /// data can't be read back from script.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }
        /// <summary>
        /// Each audio member returns a new empty AudioClip and ignores the downloaded bytes and any
        /// arguments, while Unity decodes the data into a clip.
        /// </summary>
        public AudioClip audioClip { get { return new AudioClip(); } }
        public AudioClip GetAudioClip(bool threeD) { return new AudioClip(); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip(); }
        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

        public override bool keepWaiting { get { return !done; } }

        /// <summary>
        /// Does nothing, so a running request carries on to its end, while Unity's Dispose aborts a
        /// download still in progress.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")))); }
        }
    }

    /// <summary>Counts the HTTP requests in flight in this process (HttpClient reports them through
    /// its diagnostic listener), so that game time keeps to the wall clock while one is out.</summary>
    internal sealed class HttpActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;
        static int listening;

        public static int InFlight { get { Listen(); return Math.Max(0, Volatile.Read(ref inFlight)); } }

        public static void Listen()
        {
            if (Interlocked.Exchange(ref listening, 1) == 0) DiagnosticListener.AllListeners.Subscribe(new HttpActivity());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
