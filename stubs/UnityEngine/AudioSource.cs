// Stand-in for Unity's UnityEngine.AudioSource: plays its clip for clip.length seconds of unscaled time.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        float _endsAt;  // unscaled time

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return isActiveAndEnabled && Time.unscaledTime < _endsAt; }
        }

        // A disabled source, or one with no clip, stays silent (Unity warns and does nothing).
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            _endsAt = Time.unscaledTime + clip.length;
        }
    }
}
