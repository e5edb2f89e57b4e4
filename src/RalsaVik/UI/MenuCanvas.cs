/*
 * Switches the menu between Menu and Loading: it plays the open or close timeline, shows or hides
 * the data carrier object and tracks whether launching is enabled. On Oculus Go the carrier is
 * hidden at Awake, and Menu mode does not show it again.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace RalsaVik.UI
{
  public class MenuCanvas : MonoBehaviour
  {
    [Header("Elements")]
    [SerializeField]
    private GameObject dataCarrier;

    [Header("Animation")]
    [SerializeField]
    private PlayableDirector director;
    [SerializeField]
    private PlayableAsset openAnim, closeAnim;

    bool launchEnabled;
    MenuMode mode;

    public enum MenuMode
    {
      Menu,
      Loading
    }

    private void Awake()
    {
      // important since it's the 1st thing you see. Don't waste energy & materials on moving components you can't interact with yet.
      if (QualitySetter.IsOculusGo())
      {
        dataCarrier.SetActive(false);
      }
    }

    public void SetMode(MenuMode mode)
    {
      // mode is stored before the Enable calls run, and EnableLaunch ignores every call while the
      // mode is Loading, including the one made from EnableLoading.
      this.mode = mode;
      switch(mode)
      {
        case MenuMode.Loading:
          EnableLoading();
          break;
        case MenuMode.Menu:
          EnableMenu();
          break;
      }
    }

    private void EnableMenu()
    {
      director.Play(openAnim);
      if (!QualitySetter.IsOculusGo())
      {
        dataCarrier.SetActive(true);
      }
      // launchEnabled is set only through EnableLaunch, which in Menu mode stores its argument.
      if (!launchEnabled)
      {
        EnableLaunch(true);
      }
    }

    private void EnableLoading()
    {
      director.Play(closeAnim);
      EnableLaunch(false);
      dataCarrier.SetActive(false);
    }

    public void EnableLaunch(bool enable)
    {
      if (mode == MenuMode.Loading)
      {
        return;
      }
      launchEnabled = enable;
    }
  }
}
