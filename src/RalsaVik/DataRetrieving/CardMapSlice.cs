/*
 * Loads one map tile image for a card map from up to three sources in turn: the local cache file,
 * a pre-rendered image at the slice URL, and a raster tile requested through Mapbox for the tile
 * id. Bytes from the web or Mapbox are written to the cache before use, and an assigning load
 * keeps only a smoothed texture from SmoothTextureProvider. States and the queueing of callers
 * during a download follow the other card media, but progress is coarse and Unload stops no
 * download.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Mapbox.Platform;
using Mapbox.Map;

namespace RalsaVik.DataRetrieving
{
    public class CardMapSlice
    {   
        private const string mapId = "mapbox://styles/example-user/MAPBOX_STYLE_ID";

        // Map Tiles
        public CanonicalTileId MapTile { get; private set; }

        // Availability
        public ContentAvailability Availability { get; private set; }

        // Assigned data
        public Texture FilteredTex { get; private set; }

        // Url data
        public Uri URI { get; private set; }
        public string FileName { get; private set; }

        public CardMapSlice(CanonicalTileId tile, string url)
        {
            this.MapTile = tile;
            this.URI = new Uri(url);
            // E.g. a URL path ending in card_map2.png gives that name, which is the cache key.
            this.FileName = Path.GetFileName(this.URI.LocalPath);
            this.Availability = ContentAvailability.Missing;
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
            return this.Availability == ContentAvailability.Cached || this.Availability == ContentAvailability.Assigned;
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
        }

        /* 
         * Check if the file is cached. This result is cached on first answer for performance issues .
         */
        bool _cached = false;
        public bool IsCached()
        {
            if (!_cached) _cached = Cacher.IsCached(CachedFile);
            return _cached;
        }

        public float Progress()
        {
            // No byte progress is tracked, so a running download counts as half done.
            if (this.Availability == ContentAvailability.Downloading) {
                return 0.5f;
            }
            if (this.Availability == ContentAvailability.Cached || this.Availability == ContentAvailability.Assigned) {
                return 1;
            }
            return 0;
        }

        // Loads asked for while a download runs; they are called back when it ends.
        Action<CardMapSlice> waiting;

        public void Load(bool assigning, Action<CardMapSlice> OnProcessed)
        {
            // For cache-only loads an existing file is enough, so nothing is fetched; a texture
            // already in memory stays Assigned.
            if (!assigning && IsCached()) {
                // A slice already holding FilteredTex stays Assigned; otherwise it becomes Cached.
                if (this.Availability != ContentAvailability.Assigned) this.Availability = ContentAvailability.Cached;
                OnProcessed?.Invoke(this);
                return;
            }

            // This load's callback, then those of the loads asked for while it ran.
            Action<CardMapSlice> processed = OnProcessed;
            // The first load to finish also runs the queued callbacks, clearing waiting first so
            // new loads queue afresh.
            OnProcessed = s => { processed?.Invoke(s); Action<CardMapSlice> next = waiting; waiting = null; next?.Invoke(s); };

            // Get the Texture Downloader
            Fetcher.FetcherDelegate onSuccess = (UnityWebRequest request) =>
            {
                if (request == null) {
                    Debug.LogError("LoadTexture() null request!");
                    return;
                }
                // The texture is decoded here from whichever request succeeded, the cache read or
                // the web download.
                if (assigning) {
                    AssignTexture(request); 
                } else {
                    // Only the server download gets here without assigning; its file is cached.
                    this.Availability = ContentAvailability.Cached;
                }
                OnProcessed?.Invoke(this);
                // Disposed after the callback whether or not a texture was assigned.
                request.Dispose();
            };

            Fetcher.FetcherDelegate onFailure = (UnityWebRequest request) =>
            {              
                // Reached from a failed cache read, or with a null request from the Mapbox
                // fallback; a failed web fetch goes to Mapbox instead.
                this.Availability = ContentAvailability.Failed;
                OnProcessed?.Invoke(this);    
            };

            Action GetFromMapbox = () => {
                DownloadFromMapbox(this.MapTile, CachedFile, (byte[] data) => {
                    // DownloadFromMapbox has already cached the bytes, so an assigning load reads
                    // them back as a texture, while a cache-only load reports at once.
                    if (data != null && assigning) {
                        Fetcher.Fetch(CachedFile, onSuccess, onFailure, Fetcher.URIType.LocalCache, Fetcher.ContentType.Texture);
                    } else if (data != null) {
                        OnProcessed?.Invoke(this);
                    } else {       
                        // The failure handler ignores its argument, so null is passed.
                        onFailure?.Invoke(null);         
                    }
                });
            };

            // Already in memory: report at once. While Downloading, the call is called back when
            // the running download ends.
            if (this.Availability == ContentAvailability.Assigned) {
                 OnProcessed?.Invoke(this);
            }  else if (this.Availability == ContentAvailability.Downloading) {
                 waiting += processed;
            }  else {
                if (!IsCached()) {
                    // With the file cached the state is left as it is during the local read, so a
                    // second caller starts its own fetch instead of queueing.
                    this.Availability = ContentAvailability.Downloading;
                }
                // Asks the disk directly, not the kept IsCached answer.
                if (Cacher.IsCached(CachedFile)) {
                    Fetcher.Fetch(CachedFile, onSuccess, onFailure, Fetcher.URIType.LocalCache, Fetcher.ContentType.Texture);
                } else {
                    Fetcher.Fetch(CachedURL, (UnityWebRequest request) => {
                        // Written before decoding, with any existing file kept, so the cache holds
                        // the image even if assigning fails.
                        Cacher.WriteInCache(CachedFile, request.downloadHandler.data, false);
                        onSuccess(request);
                    }, (UnityWebRequest request) => {
                        GetFromMapbox(); // Failed retrieve image from server, try mapbox
                    }, Fetcher.URIType.Web, Fetcher.ContentType.Texture);
                }       
            }
        }

        public void DownloadFromMapbox(CanonicalTileId tile, string localPath, Action<byte[]> OnCompleted)
        {
            // A Mapbox error below resets this to Missing, not Failed, and hands null to the
            // callback.
            this.Availability = ContentAvailability.Downloading;
            Mapbox.Unity.MapboxAccess fs = Mapbox.Unity.MapboxAccess.Instance;
            RasterTile rasterTile;
            if (mapId.StartsWith("mapbox://", StringComparison.Ordinal))
            {        
                rasterTile = new RasterTile();             
            }
            else
            {
                rasterTile = new ClassicRasterTile();
            }
            // The callback runs when the tile request ends; HasError decides between caching the
            // data and reporting null.
            rasterTile.Initialize(fs, tile, mapId , () =>
            {
                if (!rasterTile.HasError) {
                    // Overwrite is true here, so the Mapbox data replaces any file of the same
                    // name.
                    Cacher.WriteInCache(localPath, rasterTile.Data, true);
                    this.Availability = ContentAvailability.Cached;
                    OnCompleted?.Invoke(rasterTile.Data);
                } else {
                    this.Availability = ContentAvailability.Missing;
                    OnCompleted?.Invoke(null);
                }
            });
        }

        /*
        * Assigns the texture from the downloadhandler of the request.
        */
        private void AssignTexture(UnityWebRequest request) {
            Texture2D tex = ((DownloadHandlerTexture) request.downloadHandler).texture;
            if(tex != null) {
                FilteredTex = RalsaVik.Viewer.SmoothTextureProvider.Instance.SmoothTexture(tex);
                // Only the smoothed copy is kept.
                UnityEngine.Object.Destroy(tex);
                this.Availability = ContentAvailability.Assigned;
                if (OnUpdated != null) OnUpdated(this);
            } else {
                // On a null texture the state stays as it was and no smoothed copy is made.
                Debug.LogError("AssignTexture() null texture for request: " + request.url);
            }
        }

        public Action<CardMapSlice> OnUpdated;

        /// <summary>
        /// No fetch is stopped here, so a download still running finishes later and its callbacks
        /// can set the state and texture again.
        /// </summary>
        public void Unload()
        {
            if (this.FilteredTex != null) {        
                RalsaVik.Viewer.SmoothTextureProvider.Instance.Unload(FilteredTex as RenderTexture);
                this.FilteredTex = null;
            }

            // State falls back to what the disk holds: Cached if the file exists, Missing
            // otherwise.
            if (IsCached()) {
                _cached = true;
                this.Availability = ContentAvailability.Cached;
            } else {
                this.Availability = ContentAvailability.Missing;
            }
        }
    }
}
