// Stand-in for the Mapbox SDK's tile math and raster tiles (Mapbox.Utils.Vector2d, Mapbox.Map):
// standard Web Mercator slippy-map tile numbering; tiles are fetched through an IFileSource.
using System;
using Mapbox.Platform;
using Mapbox.Utils;

namespace Mapbox.Utils
{
    public struct Vector2d
    {
        public double x, y;
        public Vector2d(double x, double y) { this.x = x; this.y = y; }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
        public double sqrMagnitude { get { return x * x + y * y; } }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}

namespace Mapbox.Map
{
    public struct CanonicalTileId
    {
        public readonly int Z, X, Y;
        public CanonicalTileId(int z, int x, int y) { Z = z; X = x; Y = y; }

        /// <summary>The tile's north-west corner as (latitude, longitude), in degrees.</summary>
        public Vector2d ToVector2d()
        {
            double n = Math.Pow(2, Z);
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * Y / n))) * 180 / Math.PI;
            return new Vector2d(lat, X / n * 360 - 180);
        }

        public override string ToString() { return Z + "/" + X + "/" + Y; }
    }

    /// <summary>A tile id whose X may run past either end of the world.</summary>
    public struct UnwrappedTileId
    {
        public readonly int Z, X, Y;
        public UnwrappedTileId(int z, int x, int y) { Z = z; X = x; Y = y; }

        public CanonicalTileId Canonical { get { int n = 1 << Z; return new CanonicalTileId(Z, ((X % n) + n) % n, Y); } }
        public UnwrappedTileId North { get { return new UnwrappedTileId(Z, X, Y - 1); } }
        public UnwrappedTileId South { get { return new UnwrappedTileId(Z, X, Y + 1); } }
        public UnwrappedTileId East { get { return new UnwrappedTileId(Z, X + 1, Y); } }
        public UnwrappedTileId West { get { return new UnwrappedTileId(Z, X - 1, Y); } }
        public UnwrappedTileId NorthEast { get { return new UnwrappedTileId(Z, X + 1, Y - 1); } }
        public UnwrappedTileId NorthWest { get { return new UnwrappedTileId(Z, X - 1, Y - 1); } }
        public UnwrappedTileId SouthEast { get { return new UnwrappedTileId(Z, X + 1, Y + 1); } }
        public UnwrappedTileId SouthWest { get { return new UnwrappedTileId(Z, X - 1, Y + 1); } }
        public override string ToString() { return Z + "/" + X + "/" + Y; }
    }

    public static class TileCover
    {
        /// <summary>The tile holding a point given as (latitude, longitude) in degrees.</summary>
        public static UnwrappedTileId CoordinateToTileId(Vector2d latLon, int zoom)
        {
            int n = 1 << zoom;
            double lat = latLon.x * Math.PI / 180;
            int x = (int)Math.Floor((latLon.y + 180) / 360 * n);
            int y = (int)Math.Floor((1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * n);
            return new UnwrappedTileId(zoom, x, Math.Max(0, Math.Min(n - 1, y)));
        }
    }

    /// <summary>A style's raster tile ("mapbox://styles/..." map ids).</summary>
    public class RasterTile
    {
        public byte[] Data { get; private set; }
        public bool HasError { get; private set; }

        protected virtual string TileUrl(CanonicalTileId id, string mapId)
        {
            string style = mapId.StartsWith("mapbox://", StringComparison.Ordinal) ? mapId.Substring("mapbox://".Length) : mapId;
            return "http://api.mapbox.example/" + style + "/" + id + ".png";
        }

        public void Initialize(IFileSource fileSource, CanonicalTileId tileId, string mapId, Action callback)
        {
            fileSource.Request(TileUrl(tileId, mapId), response =>
            {
                HasError = response.HasError;
                Data = response.HasError ? null : response.Data;
                callback?.Invoke();
            }, tileId: tileId, mapId: mapId);
        }
    }

    /// <summary>A classic (v4) map id's raster tile.</summary>
    public class ClassicRasterTile : RasterTile
    {
        protected override string TileUrl(CanonicalTileId id, string mapId)
        {
            return "http://api.mapbox.example/v4/" + mapId + "/" + id + ".png";
        }
    }
}
