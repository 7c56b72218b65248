// Stand-in for Unity's UnityEngine.AudioSource: plays its clip for clip.length seconds of unscaled time.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        bool _playing;
        float _startedAt, _length;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return _playing && isActiveAndEnabled && Time.unscaledTime < _startedAt + _length; }
        }

        // A disabled source, or one with no clip, stays silent (Unity warns and does nothing).
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            _playing = true;
            _startedAt = Time.unscaledTime;
            _length = clip.length;
        }
    }
}
