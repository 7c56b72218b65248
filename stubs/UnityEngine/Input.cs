// Stand-in for Unity's UnityEngine.Input: the mouse position in screen pixels (set by the host).
namespace UnityEngine
{
    public partial class Input
    {
        public static Vector3 mousePosition { get; set; }
    }
}
