using UnityEngine;

using System;
using System.Linq;

namespace RalsaVik.DataRetrieving
{
    public class CollectionFetcher : JSONFetcher
    {
        public CardsCollection Collection { get; private set; }
        public int CachedCount { get; private set; }

        delegate void JSONConfigsDelegate(Card.jsonConfig[] configs);
        Action<int> onCardDownloaded;

        /// <summary>
        /// jsonkey is passed to JSONFetcher, which locates the JSON online and in the cache.
        /// </summary>
        public CollectionFetcher(string jsonkey, CardsCollection collection) : base(jsonkey)
        {
            Collection = collection;
        }

        /// <summary>
        /// Loads the image metadata from an internet source or from disk if available.
        /// </summary>
        /// <param name="onSuccess"></param>
        public void FetchCollectionData(Action onSuccess, Action onFailure, bool cacheOnly = false)
        {
            // if possible, fetch from server and use that instead.
            if (Fetcher.CanConnect && !cacheOnly)
                DownloadJSON(c => LoadCachedCards(c, onSuccess), () => RetrieveJSONFromCache(c => LoadCachedCards(c, onSuccess), onFailure));
            else
                RetrieveJSONFromCache(c => LoadCachedCards(c, onSuccess), onFailure);
        }

        /// <summary>
        /// Downloads any missing image to the cache.
        /// </summary>
        /// <param name="onUpdated">Called each time an image has been downloaded.</param>
        /// <param name="onSuccess">Called when the collection has been fully downloaded.</param>
        /// <param name="onFailure">Called if an error occured.</param>
        public void DownloadCards(Action<int> onUpdated, Action onSuccess, Action<string> onFailure)
        {
            // Reports the current count at once so the UI starts from the cached total, not zero.
            onUpdated(CachedCount);
            // Subscribed only while the download runs. Both completion paths unsubscribe so
            // repeated calls do not stack handlers.
            onCardDownloaded += onUpdated;
            LoadMissingCards(() =>
            {
                onCardDownloaded -= onUpdated;
                onSuccess();
            }, error =>
            {
                onCardDownloaded -= onUpdated;
                onFailure(error);
            });
        }

        /// <summary>
        /// Cancel a downloading action.
        /// </summary>
        public void CancelDownload()
        {
            Collection.AbortDownload();
        }

        /// <summary>
        /// Downloads the data, caches it and exposes it to the callback.
        /// </summary>
        /// <param name="onSuccess"></param>
        void DownloadJSON(JSONConfigsDelegate onSuccess, Action OnError)
        {
            base.DownloadJSON(text =>
            {
                // The server returns a bare array, which is wrapped as an Items object for
                // JsonHelper. The wrapped form is what gets cached; text that does not parse counts
                // as a failed download.
                string json = "{ \"Items\" : " + text + " } ";
                Card.jsonConfig[] collection = ParseJSON(json);
                if (collection != null)
                {
                    TrySaveInCache(json);
                    onSuccess(collection);
                }
                else
                    OnError();
            }, OnError);
        }

        void RetrieveJSONFromCache(JSONConfigsDelegate onSuccess, Action OnError)
        {
            RetrieveJSONFromCache(text => onSuccess(ParseJSON(text)), OnError);
        }

        Card.jsonConfig[] ParseJSON(string data)
        {
            return JsonHelper.FromJson<Card.jsonConfig>(data);
        }

        void LoadCachedCards(Card.jsonConfig[] cardsData, Action onCompleted)
        {
            // Null data returns without calling onCompleted, so the caller's success callback
            // never runs.
            if (cardsData == null)
                return;

            Collection.LoadCardsData(cardsData);
            // Counted again from the new data.
            CachedCount = 0;
            Collection.UpdateCardsContentState(card =>
            {
                if (card.IsAvailable()) 
                    ++CachedCount;
            },
            () =>
            {
                OnCardUpdated(null, Collection);
                if (onCompleted != null) 
                    onCompleted();
            });
        }

        void LoadMissingCards(Action OnCompleted, Action<string> onError)
        {
            // When every card is cached it completes at once without checking the network.
            if (Collection == null || CachedCount == Collection.Cards.Count)
            {
                if (OnCompleted != null)
                    OnCompleted();
                return;
            }

            if (Fetcher.CanConnect)
                Collection.DownloadMissingCardContent(card => OnCardUpdated(card, Collection), OnCompleted);
            else
                onError("waitingForPermission");
        }

        void OnCardUpdated(Card card, CardsCollection collection)
        {
            if (card != null && card.IsAvailable())
            {
                ++CachedCount;
                if (onCardDownloaded != null)
                    onCardDownloaded(CachedCount);
            }
        }
    }
}
