// Stand-ins for Unity's Animator, Playables (PlayableDirector, PlayableAsset), XR settings and input
// tracking, and the Analytics service: plain, no animation, timeline, headset or analytics server.
// They keep what the code sets; device and service calls are written to the log.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    // Keeps the parameters it is given; no state machine runs, so a trigger stays set.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableAsset : ScriptableObject { }

    // Keeps the asset it plays; no timeline is run.
    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public void Play(PlayableAsset asset) { playableAsset = asset; state = PlayState.Playing; }
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        static XRSettings() { EngineHost.OnReset += () => eyeTextureResolutionScale = 1f; }
        // The headset is a host setting (EngineHost.XRDevice); none set means no device.
        public static string[] supportedDevices { get { return EngineHost.XRDevice == null ? new string[0] : new[] { EngineHost.XRDevice }; } }
        public static float eyeTextureResolutionScale { get; set; } = 1f;
    }

    public static class InputTracking
    {
        public static void Recenter() { Debug.Log("InputTracking.Recenter"); }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    // The analytics service is not rebuilt: each event and its parameters go to the log.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string args = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
            Debug.Log("Analytics event " + customEventName + (args.Length > 0 ? ": " + args : ""));
            return AnalyticsResult.Ok;
        }
    }
}
