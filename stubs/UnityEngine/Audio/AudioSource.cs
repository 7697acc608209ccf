// Stand-in for the engine's AudioSource: plays its clip in real time (by the frame clock); no sound is output.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        bool playing;
        float started;

        public void Play() { playing = clip != null; started = Time.unscaledTime; }
        public void Stop() { playing = false; }
        public bool isPlaying { get { return playing && clip != null && Time.unscaledTime - started < clip.length; } }
        /// <summary>The play position in sample frames.</summary>
        public int timeSamples { get { return isPlaying ? Mathf.Min((int)((Time.unscaledTime - started) * clip.frequency), clip.samples - 1) : 0; } }
    }
}
