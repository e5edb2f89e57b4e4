/*
 * Runs the scene's optional tutorial before the normal viewer setup. With skipTutorial set, it
 * waits two frames and goes straight to EndPresentation. Otherwise it hides the scene's extra
 * objects, loads a tutorial collection picked by whether a controller is connected, and waits for
 * the first advance click. When the non-cycling tutorial collection finishes, EndPresentation
 * brings the objects back and shows the selected collection on the viewer and the book. The
 * ultrasimplifiedScene flag makes sure EndPresentation runs only once per presentation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalsaVik.ObjectDisplay
{
    public class IntroSequencer : MonoBehaviour
    {
        /// <summary>
        /// Static, so a value set in one scene carries over to later scene loads.
        /// </summary>
        public static bool skipTutorial = true;

        [SerializeField]
        private SimpleExcluder simpleMode;

        [SerializeField]
        private List<GameObject> simpleObjects;

        [SerializeField]
        private StereoDisplay stereoViewer;

        [SerializeField]
        private GameObject tapMeMessage;

        [SerializeField]
        private InteractiveObjects.CollectionBook book;

        private bool ultrasimplifiedScene;

        IEnumerator Start()
        {
            if (skipTutorial)
            {
                yield return null; //Wait for everyone to initialize
                yield return null; //Wait for everyone to respond

                // Set before EndPresentation because that method only does anything while this
                // flag is true.
                ultrasimplifiedScene = true;
                EndPresentation();
            }
            else
            {
                StartPresentation();
                yield return null; //Wait for everyone to initialize
                DataRetrieving.CardsCollection tutorial = null;

                // The controller-connected and controller-less tutorials are looked up under
                // different keys.
                if (GvrControllerInput.State == GvrConnectionState.Connected)
                {
                    tutorial = DataRetrieving.CollectionsProvider.Instance["cont_tutorial"];
                }
                else
                {
                    tutorial = DataRetrieving.CollectionsProvider.Instance["tutorial"];
                }

                // Turned off so the tutorial stops at its end, which lets CollectionFinished end
                // the presentation.
                tutorial.CanCycle = false;
                stereoViewer.SetCollection(tutorial, StereoDisplay.DisplayFlags.None);
                yield return null;
                AddFirstClickListener();
            }
        }

        void OnEnable()
        {
            // Uses StereoDisplay.Instance, so that singleton must exist before this component is
            // enabled.
            StereoDisplay.Instance.OnCollectionFinished += CollectionFinished;
        }

        void OnDisable()
        {
            StereoDisplay.Instance.OnCollectionFinished -= CollectionFinished;
        }


        private void StartPresentation()
        {
            simpleMode.ToggleSimple(true);
            simpleObjects.ForEach(go => go.SetActive(false));
            ultrasimplifiedScene = true;
            stereoViewer.ActivatePresentation(true);
        }

        private void EndPresentation()
        {
            // The flag is cleared first, so a second call, for example from CollectionFinished,
            // does nothing.
            if (ultrasimplifiedScene)
            {
                ultrasimplifiedScene = false;
                simpleObjects.ForEach(go => go.SetActive(true));
                simpleMode.ToggleSimple(false);
                stereoViewer.ActivatePresentation(false);
                stereoViewer.BringIntoView(false);
                stereoViewer.SetCollection(DataRetrieving.CollectionsProvider.Instance.selectedCollection, StereoDisplay.DisplayFlags.All);
                book.SetCollection(DataRetrieving.CollectionsProvider.Instance.selectedCollection, true);
            }
        }

        private void ViewerClicked()
        {
            tapMeMessage.gameObject.SetActive(false);
            stereoViewer.AdjustTexture(1);
        }

        void CollectionFinished(StereoDisplay display, DataRetrieving.CardsCollection collection)
        {
            // Ignores collections that cycle, so only the end of the tutorial ends the
            // presentation.
            if (ultrasimplifiedScene && !collection.CanCycle)
            {
                EndPresentation();
            }
        }

        void AddFirstClickListener()
        {
            // Declared as null first so the lambda can refer to itself and unsubscribe.
            StereoDisplay.StereoDisplayBoolDelegate SkipOne = null;
            SkipOne = brought =>
            {
                // Stays subscribed until the viewer is brought into view while it can advance,
                // then removes itself so ViewerClicked runs just once.
                if (brought && stereoViewer.canAdvance)
                {
                    stereoViewer.OnBringToView -= SkipOne;
                    ViewerClicked();
                }
            };

            stereoViewer.OnBringToView += SkipOne;
            
        }
    }
}
