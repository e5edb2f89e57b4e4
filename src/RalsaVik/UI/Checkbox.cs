/*
 * A Button that also keeps an on/off Status, shown by a checkmark image and the reticle icon. It
 * starts checked, and each click on an active, interactable box flips it.
 */
using RalsaVik.UISystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaVik.UI
{
  public class Checkbox : Button
  {
    public bool Status
    {
      get; private set;
    }

    private Image checkImage;
    private ReticleIcon reticleIcon;

    protected override void Awake()
    {
      base.Awake();
      reticleIcon = GetComponent<ReticleIcon>();
      // The checkmark is the first Image under this object that is not the button's own image.
      checkImage = new List<Image>(GetComponentsInChildren<Image>()).Find((Image img) => { return img != base.image; });
      Status = true;
      UpdateCheckmark();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
      // Toggles only when the button itself takes the click.
      if (isActiveAndEnabled && interactable)
      {
        Status = !Status;
        UpdateCheckmark();
      }
      // The base click runs after Status changes, so onClick listeners read the new value.
      base.OnPointerClick(eventData);
    }

    void UpdateCheckmark()
    {
      checkImage.enabled = Status;
      reticleIcon.ToggleIcon(Status);
    }

    /// <summary>
    /// Sets the state from code; unlike a click, this does not run the button's click handling.
    /// </summary>
    public void UpdateCheckmark(bool enabled)
    {
      Status = enabled;
      UpdateCheckmark();
    }
  }
}
