/*
 * Shows the download state of one card collection as a shelf item and turns clicks into download
 * or launch requests. AttachSKUDownloader must run before Clicked or Highlight, because both use
 * the downloader it stores. It subscribes to the downloader's start/stop event and to the
 * collection's per-card event, then picks a first state. Each state (ready, pending, loading) puts
 * the item in a ShelvesGroup queue, sets the animator's "Opened" flag and sets the reticle icon.
 */
using UnityEngine;
using RalsaVik.DataRetrieving;
using RalsaVik.ObjectsDisplay;
using RalsaVik.InteractiveObjects;
using RalsaVik.UI;
using System;
using RalsaVik.UISystem;

public class CardCollectionSKUInterface : MonoBehaviour
{
  CollectionBook book;
  Animator animator;
  ReticleIcon reticle;
  Transform body;

  SKUDownloader fetcher;

  public Action<CardCollectionSKUInterface, CardsCollection, bool> OnHighlighted;
  public Action<CardsCollection> OnLaunchRequested;


  void Awake()
  {
    body = transform.GetChild(0);
    book = GetComponent<CollectionBook>();
    animator = GetComponent<Animator>();
    reticle = GetComponent<ReticleIcon>();
  }

  public void AttachSKUDownloader(SKUDownloader downloader)
  {
    // setup fetcher
    fetcher = downloader;
    fetcher.OnDownloading += Downloading;
    fetcher.Collection.OnCardDownloaded += UpdateProgress;
    book.SetCollection(downloader.Collection, false);
    if(downloader.IsDownloading())
    {
      downloader.Download(true);
      SetLoading();
    }
    else if(downloader.NeedsDownload())
    {
      SetPending();
    }
    else
    {
      SetReady();
    }
  }

  private void OnDestroy()
  {
    // fetcher stays null until AttachSKUDownloader runs, so there may be nothing to unsubscribe
    // from.
    if(fetcher != null)
    {
      fetcher.OnDownloading -= Downloading;
      fetcher.Collection.OnCardDownloaded -= UpdateProgress;
    }
  }

  private void Downloading(bool downloading)
  {
    if(downloading)
    {
      SetLoading();
    }
    else
    {
      SetPending();
    }
  }

  /// <summary>
  /// Runs once per downloaded card. Full progress moves the item to Ready; otherwise, while a
  /// download runs, each card plays the drop animation.
  /// </summary>
  void UpdateProgress(CardsCollection collection, Card card)
  {
    if(collection.Progress() >= 1f)
    {
      SetReady();
    }
    else if (collection.Downloading)
    {
      animator.SetTrigger("dropCard");
    }
  }

  void SetReady()
  {
    animator.SetBool("Opened", false);
    ShelvesGroup.Instance.Set(this, ShelvesGroup.ShelfQueue.Ready);
    reticle.ToggleIcon(false);
  }

  void SetPending()
  {
    ShelvesGroup.Instance.Set(this, ShelvesGroup.ShelfQueue.Pending);
    animator.SetBool("Opened", false);
    reticle.ToggleIcon(true);
  }

  void SetLoading()
  {
    ShelvesGroup.Instance.Set(this, ShelvesGroup.ShelfQueue.Loading);
    animator.SetBool("Opened", true);
    reticle.ToggleIcon(ReticleIcon.ReticleMode.Loading);
  }

  /// <summary>
  /// The final branch is reached while a download is running, so a click then cancels it;
  /// Download(false) does nothing when no download is running.
  /// </summary>
  public void Clicked()
  {
    // call the collection controller to download if needed
    if(fetcher.NeedsDownload())
    {
      fetcher.Download(true);
    }
    else if(fetcher.IsReady())
    {
      // launch the new collection
      Launch();
    }
    else
    {
      fetcher.Download(false);
    }
  }

  /// <summary>
  /// Listeners get the collection first, then the shelf group animates this item away.
  /// </summary>
  private void Launch()
  {
    if(OnLaunchRequested != null)
    {
      OnLaunchRequested(fetcher.Collection);
    }

    ShelvesGroup.Instance.AnimateOut(this);
  }

  public void Highlight(bool highlighted)
  {
    if(OnHighlighted != null)
    {
      OnHighlighted(this, fetcher.Collection, highlighted);
    }
  }
}
