// Stand-in for the Mapbox SDK's access point and responses (Mapbox.Unity.MapboxAccess,
// Mapbox.Platform.Response): requests go through UnityWebRequest, so tiles come from the content
// server's replacement folder.
using System;
using System.Collections;
using Mapbox.Map;
using Mapbox.Platform;
using UnityEngine;
using UnityEngine.Networking;

namespace Mapbox.Platform
{
    public class Response
    {
        public byte[] Data;
        /// <summary>Null when the request succeeded.</summary>
        public string Error;
        public bool HasError { get { return Error != null; } }
    }
}

namespace Mapbox.Unity
{
    public class MapboxAccess : IFileSource
    {
        static MapboxAccess instance;
        public static MapboxAccess Instance { get { return instance ?? (instance = new MapboxAccess()); } }

        // Runs the requests' coroutines; lives across scene loads.
        sealed class Driver : MonoBehaviour { }
        Driver driver;

        sealed class WebRequest : IAsyncRequest
        {
            UnityWebRequest www;
            bool cancelled;
            public bool IsCompleted { get; private set; }

            public IEnumerator Run(string uri, Action<Response> callback)
            {
                using (www = UnityWebRequest.Get(uri))
                {
                    yield return www.SendWebRequest();
                    if (cancelled) yield break;
                    Response response = new Response();
                    if (string.IsNullOrEmpty(www.error)) response.Data = www.downloadHandler.data;
                    else response.Error = www.error;
                    IsCompleted = true;
                    callback?.Invoke(response);
                }
            }

            public void Cancel()
            {
                if (IsCompleted || cancelled) return;
                cancelled = true;
                IsCompleted = true;
                www?.Abort();
            }
        }

        /// <summary>
        /// This stub ignores timeout, tileId and mapId, caches nothing and sends the URI as given,
        /// whereas the real access point adds its access token and can answer from a tile cache.
        /// </summary>
        public IAsyncRequest Request(string uri, Action<Response> callback, int timeout = 10, CanonicalTileId tileId = default(CanonicalTileId), string mapId = null)
        {
            if (driver == null)
            {
                GameObject go = new GameObject("MapboxAccess");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<Driver>();
            }
            WebRequest request = new WebRequest();
            driver.StartCoroutine(request.Run(uri, callback));
            return request;
        }
    }
}
