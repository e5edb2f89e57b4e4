/*
 * Enums for map matching request options, each member carrying its text form as a Description.
 */
using System.ComponentModel;

namespace Mapbox.MapMatching {
    [System.Flags]
    public enum Annotations {
        [Description("duration")]
        Duration = 0,
        [Description("distance")]
        Distance = 1,
        [Description("speed")]
        Speed = 2,
        [Description("congestion")]
        Congestion = 3
    }

    public enum Geometries {
        [Description("polyline")]
        Polyline = 0,
        [Description("polyline6")]
        Polyline6 = 1,
        [Description("geojson")]
        GeoJson = 2
    }

    public enum Overview {
        [Description("full")]
        Full = 0,
        [Description("simplified")]
        Simplified = 1,
        /// <summary>
        /// The text form of None is "false", not "none", so code that reads the Description gets
        /// "false".
        /// </summary>
        [Description("false")]
        None = 2
    }

    public enum Profile {
        /// <summary>
        /// Profile descriptions hold the whole path including the slash, e.g. MapboxDrivingTraffic
        /// gives "mapbox/driving-traffic".
        /// </summary>
        [Description("mapbox/driving")]
        MapboxDriving = 0,
        [Description("mapbox/driving-traffic")]
        MapboxDrivingTraffic = 1,
        [Description("mapbox/walking")]
        MapboxWalking = 2,
        [Description("mapbox/cycling")]
        MapboxCycling = 3
    }
}
