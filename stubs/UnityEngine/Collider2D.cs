// Stand-in for Unity's UnityEngine.Collider2D: a 2-D collider that can be switched off (enabled, from Behaviour).
namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
    }
}
