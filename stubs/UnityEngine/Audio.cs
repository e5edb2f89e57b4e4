// Stand-in for Unity's audio (AudioClip, AudioSource): no sound output. A clip knows its real length;
// a source keeps its play state and play position, which advances with game time while it plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        internal AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name; this.samples = samples; this.channels = channels; this.frequency = frequency;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, lengthSamples, channels, frequency);
        }
    }

    public class AudioSource : MonoBehaviour
    {
        bool playing;
        float position;
        readonly List<float> oneShotsLeft = new List<float>();   // seconds left of each PlayOneShot

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying { get { return playing || oneShotsLeft.Count > 0; } }

        // The play position in seconds, within the clip.
        public float time
        {
            get { return position; }
            set { position = clip != null ? Mathf.Clamp(value, 0f, clip.length) : System.Math.Max(0f, value); }
        }

        // Plays the clip from the current position (from the start if it was already playing).
        public void Play()
        {
            if (clip == null) return;
            if (playing || position >= clip.length) position = 0f;
            playing = true;
        }

        public void PlayOneShot(AudioClip shot)
        {
            if (shot != null) oneShotsLeft.Add(shot.length);
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
            oneShotsLeft.Clear();
        }

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() { Stop(); }

        void Update()
        {
            float dt = Time.deltaTime;
            for (int i = oneShotsLeft.Count - 1; i >= 0; i--)
            {
                oneShotsLeft[i] -= dt;
                if (oneShotsLeft[i] <= 0f) oneShotsLeft.RemoveAt(i);
            }
            if (!playing) return;
            if (clip == null) { Stop(); return; }
            position += dt;
            if (position < clip.length) return;
            if (loop && clip.length > 0f) position %= clip.length;
            else Stop();
        }
    }
}
