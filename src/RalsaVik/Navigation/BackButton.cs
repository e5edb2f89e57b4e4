/*
 * Handles short presses of the controller's app button as a "back" action. The press counts as
 * back only when the button is released within 0.25 s of going down. The back action first offers
 * the press to each listed component that implements IBackable, stopping at the first that
 * consumes it. Otherwise it either loads the configured scene or, when none is set, asks the
 * platform to confirm quitting.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace RalsaVik.Navigation
{
    public class BackButton : MonoBehaviour
    {
        const float BACK_SHORTDELAY = 0.25f;

        [SerializeField]
        private string sceneToLoad;

        /// <summary>
        /// Stored as Component so they can be assigned in the inspector; entries that don't
        /// implement IBackable are skipped.
        /// </summary>
        [SerializeField]
        private List<Component> backables;

        float lastDown;

        void Update()
        {
            if (GvrControllerInput.AppButtonDown)
            {
                lastDown = Time.time;
            }

            // A release 0.25 s or more after the press does nothing here.
            if (GvrControllerInput.AppButtonUp && (Time.time - lastDown < BACK_SHORTDELAY))
            {
                BackAction();
            }
        }

        void BackAction()
        {
            if (backables != null)
            {
                foreach (var uiElement in backables)
                {
                    // The as cast gives null for components that don't implement IBackable.
                    var back = uiElement as IBackable;

                    if (back != null && back.ConsumeBack())
                    {
                        return;
                    }
                }
            }

            // An empty scene name means this is the top level, so back asks the platform whether
            // to quit.
            if (string.IsNullOrEmpty(sceneToLoad))
            {
                OVRManager.PlatformUIConfirmQuit();
            }
            else
            {
                SceneManager.LoadScene(sceneToLoad);
            }
        }

    }
}
