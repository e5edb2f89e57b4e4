using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace RalsaVik.DataRetrieving
{
    /// <summary>
    /// Narration clip for a card; Availability moves between Missing, Downloading, Cached, Assigned
    /// and Failed.
    /// </summary>
    public class CardAudio
    {
        // Availability
        public ContentAvailability Availability { get; private set; }

        // Assigned data
        public AudioClip Clip { get; private set; }

        // Url data
        public Uri URI { get; private set; }
        public string FileName { get; private set; }

        public CardAudio(Card.jsonConfig c)
        {
            // Throws if audioLink is not an absolute URI, which aborts building the whole Card.
            this.URI = new Uri(c.audioLink);
            this.FileName = Path.GetFileName(this.URI.LocalPath);
            this.Availability = ContentAvailability.Missing;
        }

        /*
         * Return the name of the audio file name.
         * Ex: AudioClip_0_4.mp3
         */
        public string CachedFile
        {
            get
            {
                return this.FileName != null && this.FileName != string.Empty ? this.FileName : null;
            }
        }

        /*
         * Return the full url of the audio file.
         */
        public string CachedURL
        {
            get
            {
                return this.URI != null ? this.URI.AbsoluteUri : null;
            }
        }

        public bool IsAvailable()
        {
            return Availability == ContentAvailability.Cached || Availability == ContentAvailability.Assigned;
        }

        /*
         * Checks if the file is in local cache folder.
         */
        public void UpdateAvailability()
        {
            if (this.IsCached()) {
                this.Availability = ContentAvailability.Cached;
            }  else if (this.Availability != ContentAvailability.Downloading) {
                this.Availability = ContentAvailability.Missing;
            }
            
            // A loaded clip takes priority over the cache state.
            if (this.Clip != null) {
                this.Availability = ContentAvailability.Assigned;
            }
        }

        /* 
         * Check if the file is cached. This result is cached on first answer for performance issues .
         */
        bool _cached = false;

        public bool IsCached()
        {
            // Only a positive answer is remembered, so a missing file is re-checked on each call,
            // while a file later deleted by CleanCache still reads as cached.
            if (!_cached) _cached = Cacher.IsCached(CachedFile);
            return _cached;
        }

        public float Progress()
        {
            if (this.Availability == ContentAvailability.Downloading && holderFetcher != null) {
                return holderFetcher.Progress;
            }
            if (this.Availability == ContentAvailability.Cached || this.Availability == ContentAvailability.Assigned) {
                return 1;
            }
            return 0;
        }

        // Fetcher for audio loading
        Fetcher holderFetcher;
        // Loads asked for while a download runs; they are called back when it ends.
        Action<CardAudio> waiting;

        public void Load(bool assigning, Action<CardAudio> OnProcessed)
        {
            // For cache-only loads an existing file is enough, so nothing is fetched.
            if (!assigning && IsCached()) {
                    this.Availability = ContentAvailability.Cached;
                    OnProcessed?.Invoke(this);
                    return;
            }

             // This load's callback, then those of the loads asked for while it ran.
             Action<CardAudio> processed = OnProcessed;
             OnProcessed = a => { processed?.Invoke(a); Action<CardAudio> next = waiting; waiting = null; next?.Invoke(a); };

             // Get the Audio Downloader
             Fetcher.FetcherDelegate normalRequest = (UnityWebRequest request) =>
             {
                 if (request == null) {
                     Debug.LogError("LoadTexture() null request!");
                     return;
                 }
                if (assigning) {
                     AssignAudio(request); 
                 }
                 // The URL matches only when the fetch came from the web, so a cache read is not
                 // written back over itself.
                 if (request.url == CachedURL) {
                     Cacher.WriteInCache(CachedFile, request.downloadHandler.data, false);
                     // A clip just assigned stays Assigned.
                     if (this.Availability != ContentAvailability.Assigned) this.Availability = ContentAvailability.Cached;
                 }
                OnProcessed?.Invoke(this);
                 // When assigning, the request is kept alive because the clip came from its
                 // handler.
                 if (!assigning) {
                     request.Dispose();
                 }               
             };
 
             Fetcher.FetcherDelegate errorRequest = (UnityWebRequest request) =>
             {              
                 this.Availability = ContentAvailability.Failed;
                 OnProcessed?.Invoke(this);    
             };
 
             // Already in memory: report at once. While Downloading, the call is called back when
             // the running download ends.
             if (this.Availability == ContentAvailability.Assigned) {
                 OnProcessed?.Invoke(this);
             }  else if (this.Availability == ContentAvailability.Downloading) {
                 waiting += processed;
             }  else {
                 // A cached file is read locally, so the state stays as is rather than showing a
                 // download.
                 if (!IsCached()) {
                     this.Availability = ContentAvailability.Downloading;
                 }
                 this.holderFetcher = Fetcher.FetchLocalFirst(CachedURL, CachedFile, normalRequest, errorRequest, Fetcher.ContentType.AudioClip);
             }           
        }

        /*
        * Assigns the audio clip from the downloadhandler of the request.
        */
        private void AssignAudio(UnityWebRequest request)
        {
            this.Clip = DownloadHandlerAudioClip.GetContent(request);
            if (this.Clip != null) {
                this.Availability = ContentAvailability.Assigned;
                OnUpdated?.Invoke(this);
            } else {
                this.Availability = ContentAvailability.Failed;
                OnUpdated?.Invoke(this);
            }
        }

        public Action<CardAudio> OnUpdated;

        public void Unload()
        {
            if (this.holderFetcher != null) {
                this.holderFetcher.Abort();
            }
            if (this.Clip != null) {              
                UnityEngine.Object.Destroy(this.Clip);
                this.Clip = null;
            }

            // Re-checks the disk, so a file deleted meanwhile is reported Missing.
            if (IsCached()) {
                _cached = true;
                this.Availability = ContentAvailability.Cached;
            } else {
                this.Availability = ContentAvailability.Missing;
            }
        }
    }
}
