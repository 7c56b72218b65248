// Stand-in for Unity's UnityEngine.Screen: the window size in pixels (the host's to set).
namespace UnityEngine
{
    public partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
    }
}
