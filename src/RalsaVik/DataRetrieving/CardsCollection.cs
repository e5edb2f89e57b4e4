using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaVik.DataRetrieving
{
    /// <summary>
    /// Contains the rules to store, sort, and preload a list of cards.
    /// </summary>
    public class CardsCollection
    {
        /// <summary>
        /// Fired after the card list changes: on load, on removal of missing images, after each
        /// download and in-memory load, and after the cache check.
        /// </summary>
        public delegate void CardsCollectionDelegate(CardsCollection collection);
        public CardsCollectionDelegate OnCollectionUpdated;
        public Action<CardsCollection, Card> OnCardDownloaded;

        readonly List<Card> _cards;
        bool downloadAborted;
        /// <summary>
        /// One instance is shared by every yield in CheckCached, so no new allocation is made per
        /// card.
        /// </summary>
        readonly YieldInstruction WaitFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Constructor used to create a new collection.
        /// </summary>
        /// <param name="title"></param>
        public CardsCollection(string title)
        {
            _cards = new List<Card>();
            Title = title;
            CanCycle = true;
        }

        /// <summary>
        /// The list of cards in this collection.
        /// </summary>
        public List<Card> Cards { get { return _cards; } }

        /// <summary>
        /// The title of this collection.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Wheter the left/right keys are allowed to cycle the arrows or not.
        /// </summary>
        public bool CanCycle { get; set; }

        /// <summary>
        /// True if this collection is in the process of downloading its bits.
        /// </summary>
        public bool Downloading { get; private set; }

        /// <summary>
        /// Number of arrows contained into this collection.
        /// </summary>
        public int MaxCardCount { get; private set; }

        /// <summary>
        /// The cache folder used to store this collection.
        /// </summary>
        public string Code { get { return Title.Trim().Replace(" ", String.Empty).ToLower(); } }

        /// <summary>
        /// Fills this collection JSON data.
        /// </summary>
        /// <param name="configs"></param>
        public void LoadCardsData(Card.jsonConfig[] configs)
        {
            // Keeps the count from the JSON even after EliminateMissingImages removes cards, so it
            // can differ from Cards.Count.
            MaxCardCount = configs.Length;

            // Existing cards are dropped without being unloaded, so callers that hold loaded
            // images should unload them first.
            Cards.Clear();
            foreach (Card.jsonConfig config in configs)
                Cards.Add(new Card(config));
            
            if (OnCollectionUpdated != null) 
                OnCollectionUpdated(this);
        }

        /// <summary>
        /// Preload all the images into memory.
        /// </summary>
        /// <param name="onComplete"></param>
        public void PreLoadAll(Action onComplete)
        {
            PreLoadInMemoryRecursively(Cards, 0, null, onComplete);
        }

        /// <summary>
        /// Is there something to download?
        /// </summary>
        /// <param name="onProgressUpdate">Triggered when a card download progress updates.</param>
        /// <param name="onComplete">Triggered when the collection is fully downloaded.</param>
        public void UpdateCardsContentState(Action<Card> onProgressUpdate, Action onComplete)
        {
            CoroutineRunner.Run(CheckCached(onProgressUpdate, onComplete));
        }

        /// <summary>
        /// Download any missing asset and caches them.
        /// This will not reload the disk images into memory.
        /// </summary>
        /// <returns>False if already downloading, true otherwise.</returns>
        /// <param name="onProgressUpdate">Actions triggered when an image loading is complete.</param>
        /// <param name="onComplete">Actions called when all the card are downloaded.</param>
        public bool DownloadMissingCardContent(Action<Card> onProgressUpdate, Action onComplete)
        {
            // The flag is reset even when a download is already running, so a call made while busy
            // cancels any pending abort.
            downloadAborted = false;

            if (Cards != null && !Downloading)
            {
                Downloading = true;
                // Cards are fetched one at a time: each Load callback starts the next index, so
                // only one request is in flight.
                DownloadRecursively(Cards, 0, onProgressUpdate, onComplete);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Remove any missing arrow information.
        /// </summary>
        public void EliminateMissingImages()
        {
            // The abort is only seen at the next step of DownloadRecursively, so a card already
            // loading still finishes.
            AbortDownload();
            // Unavailable cards are unloaded before removal so no partly loaded data stays held by
            // cards that leave the list.
            Cards.ForEach(c =>
            {
                if (!c.IsAvailable())
                    c.Unload(false);
            });
            Cards.RemoveAll(c => !c.IsAvailable());

            if (OnCollectionUpdated != null) 
                OnCollectionUpdated(this);
        }

        /// <summary>
        /// Stop the downloading.
        /// </summary>
        public void AbortDownload()
        {
            if (Downloading)
                downloadAborted = true;
        }

        /// <summary>
        /// Loads in memory n[radius] before or after the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="radius"></param>
        /// <param name="onComplete"></param>
        public void LoadImageRange(int index, int radius, Action onComplete)
        {
            // Mathf.Repeat wraps negative values, so with 10 cards, index 1 and radius 2 the
            // window starts at 9 and covers 9, 0, 1, 2, 3.
            index = (int)Mathf.Repeat(index - radius, Cards.Count);
            List<Card> towardsLoadedImages = new List<Card>();
            // With radius * 2 + 1 larger than Cards.Count the same card is added more than once.
            // An empty list makes Mathf.Repeat divide by zero, so Cards must not be empty.
            for (int i = 0; i < radius * 2 + 1; i++)
            {
                towardsLoadedImages.Add(Cards[index]);
                index = (int)Mathf.Repeat(index + 1, Cards.Count);
            }

            // unload images that are not at the new desired position.
            foreach (Card c in Cards.Except(towardsLoadedImages))
                c.Unload(false);

            // Null progress callback: only OnCollectionUpdated reports each card here.
            LoadInMemoryRecursively(towardsLoadedImages, 0, null, onComplete);
        }

        /// <summary>
        /// Unloads all the loaded cards.
        /// </summary>
        public void UnloadAll()
        {
            foreach (Card card in Cards)
                card.Unload(true);
        }

        /// <summary>
        /// Returns the number of cards already downloaded.
        /// </summary>
        /// <returns></returns>
        public int AvailableCardsCount()
        {
            int count = 0;
            foreach (Card c in Cards)
                if (c.IsAvailable()) ++count;
            return count;
        }

        /// <summary>
        /// Check if every image from this collection can be loaded from the cache.
        /// </summary>
        /// <returns></returns>
        IEnumerator CheckCached(Action<Card> onProgressUpdate, Action onComplete)
        {
            foreach (Card card in Cards)
            {
                card.UpdateAvailability();
                // Checks one card per frame so a large collection does not stall rendering.
                yield return WaitFrame;

                if (onProgressUpdate != null) 
                    onProgressUpdate(card);
            }

            if (onComplete != null) 
                onComplete();

            if (OnCollectionUpdated != null) 
                OnCollectionUpdated(this);
        }

        /// <summary>
        /// Downloads the content of the card to get both its image and its title (if available).
        /// </summary>
        /// <param name="cards">List of cards, a new list is passed at each recursion.</param>
        /// <param name="index">Current card index.</param>
        /// <param name="onProgressUpdate">Callback called for each progress update.</param>
        void DownloadRecursively(List<Card> cards, int index, Action<Card> onProgressUpdate, Action onComplete)
        {
            // An abort still calls onComplete, so callers cannot tell an abort from a finished
            // download.
            if (index >= cards.Count || downloadAborted)
            {
                Downloading = false;

                if (onComplete != null)
                    onComplete();

                return;
            }

            // Cards already on disk are skipped synchronously, so a long run of them recurses
            // deeply within one frame.
            if (!cards[index].IsAvailable())
            {
                cards[index].Load(false, img =>
                {
                    if (onProgressUpdate != null)
                        onProgressUpdate(img);

                    if (OnCardDownloaded != null) 
                        OnCardDownloaded(this, img);

                    if (OnCollectionUpdated != null) 
                        OnCollectionUpdated(this);

                    DownloadRecursively(cards, index + 1, onProgressUpdate, onComplete);
                });
            }
            else
                DownloadRecursively(cards, index + 1, onProgressUpdate, onComplete);
        }

        /// <summary>
        /// Dump the image files in memory.
        /// </summary>
        void PreLoadInMemoryRecursively(List<Card> cards, int index, Action<Card> onProgressUpdate, Action onComplete)
        {
            if (index >= cards.Count)
            {
                if (onComplete != null)
                    onComplete();
                return;
            }

            if (cards[index].IsAvailable())
            {
                cards[index].PreLoad(card =>
                {
                    if (onProgressUpdate != null)
                        onProgressUpdate(card);

                    PreLoadInMemoryRecursively(cards, index + 1, onProgressUpdate, onComplete);
                });
            }
            else
                PreLoadInMemoryRecursively(cards, index + 1, onProgressUpdate, onComplete);
        }

        /// <summary>
        /// Dump the image files in memory.
        /// </summary>
        void LoadInMemoryRecursively(List<Card> cards, int index, Action<Card> onProgressUpdate, Action onComplete)
        {
            if (index >= cards.Count)
            {
                if (onComplete != null)
                    onComplete();
                return;
            }

            if (cards[index].IsAvailable())
            {
                cards[index].Load(true, card =>
                {
                    if (onProgressUpdate != null)
                        onProgressUpdate(card);

                    if (OnCollectionUpdated != null) 
                        OnCollectionUpdated(this);

                    LoadInMemoryRecursively(cards, index + 1, onProgressUpdate, onComplete);
                });
            }
            else
                LoadInMemoryRecursively(cards, index + 1, onProgressUpdate, onComplete);
        }

        public float Progress()
        {
            float prog = 0;
            foreach (Card c in Cards)
            {
                prog += c.Progress();
            }
            // An empty collection gives 0/0, which is NaN.
            prog /= Cards.Count;
            return prog;
        }
    }
}
