/*
 * Plays a record when the switch is turned on. It spins the record and needle while playing, and
 * stores the playback position in PlayerPrefs so that music resumes where it stopped. It also
 * sends start and stop analytics events that include the listening time.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;

public class Gramaphone : InteractableSwitch
{

    public Transform record;
    public Transform needle;
    public float RPM;

    // ANALYTICS
    float startTime;

    public AnimationCurve needleRotation;
    protected string gramaphonePositionKey = "GramaphonePosition";

    protected override void Awake()
    {
        // Restores the saved position before the base setup runs.
        LoadPlayingPoint();
        base.Awake();
    }

    public override void UpdateState() {
        if (turnedOn) {
            LoadPlayingPoint();
            Analytics.CustomEvent("StartMusic",
                new Dictionary<string, object> { }
            );
            // Marks the start of this listening session, so the stop event's duration is the
            // number of seconds since the last turn-on.
            startTime = Time.time;
        } else {
            // The position is saved on every turn-off, and the next turn-on loads it back.
            SavePlayingPoint();
            Analytics.CustomEvent("StopMusic",
                new Dictionary<string, object> {
                    {"duration", Time.time - startTime} // seconds
                }
            );
        }
        base.UpdateState();
    }

    public void Update()
    {
        if (turnedOn)
        {
            // Converts revolutions per minute into degrees per frame. For example, RPM 33 gives
            // 0.55 revolutions per second, which is 198 degrees per second, scaled by the frame
            // time.
            record.Rotate((Vector3.up * Time.deltaTime) * (RPM / 60f) * 360f);
            // The needle angle is the record's angle divided by 360. For example, a record at 180
            // degrees puts the needle at 0.5 degrees.
            needle.localEulerAngles = Vector3.up * record.localEulerAngles.y / 360;
        }           
    }

    /// <summary>
    /// Saves the position and sends StopMusic only if playback was still running, so the session's
    /// listening time is still reported; a stopped record keeps the position saved when it stopped.
    /// </summary>
    private void OnDestroy() {
        if (turnedOn) {
            SavePlayingPoint();
            Analytics.CustomEvent("StopMusic",
                new Dictionary<string, object> {
                    {"duration", Time.time - startTime} // seconds
                }
            );
        }
    }

    private void SavePlayingPoint() {
        PlayerPrefs.SetFloat(gramaphonePositionKey, playWhenTurnedOn.time);
        // Writes the preference to disk at once, rather than waiting for a normal quit.
        PlayerPrefs.Save();
    }

    private void LoadPlayingPoint() {
        if (playWhenTurnedOn != null) {
            // Falls back to 0 seconds when no position has been saved yet.
            playWhenTurnedOn.time = PlayerPrefs.GetFloat(gramaphonePositionKey, 0f);
        }
    }
}
