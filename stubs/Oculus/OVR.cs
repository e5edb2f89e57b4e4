// Stand-in for the Oculus Utilities (OVRInput, OVRManager, OVRPlugin): plain, no headset; the host
// presses the controller buttons and names the product.
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    public enum RawButton { X, B, DpadDown, DpadUp, DpadLeft, DpadRight }
    public enum Controller { Active, All, Touchpad, Gamepad }

    struct Press { public RawButton button; public Controller controller; public int frame; }
    static readonly List<Press> presses = new List<Press>();

    static OVRInput() { EngineHost.OnReset += presses.Clear; }

    // Released in the frame after the host's press (the press and release are one click).
    internal static void Add(RawButton b, Controller c)
    {
        presses.RemoveAll(p => p.frame < Time.frameCount);
        presses.Add(new Press { button = b, controller = c, frame = Time.frameCount + 1 });
    }

    public static bool GetUp(RawButton button, Controller controller)
    {
        return presses.Exists(p => p.button == button && p.frame == Time.frameCount
            && (controller == Controller.Active || controller == Controller.All || controller == p.controller));
    }
}

public static class OVRManager
{
    public sealed class Display { public float displayFrequency; }
    public enum TiledMultiResLevel { LMSLow, LMSMedium }

    public static Display display { get; } = new Display();
    public static TiledMultiResLevel tiledMultiResLevel { get; set; }

    static OVRManager() { EngineHost.OnReset += () => { display.displayFrequency = 0; tiledMultiResLevel = default; }; }

    // The platform's quit dialog; confirming it quits.
    public static void PlatformUIConfirmQuit() { Application.Quit(); }
}

public static class OVRPlugin
{
    public static string productName { get { return EngineHost.ProductName; } }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>OVRPlugin.productName, e.g. "Oculus Go".</summary>
        public static string ProductName = "";

        /// <summary>OVRInput.GetUp(b, ...) is true in the next frame, for Active, All and c (by default the
        /// headset's touchpad, where the D-pad is).</summary>
        public static void PressOVRButton(OVRInput.RawButton b, OVRInput.Controller c = OVRInput.Controller.Touchpad) { OVRInput.Add(b, c); }
    }
}
