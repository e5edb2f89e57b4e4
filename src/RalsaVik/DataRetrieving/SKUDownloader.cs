/*
 * Wraps a CollectionFetcher for one SKU and can start or cancel the download of its cards. The
 * constructor subscribes to the static connectivity and cache-clean events and fetches the
 * collection data. The onReady callback runs whether that fetch succeeds or fails, and only
 * success raises the static OnSKUFetched. Download raises OnDownloading on each start and cancel.
 * When the connection drops, a running download is stopped and remembered, and it restarts once
 * the connection returns. OnContentReady fires once the cached count covers every card.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;

namespace RalsaVik.DataRetrieving
{
  public class SKUDownloader : CollectionFetcher
  {
    public Action<bool> OnDownloading;
    public Action<SKUDownloader> OnContentReady;

    public static Action<SKUDownloader> OnSKUFetched;

    /// <summary>
    /// Set only when the connection drops, and true if a download was running at that moment; a
    /// reconnect clears it and resumes.
    /// </summary>
    bool wasDownloading = false;

    public SKUDownloader(string jsonkey, CardsCollection collection, Action onReady) : base(jsonkey, collection)
    {
      Fetcher.OnCanConnectChanged += UpdateConnection;
      Cacher.OnCacheCleaned += CacheCleaned;
      FetchCollectionData(() => {
        if(OnSKUFetched != null)
        {
          OnSKUFetched(this);
        }

        if(onReady != null)
        {
          onReady();
        }
      }, () => {
        if (onReady != null)
        {
          onReady();
        }
      });
    }

    void UpdateConnection(bool canConnect)
    {
      if(!canConnect)
      {
        // Read before cancelling, so that the reconnect branch knows whether to restart.
        wasDownloading = Collection.Downloading;
        CancelDownload();
        Download(false);
      }
      else if(wasDownloading)
      {
        wasDownloading = false;
        Download(true);
      }
    }

    void CacheCleaned()
    {
      Download(false);
    }

    public bool IsDownloading()
    {
      return Collection.Downloading;
    }

    /// <summary>
    /// Example: 7 of 10 cards done gives progress 0.7 and no active download, so this returns true;
    /// an active download always makes it false.
    /// </summary>
    public bool NeedsDownload()
    {
      return !Collection.Downloading && Collection.Progress() < 1f;
    }

    public void Download(bool download)
    {
      // Starting needs a request, no running download and a connection; without a connection the
      // call does nothing.
      if (download && !Collection.Downloading && Fetcher.CanConnect)
      {
        if (OnDownloading != null)
        {
          OnDownloading(true);
        }
        // After each batch of cards, readiness is checked; on an error, listeners are told that
        // downloading stopped.
        DownloadCards((int cardsCount) => UpdateProgress(this), () => { }, (string error) => { if (OnDownloading != null) OnDownloading(false); });
      }
      else if(!download && Collection.Downloading)
      {
        if (OnDownloading != null)
        {
          OnDownloading(false);
        }
        CancelDownload();
      }
    }

    public bool IsReady()
    {
      // Compares cached cards with the total, so an empty collection with nothing cached counts as
      // ready.
      return CachedCount >= Collection.Cards.Count;
    }

    private void UpdateProgress(CollectionFetcher fetcher)
    {
      if(IsReady())
      {
        if (OnContentReady != null)
        {
          OnContentReady(this);
        }
      }
    }
  }
}
