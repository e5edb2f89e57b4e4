// Stand-in for the Google VR SDK's laser visual and helpers (GvrLaserVisual, GvrBaseArmModel, GvrMathHelpers,
// GvrKeyboard, Gvr.Internal state types): plain, nothing drawn. The laser visual works out where the pointer ends
// each frame and lays its line and reticle there through its virtual Update* steps.
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class GvrBaseArmModel : MonoBehaviour
{
    public abstract float PreferredAlpha { get; }
}

public class GvrLaserVisual : MonoBehaviour, IGvrArmModelReceiver
{
    const float ShrinkSeconds = 0.25f;

    public Behaviour reticle;
    public Transform controller;
    public Color laserColor = new Color(1f, 1f, 1f, 0.25f);
    public Color laserColorEnd = new Color(1f, 1f, 1f, 0f);
    public bool shrinkLaser = true;

    LineRenderer m_Laser;
    public LineRenderer Laser { get { if (m_Laser == null) m_Laser = GetComponent<LineRenderer>(); return m_Laser; } }
    public GvrBaseArmModel ArmModel { get; set; }

    // Where the laser ends: the current pointer's hit, else its full reach along this object's forward axis.
    protected Vector3 currentPosition { get; private set; }
    // This object's rotation relative to the controller.
    protected Quaternion currentLocalRotation { get; private set; } = Quaternion.identity;
    // 0..1, rising while the pointer is over something and falling otherwise.
    protected float shrinkRatio { get; private set; }

    void LateUpdate()
    {
        GvrBasePointer pointer = GvrPointerInputModule.Pointer;
        RaycastResult target = pointer != null ? pointer.CurrentRaycastResult : default;
        bool onTarget = target.gameObject != null;
        float reach = pointer != null ? pointer.MaxPointerDistance : 1f;
        currentPosition = onTarget ? target.worldPosition : transform.position + transform.forward * reach;
        currentLocalRotation = controller != null ? Quaternion.Inverse(controller.rotation) * transform.rotation : Quaternion.identity;
        shrinkRatio = Mathf.Clamp01(shrinkRatio + (onTarget ? 1f : -1f) * Time.deltaTime / ShrinkSeconds);
        UpdateReticlePosition();
        UpdateLaserEndPoint();
        UpdateLaserAlpha();
    }

    protected virtual void UpdateLaserEndPoint()
    {
        if (Laser == null) return;
        Laser.useWorldSpace = true;
        Laser.positionCount = 2;
        Laser.SetPositions(new[] { transform.position, currentPosition });
    }

    protected virtual void UpdateLaserAlpha()
    {
        if (Laser == null) return;
        float alpha = ArmModel != null ? ArmModel.PreferredAlpha : 1f;
        Color start = Color.Lerp(Color.clear, laserColor, alpha);
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(start, 0f), new GradientColorKey(laserColorEnd, 1f) },
            new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(laserColorEnd.a, 1f) });
        Laser.colorGradient = gradient;
    }

    protected virtual void UpdateReticlePosition()
    {
        if (reticle != null) reticle.transform.position = currentPosition;
    }
}

public static class GvrMathHelpers
{
    // Cubic ease-out from min to max for value in 0..1.
    public static float EaseOutCubic(float min, float max, float value)
    {
        value -= 1f;
        return min + (max - min) * (value * value * value + 1f);
    }
}

public static class GvrKeyboard
{
    public delegate void KeyboardCallback(System.IntPtr closure, GvrKeyboardEvent keyboardEvent);
}

namespace Gvr.Internal
{
    public class ControllerState { }
    public class KeyboardState { }
    public struct HeadsetState { }
}
