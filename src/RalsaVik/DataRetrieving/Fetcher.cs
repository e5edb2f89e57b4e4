using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace RalsaVik.DataRetrieving
{
    /// <summary>
    /// Provides a simplified interface to fetch data from
    /// either a server, local storage, or local cache.
    /// </summary>
    public class Fetcher
    {
        /// <summary>
        /// Expected content type used by UWR to return specific content.
        /// </summary>
        public enum ContentType { Generic, Texture, AudioClip }

        /// <summary>
        /// Differentiates between paths to fetch files.
        /// </summary>
        public enum URIType { Absolute, LocalCache, LocalStreamingAssets, Web }

		private static bool _allowDataNetwork;

		public static bool AllowDataNetwork
		{
			get { return _allowDataNetwork; }
			set
			{
				// Setting the same value again raises no event.
				if (_allowDataNetwork != value)
				{
					_allowDataNetwork = value;
					// Sends the combined CanConnect value, not the new setting alone, only if it differs
					// from the last one reported, and keeps it as that, so the checker routine does not
					// report it again.
					if (couldConnect != CanConnect)
					{
						couldConnect = CanConnect;
						if (OnCanConnectChanged != null)
							OnCanConnectChanged(CanConnect);
					}
				}
			}
		}

		/// <summary>
		/// Called when the ability to connect changes: by the checker routine once per second, by
		/// AllowDataNetwork, or by FetchLocalFirst when it finds it can't connect.
		/// </summary>
		public static Action<bool> OnCanConnectChanged;

        /// <summary>
        /// Represents a function that is called after success or failure.
        /// </summary>
        /// <param name="request">Request.</param>
        public delegate void FetcherDelegate(UnityWebRequest request);

        /// <summary>
        /// Gets a value indicating whether this fetcher already had said it could fetch from the web.
        /// </summary>
        public static bool CanConnect
        {
            get
            {
                // Wi-Fi or LAN always counts. Carrier data counts only if the user allows it; &&
                // binds tighter than ||.
                return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork  || 
                    AllowDataNetwork && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
            }
        }

        /// <summary>
        /// Gets the progress of the currently downloading request, if any.
        /// </summary>
        /// <value>The progress.</value>
        public float Progress
        {
            get { return request != null ? request.downloadProgress : 0; }
        }

        public bool IsBusy { get; private set; }

        static Coroutine connectionRoutine;
        /// <summary>
        /// Starts false, so the first check raises the event if a connection already exists.
        /// </summary>
        static bool couldConnect = false;
        static WaitForSeconds wait = new WaitForSeconds(1);
        
        UnityWebRequest request;

		/// <summary>
		/// Starts the checking routine allowing to be notified when a connection has been found or lost.
        /// The app should call this method when needed, not at startup.
		/// </summary>
		public static void StartConnectionRoutine()
        {
            // Only one checker routine runs, however many times this is called.
            if (connectionRoutine == null)
                connectionRoutine = CoroutineRunner.Run(NetworkCheckerRoutine());
        }

		/// <summary>
		/// Stops the checking routine. 
		/// When coming back into the application, the routine must be restarted by the app.
		/// </summary>
		public static void StopConnectionRoutine()
        {
            if (connectionRoutine != null)
            {
                CoroutineRunner.Instance.StopCoroutine(connectionRoutine);
                // Cleared so StartConnectionRoutine can start a new routine later.
                connectionRoutine = null;
            }
        }

		private Fetcher(string url, FetcherDelegate success, FetcherDelegate failure, URIType type, ContentType contentType = ContentType.Generic)
        {
            url = FormatURI(url, type);
            CoroutineRunner.Instance.StartCoroutine(AsyncFetch(url, success, failure, contentType));
        }

        /// <summary>
        /// Notifies about internet connection changes.
        /// </summary>
        /// <returns>A routine to be executed by CoroutineRunner.Run or __app.StartCoroutine only.</returns>
		static IEnumerator NetworkCheckerRoutine()
        {
            do
            {
                bool canConnect = CanConnect;
                if (canConnect != couldConnect && OnCanConnectChanged != null)
                    OnCanConnectChanged(canConnect);
                couldConnect = canConnect;
                yield return wait;
            }
            while (true);
        }

        /// <summary>
        /// Checks if the requested URI is available on local storage, then tries from the server.
        /// </summary>
        /// <returns>A UWR-like class that let you fetch data from any URI then disposes itself.</returns>
        /// <param name="webURI">Remote URI.</param>
        /// <param name="localURI">Local URI (absolute).</param>
        /// <param name="success">Success closure.</param>
        /// <param name="failure">Failure closure.</param>
        /// <param name="contentType">Expected content type.</param>
        public static Fetcher FetchLocalFirst(string webURI, string localURI, FetcherDelegate success, FetcherDelegate failure, ContentType contentType = ContentType.Generic)
        {
            // something is in local bundle cache
            if (Cacher.IsCached(localURI))
            {
                return new Fetcher(localURI, success, failure, URIType.LocalCache, contentType);
            }
            // connecting to the server only if permitted by user settings
            if (CanConnect)
            {
                return new Fetcher(webURI, success, failure, URIType.Web, contentType);
            }
            // An outage seen here before the checker routine saw it is reported at once, so a running
            // download stops as when the routine reports it.
            if (couldConnect)
            {
                couldConnect = false;
                if (OnCanConnectChanged != null)
                    OnCanConnectChanged(false);
            }
            // Fails at once with a null request, so failure handlers must accept null. No Fetcher
            // is returned.
            failure(null);
            return null;
        }

        /// <summary>
        /// Fetches the specified URL, type defines wheter its an absolute local path or a remote one.
        /// </summary>
        public static Fetcher Fetch(string url, FetcherDelegate success, FetcherDelegate failure, URIType type, ContentType contentType = ContentType.Generic)
        {
            return new Fetcher(url, success, failure, type, contentType);
        }
            
        IEnumerator AsyncFetch(string url, FetcherDelegate success, FetcherDelegate failure, ContentType contentType)
        {
            IsBusy = true;
            HUD.Log("Fetcher:Fetch looking for " + url, false);

            // server
            request = contentType == ContentType.AudioClip ? UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS) 
                : contentType == ContentType.Texture ? UnityWebRequestTexture.GetTexture(url)
                : UnityWebRequest.Get(url);

            // Disposing the request also frees its download handler, so data must be read inside
            // the callbacks.
            request.disposeDownloadHandlerOnDispose = true;

            yield return request.SendWebRequest();

            if (string.IsNullOrEmpty(request.error))
            {
                // One more frame before success, so objects that hold the data are in place first.
                yield return null; // we give a full context frame to container data structures
                IsBusy = false;
                if (success != null)
                    success(request);
            }
            else
            {
                IsBusy = false;
                if (failure != null)
                    failure(request);
                // No failure handler keeps the request, so it is freed here, also after an Abort.
                // A successful request is left to its handler, which may keep its data.
                request.Dispose();
            }
            // Cleared so Progress returns 0 and Abort does nothing once finished.
            request = null;
        }

        /// <summary>
        /// Abort downloading operation if busy. The fetch then ends through its failure handler,
        /// which frees the request.
        /// </summary>
        public void Abort()
        {
            if (request != null)
            {
                request.Abort();
            }
        }

        /// <summary>
        /// Converts the scheme and appends the base path to the Uri.
        /// </summary>
		/// <param name="uri">Original URI.</param>
		/// <param name="type">Whether the URI is already absolute (server) or relative (local).</param>
		public static string FormatURI(string uri, URIType type)
        {
            if (type == URIType.LocalCache)
                return Cacher.LOCAL_PREFIX + Cacher.LOCAL_CACHE + uri;
            if (type == URIType.LocalStreamingAssets)
                return Cacher.STREAMINGASSETS_PREFIX + uri;
            return uri; // web
        }
    }
}
