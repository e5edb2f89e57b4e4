/*
 * Picks render quality once at start. On an Oculus Go it raises the eye texture scale to the super
 * value, sets 72 Hz and uses low multi-resolution tiling. On every other device it uses the normal
 * scale and medium tiling, and leaves the refresh rate alone.
 */
using RalsaVik;
using RalsaVik.Utils;
using UnityEngine;

public class QualitySetter : MonoBehaviour
{
    [SerializeField] private float normalRenderScale = 1.25f;
    [SerializeField] private float superRenderScale = 1.5f;

    // Start is called before the first frame update
    void Start()
    {
        if (IsOculusGo())
        {
            UnityEngine.XR.XRSettings.eyeTextureResolutionScale = superRenderScale;
            OVRManager.display.displayFrequency = 72;
            OVRManager.tiledMultiResLevel = OVRManager.TiledMultiResLevel.LMSLow;
        }
        else
        {
            UnityEngine.XR.XRSettings.eyeTextureResolutionScale = normalRenderScale;
            OVRManager.tiledMultiResLevel = OVRManager.TiledMultiResLevel.LMSMedium;
        }
    }

    /// <summary>
    /// Requires both the Oculus platform and an exact match on the reported product name.
    /// </summary>
    public static bool IsOculusGo()
    {
        return VRPlatform.CurrentDevice == VRPlatform.VRDevice.Oculus
            && OVRPlugin.productName == "Oculus Go"; //Special case, only Oculus Go has the GO brand
    }
}
