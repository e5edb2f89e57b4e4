using UnityEngine;

/// <summary>
/// Button that stays on or off; each click flips it.
/// </summary>
public class InteractableSwitch : InteractableButton
{
    public bool turnedOn;
    public AudioSource playWhenTurnedOn;

    // Raised with the new state after every change.
    public System.Action<bool> OnToggled;

    public void OnClick() {
        turnedOn = !turnedOn;
        UpdateState();
    }

    /// <summary>
    /// Subclasses set up the new state (already in turnedOn) and then call base.
    /// </summary>
    public virtual void UpdateState() {
        if (turnedOn) {
            Press();
        } else {
            offAction.Invoke ();
            if (animator != null) {
                animator.SetBool("TurnOn", false);
            }
        }
        if (playWhenTurnedOn != null) {
            if (turnedOn) playWhenTurnedOn.Play(); else playWhenTurnedOn.Stop();
        }
        if (OnToggled != null) OnToggled(turnedOn);
    }
}
