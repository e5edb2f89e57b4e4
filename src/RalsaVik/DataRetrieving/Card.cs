using System;

namespace RalsaVik.DataRetrieving
{
    /// <summary>
    /// Groups the media of one card; StereoImage is always built, while Map and Narration stay null
    /// when the config has no data for them, and callers must handle that.
    /// </summary>
    public class Card
    {
        public CardImage StereoImage { get; private set; }
        public CardAudio Narration { get; private set; }
        public CardMap Map { get; private set; }

        public jsonConfig config;

        [Serializable]
        public class jsonConfig
        {
            public string title;
            public string mfr;
            public int mfrId;
            public string copy;
            public string imgLink;
            public float uv_FLB;
            public float uv_FRB;
            public float uv_FLC;
            public float uv_FRC;
            public float uv_FBB;
            public float uv_FTB;
            public float uv_FT;
            public float uv_FB;
            public float uv_FL;
            public float uv_FR;
            public float uv_BT;
            public float uv_BB;
            public float uv_BL;
            public float uv_BR;
            public float rating;
            public double mapLat;
            public double mapLong;
            public int mapZoom;
            public string mapLink;
            public string wikiLink;
            public string fbLink;
            public string instaLink;
            public float xOff;
            public float yOff;
            public bool crisp;
            public string audioLink;
        }

        public Card(jsonConfig c)
        {
            this.config = c;
            this.StereoImage = new CardImage(c);
            // A coordinate of exactly 0 on either axis counts as "no map", so a card on the
            // equator or the prime meridian gets no map.
            if (c.mapLat != 0 && c.mapLong != 0) {
                this.Map = new CardMap(c);
            }
            // The audioLink getter reads config, which is already set above, so this check sees the
            // config value.
            if (this.audioLink != null) {
                this.Narration = new CardAudio(c);
            }
        }

        public string mfr
        {
            get
            {
                return config.mfr;
            }
        }
        public int mfrId
        {
            get
            {
                return config.mfrId;
            }
        }

        public string mapLink
        {
            get
            {
                return config.mapLink;
            }
        }

        public string wikiLink
        {
            get
            {
                return config.wikiLink;
            }
        }

        public string audioLink
        {
            get
            {
                return config.audioLink;
            }
        }

        public string title
        {
            get
            {
                return config.title;
            }
        }

        public float xOff
        {
            get
            {
                return config.xOff;
            }
        }
        public float yOff
        {
            get
            {
                return config.yOff;
            }
        }

        public bool IsAvailable()
        {
            // Absent map or narration does not block availability; StereoImage is dereferenced
            // without a null check.
            return this.StereoImage.IsAvailable()&&(this.Map == null || this.Map.IsAvailable())&&(this.Narration == null || this.Narration.IsAvailable());
        }

        /* Checks the medias of the card (StereoImage, Map and Narration), then update its content availability */
        public void UpdateAvailability()
        {
            if (this.StereoImage != null) {
                this.StereoImage.UpdateAvailability();
            }

            if (this.Map != null) {
                this.Map.UpdateAvailability();
            }

            if (this.Narration != null) {
                this.Narration.UpdateAvailability();
            }
        }

        /* Pre-loads only the Narration of the card if available. */
        public void PreLoad(Action<Card> onProgressUpdate)
        {
            if (this.Narration != null) {
                // Loads into memory (true) so the clip is ready before the full Load runs.
                this.Narration.Load(true, (CardAudio audio) => { 
                    onProgressUpdate?.Invoke(this);
                });
            } else {
                onProgressUpdate?.Invoke(this);
            }
        }

        /* Loads the medias of the card (StereoImage, Narration and Map) and report the progress of the downloading. */
        public void Load(bool inMemory, Action<Card> onProgressUpdate)
        {
            ContentAvailability desiredAvailability = inMemory ? ContentAvailability.Assigned : ContentAvailability.Cached;
            // Declared before assignment so the lambda can refer to itself as the completion
            // callback of each media load.
            Action<ContentAvailability> OnPartUpdated = null;
            // Loads one media at a time in the order image, narration, map; each completion
            // re-enters here with the media's state until all reach the desired level, then
            // reports once. A media that ends Failed ends the call and is tried again only by a
            // later Load.
            OnPartUpdated = (ContentAvailability loaded) =>
            { 

                if (loaded == ContentAvailability.Failed) {
                    onProgressUpdate?.Invoke(this);
                } else if (this.StereoImage != null && this.StereoImage.Availability < desiredAvailability) {
                    StereoImage.Load(inMemory, (CardImage c) => { 
                        OnPartUpdated(c.Availability);
                    });
                } else if (this.Narration != null && this.Narration.Availability < desiredAvailability) {
                    Narration.Load(inMemory, (CardAudio c) => { 
                        OnPartUpdated(c.Availability);
                    });
                } else if (this.Map != null && this.Map.Availability < desiredAvailability) {
                    Map.Load(inMemory, (CardMap c) => { 
                        OnPartUpdated(c.Availability);
                    });
                } else {
                    onProgressUpdate?.Invoke(this);
                }               
            };
            OnPartUpdated(ContentAvailability.Missing);
        }

        /* Report the progress of the loading of the medias (StereoImage, Narration and Map), accordingly the completion of the load function. */
        public float Progress()
        {
            float progressAverage = 
                (this.StereoImage != null ? this.StereoImage.Progress() : 1) +
                (this.Narration != null ? this.Narration.Progress() : 1) +
                (this.Map != null ? this.Map.Progress() : 1);
            // Absent media count as complete, e.g. image 0.5 with no narration or map gives
            // (0.5+1+1)/3 ≈ 0.83.
            progressAverage /= 3;
            return progressAverage;
        }

        /* Unload the medias of the Card (texture &/or meshs) */
        public void Unload(bool force= false)
        {
            if (this.StereoImage != null) {
                this.StereoImage.Unload();
            }

            if (this.Map != null) {
                this.Map.Unload();
            }
            // Narration survives a normal unload because PreLoad loads it ahead of time; only
            // force releases it.
            if(this.Narration != null && force) {
                this.Narration.Unload();
            }
        }
    }
}
