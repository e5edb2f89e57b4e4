/*
 * Tracks one card's stereo image through the Missing, Downloading, Cached, Assigned and Failed
 * states and loads it with Fetcher.FetchLocalFirst, using the last segment of the config image
 * link as the cache file name. Load either only makes sure the file is on disk or also decodes it
 * into RawTex plus a smoothed FilteredTex; callers that ask while a download runs are queued and
 * called back when it ends. Unload frees both textures, unless Protect was called, and resets the
 * state from the disk. The border and crisp properties pass config values straight through.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace RalsaVik.DataRetrieving
{
    public class CardImage
    {
        /// <summary>
        /// Kept whole so the border properties can read it; Card passes in the same object it
        /// holds.
        /// </summary>
        public Card.jsonConfig config;

        // Availability
        public ContentAvailability Availability { get; private set; }

        // Assigned data
        public Texture RawTex { get; private set; }
        /// <summary>
        /// Made from RawTex by SmoothTextureProvider and released through that provider in Unload,
        /// not destroyed directly.
        /// </summary>
        public Texture FilteredTex { get; private set; }

        // Url data
        public Uri URI { get; private set; }
        public string FileName { get; private set; }
        public string Sha { get; private set; }

        public CardImage(Card.jsonConfig c)
        {
            this.config = c;
            // new Uri throws if imgLink is null or relative, so no image can be built without an
            // absolute link.
            this.URI = new Uri(c.imgLink);
            // LocalPath drops any query string, so a link whose path ends in /img/a.jpg gives
            // a.jpg, the name used as the cache key.
            this.FileName = Path.GetFileName(this.URI.LocalPath);
            this.Sha = Path.GetFileNameWithoutExtension(FileName);
            this.Availability = ContentAvailability.Missing;
            _protected = false;
        }
        public float frontLeftBorder
        {
            get
            {
                return config.uv_FLB;
            }
        }
        public float frontRightBorder
        {
            get
            {
                return config.uv_FRB;
            }
        }
        public float frontTopBorder
        {
            get
            {
                return config.uv_FTB;
            }
        }
        public float frontBottomBorder
        {
            get
            {
                return config.uv_FBB;
            }
        }
        public float frontLeftCenter
        {
            get
            {
                return config.uv_FLC;
            }
        }

        public float frontRightCenter
        {
            get
            {
                return config.uv_FRC;
            }
        }

        public float backTop
        {
            get
            {
                return config.uv_BT;
            }
        }
        public float backBottom
        {
            get
            {
                return config.uv_BB;
            }
        }
        public float backLeft
        {
            get
            {
                return config.uv_BL;
            }
        }
        public float backRight
        {
            get
            {
                return config.uv_BR;
            }
        }

        public float frontTop
        {
            get
            {
                return config.uv_FT;
            }
        }
        public float frontBottom
        {
            get
            {
                return config.uv_FB;
            }
        }
        public float frontLeft
        {
            get
            {
                return config.uv_FL;
            }
        }
        public float frontRight
        {
            get
            {
                return config.uv_FR;
            }
        }

        public bool crisp
        {
            get
            {
                return config.crisp;
            }
        }

        /*
         * Return the name of the image file name.
         * Ex: image.jpg
         */
        public string CachedFile
        {
            get
            {
                return this.FileName != null && this.FileName != string.Empty ? this.FileName : null;
            }
        }

        /*
         * Return the full url of the image file.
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

        bool _protected;
        public void Protect() {
            _protected = true;
        }

        /*
         * Checks if the file is in local cache folder.
         */
        public void UpdateAvailability()
        {
            // Order matters: a cache file beats Downloading, and a loaded RawTex then overrides
            // both, so Downloading survives only while no file exists and no texture is loaded.
            if (this.IsCached())
            {
                this.Availability = ContentAvailability.Cached;
            } else if (this.Availability != ContentAvailability.Downloading) {
                this.Availability = ContentAvailability.Missing;
            }

            if (this.RawTex != null) {
                this.Availability = ContentAvailability.Assigned;
            }
        }

        /* 
         * Check if the file is cached. This result is cached on first answer for performance issues .
         */
        bool _cached = false;
        /// <summary>
        /// Once true the answer is kept for this object and the disk is not checked again.
        /// </summary>
        public bool IsCached()
        {
            if (!_cached) _cached = Cacher.IsCached(CachedFile);
            return _cached;
        }

        public float Progress()
        {
            // During a download the fetcher's own fraction is reported; Missing and Failed give 0.
            if (this.Availability == ContentAvailability.Downloading && holderFetcher != null) {
                return holderFetcher.Progress;
            }
            if (this.Availability == ContentAvailability.Cached || this.Availability == ContentAvailability.Assigned) {
                return 1;
            }
            return 0;
        }

        // Fetcher for texture loading
        Fetcher holderFetcher;
        // Loads asked for while a download runs; they are called back when it ends.
        Action<CardImage> waiting;

        public void Load(bool assigning, Action<CardImage> OnProcessed){

            // A cache-only load needs nothing more when the file exists, so it returns as Cached
            // with no fetch.
            if (!assigning && IsCached()) {
                this.Availability = ContentAvailability.Cached;
                OnProcessed?.Invoke(this);
                return;
            }

            // This load's callback, then those of the loads asked for while it ran.
            Action<CardImage> processed = OnProcessed;
            // The first load to finish also runs the queued callbacks; waiting is cleared before
            // they run, so a callback that starts a new Load queues afresh.
            OnProcessed = i => { processed?.Invoke(i); Action<CardImage> next = waiting; waiting = null; next?.Invoke(i); };

            // Get the Texture Downloader
            Fetcher.FetcherDelegate normalRequest = (UnityWebRequest request) =>
            {
                if (request == null) {
                    Debug.LogError("LoadTexture() null request!");
                    return;
                }
                if (assigning) {
                    // Runs before the cache write so that the state check below sees Assigned and
                    // keeps it.
                    AssignTexture(request); 
                } 
                // Only a request for the web URL writes the bytes to disk, and an existing file of
                // that name is kept.
                if (request.url == CachedURL) {
                    Cacher.WriteInCache(CachedFile, request.downloadHandler.data, false);
                    // Textures just assigned stay Assigned.
                    if (this.Availability != ContentAvailability.Assigned) this.Availability = ContentAvailability.Cached;
                }
                OnProcessed?.Invoke(this);
                if (!assigning) {
                    // A cache-only load has no use for the decoded texture, so it is destroyed; an
                    // assigning load keeps it as RawTex and leaves the request undisposed.
                    UnityEngine.Object.Destroy(((DownloadHandlerTexture)request.downloadHandler).texture);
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
                // The caller's own callback is queued, not the wrapper, so it runs once when the
                // running load finishes.
                waiting += processed;
            }  else {
                if (!IsCached()) {
                    // With the file cached the state is left as it is during the local read, so a
                    // second caller then starts its own fetch instead of queueing.
                    this.Availability = ContentAvailability.Downloading;
                }
                // Kept for Progress and for Abort in Unload; each new fetch replaces it.
                this.holderFetcher = Fetcher.FetchLocalFirst(CachedURL, CachedFile, normalRequest, errorRequest, Fetcher.ContentType.Texture);
            }           
        }

        /*
        * Assigns the texture from the downloadhandler of the request.
        */
        private void AssignTexture(UnityWebRequest request) {
            RawTex = ((DownloadHandlerTexture) request.downloadHandler).texture;
            if(RawTex != null) {
                // RawTex is kept beside the smoothed copy, so Unload must release both.
                FilteredTex = RalsaVik.Viewer.SmoothTextureProvider.Instance.SmoothTexture(RawTex);
                this.Availability = ContentAvailability.Assigned;
                if (OnUpdated != null) OnUpdated(this);
            } else {
                // On a null texture the state is left alone, so Load marks it Cached if this was
                // the web request.
                Debug.LogError("AssignTexture() null texture for request: " + request.url);
            }
        }

        public Action<CardImage> OnUpdated;

        public void Unload()
        {
            if (this._protected) {
                return;
            }
            if (this.holderFetcher != null) {
                this.holderFetcher.Abort();
            }

            if (this.RawTex != null) {              
                UnityEngine.Object.Destroy(this.RawTex);
                this.RawTex = null;
            }
            if (this.FilteredTex != null) {        
                RalsaVik.Viewer.SmoothTextureProvider.Instance.Unload(FilteredTex as RenderTexture);
                this.FilteredTex = null;
            }

            // State falls back to what the disk holds, which also clears a Downloading state.
            if (IsCached()) {
                _cached = true;
                this.Availability = ContentAvailability.Cached;
            } else {
                this.Availability = ContentAvailability.Missing;
            }
        }
    }
}
