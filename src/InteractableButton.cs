using UnityEngine;
using UnityEngine.Events;

public class InteractableButton : InteractableObject
{
    public GameObject[] enableWhenPressed;
    public GameObject[] disableWhenPressed;
    public AudioSource pressSound;
    public float doNotPlaySoundUntilAfterSeconds;
    public Animator animator;

    //Each button can opt to provide custom actions for when it is pressed and released
    public UnityAction onAction = new UnityAction (() => {});
    /// <summary>
    /// Defaults are no-op delegates, so Invoke works when no action is assigned.
    /// </summary>
    public UnityAction offAction = new UnityAction (() => {});

    protected virtual void Press() {
		// Objects are enabled and disabled before onAction runs, so the action sees them set.
		foreach (GameObject go in enableWhenPressed) {
			go.SetActive (true);
		}
		foreach (GameObject go in disableWhenPressed) {
			go.SetActive (false);
		}
        onAction.Invoke ();
        // Presses in the first doNotPlaySoundUntilAfterSeconds after a level loads play no sound.
        if ((Time.timeSinceLevelLoad > doNotPlaySoundUntilAfterSeconds) && pressSound) {
            pressSound.Play();
        }
        if (animator != null) {
            // The Animator needs a bool parameter named TurnOn.
            animator.SetBool("TurnOn", true);
        }
    }
}
