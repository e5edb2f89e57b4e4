/*
 * Keeps a lazily created singleton list with one downloader per SKU. Load fetches the SKU list,
 * and PopulateRecursively builds the downloaders one at a time: each downloader's ready callback
 * creates the next. GetList answers at once when a finished list exists. Otherwise it queues a
 * one-shot callback and starts a load if none is running. Once the list is built, each
 * downloader's content-ready event starts the next SKU that still needs downloading, so downloads
 * run one after another. A cache clean empties the list and drops the waiting callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RalsaVik.DataRetrieving
{
  public class SKUList
  {
    public static SKUList _instance;
    List<SKUDownloader> skuCollections = new List<SKUDownloader>();
    private Action<List<SKUDownloader>> OnLoadFinished;

    private bool isLoading = false;

    private SKUList()
    {
      Cacher.OnCacheCleaned += () =>
      {
        isLoading = false;
        skuCollections.Clear();
        // Callers still waiting belong to the load the clean replaced; the menu it restarts asks again.
        OnLoadFinished = null;
      };
      Load();
    }

    public static void GetList(Action<List<SKUDownloader>> OnListLoaded)
    {
      if(_instance == null)
      {
        _instance = new SKUList();
      }

      // Answers directly only when the list is finished and not empty.
      if(!_instance.isLoading && _instance.skuCollections.Count != 0)
      {
        OnListLoaded.Invoke(_instance.skuCollections);
      }
      else
      {
        // Declared as null first, so the lambda can unsubscribe itself before it calls the caller;
        // each caller is answered once.
        Action<List<SKUDownloader>> loadFinishedOneShot = null;
        loadFinishedOneShot = (list) =>
        {
          _instance.OnLoadFinished -= loadFinishedOneShot;
          OnListLoaded.Invoke(list);
        };
        _instance.OnLoadFinished += loadFinishedOneShot;

        // While a load is running, the callback only waits. A new load starts when the list is
        // idle and empty, as after a failed load or a cache clean.
        if(!_instance.isLoading && _instance.skuCollections.Count == 0)
        {
          _instance.Load();
        }
      }
    }

    

    void Load()
    {
      isLoading = true;
      var fetcher = new SKUFetcher();
      fetcher.LoadSKUs(PopulateWithSKUs);
    }

    void PopulateWithSKUs(List<SKU> skus)
    {
      if (skus != null)
      {
        // isLoading is cleared before the callbacks run, so a GetList made from inside a callback
        // gets the list at once.
        PopulateRecursively(skus, 0, () =>
        {
          isLoading = false;
          foreach (SKUDownloader sku in skuCollections)
          {
            // Each finished SKU starts the next one needing a download, chaining downloads through
            // the whole list.
            sku.OnContentReady += (s) =>
            {
              DownloadNextAvailableSKU();
            };
          }
          DownloadNextAvailableSKU();
          if (OnLoadFinished != null)
          {
            OnLoadFinished(skuCollections);
          }
        });
      }
      else
      {
        // No list: waiting callers stay for the next load, which a later GetList starts.
        isLoading = false;
      }
    }

    /// <summary>
    /// The next index is built only when the current downloader calls onReady, which it does on
    /// fetch success and on failure, so one failed SKU does not stop the chain. An empty list
    /// completes at once.
    /// </summary>
    private void PopulateRecursively(List<SKU> skus, int index, Action onCompleted)
    {
      if (index < skus.Count)
      {
        skuCollections.Add(new SKUDownloader(skus[index].filename, new CardsCollection(skus[index].name), () => PopulateRecursively(skus, index + 1, onCompleted)) );
      }
      else if (onCompleted != null)
      {
        onCompleted();
      }
    }

    private bool DownloadNextAvailableSKU()
    {
      // Find returns the first match in list order, so SKUs download in the order the server
      // listed them.
      var nextSku = skuCollections.Find(delegate (SKUDownloader sku)
      {
        return sku.NeedsDownload();
      });
      if (nextSku != null)
      {
        nextSku.Download(true);
        return true;
      }
      return false;
    }
  }
}
