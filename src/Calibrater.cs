/*
 * Runs a click-driven calibration sequence and a typewriter-style text sign on a TextMeshPro, with
 * one instance kept in static state. OnClick starts the sequence from Normal. Each later click
 * goes through TrapClickCheck, which steps through preConfigDistance, ConfigDistance,
 * preConfigOffset and ConfigOffset and back to Normal, switching the skybox, the Stereoscope
 * object and the sign text as it goes. Write only records a goal text and a start time; Update
 * reveals that text gradually, and only during the two pre-configuration modes.
 */
using UnityEngine;
using RalsaVik;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class Calibrater : InteractableButton
{
    // make it singleton
    public static Calibrater instance = null;
    public GameObject simpleSwitch;
    public enum modes { Normal, ConfigDistance, ConfigOffset, preConfigDistance, preConfigOffset };
    public static modes currentMode;
    public Material regularMat, configMat;

    public float duration = 2f;
    public float startDelay = .5f;
    static GameObject _stereoscope;
    public static TextMeshPro tm;
    protected static string goalText;
    protected static float writeStartTime;

    protected override void Awake()
    {
        HUD.Log("Calibrater:Awake!");
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }

        _stereoscope = GameObject.Find("Stereoscope");
        currentMode = modes.Normal; // no calibration as default
        tm = gameObject.GetComponent<TextMeshPro>();
        if (tm == null)
        {
            HUD.LogError("Calibrater: failed to find the text mesh!");
            AppManager.Quit();
        }
        goalText = string.Empty;
        Clear();
    }
    protected void Start()
    {
        ConfigView(false); 
    }

    /// <summary>
    /// Returns false only in Normal mode, so the caller can start calibration; any other mode is
    /// advanced one step and the click is consumed.
    /// </summary>
    public static bool TrapClickCheck()
    {
        switch(currentMode)
        {
            case modes.Normal:
              return false;
            case modes.preConfigDistance:
                // stage 2: configure the viewing distance
                currentMode = modes.ConfigDistance;
                RenderSettings.skybox = instance.regularMat;
                _stereoscope.SetActive(true);
                Clear();
              break;


            case modes.ConfigDistance:
                // stage 3: Switch to configure the IPD        
                currentMode = modes.preConfigOffset;
                _stereoscope.SetActive(false);
                AppManager.instance.Recenter();
                RenderSettings.skybox = instance.configMat;
                Write("IMAGE OFFSET:\n" +
                    "1. Click once to begin.\n" +
                    "2. Turn head to set offset.\n" +
                    "3. Click again to accept.");
              break;

            case modes.preConfigOffset:
                // stage 4: configure the offset
                RenderSettings.skybox = instance.regularMat;
                currentMode = modes.ConfigOffset;
                _stereoscope.SetActive(true);
                Clear();
              break;

            case modes.ConfigOffset:
                // done to going back to the regular mode
                currentMode = modes.Normal;
                Clear();
                AppManager.instance.Recenter();
                ConfigView(false);
                break;

            default:
              // sanity check: if un unknown mode, stop to avoid unknown development
              HUD.LogError("Config Mode: unknown config mode!");
              Application.Quit();
              break;
        }
        return true;
    }

    /// <summary>
    /// true shows the configuration skybox and hides simpleSwitch; false restores both.
    /// </summary>
    public static void ConfigView(bool val)
    {
        RenderSettings.skybox = (val) ? instance.configMat : instance.regularMat;
        instance.simpleSwitch.SetActive(!val);
    }

    // call from config mode
    public void OnClick()
    {
        // Starting calibration shows the config view, hides the stereoscope and types the distance
        // instructions, then waits in preConfigDistance for the next click.
        HUD.Log("Calibrater:OnClick");
        if (TrapClickCheck())
            return;
        ConfigView(true);
        _stereoscope.SetActive(false);
        Write("VIEWING DISTANCE:\n" +
            "1. Click once to begin.\n" +
            "2. Turn head to set distance.\n" +
            "3. Click again to accept.");
        currentMode = modes.preConfigDistance;
    }

    // Clear the writing sign
    public static void Clear()
    {
        HUD.Log("Calibrater: clearing the sign");
        if (tm == null)
        {
            HUD.LogError("Calibrater: mesh not ready!");
            return;
        }
        tm.text = string.Empty;
        goalText = string.Empty;
    }


    // change the text to the string value
    public static void WriteNow(string msg)
    {
        // Sets the text at once and drops any pending reveal; in the pre-configuration modes, the
        // next Update rewrites the text from the now empty goalText.
        tm.text = msg;
        goalText = string.Empty; // overwritte whatever is written over the board
    }

    // change the text to the string value over time
    public static void Write(string msg)
    {
        HUD.Log("Calibrater:Write sending a string to the text: " + msg);
        if (tm == null)
        {
            HUD.LogError("Calibrater: mesh not ready!");
            return;
        }
        // Update reveals this text starting at writeStartTime + startDelay and finishing duration
        // seconds later.
        goalText = msg;
        writeStartTime = Time.time;
    }

    protected void Update()
    {
        switch(currentMode)
        {
            case modes.Normal:
                break;
            case modes.preConfigDistance:
            case modes.preConfigOffset:
                // For example, with startDelay 0.5, duration 2 and a 60-character text, 1.5 s
                // after Write the percent is (1.5 - 0.5) / 2 = 0.5, so 30 characters show; before
                // the delay ends, the clamp gives 0.
                var revealStart = writeStartTime + startDelay;
                float percent = Mathf.Clamp((Time.time-revealStart) / duration, 0, 1);
                int stopAt = Mathf.FloorToInt(percent * goalText.Length);
                if (tm != null)
                    tm.text = goalText.Substring(0, stopAt);
                break;
            default:
                break;
        }
    }
}
