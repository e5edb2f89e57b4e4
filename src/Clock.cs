/*
 * Sets an analog clock's two hands from the system time, redrawing only when the minute changes.
 */
using UnityEngine;

public class Clock : MonoBehaviour
{

    public GameObject littleHand;
    public GameObject bigHand;
    public AudioSource nativeTicking;
    int minute = 61;

    void Start()
    {
        if (littleHand == null)
        {
            Debug.LogError("no little hand object available!");
            Application.Quit();
        }
        if (bigHand == null)
        {
            Debug.LogError("no big hand object available!");
            Application.Quit();
        }

        var now = System.DateTime.Now;        
        minute = now.Minute;
        UpdateClock(now);
    }

    void Update()
    {
        var now = System.DateTime.Now;
        // Only update once every minute, reducing cpu work
        if (minute == now.Minute)
        {
            return;
        }
        // else update the clock
        minute = now.Minute;
        UpdateClock(now);
    }

    void UpdateClock(System.DateTime now)
    {
        // At 15:30, the minute hand is at 180 degrees, and the hour hand is at 450 % 360 = 90 plus
        // 180 / 12 = 15, giving 105.
        float minuteDegrees = ((now.Minute / 60f) * 360f);
        float hourDegrees = ((now.Hour) / 12f) * 360f % 360;
        // also change the little hand as the time mut pass
        hourDegrees += minuteDegrees / 12;

        littleHand.transform.localRotation = Quaternion.AngleAxis(hourDegrees, Vector3.back);
        bigHand.transform.localRotation = Quaternion.AngleAxis(minuteDegrees, Vector3.back);
    }

    /// <summary>
    /// Turns the ticking sound on or off through the AudioSource's enabled flag.
    /// </summary>
    public void ToggleSound()
    {
        nativeTicking.enabled = !nativeTicking.enabled;
    }
}
