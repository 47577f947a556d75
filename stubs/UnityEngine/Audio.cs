// Stand-in for UnityEngine's AudioSource and AudioClip: playback over simulated time, nothing heard (Unity does not run here).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        float playStart = -1f, oneShotEnd = -1f;
        bool paused;

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (oneShotEnd > Time.unscaledTime) return true;
                if (playStart < 0f || paused || clip == null) return false;
                return loop || Time.unscaledTime - playStart < clip.length;
            }
        }
        public float time { get => playStart < 0f || clip == null ? 0f : Mathf.Repeat(Time.unscaledTime - playStart, clip.length); set => playStart = Time.unscaledTime - value; }
        public void Play() { playStart = Time.unscaledTime; paused = false; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { playStart = Time.unscaledTime + delay; paused = false; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length); }
        public void Stop() { playStart = -1f; oneShotEnd = -1f; paused = false; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
    }
}
