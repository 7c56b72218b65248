// Stand-in for Unity's UnityEngine.Application: the game's version string (set by the host).
namespace UnityEngine
{
    public partial class Application
    {
        public static string version { get; set; } = "2.0.12";
    }
}
