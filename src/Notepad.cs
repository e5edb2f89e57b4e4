/*
 * Shows rotating help tips on one notepad text mesh, with a typewriter-style reveal and sounds.
 * Only the first Notepad to start is kept, and later duplicates destroy themselves. The text mesh,
 * the target text and the tip index are static, so static calls from anywhere act on that one
 * instance. Write sets the target text and the start time, and each Update reveals a growing
 * prefix of it based on elapsed time. ShowNextTip logs an analytics event, writes the current tip
 * and advances the index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;

[RequireComponent(typeof(TMPro.TextMeshPro))]
public class Notepad : MonoBehaviour
{
    protected static Notepad instance = null;
    /// <summary>
    /// Static, so Write and Clear check it for null before using the instance. It is set only after
    /// a Notepad has started.
    /// </summary>
    public static TextMeshPro tm; //Save the reference to the TextMesh so its not accessed every time
    static protected string goalText;
    static protected float writeStartTime;
    /// <summary>
    /// Static, so it keeps its value across scene loads, and a new Notepad goes on from the next
    /// tip instead of the first one.
    /// </summary>
    static protected int currentIndex = 0; //The current tool tip we're on
    static string[] tips = {
        "Remember: Tap your touchpad to click on things in the scene. Try it here!",
        "Click on the stereoscope over the desk to bring it to your face.",
        "If you feel too tall, click on the chair to take a seat.",
        "If you feel too short, click on the chair beneath you to stand up.",
        "You can learn more about each photo by clicking on the card on the desk.",
        "Click on the telephone to hear information about each card",
        "If you have a controller, hold the trigger to grab things.",
        "Swipe the touchpad up to go to the previous photo.",
        "Swipe the touchpad down to advance to the next photo.",
        "Swipe the touchpad backward to zoom in.",
        "Swipe the touchpad forward to zoom out.",
        "To exit the app, hold down the back button.",
        "To return to the loading scene, tap the back button.",
        "BlueTooth headphones may introduce audio delay."
    };

    public bool skipStartupSound;
    public float duration = 2;
    public AudioSource writingSound;
    public AudioSource pageSound;
    public float startDelay = 0.5f;

    private void Start()
    {
        // Singleton guard: the first Notepad to run Start becomes the instance, and any other one
        // is destroyed before it touches the shared static state.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Save reference to the text display for future updates
        tm = gameObject.GetComponent<TextMeshPro>();
        if (tm == null)
        {
            HUD.Log("Notepad: failed to find the text mesh!");
        }

        // Clears any leftover target text before the first tip is written.
        goalText = string.Empty;
        ShowNextTip();
    }

    static public void Clear()
    {
        HUD.Log("Notepad: clearing the notepad");
        // Set the mesh text to a blank string
        if (tm != null)
        {
            // Reads the page sound through the instance. This assumes the tm reference and the
            // instance were both set by the same Start.
            if (instance.pageSound)
            {
                instance.pageSound.Play();
            }
            tm.text = string.Empty;
        }
    }

    static public void Write(string msg)
    {
        HUD.Log("Notepad: sending a string to the Notepad: " + msg);
        //TM could be null if the previous scene sent data
        if (tm != null)
        {
            // Restarts the reveal: Update measures elapsed time from writeStartTime, so the new
            // message is drawn from zero characters.
            goalText = msg;
            writeStartTime = Time.time;
            // A one-shot flag: the first Write after it is set plays no sound and clears the flag,
            // so later Writes play the writing sound.
            if (instance.skipStartupSound)
            {
                instance.skipStartupSound = false;
            }
            else if (instance.writingSound)
            {
                instance.writingSound.Play();
            }
            else
            {
                HUD.Log("Notepad: audio source not ready!");
            }
        } else
        {
            HUD.Log("Notepad: mesh not ready!");
        }
    }

    protected void Update()
    {
        // Determine how much to display, based on time.
        float percent = ((Time.time - (writeStartTime + startDelay)) / duration);
        if (percent < 0) percent = 0;
        if (percent > 1) percent = 1;
        // Rounds down. Half of a 40-character message gives 20 visible characters, and a fraction
        // of 1 gives the full length.
        int amount = Mathf.FloorToInt(percent * goalText.Length);
        DrawTextUpToPosition(goalText, amount);
    }

    private void DrawTextUpToPosition(string text, int position)
    {
        // Inserts the TextMeshPro tag that sets alpha to zero at the given position, so the rest
        // of the text is laid out but drawn invisible. This keeps line wrapping steady while the
        // text is revealed.
        tm.text = goalText.Insert(position,"<alpha=#00>");
    }

    /// <summary>
    /// Gives inspector-wired events an instance method to call, because ShowNextTip is static.
    /// </summary>
    public void NonStaticShowNextTip() { ShowNextTip(); }

    static public void ShowNextTip()
    {
        string eventName = "NotepadClick";

        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        // Logs the tip before the index advances, so the event records the tip that is about to be
        // written.
        dictionary.Add("tip", tips[currentIndex]);

        Analytics.CustomEvent(eventName, dictionary);

        // Uses the index, then increments it. After the last of the 14 tips the index wraps back
        // to 0.
        Write(tips[currentIndex++]);
        if (currentIndex >= tips.Length) currentIndex = 0;
    }
}
