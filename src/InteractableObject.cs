/*
 * Base for interactive objects. Its Awake and highlight hooks log only to the console, so the HUD
 * text stays unchanged.
 */
using UnityEngine;

public class InteractableObject : MonoBehaviour 
{
    protected virtual void Awake() {
        HUD.Log("Awake:" + gameObject.name, true);
    }

    public virtual void OnHighlight () {
        HUD.Log("On Highlight:" + gameObject.name, true);
    }

    public virtual void OffHighlight () {
        HUD.Log("Off Highlight:" + gameObject.name, true);
    }
}
