/*
 * Drives the startup menu: it starts network watching, checks platform entitlement on the first
 * load only, then runs a chain of callbacks that copies streaming assets into the cache, loads two
 * tutorial collections and fetches the list of collections to build book objects. Choosing a book
 * stores its collection in CollectionsProvider, stops network watching, preloads that collection's
 * images and loads the parlor scene in the background. The scene is activated only once loading
 * reaches 0.9 and the preload callback has set activateNextSceneSignal. The static firstLoad flag
 * lasts across scene reloads, so a return visit skips the entitlement check and frees textures and
 * unused assets instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Mapbox.Unity;
using RalsaVik.UI;
using RalsaVik.Viewer;
using RalsaVik.ObjectsDisplay;
using TMPro;
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace RalsaVik.DataRetrieving
{
    public class FetchingManager : MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField] TextMeshProUGUI infoDisplayer;
        [SerializeField] MenuCanvas menuDisplayer;
        [SerializeField] GameObject bookPrototype;
        [SerializeField] GameObject quitButton;
        [SerializeField] SmoothTextureProvider textureProvider;
        #pragma warning restore 0649

        // to load entire parlor scene including backgrounds with MapBox, etc.
        public UnityEvent OnParlorStarting;

        /// <summary>
        /// Book objects made by PopulateBooks; ClearBooks destroys them before each reload so a
        /// restart does not stack new books on old ones.
        /// </summary>
        List<GameObject> books = new List<GameObject>();
        /// <summary>
        /// Static, so it stays false after the first run of Start even when this scene is loaded
        /// again.
        /// </summary>
        static bool firstLoad = true;

        IEnumerator Start()
        {
            // begin blurred
            menuDisplayer.SetMode(MenuCanvas.MenuMode.Menu);

            yield return null;

            // check for network
            Fetcher.StartConnectionRoutine();

            // preem
            MapboxAccess mapboxDummyLoader = MapboxAccess.Instance;
			quitButton.SetActive(false);

            yield return null;

            if (firstLoad)
			{
				// Loading starts only if entitlement is granted; otherwise the message and quit
				// button are shown and nothing else loads.
				RequestEntitlement(canProceed =>
				{
					if (canProceed)
						LoadSequence();
					else
					{
						DisplayInfo("You need to access the app throught the Oculus Platform.");
						quitButton.SetActive(true);
					}
				});
			}
			else
			{
				LoadSequence();
				textureProvider.Unload();
				Resources.UnloadUnusedAssets();
			}
			firstLoad = false;
        }

        /// <summary>
        /// Quits the application.
        /// </summary>
        public void Quit()
        {
            UnityEngine.Application.Quit();
        }
        public void RequestEntitlement(System.Action<bool> onChecked)
        {
            // The entitlement request runs once initialization completes, whatever its result;
            // onChecked gets true only when that request returns without an error.
            Core.AsyncInitialize("YOUR_OCULUS_APP_ID").OnComplete((Message<PlatformInitialize> platform) =>
            {
                Entitlements.IsUserEntitledToApplication().OnComplete((Message entitled) =>
                {
                    if (onChecked != null)
                        onChecked(!entitled.IsError);
                });
            });
        }

        /// <summary>
        /// Load sequence:
        /// 1) Cache StreamingAssets
        /// 2) Tutorial
        /// 3) SKU data
        /// </summary>
        void LoadSequence()
        {
            ClearBooks();
            DisplayInfo("Checking local pre-cache...");
            menuDisplayer.EnableLaunch(false);

            // The steps are built as callbacks in reverse order, so each starts only when the one
            // before reports completion: copy streaming assets, load the gaze tutorial, load the
            // controller tutorial, then fetch the collection list.
            StreamingAssetsDumper cacheAssets = new StreamingAssetsDumper();

            // 3) Fetch SKU data
            System.Action fetchSKUs = () =>
            {
                DisplayInfo("Fetching collection information...");
                SKUList.GetList(PopulateBooks);
            };

            // 2) Load tutorial from the cache
            System.Action downloadTutorial = () =>
            {
                DisplayInfo("Fetching tutorial...");
                LoadCollection(CollectionsProvider.TUTORIAL_KEY_GAZE, 
                             () => LoadCollection(CollectionsProvider.TUTORIAL_KEY_CONT, fetchSKUs));
            };

            // 1) Copy local cache onto hard drive
            cacheAssets.CloneStreamingAssets(downloadTutorial);
        }

        void OnEnable()
        {
            // A cache clean reruns the whole load sequence; the handler is removed in OnDisable so
            // a disabled manager does not react.
            Cacher.OnCacheCleaned += Restart;
        }

        void OnDisable()
        {
            Cacher.OnCacheCleaned -= Restart;
        }

        void Restart()
        {
            LoadSequence();
        }

        void PopulateBooks(List<SKUDownloader> bookFetchers)
        {
            foreach (SKUDownloader sku in bookFetchers)
            {
                GameObject instance = Instantiate(bookPrototype);
                books.Add(instance);

                CardCollectionSKUInterface handler = instance.GetComponent<CardCollectionSKUInterface>();
                handler.AttachSKUDownloader(sku);
                // Each book reports its collection through OnLaunchRequested, which leads to
                // LaunchCollection.
                handler.OnLaunchRequested += LaunchCollection;
            }
            DisplayInfo("Select a collection");
        }
        
        

        void LoadCollection(string key, System.Action OnComplete)
        {
            CardsCollection collection = new CardsCollection(key);
            // cacheOnly is true, so tutorials are read from the cache filled by the
            // streaming-asset copy, never downloaded. Failure still calls OnComplete, so a missing
            // tutorial shows a message and the sequence goes on, but its key is not stored in
            // CollectionsProvider.
            new CollectionFetcher(key, collection).FetchCollectionData(() =>
            {
                CollectionsProvider.Instance[key] = collection;
                if (OnComplete != null) 
                    OnComplete();
            }
            , () =>
            {
                DisplayInfo("Could not find tutorial!");
                if (OnComplete != null)
                    OnComplete();
            }, true);
        }

        void ClearBooks()
        {
            ShelvesGroup.Instance.Clear();
            foreach (GameObject instance in books)
                Destroy(instance);

            books.Clear();
        }

        /// <summary>
        /// Checkbox event.
        /// </summary>
        public void NetworkChecked(Checkbox sender)
        {
            // The checkbox value is inverted: a checked box turns mobile data use off.
            Fetcher.AllowDataNetwork = !sender.Status;
        }

        void LaunchCollection(CardsCollection collection)
        {
            CollectionsProvider.Instance.selectedCollection = collection;
            StartCoroutine(GoToParlorSequence(collection));
            // Connection watching stops once a collection is launched; Start begins it again the
            // next time this scene loads.
            Fetcher.StopConnectionRoutine();
        }

        IEnumerator GoToParlorSequence(CardsCollection mainCollection)
        {
            if (OnParlorStarting != null)
                OnParlorStarting.Invoke();
            
            menuDisplayer.SetMode(MenuCanvas.MenuMode.Loading);

            // A fixed four-second pause after switching to the loading mode, before preloading
            // begins.
            yield return new WaitForSeconds(4);
            mainCollection.PreLoadAll(() =>
            {
                activateNextSceneSignal = true;
                StartTransitionToParlorScene();
            });
        }

        /// <summary>
        /// Set by the preload callback; AsyncTransition holds scene activation until it is true.
        /// </summary>
        bool activateNextSceneSignal = false;

        void StartTransitionToParlorScene()
        {
            // manual scene loading
            UnityEngine.Application.backgroundLoadingPriority = ThreadPriority.Low;
            // Low background priority and priority 0 make the scene load take little time per
            // frame, so the current scene keeps running smoothly.
            StartCoroutine(AsyncTransition(UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("GearParlor", LoadSceneMode.Single)));
        }

        IEnumerator AsyncTransition(AsyncOperation loadOperation)
        {
            loadOperation.allowSceneActivation = false;
            loadOperation.priority = 0;
            
            // With activation turned off, progress stops at 0.9, so the loop waits for that point
            // and for the signal, whichever comes last.
            while (loadOperation.progress < .9f || !activateNextSceneSignal)
            {
                yield return null;
            }

            loadOperation.allowSceneActivation = true;
        }

        void DisplayInfo(string info)
        {
            HUD.Log(info, false);
            infoDisplayer.text = info;
        }
    }
}
