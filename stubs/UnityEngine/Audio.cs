// Stand-in for UnityEngine's AudioSource and AudioClip: playback over simulated time, nothing heard (Unity does not run here).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    // A clip plays for its length of unscaled simulated time (looping: until stopped); one-shots keep it playing until they end.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute;
        [System.NonSerialized] double playStart = -1, oneShotEnd = -1, startOffset;

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (oneShotEnd > Time.unscaledD) return true;
                if (playStart < 0 || clip == null) return false;
                return loop || Time.unscaledD - playStart < clip.length;
            }
        }
        public float time
        {
            get => playStart < 0 || clip == null || clip.length <= 0f ? 0f : (float)((Time.unscaledD - playStart) % clip.length);
            set { if (isPlaying && playStart >= 0) playStart = Time.unscaledD - value; else startOffset = value; }
        }
        public void Play() { playStart = Time.unscaledD - startOffset; startOffset = 0; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotEnd = System.Math.Max(oneShotEnd, Time.unscaledD + clip.length); }
        public void Stop() { playStart = -1; oneShotEnd = -1; }
    }
}
