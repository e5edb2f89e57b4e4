/*
 * Declares how requests are issued and cancelled, and how tile data is cached per map id and tile
 * id.
 */
namespace Mapbox.Platform {
    public interface IAsyncRequest {
        bool IsCompleted { get; }
        void Cancel();
    }

    public interface IFileSource {
        /// <summary>
        /// Timeout defaults to 10 and tile id and map id are optional; the result arrives through
        /// the callback, and the returned request allows polling or cancelling.
        /// </summary>
        IAsyncRequest Request(string uri, System.Action<Response> callback, int timeout = 10, Mapbox.Map.CanonicalTileId tileId = default(Mapbox.Map.CanonicalTileId), string mapId = null);
    }

    public interface IResource {
        string GetUrl();
    }
}

namespace Mapbox.Platform.Cache {
    public interface ICache {
        uint MaxCacheSize { get; }
        void Add(string mapId, Mapbox.Map.CanonicalTileId tileId, byte[] data);
        byte[] Get(string mapId, Mapbox.Map.CanonicalTileId tileId);
        void Clear();
        void Clear(string mapId);
    }
}
