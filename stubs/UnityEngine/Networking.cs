// Stand-in for Unity's web requests (UnityEngine.Networking: UnityWebRequest, the download handlers;
// UnityEngine.WWW, AudioType): no network. Requests read real files: file://PATH reads PATH,
// jar:file://{dataPath}!/assets/NAME reads {dataPath}/StreamingAssets/NAME, http(s)://HOST/PATH reads
// {EngineHost.WebRoot}/HOST/PATH. A request completes at the end of the frame it was sent in, so a
// coroutine waiting on it goes on in the next frame. Textures are decoded with StbImageSharp, Ogg
// Vorbis clips with NVorbis.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// WWW and UnityWebRequest each wrap a WebLoad, which reads its bytes at once and waits in a
    /// shared pending list that is emptied after each frame's LateUpdate. AudioType holds only
    /// OGGVORBIS, unlike Unity's enum, which lists many audio formats.
    /// </summary>
    public enum AudioType { OGGVORBIS }

    public static partial class EngineHost
    {
        /// <summary>Folder that stands for the web: http(s)://HOST/PATH is read from {WebRoot}/HOST/PATH.</summary>
        public static string WebRoot = System.Environment.GetEnvironmentVariable("STUBS_WEB_ROOT") ?? "stubs/server";
    }

    /// <summary>Legacy loader: waits (as a yield instruction) until the bytes are read.</summary>
    public sealed class WWW : CustomYieldInstruction
    {
        readonly WebLoad load;

        public WWW(string url) { load = WebLoad.Start(url); }

        public override bool keepWaiting { get { return !load.done; } }
        public string error { get { return load.done ? load.error : null; } }
        public byte[] bytes { get { return load.done && load.error == null ? load.data : new byte[0]; } }
    }

    /// <summary>One read of a URL: the bytes are read when it starts, and it is done once the frame ends.</summary>
    internal sealed class WebLoad
    {
        static readonly List<WebLoad> pending = new List<WebLoad>();

        static WebLoad()
        {
            EngineHost.AfterLateUpdate += dt => FinishPending();
            EngineHost.OnReset += () => pending.Clear();
        }

        internal byte[] data;
        internal string error;
        internal bool done;
        internal System.Action onDone;

        internal static WebLoad Start(string url)
        {
            var load = new WebLoad();
            load.Read(url);
            pending.Add(load);
            return load;
        }

        static void FinishPending()
        {
            if (pending.Count == 0) return;
            var now = pending.ToArray();
            pending.Clear();
            foreach (var load in now) load.Finish();
        }

        internal void Finish()
        {
            if (done) return;
            done = true;
            pending.Remove(this);
            onDone?.Invoke();
        }

        internal void Cancel(string why)
        {
            if (done) return;
            data = null;
            error = why;
            Finish();
        }

        void Read(string url)
        {
            string path;
            bool web = false;
            if (url == null) { error = "URL is null"; return; }
            if (url.StartsWith("jar:file://", System.StringComparison.Ordinal))
            {
                string rest = url.Substring("jar:file://".Length);
                int bang = rest.IndexOf("!/assets/", System.StringComparison.Ordinal);
                if (bang < 0) { error = "Cannot read file"; return; }
                path = rest.Substring(0, bang) + "/StreamingAssets/" + rest.Substring(bang + "!/assets/".Length);
            }
            else if (url.StartsWith("file://", System.StringComparison.Ordinal))
            {
                path = url.Substring("file://".Length);
            }
            else if (url.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase)
                  || url.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                web = true;
                if (EngineHost.Reachability == NetworkReachability.NotReachable) { error = "Cannot resolve destination host"; return; }
                System.Uri uri;
                if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)) { error = "Cannot resolve destination host"; return; }
                string local = System.Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                path = Path.Combine(Path.GetFullPath(EngineHost.WebRoot), uri.Host, local);
            }
            else { error = "Unsupported Protocol"; return; }

            try { data = File.ReadAllBytes(path); }
            catch (System.Exception) { error = web ? "HTTP/1.1 404 Not Found" : "Cannot read file"; }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        internal DownloadHandler() { }

        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }
        internal virtual void Release() { bytes = null; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;
        bool tried;

        public Texture2D texture
        {
            get
            {
                if (!tried && bytes != null)
                {
                    tried = true;
                    try
                    {
                        var img = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                        decoded = new Texture2D(img.Width, img.Height) { pixels = img.Data };
                    }
                    catch (System.Exception) { decoded = null; }
                }
                return decoded;
            }
        }

        internal override void Release() { base.Release(); decoded = null; }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal string clipName = "";
        AudioClip clip;
        bool tried;

        public static AudioClip GetContent(UnityWebRequest www)
        {
            var handler = www.downloadHandler as DownloadHandlerAudioClip;
            if (handler == null) throw new System.InvalidOperationException("The request has no audio clip download handler");
            return handler.Decode();
        }

        AudioClip Decode()
        {
            if (tried || bytes == null) return clip;
            tried = true;
            try
            {
                using (var reader = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
                {
                    int channels = reader.Channels;
                    var buffer = new float[4096 * channels];
                    long values = 0;
                    int read;
                    while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0) values += read;
                    // The decoded samples are only counted to give the clip its length and are not
                    // passed to the clip, unlike Unity, whose downloaded clip holds the audio
                    // data.
                    clip = new AudioClip(clipName, (int)(values / channels), channels, reader.SampleRate);
                }
            }
            catch (System.Exception) { clip = null; }
            return clip;
        }

        internal override void Release() { base.Release(); clip = null; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
        internal void Done() { Finish(); }
    }

    public class UnityWebRequest : System.IDisposable
    {
        WebLoad load;
        UnityWebRequestAsyncOperation operation;
        string abortError;

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        UnityWebRequest(string url, DownloadHandler handler) { this.url = url; downloadHandler = handler; }

        /// <summary>
        /// Unity's Get attaches a DownloadHandlerBuffer; this stub attaches a plain
        /// DownloadHandler.
        /// </summary>
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, new DownloadHandler()); }

        internal static UnityWebRequest Make(string uri, DownloadHandler handler) { return new UnityWebRequest(uri, handler); }

        public string error
        {
            get
            {
                if (abortError != null) return abortError;
                return load != null && load.done ? load.error : null;
            }
        }

        /// <summary>
        /// Gives only 0 or 1 here, with 1 once the read succeeded, unlike Unity, which reports
        /// fractions as data arrives.
        /// </summary>
        public float downloadProgress { get { return load != null && load.done && load.error == null ? 1f : 0f; } }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new System.InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation();
            if (abortError != null) { operation.Done(); return operation; }
            load = WebLoad.Start(url);
            load.onDone = () =>
            {
                if (downloadHandler != null && load.error == null) downloadHandler.bytes = load.data;
                operation.Done();
            };
            return operation;
        }

        public void Abort()
        {
            if (load != null && load.done) return;
            abortError = "Request aborted";
            if (load != null) load.Cancel(abortError);
        }

        public void Dispose()
        {
            if (load != null && !load.done) Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Release();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return UnityWebRequest.Make(uri, new DownloadHandlerTexture()); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            string name = uri == null ? "" : Path.GetFileNameWithoutExtension(uri);
            return UnityWebRequest.Make(uri, new DownloadHandlerAudioClip { clipName = name });
        }
    }
}
