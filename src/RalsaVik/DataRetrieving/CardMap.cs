/*
 * Covers a card's location with a 2x2 block of map tiles, each loaded as a CardMapSlice. The
 * constructor picks the four tile ids with Envelope, names each slice's file after the card image
 * with a _map0 to _map3 suffix, and subscribes CheckUpdated to every slice so the map's OnUpdated
 * fires once all four hold textures. State, cache check and progress are all derived from the
 * slices, and Load runs them one after another.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Mapbox.Map;
using Mapbox.Utils;

namespace RalsaVik.DataRetrieving
{
    public class CardMap
    {
        private const string mapBaseUrl = "https://assets.vrviewer.example/maps/";

        // Map Tiles
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public int Zoom { get; private set; }

        // Map Tiles displacement
        public Vector2 Displacement { get; private set; }

        // Availability
        public ContentAvailability Availability {
            // Starts at Assigned and keeps the lowest slice state by enum order, so the map is
            // Assigned only when all four slices are.
            get {
                ContentAvailability lowestAvailability = ContentAvailability.Assigned; 
                for(int i= 0; i< 4; i++){
                    if (lowestAvailability > MapSlices[i].Availability) {
                        lowestAvailability = MapSlices[i].Availability;
                    }
                }
                return lowestAvailability;
            }
        }

        // Maps
        public CardMapSlice[] MapSlices { get; private set; }

        public Action<CardMap> OnUpdated;

        /// <summary>
        /// A slice update while others are still loading is ignored; the map event fires only when
        /// all four are Assigned.
        /// </summary>
        private void CheckUpdated(CardMapSlice slice) {
            if (this.Availability == ContentAvailability.Assigned) {
                OnUpdated?.Invoke(this);
            }
        }

        public CardMap(Card.jsonConfig c)
        {
            this.Latitude = c.mapLat;
            this.Longitude = c.mapLong;
            this.Zoom = c.mapZoom;

            // E.g. a link ending in card.jpg gives .jpg and card.jpg, so slice 2 is named
            // card_map2.png.
            string oldExt= Path.GetExtension(c.imgLink);
            string name= Path.GetFileName(c.imgLink);
            MapSlices = new CardMapSlice[4];
            // Envelope returns the tiles as top-left, top-right, bottom-left, bottom-right, so the
            // slice index follows that layout.
            CanonicalTileId[] tiles= Envelope(this.Latitude, this.Longitude, this.Zoom);
            for(int i= 0; i< 4; i++){
                string newName= name.Replace(oldExt, "_map" + i + ".png");
                MapSlices[i] = new CardMapSlice(tiles[i], mapBaseUrl + newName);
            }

            for(int next= 0; next< 4; next++) {
                MapSlices[next].OnUpdated += CheckUpdated;            
            }
        }

        public bool IsAvailable() {
            return Availability == ContentAvailability.Cached || Availability == ContentAvailability.Assigned;
        }

        public void UpdateAvailability()
        {
            for(int i= 0; i< 4; i++){
                MapSlices[i].UpdateAvailability();
            }
        }

        /* 
        * Check if the file is cached. This result is cached on first answer for performance issues .
        */
        bool _cached = false;
        public bool IsCached()
        {
            // A false answer is asked again on the next call; only a true one is kept.
            if (!_cached) {
                bool allCached = true;
                for (int i= 0; i< 4; i++) {
                    allCached &= MapSlices[i].IsCached();
                }
                _cached = allCached;
            }
            return _cached;
        }

        public float Progress() {
            float avProgress= 0;
            for(int i= 0; i< 4; i++) {           
                avProgress += MapSlices[i].Progress();
            }
            // Each slice weighs a quarter, e.g. slice progress of 1, 1, 0.5 and 0 gives 0.625.
            return avProgress / 4f;
        }

        /* Loads the map. */
        public void Load(bool assigning, Action<CardMap> OnProcessed) {
            LoadRecursively(0, assigning, OnProcessed);
        }

        /* Load recursively each one of the 4 slices until all are loaded */
        private void LoadRecursively(int i, bool assigning, Action<CardMap> OnProcessed) {
            // A failed slice still calls back, so the remaining slices load and the map callback
            // runs after the fourth.
            if (i >= 4) {
                OnProcessed?.Invoke(this);
            } else {
                MapSlices[i].Load(assigning, (CardMapSlice s) => {
                    LoadRecursively(i+1, assigning, OnProcessed);
                });
            }
        }

        private CanonicalTileId[] Envelope(double latitude, double longitude, int zoom) {
            Vector2d vector2d = new Vector2d( latitude, longitude );
            // The tile containing the point at this zoom; it and its neighbours are the candidates
            // for the block.
            UnwrappedTileId tileCover = TileCover.CoordinateToTileId( vector2d, zoom );

            CanonicalTileId tileCenter = tileCover.Canonical;
            Vector2d locationCenter = tileCenter.ToVector2d();
            Vector2d locationSouth = tileCover.South.Canonical.ToVector2d();
            Vector2d locationSouthEast = tileCover.SouthEast.Canonical.ToVector2d();
            Vector2d locationEast = tileCover.East.Canonical.ToVector2d();

            // Squared distances from the point to the locations of the center tile and its south,
            // southeast and east neighbours; the nearest decides which block is built.
            double distanceToCenter = (vector2d - locationCenter).sqrMagnitude;
            double distanceToSouth = (vector2d - locationSouth).sqrMagnitude;
            double distanceToSouthEast = (vector2d - locationSouthEast).sqrMagnitude;
            double distanceToEast = (vector2d - locationEast).sqrMagnitude;

            // Where the point lies between the center tile and its east neighbour as a fraction,
            // e.g. 0.3 of the way across.
            double distanceToEastX = (vector2d.y - locationCenter.y) / (locationEast.y - locationCenter.y);
            double distanceToSouthY = (vector2d.x - locationCenter.x) / (locationSouth.x - locationCenter.x);

            // Shifts the fraction by half a tile into the block's frame: 0.3 becomes 0.8 and 0.7
            // becomes 0.2.
            if (distanceToEastX <= 0.5) distanceToEastX += 0.5;
            else distanceToEastX -= 0.5;
            if (distanceToSouthY <= 0.5) distanceToSouthY += 0.5;
            else distanceToSouthY -= 0.5;

            this.Displacement = new Vector2((float) distanceToEastX, (float) distanceToSouthY);

            CanonicalTileId[] tileIds = new CanonicalTileId[4];
            // Ties go to the first branch in the order center, south, southeast, east.
            if (distanceToCenter <= distanceToSouth && distanceToCenter <= distanceToSouthEast && distanceToCenter <= distanceToEast) {
                tileIds[0] = tileCover.NorthWest.Canonical;
                tileIds[1] = tileCover.North.Canonical;
                tileIds[2] = tileCover.West.Canonical;
                tileIds[3] = tileCenter;
            } else if (distanceToSouth <= distanceToCenter && distanceToSouth <= distanceToSouthEast && distanceToSouth <= distanceToEast) {
                tileIds[0] = tileCover.West.Canonical;
                tileIds[1] = tileCenter;
                tileIds[2] = tileCover.SouthWest.Canonical;
                tileIds[3] = tileCover.South.Canonical;
            } else if (distanceToSouthEast <= distanceToCenter && distanceToSouthEast <= distanceToSouth && distanceToSouthEast <= distanceToEast) {
                tileIds[0] = tileCenter;
                tileIds[1] = tileCover.East.Canonical;
                tileIds[2] = tileCover.South.Canonical;
                tileIds[3] = tileCover.SouthEast.Canonical;
            } else {
                // Fallback branch, taken when none of the three above matched, such as when the
                // east neighbour is nearest.
                tileIds[0] = tileCover.North.Canonical;
                tileIds[1] = tileCover.NorthEast.Canonical;
                tileIds[2] = tileCenter;
                tileIds[3] = tileCover.East.Canonical;
            }

            return tileIds;
        }

        public void Unload()
        {
            for (int i = 0; i < 4; i++) {
                MapSlices[i].Unload();
            }
        }
    }
}
