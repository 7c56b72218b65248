// Stand-in for Unity's UnityEngine.Time: frame timing, advanced by EngineHost.Step; timeScale is the game's.
namespace UnityEngine
{
    public partial class Time
    {
        internal static float _time, _deltaTime, _unscaledTime, _unscaledDeltaTime;
        internal static int _frameCount;

        public static float time { get { return _time; } }
        public static float deltaTime { get { return _deltaTime; } }
        public static float unscaledTime { get { return _unscaledTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        public static int frameCount { get { return _frameCount; } }
        public static float timeScale { get; set; } = 1f;
    }
}
