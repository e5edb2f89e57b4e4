/*
 * Numbers used to read vector tiles, which are protocol buffer messages: geometry command ids,
 * field numbers of the feature, layer and tile messages, value field numbers and wire types;
 * GeomType names a feature's geometry.
 */
using System.ComponentModel;

namespace Mapbox.VectorTile.Contants {
    public enum Commands {
        MoveTo = 1,
        LineTo = 2,
        ClosePath = 7
    }

    public enum FeatureType {
        Id = 1,
        Tags = 2,
        Type = 3,
        Geometry = 4,
        Raster = 5
    }

    public enum LayerType {
        /// <summary>
        /// Version is field 15 while the other layer fields run 1 to 5, so declaration order is not
        /// numeric order.
        /// </summary>
        Version = 15,
        Name = 1,
        Features = 2,
        Keys = 3,
        Values = 4,
        Extent = 5
    }

    public enum TileType {
        Layers = 3
    }

    public enum ValueType {
        String = 1,
        Float = 2,
        Double = 3,
        Int = 4,
        UInt = 5,
        SInt = 6,
        Bool = 7
    }

    public enum WireTypes {
        VARINT = 0,
        FIXED64 = 1,
        BYTES = 2,
        /// <summary>
        /// Wire type 5 is the 32-bit fixed type; 99 is not a protobuf wire type and stands for an
        /// unknown one.
        /// </summary>
        FIXED32 = 5,
        UNDEFINED = 99
    }
}

namespace Mapbox.VectorTile.Geometry {
    public enum GeomType {
        UNKNOWN = 0,
        [Description("Point")]
        POINT = 1,
        [Description("LineString")]
        LINESTRING = 2,
        [Description("Polygon")]
        POLYGON = 3
    }
}
